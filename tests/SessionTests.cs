/*
 * Drives the story session the way the game's scenes do, through FluffyNavi navigations and the
 * FluffySession calls a battle makes at its end, then checks the party, flags, places and saves
 * that result. Each navigation goes through Go, which runs the scene change to its end so the next
 * navigation starts from a settled scene. Fight starts the active state's first battle of a place;
 * Win hands over a result in which the whole active team survives and then asks for the next
 * battle. Results must be handed over with BattleUpdateResult before NextBattle or GotoWorldMap
 * ends the battle.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SessionTests : TestGame
{
    /// <summary>
    /// The base constructor runs first and boots the host, so the curtain prefab is added to a
    /// freshly cleared engine for each test.
    /// </summary>
    public SessionTests() => Prefabs.AddCurtain();

    /// <summary>Runs a navigation and the frames of its scene change; returns the scene asked for.</summary>
    static string Go(Action navi)
    {
        navi();
        Settle();
        // Settle gives up after 100 frames of 0.05 seconds, so a scene change still running at
        // that point fails here instead of dropping the caller's next navigation.
        Assert.False(FluffyNavi.IsTransitioning);
        // FluffyNavi's idea of the current scene must match Unity's active scene, so callers can
        // check only the returned name.
        Assert.Equal(FluffyNavi.CurrentSceneName.ToString(), SceneManager.GetActiveScene().name);
        return SceneManager.GetActiveScene().name;
    }

    /// <summary>
    /// Null when no state of the place is active, as for the opening once it is cleared.
    /// </summary>
    static StoryData.State Active(PlaceID id) => FluffySession.GetActiveState(FluffySession.ResolvePlace(id));

    /// <summary>Starts the active battle of a place, as the world map does.</summary>
    static void Fight(PlaceID id)
    {
        // The place must have an active state with at least one battle; otherwise the lookup of
        // battles[0] throws before any navigation.
        FluffySession.CurrentPlaceId = id;
        Assert.Equal("BattleScene", Go(() => FluffyNavi.StartBattle(Active(id).battles[0])));
    }

    /// <summary>Ends the battle begun as BattleEngine does after a win: results handed over, then the next battle.</summary>
    static string Win(params CharaData[] joins)
    {
        // Read before the results are handed over, because NextBattle is given the battle that
        // ended.
        var battle = FluffySession.BeganBattle;
        // Every member of the active team survives, nobody dies, and only the given characters
        // join; with no arguments nothing joins.
        FluffySession.BattleUpdateResult(FluffySession.ActiveTeam.members, new(), new ResultRawData { joins = joins.ToList() });
        // "BattleScene" when the state has another battle to begin, "WorldScene" once it is
        // cleared.
        return Go(() => FluffyNavi.NextBattle(battle));
    }

    /// <summary>
    /// All characters made here start at level 1.
    /// </summary>
    static CharaData Make(CharaRace race) => CharaLoader.D.MakeCharaData(race, 1);

    [Fact]
    public void NewStoryGameBeginsTheFirstBattle()
    {
        Assert.Equal("BattleScene", Go(FluffyNavi.StartGame));
        var fluffy = Assert.Single(FluffySession.PartyMembers);
        Assert.Equal((UniqueID.fluffy, CharaRace.fox, 2, 0), (fluffy.unique, fluffy.Race, fluffy.level, fluffy.formIdx));
        // charasheet fox 22/9/6/6 times the fluffy's gene bonus 115/120/105/105
        Assert.Equal(new CharaParameterC(2530, 1080, 630, 630), fluffy.gene);
        Assert.True(FluffySession.IsBattle);
        Assert.Equal(PlaceID.opening, FluffySession.CurrentPlaceId);
        Assert.Same(Active(PlaceID.opening).battles[0], FluffySession.BeganBattle);
        // The auto slot already holds the new game as soon as its first battle begins.
        var data = FluffySession.Save(Slot.auto);
        Assert.Equal("story_beta", data.story);
        Assert.Equal(PlaceID.opening, Assert.Single(data.openPlaces));
    }

    [Fact]
    public void WonBattleMergesIntoThePartyAndClearsThePlace()
    {
        Go(FluffyNavi.StartGame);
        var battle = FluffySession.BeganBattle;
        // What the battle scene hands over at its end (BattleEngine.UpdateParty).
        var grown = FluffySession.PartyMembers[0];
        grown.level = 3;
        FluffySession.BattlePickItem(ItemID.woolHat);
        FluffySession.SetEventFlag(EventFlag.sysItems);
        var result = new ResultRawData { joins = { Make(CharaRace.rabbit) }, flashed = { BattleCommand.megahawk }, formation = Formation.circle };
        FluffySession.BattleUpdateResult(new() { grown }, new() { Make(CharaRace.mouse) }, result);
        // A picked item stays apart from the party until the win is merged by NextBattle.
        Assert.Empty(FluffySession.PartyAllItems);

        Assert.Equal("WorldScene", Go(() => FluffyNavi.NextBattle(battle)));
        Assert.False(FluffySession.IsBattle);
        // The fox keeps id 0 with its new level 3; the joined rabbit gets id 1 at level 1.
        Assert.Equal(new[] { (0, 3, CharaRace.fox), (1, 1, CharaRace.rabbit) },
            FluffySession.PartyMembers.Select(m => (m.id, m.level, m.Race)));
        Assert.Equal(ItemID.woolHat, Assert.Single(FluffySession.PartyAllItems).id);
        Assert.Contains(FluffySession.PartyOwnedFormations, f => f.id == Formation.circle);
        Assert.Contains(FluffySession.PartyOwnedCommands, c => c.id == BattleCommand.megahawk);
        Assert.True(FluffySession.HasEventFlag(EventFlag.sysItems));
        // The mouse passed as dead becomes the only stored soul.
        Assert.Equal(CharaRace.mouse, Assert.Single(FluffySession.StoredSouls).race);
        Assert.True(FluffySession.HasClearFlag(PlaceID.opening) && FluffySession.IsNowOpenedPlace(PlaceID.opening));
        Assert.Null(Active(PlaceID.opening));
        Assert.NotNull(Active(PlaceID.tree1));
        // The save written on the way to the world map no longer loads as a battle.
        Assert.False(PlaySaveDataIO.TryLoad(Slot.auto).IsBattle());
    }

    [Fact]
    public void LostBattleKeepsThePartyAndRetryRestartsTheSameBattle()
    {
        Go(FluffyNavi.StartGame);
        Win(Make(CharaRace.rabbit));
        Fight(PlaceID.tree1);
        var battle = FluffySession.BeganBattle;
        // A snapshot of the party as the battle begins; after the loss it must compare equal,
        // rabbit included.
        var before = JsonConvert.SerializeObject(FluffySession.PartyMembers);

        // The first attempt picks up an item and meets a unique; the retry starts the same battle without them.
        FluffySession.BattlePickItem(ItemID.woolHat);
        FluffySession.SetUniqueState(UniqueID.hero, UniqueState.joined);
        Assert.Equal("BattleScene", Go(FluffyNavi.RetryBattle));
        Assert.Same(battle, FluffySession.BeganBattle);
        // Set by the retry, along with the same battle object being begun again.
        Assert.True(BattleEngine.needsSkipEvents);

        // The second attempt is lost with the rabbit dead and a flag set.
        FluffySession.SetEventFlag(EventFlag.sysItems);
        var team = FluffySession.ActiveTeam.members;
        var result = new ResultRawData();
        // The fox survives and every other member, here the rabbit, is passed as dead.
        FluffySession.BattleUpdateResult(team.Take(1).ToList(), team.Skip(1).ToList(), result);
        // The woolHat picked in the first attempt did not carry over into the retry's result.
        Assert.Empty(result.items);
        Assert.Equal("WorldScene", Go(() => FluffyNavi.GotoWorldMap(false)));
        Assert.Equal(before, JsonConvert.SerializeObject(FluffySession.PartyMembers));
        Assert.Empty(FluffySession.StoredSouls);
        Assert.Empty(FluffySession.PartyAllItems);
        Assert.False(FluffySession.HasEventFlag(EventFlag.sysItems));
        Assert.False(FluffySession.HasClearFlag(PlaceID.tree1));
        Assert.Equal(UniqueState.unknown, FluffySession.GetUniqueState(UniqueID.hero));
    }

    [Fact]
    public void WinMovesWhoLeftAndWhoDiedIntoSouls()
    {
        Go(FluffyNavi.StartGame);
        Win(Make(CharaRace.rabbit), CharaLoader.D.MakeUniqueData(UniqueID.hero, 3));
        Fight(PlaceID.tree1);
        var team = FluffySession.ActiveTeam.members;
        // The rabbit left the field and the hero died; only the fluffy comes back.
        FluffySession.BattleUpdateResult(team.Take(1).ToList(), team.Skip(2).ToList(), new ResultRawData());
        Assert.Equal("WorldScene", Win());
        Assert.Equal(UniqueID.fluffy, Assert.Single(FluffySession.PartyMembers).unique);
        // The rabbit's soul comes first, then the hero's, stored by its race, pumpkin.
        Assert.Equal(new[] { CharaRace.rabbit, CharaRace.pumpkin }, FluffySession.StoredSouls.Select(s => s.race));
        Assert.Equal(UniqueState.dead, FluffySession.GetUniqueState(UniqueID.hero));
    }

    [Fact]
    public void CaptureLocksThePartyUntilItMeetsAgainAndTheBackupRestoresIt()
    {
        Go(FluffyNavi.StartGame);
        Win(Make(CharaRace.rabbit), Make(CharaRace.mouse));
        FluffySession.SetClear(FluffySession.ResolvePlace(PlaceID.tree24).states[0]); // opens the prison's state
        Fight(PlaceID.tree1);
        // Null while no backup has been saved.
        Assert.Null(FluffySession.LoadBackup());

        // A lost capture battle (BattleEngine's GoToPrison).
        FluffySession.SaveBackup();
        FluffySession.SetEventFlag(EventFlag.lonelyParty);
        Assert.Equal("BattleScene", Go(() => FluffyNavi.Warp(PlaceID.prison, Transition.Warp)));
        Assert.True(FluffySession.CurrentPlaceId == PlaceID.prison && FluffySession.IsOpenedPlace(PlaceID.prison));
        Assert.Single(FluffySession.PartyMembers);
        // The two joined members are locked away; only the fox remains in the party and the active
        // team.
        Assert.Equal(2, FluffySession.PartyLockedMembers.Count);
        Assert.Single(FluffySession.ActiveTeam.members);
        Assert.False(FluffySession.CanGiveUp);
        var backup = FluffySession.LoadBackup();
        Assert.NotNull(backup);

        // Winning with the party met again (the end event of SystemMeetPartyCmd) unlocks it and drops the backup.
        var battle = FluffySession.BeganBattle;
        FluffySession.BattleUpdateResult(FluffySession.ActiveTeam.members, new(), new ResultRawData());
        // Order matters: results, then the meetParty flag, then each locked member rejoins, and
        // only then NextBattle.
        FluffySession.SetEventFlag(EventFlag.meetParty);
        FluffySession.PartyLockedMembers.ForEach(m => FluffySession.BattleTryJoin(m));
        Assert.Equal("WorldScene", Go(() => FluffyNavi.NextBattle(battle)));
        Assert.Equal(3, FluffySession.PartyMembers.Count);
        // Null rather than empty once the lock is lifted.
        Assert.Null(FluffySession.PartyLockedMembers);
        Assert.Null(FluffySession.LoadBackup());

        // Giving up in the prison instead: the backup resumes on the world map before the capture.
        Assert.Equal("WorldScene", Go(() => FluffyNavi.ResumeGame(backup)));
        Assert.Equal(PlaceID.tree1, FluffySession.CurrentPlaceId);
        Assert.Equal(3, FluffySession.PartyMembers.Count);
        Assert.False(FluffySession.IsBattle || FluffySession.HasEventFlag(EventFlag.lonelyParty));
    }

    [Fact]
    public void SavedGameResumesInTheBattleOrOnTheWorldMapItWasSavedIn()
    {
        Go(FluffyNavi.StartGame);
        Win(Make(CharaRace.rabbit));
        // Makes pillar0's state active, which Fight needs.
        FluffySession.SetClear(FluffySession.ResolvePlace(PlaceID.tree5).states[0]);
        Fight(PlaceID.pillar0);
        Assert.Equal("BattleScene", Win()); // the first of two battles: the second begins and is saved
        Assert.Equal("TitleScene", Go(FluffyNavi.BackToTitle));

        // The auto slot resumes inside pillar0's second battle with the same two-member party.
        Assert.Equal("BattleScene", Go(() => FluffyNavi.ResumeGame(PlaySaveDataIO.TryLoad(Slot.auto))));
        Assert.Equal((PlaceID.pillar0, 2), (FluffySession.CurrentPlaceId, FluffySession.PartyMembers.Count));
        Assert.Same(Active(PlaceID.pillar0).battles[1], FluffySession.BeganBattle);
        Assert.Equal(2, FluffySession.ActiveTeam.members.Count);

        Assert.Equal("WorldScene", Win());
        Assert.NotNull(FluffySession.Save(Slot._2));
        Go(FluffyNavi.BackToTitle);
        // Slot 2 was saved after the last battle was won, so it resumes on the world map with
        // pillar0 cleared.
        Assert.Equal("WorldScene", Go(() => FluffyNavi.ResumeGame(PlaySaveDataIO.TryLoad(Slot._2))));
        Assert.True(FluffySession.HasClearFlag(PlaceID.pillar0));
        Assert.False(FluffySession.IsBattle);
    }
}
