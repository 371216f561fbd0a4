/*
 * Throws a ball that swaps the thrown physical damage for magic virus damage and fades and swells
 * out after landing or hitting.
 */
using UnityEngine;

public class AttackVirusBall : AttackThrowObject
{
	[SerializeField] Color baseColor;

	public override void Setup(IMember owner, Vector2 target, TileRange range, float? throwMagnitude = null, bool isBig = false)
	{
		base.Setup(owner, target, range, throwMagnitude, isBig);
		AttackDamage = new Damage(owner, AttackAttribute.magic, false, null, null, StatusEffects.virus);
		SetRadius(owner.BodySize / 2);
		base.body.color = baseColor;
		// Resets the size that isBig doubled in the base setup.
		base.body.transform.localScale = Vector3.one;
	}

	protected override void UpdatePosition(float progress, State state)
	{
		base.UpdatePosition(progress, state);
		if (state == State.post)
		{
			float postProgress = base.PostProgress;
			// Squaring eases the fade: post progress 0.5 leaves 75% alpha at 1.25 scale.
			float squaredProgress = postProgress * postProgress;
			Color color = baseColor;
			color.a *= 1f - squaredProgress;
			base.body.color = color;
			base.body.transform.localScale = Vector3.one * (1f + squaredProgress);
		}
	}
}
