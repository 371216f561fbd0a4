/*
 * Slashes a physical attack from one offset to another around the owner, sliding there in the
 * first quarter of the timeline while squashing back from a stretched shape.
 */
using UnityEngine;

public class AttackSword : AttackObject
{
	private Vector2 pos0, pos1;

	public void Setup(IMember owner, Vector2 from, Vector2 to)
	{
		SetupPhycis(owner, to - from);
		pos0 = owner.Position + from;
		pos1 = owner.Position + to;
		int halfBodySize = owner.BodySize / 2;
		pos0.y += halfBodySize;
		pos1.y += halfBodySize;
		float angle = Vector2.SignedAngle(Vector2.right, to - from);
		// Flipping for leftward starts and subtracting 180 degrees keeps the mirrored sprite
		// pointing along the stroke.
		body.flipX = from.x < 0;
		if (body.flipX)
		{
			angle -= 180f;
		}
		body.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
		UpdatePosition(0f, state);
	}

	protected override void UpdatePosition(float progress, State state)
	{
		if (!(progress > 1f))
		{
			float moveProgress = Mathf.Min(1f, 4f * progress);
			base.transform.localPosition = Vector2.Lerp(pos0, pos1, moveProgress);
			float stretch = Mathf.Lerp(2f, 1f, moveProgress);
			body.transform.localScale = new Vector3(1f / stretch, stretch, 0f);
		}
	}
}
