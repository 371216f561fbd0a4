using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 特殊技思考パターン（パターン型）
/// </summary>
public abstract class HoldBrain : TriggerBrain
{
    /// <summary>
    /// オブジェクト保持機能
    /// </summary>
    ObjectHolder holder;

    /// <summary>
    /// 受付状態
    /// </summary>
    protected override BattleCharaState[] AcceptableStates { get; } = {
        BattleCharaState.Search,
        BattleCharaState.Ready,
        BattleCharaState.Attack,
    };

    /// <summary>
    /// 特殊技
    /// </summary>
    protected abstract SpecialAttack sp { get; }

    /// <summary>
    /// 再起動間隔です（既定値）。
    /// </summary>
    protected override int DefaultCooltime => 0;

    /// <summary>
    /// ターゲットが生きているかどうかです。
    /// </summary>
    protected override bool? IsTargetAlive => true;

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="owner">思考主</param>
    public void Setup(IMember owner)
    {
        // A new ObjectHolder is added on each call, so Setup should run once per owner. ThinkImpl
        // reads holder and needs Setup first.
        holder = owner.gameObject.AddComponent<ObjectHolder>();
        holder.Setup(owner);
    }

    /// <summary>
    /// [OVERRIDE] 思考
    /// </summary>
    /// <param name="self">思考主</param>
    /// <param name="judge">切り替わる判定者</param>
    /// <returns>成功／失敗</returns>
    protected override bool ThinkImpl(IMember self, BrainJudge judge)
    {
        // While the holder has anything, this returns true with no change to the judge, so
        // targeting stops.
        if (holder.HasAny)
            return true;
        return base.ThinkImpl(self, judge);
    }

    /// <summary>
    /// [OVERRIDE] ターゲットを数え上げます。
    /// </summary>
    /// <param name="self">思考主</param>
    /// <param name="isAuto">自動思考かどうか</param>
    /// <returns>ターゲットのリスト</returns>
    protected override IEnumerable<IMember> TargetCharas(IMember self, bool isAuto)
        => BattleEngine.ctrl.OtherTeam(self.Team.PartyColor).ActiveCharas;

    /// <summary>
    /// [OVERRIDE] 対象キャラクターの状態を更新します。
    /// </summary>
    /// <param name="self">思考主</param>
    /// <param name="judge">思考判定者</param>
    /// <param name="target">ターゲット</param>
    protected override void UpdateStateImpl(IMember self, BrainJudge judge, BattleChara target)
    {
        judge.next = BattleCharaState.Attack;
        // target may be null when empty targets are allowed in a derived class; the base class
        // passes its cast result as it is.
        judge.data = new SpecialAttackParam(sp, target);
        judge.SetMoveDir(Vector2.zero);
        judge.SetActionDir(target.Position - self.Position);
    }
}
