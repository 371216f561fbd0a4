/*
 * Physical hit at the owner's position with double ATK, the upper effect and a radius of BodySize.
 * The first update before the post phase spawns a single ring of splash effects.
 */
using UnityEngine;

public class AttackDive : AttackObject
{
	private readonly int splashCount = 6;
	private bool splashed;

    public void Setup(IMember owner)
	{
        Setup(owner.Team.PartyColor, Vector2.zero, new(owner, AttackAttribute.phycis, false, owner.Battle.ATK*2, null, StatusEffects.upper), owner.BodySize);
		SetPenetrate(true);
		transform.localPosition = owner.Position;
		// Cleared on each Setup so a reused object splashes again.
		splashed = false;
    }
	protected override void UpdatePosition(float progress, AttackObject.State state)
    {
        if (state >= AttackObject.State.post)
		{
			return;
		}
		if (splashed)
		{
			return;
		}
		
		Vector2 pos = transform.localPosition;
        float radius = AttackRadius * 0.75f;
        // The larger splash type is chosen when 0.75*AttackRadius is at least 24, that is, when
        // AttackRadius is 32 or more.
        var splashType = radius >= 24 ? 2 : 1;
		
		float s = 2f * Mathf.PI / splashCount;
        for (int i = 0; i < splashCount; ++i)
		{
			float rad = i * s;
			// Six points 60 degrees apart on an ellipse stretched 1.2 times horizontally.
			Vector2 p = pos + new Vector2(radius * Mathf.Cos(rad) * 1.2f, radius * Mathf.Sin(rad));
			EffectFactory.Instance.MakeSplash(p, splashType);
		}
        splashed = true;
    }
}
