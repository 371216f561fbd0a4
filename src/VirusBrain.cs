/*
 * Launches the Virus special attack at a random active enemy, with the offset to it clamped by a 6
 * to 9 TileRange. The member both aims and moves along that vector. It then waits five times the
 * weapon cooldown, counted down by Time.fixedDeltaTime on each call, before it can fire again.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ウイルス処理
/// </summary>
public class VirusBrain : Brain
{
    /// <summary>
    /// 攻撃範囲
    /// </summary>
    TileRange range = (TileRange)(6f, 9f);

    /// <summary>
    /// 待機時間
    /// </summary>
    float coolTime;

    /// <summary>
    /// 受付状態
    /// </summary>
    protected override BattleCharaState[] AcceptableStates { get; } = {
        BattleCharaState.Search,
        BattleCharaState.Ready,
        BattleCharaState.Attack,
    };

    /// <summary>
    /// [OVERRIDE] 思考
    /// </summary>
    protected override bool ThinkImpl(IMember self, BrainJudge judge)
    {
        if (coolTime > 0f)
        {
            coolTime -= Time.fixedDeltaTime;
            return false;
        }
        if (!self.Weapon.IsAttackable || self.State == BattleCharaState.Attack)
            return false;
        List<IMember> cands = BattleEngine.ctrl.OtherTeam(self.Team.PartyColor).ActiveCharas;
        if (cands.Count == 0)
            return false;
        IMember target = cands[Util.Rand(0, cands.Count)];
        Vector2 vec = range.Clamp(target.Position - self.Position);     // ターゲットの周囲
        judge.next = BattleCharaState.Attack;
        judge.data = new SpecialAttackParam(SpecialAttack.Virus, vec);
        judge.SetMoveDir(vec);
        // Example: a weapon CoolTime of 0.5 gives a wait of 2.5, which at a fixedDeltaTime of 0.02
        // lasts 125 calls.
        coolTime = self.Weapon.CoolTime * 5;
        return true;
    }
}
