/*
 * Uses the same parent-chain pattern for weapon stats. WeaponNode stores only the weapon type
 * taken from the race, and its recompute fills range, radius, cool time and attackability from
 * that type. Until the first UpdateWeapon call, only Type is set.
 */
using System;
using UnityEngine;

public interface IWeaponNode
{
    [Serializable]
    public struct Parameter
    {
        public WeaponType Type;
        public TileRange Range;
        public TileFloat Radius;
        public float Degree;
        public bool IsAttackable;
        public float CoolTime;
    }

    Parameter Weapon { get; }
    IWeaponNode WeaponParent { get; set; }

    void UpdateWeaponImpl();

    public void UpdateWeapon()
    {
        UpdateWeaponImpl();
        WeaponParent?.UpdateWeapon();
    }
}

public class WeaponNode : IWeaponNode
{
    private IWeaponNode.Parameter weapon;
    private readonly CharaRace race;

    public IWeaponNode.Parameter Weapon => weapon;
    public IWeaponNode WeaponParent { get; set; }

    public WeaponNode(CharaRace race)
    {
        this.race = race;
        weapon = new IWeaponNode.Parameter()
        {
            Type = race.Weapon(),
        };
    }

    void IWeaponNode.UpdateWeaponImpl()
    {
        weapon.Range = weapon.Type.Range();
        // The range start is raised by 0.5 and the end by 1 relative to the type's own values.
        weapon.Range.s += 0.5f;
        weapon.Range.e++;
        weapon.Radius = weapon.Type.Radius();
        // Cool time is the type's base value scaled by the race's tempo.
        weapon.CoolTime = weapon.Type.CoolTime() * race.WeaponTempo();
        weapon.IsAttackable = weapon.Type != WeaponType.none;
        WeaponParent?.UpdateWeapon();
    }
}
