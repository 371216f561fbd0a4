/*
 * Turns player input into decisions. Movement comes from input, and the action direction falls
 * back to the last input, then to facing. An automatic attack starts when a foe lies in weapon
 * range; otherwise a trigger brain acts.
 */
using UnityEngine;

public class InputBrain : MultiBrain
{
	public interface ITriggerBrain
	{
		bool ThinkAction(IMember self, BrainJudge judge);
	}

	Vector2? prevInput;
	Brain searchBrain;
	ITriggerBrain triggerBrain;

	void Start()
	{
		triggerBrain = GetComponentInChildren<ITriggerBrain>();
	}

	/// <summary>
	/// Only AddSpecialBrain calls this hook, so a special trigger brain replaces the one found
	/// among the children.
	/// </summary>
	protected override void OnAddBrain(Brain brain)
	{
		if (brain is ITriggerBrain trigger)
		{
			triggerBrain = trigger;
		}
	}

	protected override bool ThinkImpl(IMember self, BrainJudge judge)
	{
		Input(self, judge);
		return true;
	}

	protected void Input(IMember self, BrainJudge judge)
	{
		Vector2? move = FluffyInput.GetMove();
		judge.moveDir = move;
		if (move.HasValue)
		{
			prevInput = move.Value;
		}
		Vector2 actionDir = move ?? prevInput ?? self.Dir2;
		judge.actionDir = actionDir;
		if ((self.State == BattleCharaState.Search || self.State == BattleCharaState.Ready) && self.Weapon.IsAttackable)
		{
			var (member, dir) = self.Eye.NearestInRange(self.Weapon.Range, (actionDir, self.Weapon.Degree));
			// Attacking returns before the trigger brain runs, so the two never act on the same
			// think.
			if (member != null && dir == 0)
			{
				judge.next = BattleCharaState.Attack;
				return;
			}
		}
		if (self.State != BattleCharaState.Attack && triggerBrain != null)
		{
			triggerBrain.ThinkAction(self, judge);
		}
	}

	protected override BattleCharaState[] AcceptableStates { get; } =
		{
			BattleCharaState.Search,
			BattleCharaState.Ready,
			BattleCharaState.Attack,
			BattleCharaState.Trigger,
		};
}
