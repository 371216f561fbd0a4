/*
 * Defines the per-slot game progress record that PlaySaveDataIO serializes with Newtonsoft.Json,
 * together with the battle snapshot, soul storage, flower, settings and play-only data it holds.
 * Enum fields and enum list items are written as names through StringEnumConverter rather than as
 * numbers. Tmp is marked JsonIgnore, so TmpData lives only in memory and has to be rebuilt after
 * every load.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[Serializable]
public class PlaySaveData
{
	[JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
	public List<PlaceID> openPlaces = new();
	public List<BattlePath> clearFlags = new();
	public string? story;
	[JsonConverter(typeof(StringEnumConverter))]
	public PlaceID place;
	public List<BattlePath>? pins;
	public PartyData party;
	[JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
	public List<EventFlag> eventFlags = new();
	public BattlingData battling;
	public SoulStorage soulStorage = new();
	/// <summary>
	/// Whatever is stored here is replaced by the file's last write time in PlaySaveDataIO.TryLoad
	/// and after a successful PlaySaveDataIO.Save.
	/// </summary>
	public DateTime timestamp;
	public Slot slot;
	public string? backup;
	public List<FlowerState> flowers = new();
	[JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
	public Dictionary<UniqueID, UniqueState> uniques = new();
	public PlayerSettings settings = new();

	public string? Rogue; // ローグモードのときに値が入ってる
	[JsonIgnore]
	public bool IsRogueMode => Rogue != null && Rogue != "";
	[JsonIgnore]
	public TmpData? Tmp;

	/// <summary>
	/// Runs the action on this instance and returns the same instance, so setup can be chained
	/// directly onto a constructor call.
	/// </summary>
	public PlaySaveData Set(Action<PlaySaveData> action)
	{
		action(this);
		return this;
	}
}

[Serializable]
public class BattlingData
{
	public TeamData battleTeam;
	public int battleIndex;

	[JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
	public List<ItemID> items = new();
	[JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
	public List<Formation> formations = new();
	public List<CharaData> benches = new();
	public List<CharaData> deads = new();
	[JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
	public Dictionary<UniqueID, UniqueState> uniques = new();
	[JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
	public List<EventFlag> eventFlags = new();
}

///////////////////////////////////////////////////////////////////////////////
/// ソウル管理

[Serializable]
public class SoulStorage
{
	/// <summary>
	/// lastId is incremented before use, so the first soul gets id 1, and because lastId is saved
	/// alongside souls the ids keep rising across reloads.
	/// </summary>
	public void Add(in CharaData data)
	{
		++lastId;
		souls.Add(new SoulData(lastId, data));
	}

	public List<SoulData> souls = new();
	public int lastId;
}

[Serializable]
public class SoulData
{
	/// <summary>
	/// Copies the race, gene, soul count and the skill's id out of the character, so data._skill
	/// must be non-null here.
	/// </summary>
	public SoulData(int id, in CharaData data) {
		this.id = id;

		race = data._race;
		gene = data.gene;
		souls = data.souls;
		skillId = data._skill.id;
	}

	public int id;
	[JsonConverter(typeof(StringEnumConverter))]
	public CharaRace race;
	public int souls;
	public CharaParameterC gene;
	[JsonConverter(typeof(StringEnumConverter))]
	public SkillID skillId;
}

///////////////////////////////////////////////////////////////////////////////

[Serializable]
public class FlowerState
{
	[JsonConverter(typeof(StringEnumConverter))]
	public PlaceID id;
	public int turn;
}

[Serializable]
public class PlayerSettings
{
	[JsonConverter(typeof(StringEnumConverter))]
	public ParamKey memSort;
	public bool displayDetail;
}

///////////////////////////////////////////////////////////////////////////////
/// 一時データ

/// <summary>
/// プレイ中のみ保持する一時データ
/// </summary>
public class TmpData
{
	public TmpData(StoryData.Battle? battle)
	{
		this.CurrentBattle = battle;
		this.NowClearedPlace = null;
		this.ClearBattleTmp();
	}

	/// <summary>
	/// Picked items and uniques are always cleared; passing false keeps Selections.
	/// </summary>
	public void ClearBattleTmp(bool all = true)
	{
		this.PickItems.Clear();
		this.Uniques.Clear();
		if (all) Selections.Clear();
	}

	public StoryData.Battle? CurrentBattle { get; set; }
	public PlaceID? NowClearedPlace { get; set; }
	public List<ItemID> PickItems { get; set; } = new();
	public Dictionary<string, int> Selections = new();
	public Dictionary<UniqueID, UniqueState> Uniques { get; set; } = new();
}
