/*
 * Gates thinking by character state, with a null list allowing all states, and clears the judge
 * before each attempt so an earlier brain's partial choice does not leak.
 */
using System;
using UnityEngine;

public abstract class Brain : MonoBehaviour
{
	public bool Think(IMember self, BrainJudge judge)
	{
		if (AcceptableStates != null && Array.IndexOf(AcceptableStates, self.State) < 0)
		{
			return false;
		}
		judge.Clear();
		return ThinkImpl(self, judge);
	}

	protected abstract BattleCharaState[] AcceptableStates { get; }
	protected abstract bool ThinkImpl(IMember self, BrainJudge judge);
}
