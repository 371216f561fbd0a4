/*
 * Applies one fixed skill on top of four child nodes at once and becomes the parent of each, so
 * their updates flow through it. Each recompute copies the child's parameter and adjusts only the
 * fields its skill affects. rapidFire and slowFire change both attack and cool time, so they act
 * through two chains.
 */
using System;
using UnityEngine;

[Serializable]
public class SkillNode : IHealthNode, IBattleNode, IWeaponNode, IPhysicalNode
{
    [SerializeField]
    private SkillID skill;
    private readonly IHealthNode healthNode;
    private readonly IBattleNode battleNode;
    private readonly IWeaponNode weaponNode;
    private readonly IPhysicalNode physicalNode;
    private IHealthNode.Parameter health;
    private IBattleNode.Parameter battle;
    private IWeaponNode.Parameter weapon;
    private IPhysicalNode.Parameter physical;

    /// <summary>
    /// none is reported to callers as null.
    /// </summary>
    public SkillID? ActiveSkill => skill != SkillID.none ? skill : null;

    public SkillNode(SkillID? skill, IHealthNode healthNode, IBattleNode battleNode, IWeaponNode weaponNode, IPhysicalNode physicalNode)
    {
        // A null skill is stored as the enum default.
        this.skill = skill ?? default;
        this.healthNode = healthNode;
        this.battleNode = battleNode;
        this.weaponNode = weaponNode;
        this.physicalNode = physicalNode;
        healthNode.HealthParent = this;
        battleNode.BattleParent = this;
        weaponNode.WeaponParent = this;
        physicalNode.PhysicalParent = this;
    }

    public IHealthNode.Parameter Health => health;
    public IHealthNode HealthParent { get; set; }
    void IHealthNode.UpdateHealthImpl()
    {
        health = healthNode.Health;
        switch (skill)
        {
            case SkillID.highMotiv:
                // The change is additive, so lowMotiv can push Motiv below the 0.1 that
                // DamageMotiv keeps.
                health.Motiv += 0.2f;
                break;
            case SkillID.lowMotiv:
                health.Motiv -= 0.2f;
                break;
        }
    }

    public IBattleNode.Parameter Battle => battle;
    public IBattleNode BattleParent { get; set; }
    void IBattleNode.UpdateBattleImpl()
    {
        battle = battleNode.Battle;

        switch (skill)
        {
            case SkillID.friendPower:
                // Integer division applies, so five party members add 2.
                battle.ATK += FluffySession.PartyMembers.Count / 2;
                break;
            case SkillID.rapidFire:
                // rapidFire trades 20% of attack for a 20% shorter cool time, with the result
                // floored, so ATK 7 becomes 5.
                battle.ATK = Mathf.FloorToInt(battle.ATK * 0.8f);
                break;
            case SkillID.slowFire:
                // slowFire gains 20% attack in exchange for a 50% longer cool time.
                battle.ATK = Mathf.FloorToInt(battle.ATK * 1.2f);
                break;
            case SkillID.strongBody:
                battle.DEF = Mathf.FloorToInt(battle.DEF * 1.4f);
                break;

        }
    }

    public IWeaponNode.Parameter Weapon => weapon;
    public IWeaponNode WeaponParent { get; set; }
    void IWeaponNode.UpdateWeaponImpl()
    {
        weapon = weaponNode.Weapon;
        switch (skill)
        {
            case SkillID.longRange:
                // longRange extends the range end by one and narrows the radius to 80%.
                ++weapon.Range.e;
                weapon.Radius.v *= 0.8f;
                break;
            case SkillID.shortRange:
                // The end is kept at least half a tile past the start: with s = 1 and e = 1.5, the
                // end stays at 1.5.
                weapon.Range.e = Mathf.Max(weapon.Range.s + 0.5f, weapon.Range.e - 0.5f);
                weapon.Radius.v *= 1.5f;
                break;
            case SkillID.rapidFire:
                weapon.CoolTime *= 0.8f;
                break;
            case SkillID.slowFire:
                weapon.CoolTime *= 1.5f;
                break;
        }
    }

    public IPhysicalNode.Parameter Physical => physical;
    public IPhysicalNode PhysicalParent { get; set; }
    void IPhysicalNode.UpdatePhysicalImpl()
    {
        physical = physicalNode.Physical;
        switch (skill)
        {
            case SkillID.heavyWeight:
                // heavyWeight and lightWeight use the same factor, one multiplying and the other
                // dividing.
                physical.Weight *= 1.5f;
                break;
            case SkillID.lightWeight:
                physical.Weight /= 1.5f;
                break;
        }
    }
}
