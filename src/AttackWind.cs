/*
 * Fires linear magic for ATK damage, easing progress by a fourth root so that progress 0.0625
 * already reaches the halfway point.
 */
using UnityEngine;

public class AttackWind : AttackLinearMagic
{
	protected override Damage Damage(IMember owner)
	{
		return new Damage(owner, AttackAttribute.magic, critical: false, owner.Battle.ATK);
	}

	protected override void UpdatePosition(float progress, State state)
	{
		base.UpdatePosition(Mathf.Sqrt(Mathf.Sqrt(progress)), state);
	}
}
