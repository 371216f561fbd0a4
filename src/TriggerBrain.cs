/*
 * Drives a special action aimed at one target. ThinkImpl waits out a randomised cooldown, keeps
 * the remembered target or picks the nearest valid one within twice the sight range, and walks
 * toward it until it is within twice BodySize. It then switches to Trigger and lets the subclass
 * fill in the action through UpdateStateImpl. ThinkAction does the same from player input using a
 * small area ahead of the member, without walking. The target is remembered as party colour plus
 * name and looked up again on each call.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 特殊技思考パターン
/// </summary>
public abstract class TriggerBrain : Brain, InputBrain.ITriggerBrain
{
    /// <summary>
    /// 前回のターゲットの記録です。
    /// </summary>
    (PartyColor, string)? prevTarget;

    /// <summary>
    /// 再起動間隔です（既定値）。
    /// </summary>
    protected abstract int DefaultCooltime { get; }

    /// <summary>
    /// ターゲットが生きているかどうかです。
    /// </summary>
    protected abstract bool? IsTargetAlive { get; }

    /// <summary>
    /// 受付状態
    /// </summary>
    protected override BattleCharaState[] AcceptableStates { get; } = {
        BattleCharaState.Search,
        BattleCharaState.Ready,
        BattleCharaState.Trigger,
    };

    /// <summary>
    /// キャラクターのみかどうかです。
    /// </summary>
    protected virtual bool IsCharaOnly => true;

    /// <summary>
    /// 空対象を許容するかどうかです。
    /// </summary>
    protected virtual bool IsEmptyAllows => false;

    /// <summary>
    /// 歩行距離です。
    /// </summary>
    protected virtual float? WalkRange => null;

    /// <summary>
    /// [OVERRIDE] 思考
    /// </summary>
    /// <param name="self">思考主</param>
    /// <param name="judge">切り替わる判定者</param>
    /// <returns>成功／失敗</returns>
    protected override bool ThinkImpl(IMember self, BrainJudge judge)
    {
        // 負数のままなら回数を取り直し
        if (cooltime < 0)
            cooltime = Util.Rand(0, DefaultCooltime / 2);

        // 基本的には待つ
        if (self.State != BattleCharaState.Trigger && cooltime > 0)
        {
            // The first call draws a wait between 0 and DefaultCooltime/2; a member already in
            // Trigger skips the wait.
            cooltime--;
            return false;
        }

        // 非攻撃状態なら次のチャンスを待つ
        if (!self.Weapon.IsAttackable || self.State == BattleCharaState.Attack)
            return false;
        Vector2 origin = self.Position;
        // The search radius is twice the sight range; IsActable compares squared distances, so
        // range*range is passed.
        float range = self.Physical.EyeRange * 2f;

        // 以前に触れた相手をターゲットとする
        IMember target = GetTarget();
        if (IsActable(target, origin, range * range) == null)
        {
            // A remembered target that no longer qualifies clears the memory, sets a long wait of
            // twice DefaultCooltime and sends the member to Search; a new nearest target is chosen
            // only when none was remembered.
            if (target != null)
            {
                // ターゲットがいなくなっていたら初期化する
                SetTarget(null);
                cooltime = DefaultCooltime * 2;
                return judge.SetNext(self, BattleCharaState.Search);
            }
            target = Nearest(self, origin, range, true);
            SetTarget(target);
        }
        if (target != null)
        {
            Vector2 delta = target.Position - origin;
            float sqrMag = delta.sqrMagnitude;
            // Reach is BodySize*2, compared squared: BodySize 3 gives 6, so a target farther than
            // 6 is walked toward.
            int nextRange = self.BodySize * 2;
            if (sqrMag > nextRange * nextRange)
            {
                // 届かない相手には近づく
                float? limited = this.WalkRange;
                if (limited != null)
                {
                    // 歩行距離制限
                    float lim = limited.GetValueOrDefault();
                    // A target beyond the walk limit is forgotten and cooltime is set to -1, so
                    // the next call draws a fresh short wait before searching again.
                    if (sqrMag > lim * lim)
                    {
                        // 届かないときはディレィなしで思考する
                        cooltime = -1;
                        prevTarget = null;
                        return false;
                    }
                }
                // While walking the method returns true, and the cooldown below is set only once
                // the target is in reach.
                judge.SetMoveDir(delta);
                return true;
            }
        }

        // ターゲットに届いてたら行動する
        cooltime =
            Mathf.CeilToInt(DefaultCooltime * (1f + Util.RandRatio()));
        // The wait is DefaultCooltime times (1 + RandRatio), rounded up: DefaultCooltime 60 with a
        // ratio of 0.5 gives 90 frames.
        return UpdateState(self, judge, target);
    }

    /// <summary>
    /// 思考ではなく、操作による起動時の処理です。
    /// </summary>
    /// <param name="self">対象キャラクター</param>
    /// <param name="judge">思考判定者</param>
    /// <returns>成功／失敗</returns>
    public bool ThinkAction(IMember self, BrainJudge judge)
    {
        // 開始キーの押下を確認する。
        if (!FluffyInput.IsPress(CButton.OK))
        {
            // Unless FluffyInput reports OK as pressed, the member returns to Search and nothing
            // fires.
            judge.SetNext(self, BattleCharaState.Search);
            return false;
        }

        // バディの頭上に発動する。
        int range = self.BodySize;
        // The origin sits half a BodySize ahead along the facing direction and the radius is one
        // BodySize, so manual use reaches only just in front; isAuto false tells TargetCharas this
        // is manual use.
        Vector2 origin = self.Position + self.Dir2.normalized * (float)range / 2f;

        // ターゲットを更新する
        IMember target = GetTarget();
        if (IsActable(target, origin, range * range) == null)
        {
            target = Nearest(self, origin, range, false);
            SetTarget(target);
        }

        return UpdateState(self, judge, target);
    }

    /// <summary>
    /// キャラクターの状態を更新します。
    /// </summary>
    /// <param name="self">思考主</param>
    /// <param name="judge">思考判定者</param>
    /// <param name="target">ターゲット</param>
    bool UpdateState(IMember self, BrainJudge judge, IMember target)
    {
        // A target that is not a BattleChara counts as none. In that case, unless IsEmptyAllows,
        // the result is true only when the member was neither Ready nor Search and SetNext to
        // Search succeeds.
        var targetChara = target as BattleChara;

        // 届いてたら行動する
        if (targetChara == null && !IsEmptyAllows)
            return (self.State != BattleCharaState.Ready && self.State != BattleCharaState.Search) &&
                judge.SetNext(self, BattleCharaState.Search);
        judge.SetNext(self, BattleCharaState.Trigger);
        // Clearing moveDir before UpdateStateImpl leaves it unset unless the subclass sets it.
        judge.moveDir = null;
        UpdateStateImpl(self, judge, targetChara);
        return true;
    }

    /// <summary>
    /// ターゲットを数え上げます。
    /// </summary>
    /// <param name="self">思考主</param>
    /// <param name="isAuto">自動思考かどうか</param>
    /// <returns>ターゲットのリスト</returns>
    protected abstract IEnumerable<IMember> TargetCharas(IMember self, bool isAuto);

    /// <summary>
    /// [OVERRIDE] 対象キャラクターの状態を更新します。
    /// </summary>
    /// <param name="self">思考主</param>
    /// <param name="judge">思考判定者</param>
    /// <param name="target">ターゲット</param>
    protected abstract void UpdateStateImpl(IMember self, BrainJudge judge, BattleChara target);

    /// <summary>
    /// [VIRTUAL] 有効な対象かどうかです。
    /// </summary>
    /// <param name="target">対象</param>
    /// <param name="origin">効果距離を測る原点</param>
    /// <param name="sqrRange">効果距離(2乗)</param>
    /// <returns>対象として成立するかどうか</returns>
    protected virtual float? IsActable(IMember target, Vector2 origin, float sqrRange)
    {
        // Targets with positive Z, or whose role has no body, are rejected; the alive filter
        // applies only when IsTargetAlive has a value.
        if (target == null || target.Z > 0f || !target.Role.HasBody())
            return null;
        if (IsCharaOnly)
        {
            if (!target.OrgData.Race.IsChara())
                return null;
        }
        if (IsTargetAlive is bool isTargetAlive)
        {
            if (target.State.IsAlive() != isTargetAlive)
                return null;
        }

        // 対象範囲いるか／対象以外が対象か
        float targetRange = (target.Position - origin).sqrMagnitude;
        if (targetRange > sqrRange)
            return null;
        // Returning the squared distance lets Nearest compare candidates directly.
        return targetRange;
    }

    /// <summary>
    /// 再起動までの待ちフレームです。
    /// </summary>
    int cooltime = -1;

    /// <summary>
    /// 最も近い対象を求めます。
    /// </summary>
    /// <param name="origin">効果距離を測る原点</param>
    /// <param name="range">効果距離</param>
    /// <param name="isAuto">自動思考かどうか</param>
    /// <returns>対象キャラクター／なし</returns>
    BattleChara Nearest(IMember self, Vector2 origin, float range, bool isAuto)
    {
        IMember nearest = null;
        float minDist = -1f;
        float sqrRange = range * range;
        foreach (IMember target in TargetCharas(self, isAuto))
        {
            if (target == self)
                continue;
            float? dist = IsActable(target, origin, sqrRange);
            if (dist == null)
                continue;
            // Only strictly greater distances are skipped, so on a tie the later candidate wins;
            // minDist -1 marks that no candidate has been accepted yet.
            if (minDist >= 0f && dist.Value > minDist)
                continue;
            minDist = dist.Value;
            nearest = target;
        }
        // If the nearest member is not a BattleChara this yields null, even when a farther
        // candidate was one.
        return nearest as BattleChara;
    }

    /// <summary>
    /// ターゲットを取ります。
    /// </summary>
    IMember GetTarget()
    {
        if (!prevTarget.HasValue)
            return null;
        var (party, name) = prevTarget.Value;
        // Find returns the first member in that party whose name matches, or null when none does.
        return BattleEngine.ctrl.Team(party).AllCharas.Find(m => m.OrgData.name == name);
    }

    /// <summary>
    /// 今のターゲットを格納します。
    /// </summary>
    /// <param name="target">ターゲット</param>
    void SetTarget(IMember target)
    {
        if (target == null)
        {
            prevTarget = null;
            return;
        }
        prevTarget = (target.Team.PartyColor, target.OrgData.name);
    }
}
