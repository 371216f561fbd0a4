/// <summary>
/// Delegates to the flash, escape, search and crowd brains in that order, and the first one to
/// decide wins, only in the listed states.
/// </summary>
public class AutoBrain : MultiBrain
{
	void Start()
	{
		AddBrain<FlashBrain>();
		AddBrain<EscapeBrain>();
		AddBrain<SearchBrain>();
		AddBrain<CrowdBrain>();
	}

	protected override BattleCharaState[] AcceptableStates { get; } =
		{
			BattleCharaState.Search,
			BattleCharaState.Ready,
			BattleCharaState.Attack,
			BattleCharaState.Trigger,
			BattleCharaState.Escape,
			BattleCharaState.Down,
		};
}
