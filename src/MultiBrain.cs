/*
 * Keeps an ordered list of child brains and lets the first active one that decides win each think.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class MultiBrain : Brain
{
	private readonly List<Brain> subBrains = new List<Brain>();

	protected T AddBrain<T>(bool active = true, int index = -1) where T : Brain
	{
		// Removing first replaces any existing brain of T or a subtype of it.
		RemoveBrain<T>();
		GameObject gameObject = new GameObject(typeof(T).Name);
		gameObject.SetActive(active);
		T val = gameObject.AddComponent<T>();
		AddBrain(val, index);
		return val;
	}

	private void AddBrain(Brain brain, int index = -1)
	{
		brain.transform.SetParent(base.gameObject.transform, worldPositionStays: false);
		if (index < 0)
		{
			subBrains.Add(brain);
		}
		else
		{
			brain.transform.SetSiblingIndex(index);
			// index must not exceed the list count, or Insert throws.
			subBrains.Insert(index, brain);
		}
	}

	public T AddSpecialBrain<T>() where T : Brain
	{
		// Inserting at 0 gives special brains the first say.
		T val = AddBrain<T>(active: true, 0);
		OnAddBrain(val);
		return val;
	}

	protected virtual void OnAddBrain(Brain brain)
	{
	}

	public void RemoveBrain<T>() where T : Brain
	{
		// FindAll returns a copy, so removing inside the loop is allowed.
		foreach (Brain item in subBrains.FindAll((Brain b) => b is T))
		{
			subBrains.Remove(item);
			UnityEngine.Object.Destroy(item.gameObject);
		}
	}

	protected override bool ThinkImpl(IMember self, BrainJudge judge)
	{
		foreach (Brain subBrain in subBrains)
		{
			if (subBrain.gameObject.activeInHierarchy && subBrain.Think(self, judge))
			{
				return true;
			}
		}
		return false;
	}
}
