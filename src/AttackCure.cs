/*
 * Healing linear magic: damage uses negated ATK, an extra flag is passed when the weapon type is
 * rodC, and the effect radius scale is 4.
 */
using UnityEngine;

public class AttackCure : AttackLinearMagic
{
    public void Setup(IMember owner, Vector2 target, TileRange range)
    {
        Setup(owner, target, range, owner.Weapon.Type == WeaponType.rodC);
    }

    protected override Damage Damage(IMember owner)
    {
        return new(owner, AttackAttribute.magic, false, -owner.Battle.ATK, null);
    }

	protected override float EffectRadiusScale => 4f;
}
