/*
 * Holds a party's saved state (members, known formations, commands, offcmds and item stock) in one
 * serializable struct whose methods edit those lists in place. Each member's formIdx is its seat
 * in the battle team, with -1 meaning unseated. FindEmptySeat hands out seats, and ShiftFormation
 * closes the gap when a seated member leaves. Init and deserialization both run RecoverIfNeeded so
 * the lists are non-null before other methods use them. GetBattleTeam turns the seated members,
 * the first formation and the command lists into a TeamData.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
using BattleFormation = Formation;

[System.Serializable]
public struct PartyData : IDataNewable
{
	public List<CharaData> members;
	/// <summary>
	/// Id for the next added member. Only AddMember advances it, so removed members' ids are not
	/// handed out again until Init resets it to 0.
	/// </summary>
	public int nextId;

	public List<FormationData> formations;
	public List<CommandData> commands;
	/// <summary>
	/// Each entry is stored as its enum name. ToggleCommand edits this list, and GetBattleTeam
	/// copies it into the team.
	/// </summary>
	[JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
	public List<BattleCommand> offcmds;
	public List<ItemData> items;

	/// <summary>
	/// Members set aside by Lock. It is null when no lock is active, which Unlock relies on.
	/// </summary>
	public List<CharaData> lockM;

	public TeamData GetBattleTeam()
	{
		// Seated members sorted by seat, so formIdx values 2, 0, 1 come out as 0, 1, 2. The
		// formation used is whichever is first in the list, which SelectFormation controls.
		var members = this.members.FindAll(m => m.formIdx >= 0);
		members.Sort((m1, m2) => m1.formIdx - m2.formIdx);

		return new TeamData
		{
			members = members,
			formation = formations.FirstOrDefault().id,
			commands = new List<CommandData>(commands),
			offcmds = new List<BattleCommand>(offcmds),
			hasMaster = true
		};
	}

	public void Init(CharaData chara)
	{
		// Clearing these makes RecoverIfNeeded create fresh empty lists. offcmds is not cleared
		// here.
		members = null;
		formations = null;
		commands = null;
		items = null;
		RecoverIfNeeded();

		nextId = 0;

		// On the empty list this gets id 0 and, through TeamIn, the first free seat.
		AddMember(chara);

		// boardB is added first, so it is the formation GetBattleTeam uses until SelectFormation
		// moves another to the front.
		AddFormation(BattleFormation.boardB);
		AddFormation(BattleFormation.boardF);

		AddCommands(BattleCommand.free);
		AddCommands(BattleCommand.formation);
		AddCommands(BattleCommand.charge);
		AddCommands(BattleCommand.escape);
	}

	[OnDeserialized]
	internal void OnDeserializedMethod(StreamingContext context)
	{
		// A saved object missing a list field would leave it null. This restores empty lists,
		// except lockM, so later calls need no null checks.
		RecoverIfNeeded();
	}

	public void RecoverIfNeeded()
	{
		if (members == null) members = new List<CharaData>();
		if (formations == null) formations = new List<FormationData>();
		if (commands == null) commands = new List<CommandData>();
		if (offcmds == null) offcmds = new List<BattleCommand>();
		if (items == null) items = new List<ItemData>();
	}

	// member
	void AddMember(CharaData chara)
	{
		chara.id = nextId;
		chara.formIdx = -1;
		// The member is added before TeamIn because SetTeam finds it by id in the list. nextId
		// advances only after TeamIn, which reads it.
		members.Add(chara);
		TeamIn(nextId);
		nextId++;
		SystemSaveData.SetCharaKnown(in chara);
	}

	/// <summary>
	/// Returns the removed entry, or null if no member has that id. Its seat is closed up and its
	/// item goes back to stock before the entry is removed.
	/// </summary>
	public readonly CharaData? RemoveMember(int charaId)
	{
		var mIdx = members.FindIndex(d => d.id == charaId);
		if (mIdx < 0) return null;

		var chara = members[mIdx];
		
		var unique = chara.unique;
		if (unique != 0)
			FluffySession.SetUniqueState(unique, UniqueState.left);

		ShiftFormation(chara.formIdx);
		PushItem(chara.item);
		members.RemoveAt(mIdx);
		return chara;
	}

	/// <summary>
	/// Seats the member in the lowest free seat, ignoring its own current seat. Returns that seat,
	/// or null with nothing changed when all MaxTeam seats are taken.
	/// </summary>
	public readonly int? TeamIn(int charaId)
	{
		int? formIdx = members.FindEmptySeat(charaId);
		if (formIdx != null)
			SetTeam(formIdx.Value, charaId);
		return formIdx;
	}
	public readonly void TeamOut(int charaId)
	{
		var mIdx = members.FindIndex(d => d.id == charaId);
		if (mIdx < 0) return;

		// Read before formIdx is cleared. The leaving member holds the pivot seat itself, so the
		// shift leaves it alone.
		ShiftFormation(members[mIdx].formIdx);

		var chara = members[mIdx];
		chara.formIdx = -1;
		members[mIdx] = chara;
	}

	/// <summary>
	/// Only the upper bound is checked, and the seat is written without moving any member already
	/// in it.
	/// </summary>
	public readonly void SetTeam(int formIdx, int charaId)
	{
		if (formIdx >= FluffyApp.MaxTeam)
		{
			Debug.LogError($"over team max {formIdx}");
			return;
		}

		var mIdx = members.FindIndex(d => d.id == charaId);
		if (mIdx < 0) return;

		var chara = members[mIdx];
		chara.formIdx = formIdx;
		members[mIdx] = chara;
	}
	readonly void ShiftFormation(int pivot)
	{
		// Seat 0 and unseated (-1) never trigger a shift. For example, seats 0,1,2,3 with pivot 1
		// leave 2 and 3 as 1 and 2. The loop starts at index 1, so members[0] is never adjusted.
		if (pivot < 1) return;

		for (var i = 1; i < members.Count; i++)
		{
			var member = members[i];
			if (member.formIdx > pivot)
			{
				member.formIdx--;
				members[i] = member;
			}
		}
	}

	public void UpdateMemberData(CharaData chara)
	{
		// A negative or unknown id is treated as a new member: it is flagged IsNewer and given a
		// fresh id and seat. Otherwise the whole entry is replaced.
		var mIdx = (chara.id >= 0) ? members.FindIndex(d => d.id == chara.id) : -1;

		// no member
		if (mIdx < 0)
		{
			chara.IsNewer = true;
			AddMember(chara);
			return;
		}

		members[mIdx] = chara;
		SystemSaveData.SetCharaKnown(in chara);
	}
	public readonly void CheckMember(int charaId)
	{
		var mIdx = members.FindIndex(d => d.id == charaId);
		if (mIdx < 0) return;
		var member = members[mIdx];
		member.IsNewer = false;

		if (member._skill.locks.IsNew)
		{
			member._skill.locks.IsNew = false;
		}

		// The edited local is written back so the list holds the cleared flags.
		members[mIdx] = member;
	}

	//---------------------

	public readonly bool IsLearnableFormation(BattleFormation formation)
	{
		// random is never learnable, and neither is a known formation, so AddFormation never
		// duplicates one.
		if (formation == BattleFormation.random || formations.Exists(f => f.id == formation))
			return false;
		return true;
	}

	public readonly void AddFormation(BattleFormation formation)
	{
		if (!IsLearnableFormation(formation)) return;
		formations.Add(new FormationData(formation));
	}

	public readonly void SelectFormation(BattleFormation formation)
	{
		// Moves the formation to index 0, the one GetBattleTeam uses, while keeping the others in
		// order.
		var fIdx = formations.FindIndex(f => f.id == formation);
		if (fIdx < 0) return;

		var t = formations[fIdx];
		formations.RemoveAt(fIdx);
		formations.Insert(0, t);
	}
	public readonly void CheckFormation(BattleFormation formation)
	{
		var mIdx = formations.FindIndex(i => i.id == formation);
		if (mIdx < 0) return;
		var data = formations[mIdx];
		data.IsNew = false;
		formations[mIdx] = data;
	}
	public readonly bool IsFormationEnable() => (formations.Count > 0 && members.Count >= 2);

	//---------------------

	// return current
	public readonly int PushItem(ItemID item)
	{
		// ItemID.none returns 0 without touching stock. A new item is inserted at the front with
		// count 1, and an existing one goes up by one (count 2 returns 3).
		if (item == ItemID.none)
			return 0;

		var mIdx = items.FindIndex(i => i.id == item);
		if (mIdx < 0)
		{
			items.Insert(0, new ItemData(item));
			SystemSaveData.SetItemKnown(item);
			return 1;
		}

		var data = items[mIdx];
		data.count++;
		items[mIdx] = data;
		return data.count;
	}

	// return remain
	public readonly int? PopItem(ItemID item)
	{
		var mIdx = items.FindIndex(i => i.id == item);
		if (mIdx < 0) return null;

		var data = items[mIdx];
		// An entry at count 0 stays listed, so the item remains known, and popping it again
		// returns null.
		if (data.count <= 0) return null;

		data.count--;
		items[mIdx] = data;
		return data.count;
	}
	public readonly void CheckItem(ItemID item)
	{
		var mIdx = items.FindIndex(i => i.id == item);
		if (mIdx < 0) return;
		var i = items[mIdx];
		i.IsNew = false;
		items[mIdx] = i;
	}
	public readonly bool IsItemsEnable() =>
		(items.Count > 0 && FluffySession.HasEventFlag(EventFlag.sysItems));

	//---------------------

	public readonly void AddCommands(BattleCommand command)
	{
		if (commands.Exists(c => c.id == command))
		{
			return;
		}
		commands.Add(new CommandData(command));
	}

	public readonly List<CommandData> GetCommands()
	{
		// Falls back to a new empty list that is not stored in the struct.
		return commands ?? new List<CommandData>();
	}

	public readonly bool ToggleCommand(BattleCommand command)
	{
		// True means the command was in offcmds and has been removed. False means it has just been
		// appended.
		if (offcmds.Remove(command)) return true;
		offcmds.Add(command);
		return false;
	}

	public readonly void CheckCommand(BattleCommand command)
	{
		var mIdx = commands.FindIndex(i => i.id == command);
		if (mIdx < 0) return;
		var data = commands[mIdx];
		data.IsNew = false;
		commands[mIdx] = data;
	}

	public readonly bool IsCommandsEnable() =>
		(commands.Count > 0 && FluffySession.HasEventFlag(EventFlag.sysCommands));

	public readonly bool IsFlashEnable() =>
		(IsCommandsEnable() && FluffySession.HasEventFlag(EventFlag.sysFlash));

	public readonly int CalcTeamPower()
	{
		var members = this.members.FindAll(m => m.formIdx >= 0);
		// Only seated members count toward the power.
		return members.Sum(m => BattleMath.CalcPower(in m));
	}

	public void Lock()
	{
		// Moves everyone but members[0] into lockM. An empty members list makes GetRange throw,
		// and a second Lock before Unlock replaces lockM.
		lockM = members.GetRange(1, members.Count - 1);
		members.RemoveRange(1, members.Count - 1);
	}
	public void Unlock()
	{
		if (lockM == null)
			return;

		// Locked members return at the end of the list with their stored formIdx unchanged.
		foreach (var member in lockM)
		{
			members.Add(member);
		}
		lockM = null;
	}

	public bool IsNew
	{
		get
		{
			if (members.IsAnyChildNew()) return true;
			if (IsFormationEnable() && formations.IsAnyChildNew()) return true;
			if (IsCommandsEnable() && commands.IsAnyChildNew()) return true;
			// Items at count 0 are ignored. Formations, commands and items count only once their
			// sections are enabled.
			if (IsItemsEnable() && items.IsAnyChildNew(i => i.count > 0)) return true;
			return false;
		}
	}

	[System.Serializable]
	public struct FormationData : IDataNewable
	{
		[JsonConverter(typeof(StringEnumConverter))]
		public BattleFormation id;
		public bool IsNew { get; set; }

		public FormationData(BattleFormation id)
		{
			this.id = id;
			IsNew = true;
		}
	}

	[System.Serializable]
	public struct ItemData : IDataNewable
	{
		[JsonConverter(typeof(StringEnumConverter))]
		public ItemID id;
		public int count;
		public bool IsNew { readonly get; set; }

		/// <summary>
		/// Left out of serialization, and holds at most the single race passed to the constructor.
		/// </summary>
		[System.NonSerialized]
		public List<CharaRace> equips;

		public ItemData(ItemID id, int count = 1, CharaRace? equipsRace = null, bool isNew = true)
		{
			this.id = id;
			this.count = count;
			this.IsNew = isNew;

			equips = null;
			if (equipsRace != null)
			{
				equips = new List<CharaRace> { equipsRace.Value };
			}
		}
	}

	[System.Serializable]
	public struct CommandData : IDataNewable
	{
		[JsonConverter(typeof(StringEnumConverter))]
		public BattleCommand id;
		public bool IsNew { get; set; }

		public CommandData(BattleCommand command)
		{
			id = command;
			IsNew = true;
		}
	}
}

public static class PartyDataExt
{
	/// <summary>
	/// Collects the seats held by seated members, skipping excludeId, then returns the lowest free
	/// seat below MaxTeam. For example, seats {0, 2} with MaxTeam 4 give 1, and a full team gives
	/// null.
	/// </summary>
	public static int? FindEmptySeat(this List<CharaData> members, int? excludeId = null)
	{
		var seats = new HashSet<int>();
		foreach (var member in members)
		{
			if (member.formIdx < 0) continue;
			if (excludeId != null && member.id == excludeId.Value) continue;
			seats.Add(member.formIdx);
		}

		for (var i = 0; i < FluffyApp.MaxTeam; i++)
		{
			if (!seats.Contains(i))
				return i;
		}
		return null;
	}
}
