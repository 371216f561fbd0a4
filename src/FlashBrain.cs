/*
 * On the team's flash turn, when the weapon can attack, the member tries every flash-capable
 * command its race may join, in BattleCommandExt.All order. It attacks with the first one the team
 * accepts through TryFlashCommand. The command list for each race is built once and cached in a
 * static dictionary shared by all instances.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 閃光思考パターン
/// </summary>
public class FlashBrain : Brain
{
    /// <summary>
    /// 攻撃データ
    /// </summary>
    /// <param name="cmd">指令</param>
    public struct Data : BrainJudge.IData
    {
        public BattleCommand cmd;

        public Data(BattleCommand cmd)
        {
            this.cmd = cmd;
        }
    }

    static readonly Dictionary<CharaRace, List<BattleCommand>> dictCommands = new Dictionary<CharaRace, List<BattleCommand>>();

    /// <summary>
    /// 受付状態
    /// </summary>
    protected override BattleCharaState[] AcceptableStates { get; } = {
        BattleCharaState.Ready,
    };

    /// <summary>
    /// [OVERRIDE] 思考
    /// </summary>
    protected override bool ThinkImpl(IMember self, BrainJudge judge)
    {
        // 非攻撃状態か閃光ターンでなければ次のチャンスを待つ
        if (!self.Weapon.IsAttackable || !self.Team.IsFlashTurn(self))
            return false;

        // 与えられた技を試みる
        List<BattleCommand> candidates = GetCommands(self.OrgData.Race);
        if (candidates is null)
            return false;
        foreach (BattleCommand cmd in candidates)
        {
            if (!self.Team.TryFlashCommand(cmd, self))
                continue;

            // セットアップ
            judge.SetNext(self, BattleCharaState.Attack);
            judge.data = new Data(cmd);
            return true;
        }
        return false;
    }

    static List<BattleCommand> GetCommands(CharaRace race)
    {
        // 前に集計したかどうか
        if (dictCommands.TryGetValue(race, out List<BattleCommand> list))
            return list;

        // 集計する
        list = new List<BattleCommand>(
            Array.FindAll(BattleCommandExt.All, cmd => cmd.FlashLevel() != null && cmd.CanJoin(race)));
        // The cache is keyed only by race and never cleared, so each race's list is computed on
        // its first lookup and then reused, and an empty list is cached too.
        dictCommands.Add(race, list);
        return list;
    }
}
