/*
 * Runs a commander that waits a random 300 to 600 frames and then, on the team's flash turn,
 * reserves a random unused command from the team deck. A later call fires that command once the
 * weapon can attack and no team command is running. coolTime and reserved carry this state between
 * calls, and consuming a reservation sets coolTime back to -1 so the next cycle draws a fresh
 * wait. When every deck command has been used, the object carrying this brain is deactivated.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 指揮官思考パターン
/// </summary>
public class CommanderBrain : Brain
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

    /// <summary>
    /// 最初の待ちフレームです（負の数で設定前を示す）。
    /// </summary>
    int coolTime = -1;

    /// <summary>
    /// 予約した行動があれば格納しておきます。
    /// </summary>
    BattleCommand? reserved;

    /// <summary>
    /// 選択候補を格納するバッファーです。
    /// </summary>
    readonly List<BattleCommand> candidates = new List<BattleCommand>();

    /// <summary>
    /// 受付状態
    /// </summary>
    protected override BattleCharaState[] AcceptableStates { get; } = {
        BattleCharaState.Search,
        BattleCharaState.Ready,
    };

    /// <summary>
    /// [OVERRIDE] 思考
    /// </summary>
    protected override bool ThinkImpl(IMember self, BrainJudge judge)
    {
        // 最初の待ち
        if (coolTime < 0)
            coolTime = Util.Rand(300, 600);

        // 待機
        if (coolTime > 0)
        {
            // Each call that reaches this point spends one frame of the wait and reports no
            // action.
            coolTime--;
            return false;
        }

        // 予約があれば実行
        if (reserved.HasValue)
        {
            // 非攻撃状態かチーム行動中は次のチャンスを待つ
            if (!self.Weapon.IsAttackable || self.Team.IsCommandRunning)
                return false;

            // 予約を取り出す
            BattleCommand cmd = reserved.Value;
            reserved = null;
            // The reservation is dropped before the cost and target checks, so a command the team
            // cannot afford or aim is discarded, not retried, and a new wait starts.
            coolTime = -1;
            if (cmd.Cost() > self.Team.Gauge || !self.Team.HasCommandTarget(cmd))
                return false;

            // セットアップ
            judge.SetNext(self, BattleCharaState.Attack);
            judge.data = new Data(cmd);
            return true;
        }

        // 閃光ターンなら未使用の技から予約する
        if (self.Team.IsFlashTurn(self))
        {
            candidates.Clear();
            foreach (BattleCommandInfo info in self.Team.CmdDeck.Commands)
            {
                if (!info.used)
                    candidates.Add(info.cmd);
            }
            // An empty list means every deck command is marked used, so the GameObject holding
            // this brain is deactivated.
            if (candidates.Count == 0)
            {
                // 技は打ち止め
                gameObject.SetActive(false);
                return false;
            }
            reserved = Util.RandItem<BattleCommand>(candidates);
        }
        return false;
    }
}
