/*
 * Shows a warp point as open or closed according to the event flag named in its WarpInfo, and
 * plays a fire animation on open warps. Setup must run before Fire, since Fire reads IsOpened.
 */
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class EffectWarp : MonoBehaviour
{
    [SerializeField]
    SpriteRenderer circle;

    [SerializeField]
    AnimationSprite front;

    [SerializeField]
    AnimationSprite back;

    [SerializeField]
    AnimationSprite frontFire;

    [SerializeField]
    AnimationSprite backFire;

    [SerializeField]
    Color activeColor;

    [SerializeField]
    Color deactiveColor;

    public WarpInfo Info { get; private set; }

    public bool IsOpened { get; private set; }

    public void Setup(Vector2 pos, WarpInfo info)
    {
        Info = info;
        transform.localPosition = pos;
        IsOpened = FluffySession.HasEventFlag(info.flag);
        if (IsOpened)
        {
            circle.color = activeColor;
            front.Setup();
            back.Setup();
        }
        else
        {
            circle.color = deactiveColor;
            front.gameObject.SetActive(false);
            back.gameObject.SetActive(false);
        }
        frontFire.gameObject.SetActive(false);
        backFire.gameObject.SetActive(false);
        gameObject.SetActive(true);
    }

    public IEnumerator Fire()
    {
        if (!IsOpened)
        {
            // A closed warp plays no fire and returns null instead of a wait object.
            return null;
        }

        frontFire.Setup();
        backFire.Setup();
        // The wait ends once the front fire object is no longer active; the back fire is not
        // waited on.
        return new WaitUntil(() => !frontFire.gameObject.activeSelf);
    }
}
