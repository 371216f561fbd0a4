/*
 * Penetrating thrown attack with physical ATK damage and a throw magnitude of at least 300 unless
 * one is given, spinning as it flies.
 */
using UnityEngine;

public class AttackMegahawk : AttackThrowObject
{
    public override void Setup(IMember owner, Vector2 target, TileRange range, float? throwMagnitude = null, bool isBig = false)
	{
		base.Setup(owner, target, range, throwMagnitude ?? Mathf.Max(300, target.magnitude), isBig);
		SetPenetrate(true);

        // Replaces the damage chosen by the base Setup.
        AttackDamage = new Damage(owner, AttackAttribute.phycis, true, owner.Battle.ATK);
	}

	protected override void UpdatePosition(float progress, AttackObject.State state)
	{
		base.UpdatePosition(progress, state);
		// -1800 degrees over progress 0 to 1 is five full turns, reversed when the sprite is
		// flipped.
		float radZ = -1800 * progress;
        if (body.flipX)
        {
            radZ *= -1;
        }
        body.transform.localRotation = Quaternion.Euler(0, 0, radZ);
	}
}
