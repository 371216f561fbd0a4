/// <summary>
/// Holds one entry of the result list: a result type, the one payload set by its factory, and a
/// power change. Character entries also keep the character's state, plus the previous state for
/// growth. Power is the amount the entry adds to the party total, which ResultWindow sums.
/// </summary>
public class ResultDiffData
{
	public ResultType type;

	public CharaData? data;

	public CharaData? before;

	public int power;

	public ItemID? item;

	public Formation? formation;

	public BattleCommand? command;

	public static ResultDiffData Grow(CharaData before, CharaData after)
	{
		// A character going from 100 to 130 power contributes +30.
		return new ResultDiffData
		{
			type = ResultType.grow,
			data = after,
			before = before,
			power = BattleMath.CalcPower(in after) - BattleMath.CalcPower(in before)
		};
	}

	public static ResultDiffData Dead(CharaData data, MemberRole role)
	{
		// Only a teamed member's death lowers party power; any other death counts as 0.
		return new ResultDiffData
		{
			type = ResultType.dead,
			data = data,
			power = (role.IsTeamed() ? (-BattleMath.CalcPower(in data)) : 0)
		};
	}

	public static ResultDiffData Join(CharaData data, bool teamChanged)
	{
		// teamChanged picks join over newer. Both add the character's full power.
		return new ResultDiffData
		{
			type = (teamChanged ? ResultType.join : ResultType.newer),
			data = data,
			power = BattleMath.CalcPower(in data)
		};
	}

	public static ResultDiffData Get(ItemID item)
	{
		return new ResultDiffData
		{
			type = ResultType.item,
			item = item,
			power = 0
		};
	}

	public static ResultDiffData Learn(Formation formation)
	{
		return new ResultDiffData
		{
			type = ResultType.formation,
			formation = formation,
			power = 0
		};
	}

	public static ResultDiffData Flashed(BattleCommand command)
	{
		return new ResultDiffData
		{
			type = ResultType.command,
			command = command,
			power = 0
		};
	}
}

internal static class ResultDiffDataExt
{
	public static PartyColor GetPartyColor(this ResultType type)
	{
		// Only join maps to the enemy palette.
		if (type != ResultType.join)
		{
			return PartyColor.player;
		}
		return PartyColor.enemy;
	}
}
