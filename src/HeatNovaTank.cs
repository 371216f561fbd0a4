/*
 * Turns the owner into a charging overheat tank. Setup pins the owner with AddFix, registers this
 * component as a damage receiver, sizes the tank at a fifth of the owner's MaxHP and spawns the
 * charge circle. Incoming hits drain the tank instead of the owner, while FixedUpdate advances the
 * charge. Whichever ends first, the full charge or the empty tank, goes through OnEnd. OnEnd
 * removes the circle, disables the component, undoes the fix and registration, and starts either
 * FireNova or StopNova.
 */
using UnityEngine;

/// <summary>オーバーヒートのエフェクトパーツ</summary>
public class HeatNovaTank : MonoBehaviour, IDamageReceiver, IDamageShield, IUpdateSync
{
    System.WeakReference<BattleChara> owner;
    int maxHp, hp;
    HeatNovaCircle circle;
    // オーバーヒート設定
    float timeout, time;
    /// <summary>IDamageShield.ShieldLife 参照</summary>
    public float ShieldLife { get { return 1.0f * hp / maxHp; } }
    /// <summary>初期化の第2段階。他コンポーネントの初期化完了後に呼び出される</summary>
    public void Setup(BattleChara owner, float timeout)
    {
        owner.AddFix();
        owner.RegisterDamagerReceiver(this);
        this.owner = new System.WeakReference<BattleChara>(owner);
        // A MaxHP of 100 gives a 20 HP tank, and ShieldLife reports hp over this starting value.
        maxHp = hp = owner.Health.MaxHP / 5;
        this.timeout = timeout;
        time = 0;
        circle = AddressablePrefabLoader.Load<HeatNovaCircle>(null, transform);
        circle.transform.localPosition = new Vector3(0, owner.BodyHeight / 4, 0);
        circle.UpdateCircle(0);
    }
    /// <summary>ダメージをタンクで受ける</summary>
    public bool Receive(Damage damage, Vector2? direction)
    {
        if(!this.enabled || !owner.TryGetTarget(out var m)) return false;
        int realDamage = BattleMath.CalcDamage(damage, m);
        // Hits that compute to 0 are still absorbed, so the owner takes no damage from them.
        if(realDamage <= 0) return true;
        // The damage is randomly scaled up by a factor of 1 to 2, so 10 becomes a value between 10
        // and 20.
        realDamage = Mathf.RoundToInt(realDamage * (1 + Util.RandRatio()));
        hp -= realDamage;
        bool hasAnyHP = hp > 0;
        // The owner only shows the damage reaction while the tank holds. A hit that empties the
        // tank goes to OnEnd(false), which ends the charge without firing.
        if(hasAnyHP) m.ReactOnDamage(realDamage, hasAnyHP, damage.IsCritical);
        else OnEnd(false);
        return true;
    }
    /// <summary>フレーム更新</summary>
    void FixedUpdate()
    {
        if(!this.UpdateEnabled || circle == null) return;
        // MoveTowards never passes timeout, so the rate reaches exactly 1 and the time check below
        // then fires.
        time = Mathf.MoveTowards(time, timeout, Time.fixedDeltaTime);
        circle.UpdateCircle(time / timeout);
        if(time >= timeout) OnEnd(true);
    }
    /// <summary>時間切れで終了した場合、攻撃を発射する</summary>
    void OnEnd(bool fire)
    {
        // Setting circle to null also stops FixedUpdate, since it returns early when the circle is
        // gone.
        if(circle != null) {
            Destroy(circle.gameObject);
            circle = null;
        }
        // Once the component is disabled, Receive returns false, so later hits are no longer
        // absorbed.
        this.enabled = false;
        if(owner.TryGetTarget(out var m)) {
            m.ReleaseFix();
            m.UnregisterDamagerReceiver(this);
            if(fire) m.StartLockAction(m.FireNova(this), BattleCharaState.Locked);
            else m.StartLockAction(m.StopNova(this, maxHp), BattleCharaState.Locked);
        }
    }
    /// <summary>IUpdateSync.UpdateEnabled 参照</summary>
    public bool UpdateEnabled { get; set; } = true;
}
