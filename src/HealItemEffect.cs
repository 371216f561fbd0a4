/*
 * Throwable heal effect whose Damage amount is minus one tenth of the owner's max HP, such as −25
 * for 250.
 */
using UnityEngine;

public struct HealItemEffect : IItemEffect
{
    public DropItemPattern Pattern => DropItemPattern.heal;

    public bool IsThrowable => true;

    public ItemID? Item => null;

    Damage? IItemEffect.Damage(IMember owner) =>
        new Damage(owner, AttackAttribute.phycis, false, -owner.Health.MaxHP / 10);
}
