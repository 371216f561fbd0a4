/*
 * Fires attack commands as the member's HP falls through thresholds held in its Trigger, at most
 * one command per call. Trigger stores its thresholds in the order they were added and checks only
 * the entry at its cursor. When a command fires, silent commands go into a SpecialAttackParam and
 * the others into Data, and the state is set to Attack with movement stopped.
 */
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 0162

/// <summary>
/// 体力に合わせて行動を変える
/// </summary>
public class HealthBrain : Brain
{
    /// <summary>
    /// 各HPに対するコマンド索引
    /// </summary>
    public class Trigger
    {
        // 次の発動HP
        public int? NextLimit => cursor < triggers.Count ? triggers[cursor].hp : (int?)null;

        // 発動条件
        readonly List<(int hp, BattleCommand cmd)> triggers = new List<(int, BattleCommand)>();

        // 現在位置
        int cursor;

        /// <summary>
        /// 指令を加えます。
        /// </summary>
        /// <param name="limit">起動 HP のリミット</param>
        /// <param name="cmd">技</param>
        public void AddTrigger(int limit, BattleCommand cmd)
            => triggers.Add((limit, cmd));

        /// <summary>
        /// 発動を試みます。
        /// </summary>
        /// <param name="hp">一致かつ解放済みの HP</param>
        /// <returns>カーソル位置のコマンド／なし</returns>
        public BattleCommand? TryTrigger(int hp)
        {
            // 解放済みならカーソルを上げて戻す
            int? limit = NextLimit;
            // Example: with thresholds 80 then 50, nothing fires at HP 90; at HP 40 the first call
            // returns the 80 command and the next call returns the 50 command.
            if (limit == null || hp > limit.Value)
                return null;
            int i = cursor++;
            return triggers[i].cmd;
        }
    }

    /// <summary>
    /// 攻撃データ
    /// </summary>
    /// <param name="cmd">指令</param>
    public class Data : BrainJudge.IData
    {
        public readonly BattleCommand cmd;

        public Data(BattleCommand cmd)
        {
            this.cmd = cmd;
        }
    }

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
        // 非攻撃状態なら次のチャンスを待つ
        if (!self.Weapon.IsAttackable)
            return false;

        // 次の動作が解放済みなら実行
        if (self.HealthTrigger?.TryTrigger(self.Health.HP) is BattleCommand cmd)
        {
            if (cmd.IsSilent())
                judge.data = new SpecialAttackParam(cmd, true);
            else
                judge.data = new Data(cmd);
            judge.next = BattleCharaState.Attack;
            judge.SetMoveDir(Vector2.zero);
            return true;
        }
        return false;
    }
}
#pragma warning restore 0162
