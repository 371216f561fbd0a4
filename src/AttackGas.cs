/*
 * Linear magic gas that fades and swells as it spreads. Damage always carries the optional Effect;
 * the HP part is half ATK for chara races and null otherwise.
 */
using UnityEngine;

public class AttackGas : AttackLinearMagic
{
	public StatusEffects? Effect { private get; set; }

	protected override Damage Damage(IMember owner)
	{
		CharaData data = owner.OrgData;
		if (data.Race.IsChara())
		{
			return new Damage(owner, AttackAttribute.magic, false, owner.Battle.ATK / 2, null, Effect);
		}
		else
		{
			return new Damage(owner, AttackAttribute.magic, false, null, null, Effect);
		}
	}
	
	protected override void UpdatePosition(float progress, AttackObject.State state)
	{
        base.UpdatePosition(progress, state);
		// At progress 0.5, t is 0.25, which gives alpha 0.75 and a scale of 1.25.
		float t = progress * progress;
		Color color = body.color;
		color.a = 1 - t;
		body.color = color;
		body.transform.localScale = Vector3.one * (1 + t);
    }
}
