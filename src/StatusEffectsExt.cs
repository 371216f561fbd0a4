/*
 * Gives each status effect its battle rules as extension methods: duration, rate, stackable buff
 * steps, flags, and two priority orders. Guard skills are found through a static dictionary built
 * from every skill's GuardStatusList. It is built on the first GuardSkills call, or by
 * SetupGuardSkills, which replaces it.
 */
using System;
using System.Collections.Generic;

public static class StatusEffectsExt
{
	private static Dictionary<StatusEffects, System.Collections.Generic.List<SkillID>> guardSkillDict;

	/// <summary>
	/// Because IsRemovable always returns true, only the five listed effects get a duration; every
	/// other effect gets null.
	/// </summary>
	public static float? EffectSec(this StatusEffects effect)
	{
		if (!effect.IsRemovable())
		{
			return null;
		}
		return effect switch
		{
			StatusEffects.confuse => 10f, 
			StatusEffects.poison => 30f, 
			StatusEffects.sleep => 15f, 
			StatusEffects.bigger => 60f, 
			StatusEffects.virus => 30f, 
			_ => null, 
		};
	}

	public static bool IsRemovable(this StatusEffects effect)
	{
		return true;
	}

	/// <summary>
	/// Each entry pairs buff keys with a step of +1 or -1, and curse lowers all four keys by one
	/// step. A new array is built on each call.
	/// </summary>
	public static (BuffKey[] keys, int point)? StackableBuff(this StatusEffects effect)
	{
		switch (effect)
		{
		case StatusEffects.atkUp:
			return (new BuffKey[1] { BuffKey.atk }, 1);
		case StatusEffects.atkDown:
			return (new BuffKey[1] { BuffKey.atk }, -1);
		case StatusEffects.defUp:
			return (new BuffKey[1] { BuffKey.def }, 1);
		case StatusEffects.defDown:
			return (new BuffKey[1] { BuffKey.def }, -1);
		case StatusEffects.menUp:
			return (new BuffKey[1] { BuffKey.men }, 1);
		case StatusEffects.menDown:
			return (new BuffKey[1] { BuffKey.men }, -1);
		case StatusEffects.motivUp:
			return (new BuffKey[1] { BuffKey.motiv }, 1);
		case StatusEffects.motivDown:
			return (new BuffKey[1] { BuffKey.motiv }, -1);
		case StatusEffects.curse:
			return (new BuffKey[4]
			{
				BuffKey.atk,
				BuffKey.def,
				BuffKey.men,
				BuffKey.motiv
			}, -1);
		default:
			return null;
		}
	}

	/// <summary>
	/// Only the six listed effects count as not silent.
	/// </summary>
	public static bool IsSilent(this StatusEffects effect)
	{
		if (effect == StatusEffects.HyperArmor || effect == StatusEffects.captured || effect == StatusEffects.upper || effect == StatusEffects.defBreak || effect == StatusEffects.curse || effect == StatusEffects.virus)
		{
			return false;
		}
		return true;
	}

	public static bool IsBuff(this StatusEffects effect)
	{
		switch (effect)
		{
		case StatusEffects.Invincible:
		case StatusEffects.HyperArmor:
		case StatusEffects.motivUp:
		case StatusEffects.atkUp:
		case StatusEffects.defUp:
		case StatusEffects.menUp:
		case StatusEffects.bigger:
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// Seven effects have a rate and all others return null.
	/// </summary>
	public static float? Rate(this StatusEffects effect)
	{
		return effect switch
		{
			StatusEffects.confuse => 0.2f, 
			StatusEffects.sleep => 0.9f, 
			StatusEffects.poison => 0.6f, 
			StatusEffects.stone => 0.1f, 
			StatusEffects.virus => 0.5f, 
			StatusEffects.defBreak => 0.75f, 
			StatusEffects.berserk => 0.2f, 
			_ => null, 
		};
	}

	public static bool IsFreeze(this StatusEffects effect)
	{
		switch (effect)
		{
		case StatusEffects.death:
		case StatusEffects.stone:
		case StatusEffects.sleep:
		case StatusEffects.captured:
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// An effect with a duration is never down: sleep has 15 s, so it returns false. Death and
	/// stone have none, so they return true.
	/// </summary>
	public static bool IsDown(this StatusEffects effect)
	{
		if (effect.EffectSec().HasValue)
		{
			return false;
		}
		if (effect == StatusEffects.death || effect == StatusEffects.stone)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Every SkillID value is scanned, and skills with a null list add nothing. An effect listed
	/// twice by one skill gets that skill twice.
	/// </summary>
	public static void SetupGuardSkills()
	{
		guardSkillDict = new Dictionary<StatusEffects, System.Collections.Generic.List<SkillID>>();
		SkillID[] array = (SkillID[])Enum.GetValues(typeof(SkillID));
		foreach (SkillID skillID in array)
		{
			StatusEffects[] array2 = skillID.GuardStatusList();
			if (array2 == null)
			{
				continue;
			}
			StatusEffects[] array3 = array2;
			foreach (StatusEffects key in array3)
			{
				if (guardSkillDict.TryGetValue(key, out var value))
				{
					value.Add(skillID);
				}
				else
				{
					guardSkillDict.Add(key, new System.Collections.Generic.List<SkillID> { skillID });
				}
			}
		}
	}

	public static System.Collections.Generic.List<SkillID> GuardSkills(this StatusEffects effect)
	{
		if (guardSkillDict == null)
		{
			SetupGuardSkills();
		}
		// An effect with no guarding skill gives null rather than an empty list, and a found list
		// is the dictionary's own instance.
		if (!guardSkillDict.TryGetValue(effect, out var value) || value.Count == 0)
		{
			return null;
		}
		return value;
	}

	/// <summary>
	/// Effects not listed have no rank and return null.
	/// </summary>
	public static int? Priority(this StatusEffects effect)
	{
		switch (effect)
		{
		case StatusEffects.death:
		case StatusEffects.Invincible:
			return 9999;
		case StatusEffects.poison:
			return 11;
		case StatusEffects.berserk:
			return 18;
		case StatusEffects.confuse:
			return 20;
		case StatusEffects.sleep:
			return 30;
		case StatusEffects.virus:
			return 100;
		case StatusEffects.stone:
			return 1000;
		default:
			return null;
		}
	}

	/// <summary>
	/// Some effects get fixed display ranks and the rest fall back to Priority: poison gives 11.
	/// Death and Invincible return null here although Priority gives them 9999.
	/// </summary>
	public static int? DisplayPriority(this StatusEffects effect)
	{
		switch (effect)
		{
		case StatusEffects.death:
		case StatusEffects.Invincible:
			return null;
		case StatusEffects.captured:
		case StatusEffects.upper:
		case StatusEffects.curse:
			return 2000;
		case StatusEffects.bigger:
			return 500;
		case StatusEffects.defBreak:
			return 100;
		case StatusEffects.gas:
			return 2;
		case StatusEffects.rain:
		case StatusEffects.snow:
			return 1;
		case StatusEffects.water:
			return 0;
		default:
			return effect.Priority();
		}
	}
}
