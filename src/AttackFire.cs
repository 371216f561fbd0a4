/*
 * Linear magic with ATK damage whose motion is driven by the square root of progress, so 0.25
 * moves as far as 0.5.
 */
using UnityEngine;

public class AttackFire : AttackLinearMagic
{
	protected override Damage Damage(IMember owner)
	{
		return new Damage(owner, AttackAttribute.magic, false, owner.Battle.ATK);
	}
	protected override void UpdatePosition(float progress, AttackObject.State state)
	{
		base.UpdatePosition(Mathf.Sqrt(progress), state);
	}
}
