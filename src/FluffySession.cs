/*
 * Keeps one play session as static state: the play save data and the story it was started with.
 * Initialize sets both, and most members then read or change the save data directly, without a
 * null check. A battle runs in layers. WillBeginBattle opens a battling record and a fresh Tmp
 * scratch, BattleUpdateResult moves the results into battling, and DidEndBattle merges battling
 * into the lasting data only on a win. Event flags and unique states set during a battle stay in
 * those layers, so a lost or closed battle discards them. Save writes the system data and then the
 * play data to a slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;


public static class FluffySession
{

    #region session generation


    /// <summary>
    /// The session's save record. It is null before Initialize and after Clear, and most members
    /// assume it is set.
    /// </summary>
    static PlaySaveData Data = null;

    /// <summary>
    /// ストーリーデータ。
    /// </summary>
    static StoryData Story = null;

    /// <summary>
    /// Reads through Data, so with no session it throws NullReferenceException.
    /// </summary>
    public static PlayerSettings PlayerSettings => Data.settings;

    /// <summary>
    /// Set only by SetClearFlag. Clear does not reset it, so it stays true for later sessions in
    /// the same run.
    /// </summary>
    public static bool IsCleared { get; private set; } = false;

    public static Slot CurrentSlot
    {
        // With no session the getter reports Slot._1, and the setter does nothing.
        get => Data?.slot ?? Slot._1;
        set
        {
            if (Data != null)
            {
                Data.slot = value;
            }
        }
    }

    /// <summary>
    /// A game mode pairs a story file name with the place a new game starts at. story and rogue are
    /// the two presets used by Initialize.
    /// </summary>
    public struct GameMode
    {
        public static GameMode story = new() { filename = "story_beta", start = PlaceID.opening, };
        public static GameMode rogue = new() { filename = "story_rogue", start = PlaceID.rogue, };

        public string filename;
        public PlaceID start;
    }

    /// <summary>
    /// Builds a new save from the mode: its story file, its start place and an empty party. The
    /// start place is added to the open places, and the party is initialized with one character
    /// from CharaLoader.D.MakeUniqueData.
    /// </summary>
    public static void Initialize(GameMode mode) => Initialize(new PlaySaveData
    {
        story = mode.filename,
        place = mode.start,
        party = new(),
    }.Set(c => c.openPlaces.Add(c.place)).Set(
        c => c.party.Init(CharaLoader.D.MakeUniqueData(UniqueID.fluffy, 2, null, ItemID.none))));

    /// <summary>
    /// Order matters here. Migration runs first, and Data must be assigned before LoadStory because
    /// LoadStory writes the story name back into Data.
    /// </summary>
    public static void Initialize(PlaySaveData data)
    {
        PlaySaveDataIO.MigrateIfNeeded(data);

        Data = data;
        LoadStory(data.story);
        if (data.IsRogueMode)
        {
            // In rogue mode the story saved in Data.Rogue replaces the one just loaded from the
            // file.
            LoadRogue();
        }
    }

    static void LoadStory(string storyName)
    {
        var json = Util.LoadText($"events/" + storyName);
        if (json is null)
        {
            Debug.LogError($"Story file [{storyName}] is not found!");
            // When the file is missing, Story keeps whatever it held before and Data.story is not
            // updated.
            return;
        }

        Story = JsonConvert.DeserializeObject<StoryData>(json);
        // Normalized is called after every deserialization, here and in LoadRogue.
        Story.Normalized();

        Data.story = storyName;
    }

    /// <summary>
    /// Returns the saved data, or null in three cases: there is no session, the game is cleared and
    /// slot 1 was asked for, or the write fails. System data is saved first, so it is kept even
    /// when the play data write fails.
    /// </summary>
    public static PlaySaveData Save(Slot slot)
    {
        if (Data is null)
        {
            return null;
        }
        else if (IsCleared && slot == Slot._1)
        {
            return null;
        }
        else
        {
            SystemSaveData.Save();
            if (!PlaySaveDataIO.Save(Data, slot))
            {
                return null;
            }
            else
            {
                return Data;
            }
        }
    }

    #endregion


    #region data capsule


    /// <summary>
    /// Drops the session data and the story, but leaves IsCleared as it is.
    /// </summary>
    public static void Clear()
    {
        Data = null;
        Story = null;
    }

    /// <summary>
    /// Serializes the current story to JSON, compresses it and stores it Base64-encoded in
    /// Data.Rogue. LoadRogue reverses these steps. Story changes reach a save only through this
    /// call.
    /// </summary>
    public static void SaveRogue()
    {
        var json = JsonConvert.SerializeObject(Story);
        Data.Rogue = Convert.ToBase64String(SaveDataIO.CompressString(json));
    }

    static void LoadRogue()
    {
        Story = JsonConvert.DeserializeObject<StoryData>(SaveDataIO.DecompressString(Convert.FromBase64String(Data.Rogue)));
        Story.Normalized();
    }

    public static bool IsBattle => PlaySaveDataIO.IsBattle(Data);

    public static TeamData ActiveTeam => PlaySaveDataIO.ActiveTeam(Data);

    public static StoryData.Battle BeganBattle => Data.Tmp.CurrentBattle;

    /// <summary>
    /// True at any place except opening and prison. At those two it is true only once the place has
    /// a clear flag, e.g. an uncleared prison gives false.
    /// </summary>
    public static bool CanGiveUp
    {
        get
        {
            var current = Data.place;
            return (current != PlaceID.opening && current != PlaceID.prison) ||
                Data.clearFlags.Exists(c => c.placeId == current);
        }
    }

    public static void SaveBackup()
    {
        var json = JsonConvert.SerializeObject(Data);
        Data.backup = Convert.ToBase64String(SaveDataIO.CompressString(json));
    }

    /// <summary>
    /// Returns a copy rebuilt from the backup, not Data itself. It requires three things: the
    /// lonelyParty flag, a locked member list, and a stored backup. The copy's battling is cleared,
    /// so it comes back outside a battle.
    /// </summary>
    public static PlaySaveData LoadBackup()
    {
        if (!HasEventFlag(EventFlag.lonelyParty) || Data.party.lockM is null || Data.backup is null)
        {
            return null;
        }

        var json = SaveDataIO.DecompressString(Convert.FromBase64String(Data.backup));
        var data = JsonConvert.DeserializeObject<PlaySaveData>(json);
        data.battling = null;
        return data;
    }

    public static bool IsRogueMode => Data.IsRogueMode;

    /// <summary>
    /// The first battle creates the battling record from the party's battle team. If a battle is
    /// already running, its team is kept and only the battle index changes. Tmp is replaced every
    /// time, which also clears the selections.
    /// </summary>
    public static void WillBeginBattle(StoryData.Battle battle)
    {
        if (!IsBattle)
        {
            Data.battling = new() { battleTeam = Data.party.GetBattleTeam() };
        }

        Data.battling.battleIndex = battle.index;

        Data.Tmp = new(battle);
    }

    public static void WillRetryBattle()
    {
        Data.Tmp.ClearBattleTmp(false);
    }

    /// <summary>
    /// Only a win during a battle merges the battle results into the party. Otherwise battling is
    /// dropped, along with any event flags, items and unique states gathered in it.
    /// </summary>
    public static void DidEndBattle(bool win)
    {
        if (win == true && IsBattle == true)
        {
            MoveBattlingToData();
        }

        SystemSaveData.Save();
        Data.battling = null;
    }

    /// <summary>
    /// Selections live in Tmp, so they last only until the next WillBeginBattle.
    /// </summary>
    public static bool TryGetSelection(string key, out int answer)
        => Data.Tmp.Selections.TryGetValue(key, out answer);

    public static void SetSelection(string key, int answer)
        => Data.Tmp.Selections[key] = answer;

    public static List<SoulData> StoredSouls => Data.soulStorage.souls;

    /// <summary>
    /// 魂の吸収確率。
    /// </summary>
    public static float GetStoredSoulRate()
    {
        if (!IsBattlePartyJoinable())
        {
            return 0;
        }

        return Mathf.Min(1, 1.0f * StoredSouls.Count / FluffyApp.MaxTeam);
    }


    /// <summary>
    /// Reads the flower counter for the place, creating it at turn 8 if absent, so a place never
    /// seen before starts dense. Below turn 5 the result is 0. Otherwise it adds turn/80 to the
    /// soul rate, capped at 1: with no souls, turn 8 gives 0.1.
    /// </summary>
    public static float GetSoulDensity(PlaceID id)
    {
        if (!IsBattlePartyJoinable())
        {
            return 0;
        }


        var state = Data.flowers.Find(f => f.id == id);
        if (state is null)
        {
            state = new() { id = id, turn = 8, };
            Data.flowers.Add(state);
        }

        if (state.turn < 5)
        {
            return 0;
        }

        return Mathf.Min(1, GetStoredSoulRate() + state.turn / 80f);
    }

    /// <summary>
    /// Sets the counter to 0. MoveBattlingToData raises it once per won battle, so density stays 0
    /// until five more wins.
    /// </summary>
    public static void ResetFlowers(PlaceID id)
    {
        var state = Data.flowers.Find(f => f.id == id);
        state.turn = 0;
    }

    /// <summary>
    /// Removes every stored soul whose id matches each used id. Nothing happens when there is no
    /// soul storage.
    /// </summary>
    public static void UseSouls(List<int> usedSouls)
    {
        if (Data.soulStorage != null)
        {
            foreach (var used in usedSouls)
            {
                Data.soulStorage.souls.RemoveAll(c => c.id == used);
            }
        }
    }

    /// <summary>
    /// Drops the battle record without merging anything into the party.
    /// </summary>
    public static void CloseBattle()
    {
        Data.battling = null;
    }


    public static PlaceID CurrentPlaceId
    {
        get => Data.place;
        set => Data.place = value;
    }

    public static StoryData.Place CurrentPlace => ResolvePlace(Data.place);

    /// <summary>
    /// Returns null when the story has no place with this id.
    /// </summary>
    public static StoryData.Place ResolvePlace(PlaceID id) => Story.places.Find(p => p.id == id);

    public static void AddOpenPlace(PlaceID id)
    {
        if (!Data.openPlaces.Contains(id))
        {
            Data.openPlaces.Add(id);
        }
    }

    public static bool IsOpenedPlace(PlaceID id)
    {
        if (id == PlaceID.opening)
        {
            return true;
        }

        return Data.openPlaces.Contains(id);
    }

    /// <summary>
    /// True only for the place whose first clear happened during the current Tmp. It is false when
    /// there is no Tmp.
    /// </summary>
    public static bool IsNowOpenedPlace(PlaceID id)
        => Data.Tmp?.NowClearedPlace == id;

    /// <summary>
    /// NowClearedPlace is set only on a place's first clear. Random states, the practice battles,
    /// record no clear flag, so practice never opens or closes anything.
    /// </summary>
    public static void SetClear(StoryData.State clearState)
    {
        var placeId = clearState.Parent.id;
        if (!Data.clearFlags.Exists(p => p.placeId == placeId))
        {
            Data.Tmp.NowClearedPlace = placeId;
        }

        if (!clearState.IsRandom)
        {
            Data.clearFlags.Add(new()
            {
                placeId = placeId,
                stateName = clearState.name,
            });
        }
    }

    public static bool HasClearFlag(PlaceID placeId)
        => Data.clearFlags.Exists(p => p.placeId == placeId);

    /// <summary>
    /// 現在出現中のBattleState(分岐)を探し出して返す。
    /// </summary>
    public static StoryData.State GetActiveState(StoryData.Place place)
    {
        if (place is null)
        {
            return null;
        }

        var next = place.states.FindLast(state => IsActiveState(state));
        if (next is not null && !IsClosedState(place.id, next.name))
        {
            return next;
        }

        return null;
    }

    /// <summary>
    /// A state with no keys is always active, and otherwise every key must hold. A flag value
    /// starting with "!" is negated, so "!x" holds while flag x is unset. A race key needs any
    /// party member of that race. A place key needs a clear flag there, where "self" means the
    /// state's own place. Enum.Parse ignores case but throws on an unknown name, and an unknown
    /// target counts as met.
    /// </summary>
    static bool IsActiveState(StoryData.State state)
    {
        if (state.keys is null || state.keys.Count == 0)
        {
            return true;
        }

        return state.keys.TrueForAll(k =>
        {
            switch (k.target)
            {
                case StoryData.State.Key.Target.flag:
                    if (k.value.StartsWith("!"))
                    {
                        var input = k.value[1..];
                        return !HasEventFlag(Enum.Parse<EventFlag>(input, true));
                    }
                    else
                    {
                        return HasEventFlag(Enum.Parse<EventFlag>(k.value, true));
                    }

                case StoryData.State.Key.Target.race:
                    var race = Enum.Parse<CharaRace>(k.value, true);
                    return PartyMembers.Exists(m => m.Race == race);

                case StoryData.State.Key.Target.place:
                    if (k.value == "self")
                    {
                        return Data.clearFlags.Exists(c => c.placeId == state.Parent.id);
                    }
                    else
                    {
                        var place = Enum.Parse<PlaceID>(k.value, true);
                        return Data.clearFlags.Exists(c => c.placeId == place);
                    }

                default:
                    return true;
            }
        });
    }

    /// <summary>
    /// 分岐がクリア済みでクローズされているかどうかを判定する。
    /// </summary>
    static bool IsClosedState(PlaceID place, string state)
    {
        if (state == "loop")
        {
            return false;
        }

        var paths = Data.clearFlags.FindAll(path => path.placeId == place).ConvertAll(path => path.stateName);

        if (paths.Contains(state))
        {
            return true;
        }

        if (state == "alt" && paths.Count != 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A pin is a place and state pair, and pinning the same pair again adds nothing.
    /// </summary>
    public static void Pin(PlaceID id, string state = "")
    {
        if (IsPinned(id, state))
        {
            return;
        }

        Data.pins.Add(new()
        {
            placeId = id,
            stateName = state,
        });
    }

    public static bool IsPinned(PlaceID id, string state)
        => Data.pins.Exists(p => p.placeId == id && p.stateName == state);

    public static void SetEventFlag(EventFlag eventFlag)
    {
        if (HasEventFlag(eventFlag))
        {
            return;
        }


        // HasEventFlag checks this battle layer as well. The flag becomes lasting only through
        // MoveBattlingToData on a win.
        if (Data.battling is not null)
        {
            // 戦闘中は常に仮追加扱いにする。
            Data.battling.eventFlags.Add(eventFlag);
        }
        else
        {
            Data.eventFlags.Add(eventFlag);
        }
    }

    public static bool HasEventFlag(EventFlag flag)
    {
        if (Data.battling?.eventFlags.Contains(flag) == true)
        {
            return true;
        }

        return Data.eventFlags.Contains(flag);
    }

    /// <summary>
    /// Sets the session flag and the system flag and saves the system data at once. From then on,
    /// Save refuses slot 1.
    /// </summary>
    public static void SetClearFlag()
    {
        IsCleared = true;
        SystemSaveData.IsCleared = true;
        SystemSaveData.Save();
    }

    #endregion


    #region practice

    /// <summary>
    /// Builds a one-battle practice encounter from the battles of the place's states that already
    /// have a clear flag. It returns null when the place is missing, when none of its states are
    /// cleared, or when no enemy qualifies.
    /// </summary>
    public static (StoryData.State, StoryData.Battle)? ResolvePracticeBattle(PlaceID id)
    {
        var place = Story.places.Find(p => p.id == id);
        if (place is null)
        {
            return null;
        }

        var paths = Data.clearFlags.FindAll(path => path.placeId == place.id).ConvertAll(path => path.stateName);

        var rank = -1;
        var races = new Dictionary<CharaRace, int>();
        var randoms = new List<SkillWeight>();
        PlaceType? placeType = null;
        var envs = new List<BattleEnv>();
        foreach (var state in place.states)
        {
            if (!paths.Contains(state.name))
            {
                continue;
            }

            foreach (var battle in state.battles)
            {
                // The place type comes from the first battle looked at.
                placeType ??= battle.PlaceType;

                // Keeps the lowest enemy rank seen, e.g. ranks 3 then 2 leave 2.
                if (rank < 0 || rank > battle.enemy.rank)
                {
                    rank = battle.enemy.rank;
                }

                foreach (var mem in battle.enemy.members)
                {
                    // An enemy is skipped if its race is not rogueable, if it has an hp offset, if
                    // it is a unique, or if it is a boss whose race is already in the party.
                    if (!mem.race.IsRogueable())
                    {
                        continue;
                    }

                    if (mem.offsetParam.hp > 0)
                    {
                        continue;
                    }

                    if (mem.unique != default)
                    {
                        continue;
                    }

                    if (mem.race.IsBoss() && PartyMembers.Exists(m => m._race == mem.race))
                    {
                        continue;
                    }

                    // A new race starts from 0, so each race's weight equals the number of
                    // qualifying members of that race, e.g. three members of one race give weight
                    // 3.
                    _ = races.TryGetValue(mem.race, out var n);
                    races[mem.race] = n + 1;

                    var r = mem.randomSkill;
                    if (r.percent <= 0)
                    {
                        continue;
                    }

                    // Only the first random skill of each grade is kept.
                    if (randoms.Exists(r2 => r2.grade == r.grade))
                    {
                        continue;
                    }

                    // Halves the chance, e.g. a percent of 40 becomes 20.
                    r.percent /= 2;

                    randoms.Add(r);
                }

                if (battle.env != BattleEnv.gas)
                {
                    envs.Add(battle.env);
                }
            }
        }

        if (placeType is null || races.Count <= 0)
        {
            return null;
        }

        var table = new RateTable<CharaRace>();
        foreach (var (race, n) in races)
        {
            table.Add(n, race);
        }

        var members = new List<CharaDataMeta>();
        // The member count comes from RogueEngine.MemberCount for the lowest rank. Each member's
        // race is drawn by weight, and a default race is used when the draw yields nothing.
        for (var i = 0; i < RogueEngine.MemberCount(rank); i++)
        {
            members.Add(new()
            {
                race = table.Random() ?? default,
                randomSkill = Util.RandItem(randoms),
            });
        }

        // After the shuffle the first environment is used. With an empty list, env falls back to
        // the default value.
        Util.Shuffle(envs, 0);

        var battleData = new StoryData.Battle {
            PlaceType = placeType.Value,
            field = "1", env = envs.FirstOrDefault(),
            enemy = new TeamMeta
            {
                members = members,
                formation = Formation.random,
                rank = rank, hasMaster = false,
            },
        };
        // The parent links let SetClear reach the place from the state, and IsRandom keeps that
        // call from adding a clear flag.
        var randomState = new StoryData.State { name = "", battles = new() { battleData } };
        randomState.Parent = place;
        randomState.IsRandom = true;
        battleData.Parent = randomState;

        return (randomState, battleData);
    }

    #endregion


    #region party

    public static List<CharaData> PartyMembers => Data.party.members;

    public static int PartyTeamPower => Data.party.CalcTeamPower();

    public static bool IsFormationEnable => Data.party.IsFormationEnable();

    public static List<PartyData.FormationData> PartyOwnedFormations => Data.party.formations;

    public static bool IsItemsEnable => Data.party.IsItemsEnable();

    public static bool IsCommandsEnable => Data.party.IsCommandsEnable();

    public static bool IsFlashEnable => Data.party.IsFlashEnable();

    public static List<PartyData.CommandData> PartyOwnedCommands => Data.party.commands;

    public static List<BattleCommand> PartyOffCommands => Data.party.offcmds;

    public static List<CharaData> PartyLockedMembers => Data.party.lockM;

    /// <summary>
    /// 0 when commands are off. Otherwise 1 plus one for each of sysCommands2 and pillar3, so at
    /// most 3.
    /// </summary>
    public static int MaxGauge
    {
        get
        {
            if (!IsCommandsEnable)
            {
                return 0;
            }
            var rt = 1;
            if (HasEventFlag(EventFlag.sysCommands2))
            {
                rt += 1;
            }
            if (HasEventFlag(EventFlag.pillar3))
            {
                rt += 1;
            }

            return rt;
        }
    }

    /// <summary>
    /// Combines stored items with the items members have equipped. Each equipped copy adds 1 to its
    /// entry's count and the wearer's race to equips. Entries left at count 0 are dropped, so a
    /// stored entry at 0 shows only if someone wears that item.
    /// </summary>
    public static List<PartyData.ItemData> PartyAllItems
    {
        get
        {
            var rt = new List<PartyData.ItemData>();

            var inParty = Data.party.items;
            if (inParty != null)
            {
                rt.AddRange(inParty);
            }

            foreach (var m in PartyMembers)
            {
                if (m.item != ItemID.none)
                {
                    var index = rt.FindIndex(d => d.id == m.item);
                    if (index >= 0)
                    {
                        var tmp = rt[index];
                        tmp.count++;
                        tmp.equips ??= new();
                        tmp.equips.Add(m.Race);
                        rt[index] = tmp;
                    }
                    else
                    {
                        rt.Add(new(m.item, 1, m.Race, false));
                    }
                }
            }

            return rt.FindAll(i => i.count > 0);
        }
    }

    /// <summary>
    /// アイテムを持っているかどうかを返す。
    /// </summary>
    public static bool PartyHasItem(ItemID itemId, out CharaData? owner)
    {
        owner = null;
        var index = Data.party.items.FindIndex(d => d.id == itemId);
        if (index < 0)
        {
            return false;
        }

        if (Data.party.items[index].count > 0)
        {
            return true;
        }

        try
        {
            owner = PartyMembers.First(m => m.item == itemId);
            return true;
        }
        catch (InvalidOperationException)
        {
        }

        return false;
    }

    /// <summary>
    /// Rebuilds the stock in the given order from the listed ids that exist, so stock entries
    /// missing from the list do not stay.
    /// </summary>
    public static void PartySortItems(List<ItemID> items)
    {
        var newItems = new List<PartyData.ItemData>(Data.party.items.Count);
        foreach (var item in items)
        {
            var index = Data.party.items.FindIndex(d => d.id == item);
            if (index >= 0)
            {
                newItems.Add(Data.party.items[index]);
            }
        }
        Data.party.items = newItems;
    }

    public static bool HasUpdated
    {
        get
        {
            if (Data is null)
            {
                return false;
            }
            // Reports whether the party data is marked new. It is false with no session.
            return ((IDataNewable)Data.party).IsNew;
        }
    }

    public static void PartyRemoveMember(int charaId)
    {
        // When the party hands back the removed member, that member goes into soul storage.
        var data = Data.party.RemoveMember(charaId);
        if (data.HasValue)
        {
            Data.soulStorage.Add(data.Value);
        }
    }

    public static int? PartyTeamIn(int charaId) => Data.party.TeamIn(charaId);

    public static void PartySetTeam(int formationIndex, int charaId) => Data.party.SetTeam(formationIndex, charaId);

    public static void PartyTeamOut(int charaId) => Data.party.TeamOut(charaId);

    public static void PartyUpdateMember(CharaData chara) => Data.party.UpdateMemberData(chara);

    public static void PartyCheckMember(int charaId) => Data.party.CheckMember(charaId);

    public static int? PartyPopItem(ItemID item) => Data.party.PopItem(item);

    public static int PartyPushItem(ItemID item) => Data.party.PushItem(item);

    public static void PartyCheckItem(ItemID item) => Data.party.CheckItem(item);

    public static void PartySelectFormation(Formation formation) => Data.party.SelectFormation(formation);

    public static void PartyLearnFormation(Formation formation) => Data.party.AddFormation(formation);

    public static void PartyCheckFormationm(Formation formation) => Data.party.CheckFormation(formation);

    public static bool PartyToggleCommand(BattleCommand command) => Data.party.ToggleCommand(command);

    public static void PartyCheckCommand(BattleCommand command) => Data.party.CheckCommand(command);

    public static void PartyUpdateCommand(BattleCommand command) => Data.party.AddCommands(command);

    /// <summary>
    /// Each material uses up stored stock first. Only when none is stored is the material taken off
    /// the member who equips it. The forged item is then added once.
    /// </summary>
    public static void PartyForgeItem(List<ItemID> mats, ItemID to)
    {
        foreach (var mat in mats)
        {
            PartyHasItem(mat, out var owner);
            if (owner.HasValue)
            {
                var chara = owner.Value;
                chara.item = ItemID.none;
                PartyUpdateMember(chara);
            }
            else
            {
                Data.party.PopItem(mat);
            }
        }

        PartyPushItem(to);
    }
    #endregion


    #region battle

    /// <summary>
    /// バトル終了時に記録された戦闘結果を戦闘中データに反映する。
    /// </summary>
    public static int BattleUpdateResult(
        List<CharaData> members,
        List<CharaData> deads,
        ResultRawData result
    )
    {
        Data.battling.battleTeam.members = members;

        result.newer.ForEach(c => BattleTryJoin(c));
        result.joins.ForEach(c => BattleTryJoin(c));

        Data.battling.battleTeam.commands.AddRange(result.flashed.ConvertAll(c => new PartyData.CommandData(c)));
        Data.battling.deads.AddRange(deads);

        if (result.formation is Formation learn)
        {
            if (Data.party.IsLearnableFormation(learn) && !Data.battling.formations.Contains(learn))
            {
                Data.battling.formations.Add(learn);
            }
            else
            {
                result.formation = null;
            }
        }
        MoveTmpToBattling(out result.items);

        return Data.battling.battleTeam.members.Sum(c => BattleMath.CalcPower(c));
    }

    public static bool BattleTryJoin(CharaData c)
    {
        // A negative id gets a fresh history before joining.
        if (c.id < 0)
        {
            c.history = new();
        }

        var idx = Data.battling.battleTeam.members.FindEmptySeat();
        if (idx != null)
        {
            c.formIdx = (int)idx;
            Data.battling.battleTeam.members.Add(c);
            return true;
        }

        // With no free seat, the character goes to the bench with formIdx -1, and false is
        // returned.
        c.formIdx = -1;
        Data.battling.benches.Add(c);
        return false;
    }

    public static bool IsBattlePartyJoinable()
    {
        // Counts party members, locked members and benched characters. Joining is allowed only
        // while this total is below MaxParty.
        var size = Data.party.members.Count
            + (Data.party.lockM?.Count ?? 0)
            + (Data.battling?.benches.Count ?? 0);
        return size < FluffyApp.MaxParty;
    }

    public static void BattleSelectFormation(Formation formation)
    {
        Data.battling.battleTeam.formation = formation;
        Data.party.SelectFormation(formation);
    }

    public static void BattlePickItem(ItemID item, bool skipDuplicates = false)
    {
        if (skipDuplicates && Data.Tmp.PickItems.Contains(item))
        {
            return;
        }

        Data.Tmp.PickItems.Add(item);
    }

    public static void BattlePopRescueItem()
    {
        // Removes a single rescue item from the battle's gathered items.
        Data.battling.items.Remove(ItemID.rescue);
    }

    static void MoveTmpToBattling(out List<ItemID> items)
    {
        // The caller gets its own list before ClearBattleTmp runs.
        items = new List<ItemID>(Data.Tmp.PickItems); // copy
        Data.battling.items.AddRange(items);

        foreach (var (key, value) in Data.Tmp.Uniques)
        {
            Data.battling.uniques[key] = value;
        }

        Data.Tmp.ClearBattleTmp(true);
    }

    /// <summary>
    /// Merges a won battle into the lasting data. battling is cleared first, so the SetEventFlag
    /// calls below write the lasting flags and not the battle layer.
    /// </summary>
    static void MoveBattlingToData()
    {
        MoveTmpToBattling(out var items);

        var src = Data.battling;
        Data.battling = null;

        if (src.eventFlags.Contains(EventFlag.meetParty))
        {
            // Meeting the party unlocks it, and the backup is no longer kept.
            Data.party.Unlock();
            Data.backup = null;
        }

        var returnIds = new HashSet<int>(src.battleTeam.members.ConvertAll(m => m.id));
        Unity.VisualScripting.LinqUtility.AddRange(returnIds, src.benches.ConvertAll(m => m.id));

        // Members placed in a formation, formIdx at least 0, that came back neither on the team
        // nor on the bench are removed from the party, which sends them to soul storage.
        var lefts = PartyMembers.FindAll(m => m.formIdx >= 0 && !returnIds.Contains(m.id));
        foreach (var m in lefts)
        {
            PartyRemoveMember(m.id);
        }

        foreach (var m in src.battleTeam.members)
        {
            PartyUpdateMember(m);
        }

        foreach (var m in src.benches)
        {
            PartyUpdateMember(m);
        }

        foreach (var item in src.items)
        {
            PartyPushItem(item);
        }

        foreach (var formation in src.formations)
        {
            PartyLearnFormation(formation);
        }

        foreach (var c in src.battleTeam.commands)
        {
            PartyUpdateCommand(c.id);
        }

        foreach (var f in src.eventFlags)
        {
            SetEventFlag(f);
        }

        foreach (var (key, value) in src.uniques)
        {
            Data.uniques[key] = value;
        }

        // Soul storage is created here if it does not exist yet.
        if (Data.soulStorage is null)
        {
            Data.soulStorage = new();
        }

        // Each dead character is stored as a soul; a dead party member already was when it was
        // removed above. A unique one is also marked dead permanently, because battling is
        // already null at this point.
        foreach (var c in src.deads)
        {
            if (c.unique != default)
            {
                SetUniqueState(c.unique, UniqueState.dead);
            }

            if (!lefts.Exists(m => m.id == c.id))
            {
                Data.soulStorage.Add(c);
            }
        }

        // The party is locked after the souls are stored, only when the battle set lonelyParty.
        if (src.eventFlags.Contains(EventFlag.lonelyParty))
        {
            Data.party.Lock();
        }

        // Every place's flower counter grows by one per won battle, which is what GetSoulDensity
        // reads.
        foreach (var f in Data.flowers)
        {
            f.turn++;
        }

        SystemSaveData.Save();
    }


    /// <summary>
    /// Looks for the unique in this order and returns the first match. During a battle it checks
    /// the live engine team (dead, then out or present), then Tmp, then the battle's dead, team and
    /// unique records. After that it checks the party, then the lasting unique states, and finally
    /// the locked members, which give missing. Anything else is unknown.
    /// </summary>
    public static UniqueState? GetUniqueState(UniqueID unique)
    {
        if (Data is null)
        {
            return null;
        }

        if (Data.battling is not null)
        {
            // Relies on BattleEngine.ctrl being set whenever battling is.
            var team = BattleEngine.ctrl.PlayerTeam;
            if (team.DeadCharas.Exists(c => c.OrgData.unique == unique))
            {
                return UniqueState.dead;
            }
            if (team.OutCharas.Exists(c => c.OrgData.unique == unique))
            {
                return UniqueState.joined;
            }
            if (team.AllCharas.Exists(c => c.OrgData.unique == unique))
            {
                return UniqueState.joined;
            }

            if (Data.Tmp is not null && Data.Tmp.Uniques.TryGetValue(unique, out var tmp))
            {
                return tmp;
            }

            if (Data.battling.deads.Exists(c => c.unique == unique))
            {
                return UniqueState.dead;
            }
            if (Data.battling.battleTeam.members.Exists(c => c.unique == unique))
            {
                return UniqueState.joined;
            }
            if (Data.battling.uniques.TryGetValue(unique, out var battlingState))
            {
                return battlingState;
            }
        }

        if (Data.party.members.Exists(d => d.unique == unique))
        {
            return UniqueState.joined;
        }

        if (Data.uniques.TryGetValue(unique, out var value))
        {
            return value;
        }

        if (Data.party.lockM?.Exists(d => d.unique == unique) == true)
        {
            return UniqueState.missing;
        }

        return UniqueState.unknown;
    }

    /// <summary>
    /// During a battle the state goes into Tmp. It moves to battling through MoveTmpToBattling and
    /// becomes lasting only after a win.
    /// </summary>
    public static void SetUniqueState(UniqueID unique, UniqueState state)
    {
        if (IsBattle)
        {
            Data.Tmp.Uniques[unique] = state;
        }
        else
        {
            Data.uniques[unique] = state;
        }
    }
    #endregion
}
