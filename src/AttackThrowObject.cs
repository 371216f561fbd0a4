/*
 * Throws a projectile along a parabolic arc to a range-clamped target. The root moves in a
 * straight line while the body carries the height, and the attack moves to post when it lands or
 * hits.
 */
using UnityEngine;

public abstract class AttackThrowObject : AttackObject
{
	[Header("Throwing")]
	[SerializeField] int dz = 0;

	private Vector2 pos0;
	private float a;
	private float b;
	private float H;
	private float scale = 1f;

	/// <summary>
	/// Time alone never ends the flight; only landing or a collision does.
	/// </summary>
	protected override bool IsPostProgress => false;

    public virtual void Setup(IMember owner, Vector2 target, TileRange range, float? throwMagnitude = null, bool isBig = false)
	{
		target = range.Clamp(target);
		SetupPhycis(owner, target, isBig);
		SetPenetrate(penetrate: false);
		scale = owner.Scale;
		int bodySize = owner.BodySize;
		pos0 = owner.Position + target.normalized * bodySize / 2;
		int bodyHeight = owner.BodyHeight / 2;
		float throwLength = 2f * (throwMagnitude ?? target.magnitude) / owner.Scale;
		// For example, with bodyHeight 8 and throwLength 64, H = max(8,8,16) = 16, b = 2/(4+2) ≈ 0.33, and
		// a = -36.
		H = Mathf.Max(8f, bodyHeight, throwLength / 4f);
		// These constants make the arc start at bodyHeight, peak at H when progress equals b and
		// return to zero exactly at progress 1. For example, bodyHeight 5 and throwLength 36 give
		// H 9, b 0.4 and a -25.
		float sqrtPeak = Mathf.Sqrt(H);
		float sqrtClimb = Mathf.Sqrt(H - bodyHeight);
		b = sqrtClimb / (sqrtPeak + sqrtClimb);
		a = -(sqrtPeak + sqrtClimb) * (sqrtPeak + sqrtClimb);
		body.flipX = target.x < 0f;
		body.transform.localScale = (isBig ? (Vector3.one * 2f) : Vector3.one);
		UpdatePosition(0f, state);
	}

	protected override void UpdatePosition(float progress, State state)
	{
		if (state >= State.post)
		{
			return;
		}
		base.transform.localPosition = (Vector2)Vector2Int.RoundToInt(pos0 + target * progress);
		float height = Mathf.Max(0f, a * (progress - b) * (progress - b) + H);
		int roundedHeight = Mathf.RoundToInt(height + dz);
		body.transform.localPosition = new Vector3(0f, roundedHeight, -roundedHeight);
		float z = -90f * Mathf.Clamp(progress, 0f, 1f);
		if (body.flipX)
		{
			z *= -1f;
		}
		body.transform.localRotation = Quaternion.Euler(0f, 0f, z);
		if (state <= State.post && height <= 0f)
		{
			SetState(State.post);
		}
	}

	protected override bool IsCollidable(CollisionChara chara)
	{
		// A body whose scaled height exceeds the character's height passes over it without
		// hitting.
		return body.transform.localPosition.y * scale <= chara.BodyHeight;
	}
}
