/*
 * Every 121 fixed-update frames after Setup, fires a zone effect twice the owner's body size, as
 * long as the weakly held owner still exists. The effect carries negative damage of 1% of the
 * owner's max HP, at least 1, so MaxHP 250 gives 2.
 */
using System;
using UnityEngine;

public class AutoHealZone : MonoBehaviour, IUpdateSync {
    WeakReference<IMember> owner;
    readonly int healTempo = 120;
    int healframe = -1;

    public bool UpdateEnabled {
        set => enabled = value;
        get => enabled;
    }
    public void Setup(IMember owner) {
        this.owner = new WeakReference<IMember>(owner);
        healframe = healTempo;
    }

    void FixedUpdate() {
        if (!this.owner.TryGetTarget(out IMember owner)) {
            return;
        }
        if (healframe > 0) {
            healframe--;
        } else {
            healframe = healTempo;
            var recov = Mathf.Max(1, owner.Health.MaxHP / 100);
            SingletonMonoBehaviour<EffectFactory>.Instance.FirePrayZone(owner, new Damage(owner, AttackAttribute.magic, false, -recov), owner.BodySize * 2);
        }
    }
}
