using UnityEngine;

/// <summary>
/// 逃走系思考の Brain クラスです。
/// </summary>
public class EscapeBrain : Brain
{
    /// <summary>
    /// 戦略的撤退ならここの HP を最大値に設定します。
    /// </summary>
    [SerializeField]
    int nextEscapeHP = 9999;

    /// <summary>
    /// 受付状態です。
    /// </summary>
    protected override BattleCharaState[] AcceptableStates { get; } = {
        BattleCharaState.Search,
        BattleCharaState.Ready,
        BattleCharaState.Escape,
    };

    // Brain の実装です。
    protected override bool ThinkImpl(IMember self, BrainJudge judge)
    {
        // 出陣中の一般兵のみ対象とする。
        if (!self.Role.IsRegular() || self.Role == MemberRole.master)
            return false;

        // 突撃なら逃がさない。
        if (self.Team.OrderCmd == BattleCommand.charge)
        {
            // Charge stops a retreat already running and blocks a new one.
            if (self.State == BattleCharaState.Escape)
            {
                judge.next = BattleCharaState.Search;
                return true;
            }
            return false;
        }

        // 逃走中なら帰還を考える
        if (self.State == BattleCharaState.Escape)
            return ThinkReturn(self, judge);
        return ThinkEscape(self, judge);
    }

    // 逃げ出す
    bool ThinkEscape(IMember self, BrainJudge judge)
    {
        // 死んだものには用はない
        if (self.Health.Level == HealthLevel.dead)
            return false;

        // ネクロフィードのキャラは逃げず！
        if (self.OrgData.Race.Family() == CharaFamily.necro)
            return false;

        // 逃げるか決する
        int hp = Mathf.Min(
            Mathf.CeilToInt(self.Health.MaxHP * self.Team.MotivRate),
            nextEscapeHP);
        if (self.Health.HP >= hp)
            return false;

        judge.next = BattleCharaState.Escape;
        return true;
    }

    // 帰還する
    bool ThinkReturn(IMember self, BrainJudge judge)
    {
        // 傷が残っている間は退く
        if (self.Health.HP < self.Health.MaxHP)
        {
            // ベクトルを集計する。
            (Vector2 vec, float w)?[] list = {
                // 自陣に向かう
                EvalLeaveVector(self),
                // 敵に気づけば分離
                EvalSeparationVector(self),
                // 回復・治療
                EvalHealVector(self),
            };
            Vector2 dirVec = Vector2.zero;
            foreach ((Vector2 vec, float w)? item in list)
            {
                if (item != null)
                    dirVec += item.Value.vec * item.Value.w;
            }

            // ベクトルを正規化し、ターゲット座標を決めてから、移動開始指令（移動先・速度）を出す
            if (!judge.SetMoveDir(dirVec))
                return false;

            // 少しでも生存していれば終わる
            if (self.Health.Level != HealthLevel.dead)
                return true;
        }

        // HPが戻ったら通常
        judge.next = BattleCharaState.Search;
        // Each return halves the next threshold, e.g. 80 HP and cap 9999 gives 40; once that falls
        // under a tenth of max HP the cap is 0, so the unit never escapes again.
        int killedBy = Mathf.Min(self.Health.HP, nextEscapeHP) / 2;
        nextEscapeHP = killedBy < self.Health.MaxHP / 10 ? 0 : killedBy;
        return true;
    }

    /// <summary>
    /// 敵陣から離れようとする
    /// </summary>
    (Vector2 vec, float w)? EvalLeaveVector(IMember self)
    {
        Vector2 vec = BattleEngine.ctrl.OtherTeam(self.Team.PartyColor).CenterPosition;
        Vector2 delta = self.Position - vec;
        // Weight is the inverse squared distance, so the pull away from the enemy centre fades
        // quickly; a zero offset gives an infinite weight.
        return (delta, 1f / delta.sqrMagnitude);
    }

    /// <summary>
    /// 近い敵からの分離
    /// </summary>
    (Vector2 vec, float w)? EvalSeparationVector(IMember self)
    {
        IMember near = self.Eye.NearestEnemy();
        if (near == null)
            return null;

        // 近づきすぎると急Uターンするようにしたい。
        Vector2 delta = self.Position - near.Position;
        // Floor makes enemies further than ten body sizes away weigh 0.
        float w = Mathf.Floor(10 * self.BodySize / delta.magnitude);

        return (delta, w);
    }

    /// <summary>
    /// 近くの回復者からの効果を受ける
    /// </summary>
    (Vector2 vec, float w)? EvalHealVector(IMember self)
    {
        // This always returns null, so it adds nothing.
        return null;
    }
}
