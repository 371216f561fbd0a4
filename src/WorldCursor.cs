/*
 * Player marker on the world map, which the camera is given as its target through IMovable. The
 * sprite is placed at the set position, while Offset shifts only the reported Position, so the
 * view can be panned away from the marker. It also plays the attack animation that runs before a
 * battle starts.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(CharaAnimator))]
public class WorldCursor : MonoBehaviour, IMovable
{
    SpriteRenderer spriteRenderer;
    CharaAnimator animator;

    Vector2 pos;
    public Vector2 Offset { get; set; }

    public void Setup(CharaRace race)
    {
        // Components are fetched lazily, so Setup works no matter when it is first called.
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
        if (animator == null)
        {
            animator = GetComponent<CharaAnimator>();
        }
        // Palette index 0 is the same value PlaceLoader uses for safe places.
        spriteRenderer.material.SetInt("_PartyColor", 0);
        animator.SetSprites(CharaLoader.Sp.GetSprites(race));
    }

    public void SetAction(CharaAction action)
    {
        animator.SetAction(action);
    }

    public IEnumerator AttackCursor()
    {
        animator.SetAction(CharaAction.Attack, 7);
        // Assigning replaces any earlier handler. The go sound rings when the pose reaches
        // Attack3.
        animator.onPoseChanged = (action, pose) =>
        {
            if (pose == Pose.Attack3)
            {
                SoundPlayer.Ring(SE.go);
            }
        };
        // Returned so the caller's coroutine can yield until the attack animation has ended.
        return new WaitUntil(() => animator.IsEnded);
    }

    public Vector2 Position
    {
        // The getter adds Offset, but the setter stores and moves only the base position, so
        // setting Position leaves Offset as it was.
        get { return pos + Offset; }
        set { pos = value; transform.localPosition = pos; }
    }
    public float Z => 0f;
    public Vector2 Dir2 { get; set; }
    public int BodySize => 32;
    public int BodyHeight => BodySize;
    public int Scale { get; set; }
    public float Alpha { get; set; }

    GameObject IMovable.gameObject => gameObject;
}
