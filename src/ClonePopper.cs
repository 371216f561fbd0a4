/*
 * Lets a BattleChara split when it is damaged. Setup keeps a weak reference to the owner,
 * registers this component as one of its damage receivers and picks the clone race, which is
 * slimeS for slimeL and the owner's own race otherwise. On a qualifying hit, Receive rolls a
 * chance based on remaining health, spawns a lower-level clone, adds it to the owner's team and
 * pushes it away. OnDestroy removes the registration if the owner still exists.
 */
using UnityEngine;

/// <summary>ダメージを受けると分裂する</summary>
public class ClonePopper : MonoBehaviour, IDamageReceiver
{
    System.WeakReference<BattleChara> owner;
    CharaRace cloneRace;
    public void Setup(BattleChara owner)
    {
        this.owner = new System.WeakReference<BattleChara>(owner);
        owner.RegisterDamagerReceiver(this);
        var race = owner.OrgData.Race;
        if(owner.OrgData.Race == CharaRace.slimeL) cloneRace = CharaRace.slimeS;
        else cloneRace = race;
    }
    void OnDestroy()
    {
        if(owner != null && owner.TryGetTarget(out var m)) {
            m.UnregisterDamagerReceiver(this);
        }
    }
    /// <summary>分裂処理</summary>
    public bool Receive(Damage damage, Vector2? direction)
    {
        // A hit triggers nothing unless it carries more than 1 HP of damage, the owner still
        // exists and its health level is fine.
        if(damage.Hp == null || damage.Hp.Value <= 1 || !owner.TryGetTarget(out var m) || m.Health.Level != HealthLevel.fine) return false;
        // The split chance scales with remaining health: at full HP the check value is 0.2, and at
        // half HP it is 0.1. The split goes ahead only when the random ratio does not exceed this
        // value.
        float check = (float) m.Health.HP / m.Health.MaxHP / 5;
        if(check < Util.RandRatio()) return false;
        BattleEngine.env.FireHitEffect(true, damage.IsCritical);
        // The clone's level is drawn between half and all of the owner's level: level 10 gives
        // Util.Rand(5, 10).
        int baseLv = m.OrgData.level / 2, defLv = m.OrgData.level;
        int lv = Util.Rand(baseLv, defLv);
        var cloned = SingletonMonoBehaviour<CharaLoader>.Instance.Create(cloneRace, lv, null, null, ItemID.none, "クローン");
        BattleEngine.ctrl.OnTeamCharaChanged(cloned, TeamStatusNotice.joinSummon, m.Team);
        float dir = Util.RandRatio() * Mathf.PI * 2;
        // Without a direction, the clone heads anywhere on the full circle. With a direction, the
        // random angle is halved and shifted, giving a half-circle centred on the reverse of the
        // direction vector.
        if(direction != null) dir = dir / 2 - Mathf.PI / 2 + Mathf.Atan2(-direction.Value.y, -direction.Value.x);
        cloned.Position = m.Position;
        cloned.Dir2 = new Vector2(Mathf.Cos(dir), Mathf.Sin(dir));
        // 後隙ロック
        int speed = 2 * m.BodySize + cloned.BodySize;
        cloned.StartLockAction(cloned.Cloned(cloned.Dir2 * speed), BattleCharaState.Locked);
        return true;
    }
}
