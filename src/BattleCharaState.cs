/// <summary>
/// Classifies battle character states: which ones lock the character, allow movement or count as
/// alive, and which state changes are allowed. Each answer comes from a switch on the enum, so a
/// newly added state falls into each switch's default arm.
/// </summary>
public static class BattleCharaStateExt {
    public static bool IsLockState(this BattleCharaState state) => state switch
    {
        BattleCharaState.Attack => true,
        BattleCharaState.Bound => true,
        BattleCharaState.Down => true,
        BattleCharaState.Comeback => true,
        BattleCharaState.Union => true,
        BattleCharaState.Locked => true,
        BattleCharaState.OutOfBattle => true,
        _ => false,
    };

    /// <summary>
    /// Attack, Union and Locked count as locked yet still movable here; only Bound, Down, Comeback
    /// and OutOfBattle stop movement.
    /// </summary>
    public static bool IsMovable(this BattleCharaState state) => state switch
    {
        BattleCharaState.Bound => false,
        BattleCharaState.Down => false,
        BattleCharaState.Comeback => false,
        BattleCharaState.OutOfBattle => false,
        _ => true,
    };

    public static bool IsAlive(this BattleCharaState state) => state switch
    {
        BattleCharaState.Down => false,
        BattleCharaState.OutOfBattle => false,
        _ => true,
    };

    /// <summary>
    /// Down may only go to Comeback or OutOfBattle, OutOfBattle can never leave, and every other
    /// state may move to any state, itself included.
    /// </summary>
    public static bool CanTransition(this BattleCharaState state, BattleCharaState to) => state switch
    {
        BattleCharaState.Down => to is BattleCharaState.Comeback or BattleCharaState.OutOfBattle,
        BattleCharaState.OutOfBattle => false,
        _ => true,
    };
}
