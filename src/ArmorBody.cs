/*
 * Armor that absorbs hits for its owner character, with half the owner's max HP. Each hit is sized
 * by the owner's damage math and the owner reacts to it. Once armor HP reaches zero, the owner is
 * locked into a burst action. ShieldLife gives hp over maxHp.
 */
using System;
using UnityEngine;

public class ArmorBody : MonoBehaviour, IDamageReceiver, IDamageShield {
    WeakReference<BattleChara> owner;
    int maxHp, hp;

    public float ShieldLife => 1f * hp / maxHp;

    public void Setup(BattleChara owner) {
        owner.RegisterDamagerReceiver(this);
        this.owner = new WeakReference<BattleChara>(owner);
        maxHp = hp = owner.Health.MaxHP / 2;
    }

    public bool Receive(Damage damage, Vector2? direction) {
        if (!this.owner.TryGetTarget(out BattleChara owner)) {
            return false;
        }
        var power = BattleMath.CalcDamage(damage, owner);
        if (power == 0) { return false; } // 完全に消失
        hp -= power;
        var live = hp > 0;
        owner.ReactOnDamage(power, live, damage.IsCritical);
        if (!live) {
            owner.StartLockAction(owner.Burst(this), BattleCharaState.Locked);
        }
        return true;
    }
}
