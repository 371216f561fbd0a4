using UnityEngine;

public class AttackSword : AttackObject
{
	private Vector2 pos0, pos1;

	public void Setup(IMember owner, Vector2 from, Vector2 to)
	{
		SetupPhycis(owner, to - from);
		pos0 = owner.Position + from;
		pos1 = owner.Position + to;
		int num = owner.BodySize / 2;
		pos0.y += num;
		pos1.y += num;
		float num2 = Vector2.SignedAngle(Vector2.right, to - from);
		body.flipX = from.x < 0;
		if (body.flipX)
		{
			num2 -= 180f;
		}
		body.transform.localRotation = Quaternion.Euler(0f, 0f, num2);
		UpdatePosition(0f, state);
	}

	protected override void UpdatePosition(float progress, State state)
	{
		if (!(progress > 1f))
		{
			float num = 1f;
			float num2 = Mathf.Min(1f, 4f * progress);
			base.transform.localPosition = Vector2.Lerp(pos0, pos1, num2);
			float num3 = Mathf.Lerp(2f, num, num2);
			// The blade starts stretched (x 0.5, y 2) and eases back to its normal scale as it
			// moves out.
			body.transform.localScale = new Vector3(1f / num3, num3, 0f);
		}
	}
}
