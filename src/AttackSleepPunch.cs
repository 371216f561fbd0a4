/*
 * Magic punch carrying sleep that slides from owner+from to owner+to, raised by half the body size
 * with the collider shifted down to match. The radius is twice the weapon's radius. Sprites cycle
 * on every update.
 */
using UnityEngine;

public class AttackSleepPunch : AttackObject
{
	[SerializeField]
	private Sprite[] sprites;

    private int index;
	private Vector2 pos0;
	private Vector2 pos1;
	
	public void Setup(IMember owner, Vector2 from, Vector2 to)
	{
        Setup(owner.Team.PartyColor, to - from, new(owner, AttackAttribute.magic, true, owner.Battle.ATK, null, StatusEffects.sleep), owner.Weapon.Radius.V*2);
        SetPenetrate(true);
        pos0 = owner.Position + from;
        pos1 = owner.Position + to;
        int offset = owner.BodySize / 2;

		pos0.y += offset;
        pos1.y += offset;

        var col = GetComponent<CircleCollider2D>();
        col.offset = new((float)0, (float)(-offset));

		float radZ = Vector2.SignedAngle(Vector2.right, to - from);
		body.flipX = from.x < 0;
		if (body.flipX)
		{
			// A flipped sprite is turned a further 180 degrees so it still points along the punch.
			radZ -= 180;
		}
        body.transform.localRotation = Quaternion.Euler(0, 0, radZ);
		
		UpdatePosition(0, state);
    }
	protected override void UpdatePosition(float progress, AttackObject.State state)
    {
        // The frame changes every third update, not with progress: updates 0 to 2 show sprite 0, 3
        // to 5 sprite 1, and so on.
        body.sprite = sprites[(index / 3) % sprites.Length];
        ++index;

        if (progress <= 1)
        {
            // The punch reaches its end point at a quarter of the progress and holds there.
            float t = Mathf.Min(1, 4 * progress);
            transform.localPosition = Vector2.Lerp(pos0, pos1, t);
        }
	}
}
