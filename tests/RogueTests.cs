using System.Linq;
using UnityEngine;
using Xunit;

public class RogueTests : TestGame
{
    // The families of a table with their weights, read back through its draws, in enum order.
    static string Weights(RateTable<CharaFamily> t)
        => string.Join(" ", Enumerable.Range(0, t.SumRate).GroupBy(r => t.Random(r).Value).Select(g => g.Key + "" + g.Count()));

    static string Enemies(StoryData.State s) => string.Join("|", s.battles.Select(b => string.Join(" ", b.enemy.members.Select(m => m.race))));

    [Fact]
    public void RogueRunAddsSheetBattlesAndComesBackAfterALoad()
    {
        Prefabs.AddCurtain();
        FluffyNavi.StartRogue();
        Settle();
        var state = FluffySession.CurrentPlace.states[0];
        Assert.Equal((PlaceID.rogue, false), (FluffySession.CurrentPlaceId, FluffySession.IsRogueMode));
        Assert.Same(state.battles[0], FluffySession.BeganBattle);

        // Its begin event as EventPlayer runs it: the starters, `rogue 5` (synced), `next`.
        var cmds = EventParser.Load("e_" + FluffySession.BeganBattle.script + "_begin");
        Assert.Equal(new[] { "SystemRogueStarterCmd", "SystemRogueCmd", "SystemNextCmd" }, cmds.Select(c => c.GetType().Name));
        ((ISyncableEvent)cmds[1]).ExecuteSync(false);
        Assert.True(FluffySession.IsRogueMode);
        Assert.Equal(6, state.battles.Count);
        for (int rank = 0; rank < 5; rank++)
        {
            var b = state.battles[rank + 1];
            Assert.Equal((rank + 1, $"{rank + 1}/5", rank + 2), (b.index, b.subTitle, b.enemy.rank));
            Assert.All(b.enemy.members, m => Assert.Contains(m.race.Family().ToString(), Weights(RogueSheet.RogueTable(rank / 5f))));
        }
        Assert.Equal("rogue99", state.battles[5].script);
        var enemies = Enemies(state);

        // `next` (BattleEngine.navi.GoNext) starts the first rogue battle and saves; the run is then resumed from the save.
        FluffyNavi.NextBattle(FluffySession.BeganBattle);
        Settle();
        FluffySession.Clear();
        FluffyNavi.ResumeGame(PlaySaveDataIO.TryLoad(Slot.auto));
        Settle();
        Assert.Equal((true, 1, "1/5"), (FluffySession.IsRogueMode, FluffySession.BeganBattle.index, FluffySession.BeganBattle.subTitle));
        Assert.Equal(enemies, Enemies(FluffySession.CurrentPlace.states[0]));
    }

    // The shipped roguesheet's 5 rows; depth * 5 picks the two rows to blend.
    [Theory]
    [InlineData(0f, "beast40 aqua30 magic10 regia5 plant15")]                     // row 0
    [InlineData(0.04f, "beast38 aqua30 magic11 gear1 regia6 plant14")]            // 80% row 0, 20% row 1
    [InlineData(0.99f, "beast10 aqua10 magic20 gear25 daemon15 regia10 plant10")] // 4.95: no row after the last
    public void RogueTableBlendsTheTwoRowsAroundTheDepth(float depth, string weights)
        => Assert.Equal(weights, Weights(RogueSheet.RogueTable(depth)));

    [Fact]
    public void SeedsComeFromTheStoredSoulsAndTheSoulMeterFlag()
    {
        FluffySession.Initialize(FluffySession.GameMode.story);
        FluffySession.StoredSouls.Add(new SoulData(7, CharaLoader.D.MakeCharaData(CharaRace.rabbit, 3)));
        // A soul race gives a weak and a strong seed of it; a plain mouse with no souls makes three.
        var seeds = RogueEngine.SelectSeeds(3);
        Assert.Equal(new[] { "rabbit 7", "rabbit 7", "mouse " }, seeds.Select(s => s.Chara.Value.Race + " " + string.Join(",", s.Souls)).OrderDescending());
        // The soul meter adds one more seed fed by the souls.
        FluffySession.SetEventFlag(EventFlag.soulMeter);
        Assert.All(RogueEngine.SelectSeeds(3), s => Assert.Equal(new[] { 7 }, s.Souls));
    }
}
