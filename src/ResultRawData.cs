/*
 * Stores the raw battle outcome lists that ResultWindow turns into result entries. newPartyPower
 * is the party total after the battle.
 */
using System.Collections.Generic;
public class ResultRawData
{
	public int newPartyPower;

	/// <summary>
	/// Each pair holds a character's state before and after growth.
	/// </summary>
	public List<(CharaData cur, CharaData after)> grows = new List<(CharaData, CharaData)>();

	public Formation? formation;

	public List<(CharaData data, MemberRole role)> deads = new List<(CharaData, MemberRole)>();

	public List<CharaData> newer = new List<CharaData>();

	public List<CharaData> joins = new List<CharaData>();

	public List<ItemID> items = new List<ItemID>();

	public List<BattleCommand> flashed = new List<BattleCommand>();
}
