/// <summary>
/// ミギーみたいに暇な思考
/// </summary>
/// <remarks>
/// 敵把握ルーチン
/// </remarks>
public class SearchBrain : Brain
{
    /// <summary>
    /// 受付状態
    /// </summary>
    protected override BattleCharaState[] AcceptableStates { get; } = {
        BattleCharaState.Search,
    };

    /// <summary>
    /// [OVERRIDE] 思考
    /// </summary>
    protected override bool ThinkImpl(IMember self, BrainJudge judge)
    {
        // Under charge the unit becomes Ready even with no enemy in sight.
        if (self.Team.OrderCmd != BattleCommand.charge && !self.Eye.IsOtherInSight())
            return false;
        judge.next = BattleCharaState.Ready;
        return true;
    }
}
