/*
 * Physical thrust that moves from owner+from to owner+to, raised by half the body size with the
 * collider shifted down to match, and squashes into place.
 */
using UnityEngine;

public class AttackSpear : AttackObject
{
	private Vector2 pos0;
	private Vector2 pos1;

	public void Setup(IMember owner, Vector2 from, Vector2 to)
	{
        SetupPhycis(owner, to - from, false);
        pos0 = owner.Position + from;
        pos1 = owner.Position + to;
        int offset = owner.BodySize / 2;

		pos0.y += offset;
        pos1.y += offset;

        var col = GetComponent<CircleCollider2D>();
        col.offset = new((float)0, (float)(-offset));

		// The sprite is rotated toward the thrust vector, with 180 degrees taken off when it is
		// flipped.
		float radZ = Vector2.SignedAngle(Vector2.right, to - from);
		body.flipX = from.x < 0;
		if (body.flipX)
		{
			radZ -= 180;
		}
        body.transform.localRotation = Quaternion.Euler(0, 0, radZ);

		UpdatePosition(0, state);
    }
	protected override void UpdatePosition(float progress, AttackObject.State state)
    {
        if (progress > 1)
        {
            return;
        }

        float size = 1;
        float t = Mathf.Min(1, 4 * progress);
        transform.localPosition = Vector2.Lerp(pos0, pos1, t);
        // s eases from 2 to 1, so the scale goes from (0.5, 2) to (1, 1), which is reached at
        // progress 0.25.
        float s = Mathf.Lerp(2, size, t);
        body.transform.localScale = new Vector3(1 / s, s, 0);
	}
}
