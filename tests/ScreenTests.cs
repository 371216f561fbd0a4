using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Host;

// Jobs 17 and 18: the battle screens (result window, lose curtain) and the demo end after the win at pillar0.
public class ScreenTests : TestGame
{
    // Input locks are static: a scene change left running by another test must not hold them.

    /// <summary>
    /// Fills the battle scene's ResultWindow as the scene holds it: the list with its row template (thumbnail, name,
    /// status), the total container with the power texts. Returns the window.
    /// </summary>
    static ResultWindow FillResultWindow(ResultWindow window)
    {
        var list = Child(window.gameObject, "list");
        list.SetActive(false);
        var row = Child(list, "row");
        row.AddComponent<SelectableItem>();
        var thumb = Child(row, "thumb").AddComponent<CharaThumbnail>();
        thumb.Set("raceImage", Child(thumb.gameObject, "race").AddComponent<Image>()).Set("shadow", Child(thumb.gameObject, "shadow").AddComponent<Image>());
        var name = Child(row, "name").AddComponent<Text>();
        name.rectTransform.sizeDelta = new Vector2(160, 16);
        row.AddComponent<ResultCharaItem>().Set("thumbnail", thumb).Set("nameText", name).Set("statusText", Child(row, "status").AddComponent<Text>());
        var resultList = list.AddComponent<ResultList>();
        list.SetActive(true);
        var total = Child(window.gameObject, "total");
        return window.Set("resultList", resultList).Set("totalContainer", total)
            .Set("totalPowerText", Child(total, "power").AddComponent<Text>()).Set("diffPowerText", Child(total, "diff").AddComponent<Text>());
    }

    static void Press()
    {
        var ok = FluffyInput.config.GetKeyboard(CButton.OK);
        Keyboard.current.Press(ok);
        Engine.Step();
        Keyboard.current.Release(ok);
        Engine.Step();
    }

    [Fact]
    public void ResultWindowShowsTheRowsOfTheBattleResultAndCountsThePartyPower()
    {
        // The scene's sprite sources: the chara loader (palettes, blank sheets: art is an engine asset) and the item sheet.
        var mat = new SpriteRenderer().sharedMaterial;
        new GameObject("CharaLoader").AddComponent<CharaLoader>().Set("paletteMaterial", mat).Set("colorMaterial", mat).Set("areaMaterial", mat)
            .Set("partyColors", new List<PartyColorParameter> { new(), new() });
        foreach (var r in new[] { CharaRace.fox, CharaRace.mouse, CharaRace.rabbit })
            Engine.AddAsset("chara_" + r, new Texture2D(4 * r.SpriteSize().x, 5 * r.SpriteSize().y));
        new GameObject("ItemCharaFactory").AddComponent<ItemCharaFactory>().Set("texture", new Texture2D(64, 64));
        var window = FillResultWindow(new GameObject("ResultWindow", typeof(RectTransform)).AddComponent<ResultWindow>());
        var text = (string field) => ((Text)typeof(ResultWindow).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window)).text;

        CharaData Make(CharaRace race, int level) => CharaLoader.D.MakeCharaData(race, level);
        var before = Make(CharaRace.fox, 2);
        var after = before;
        after.level = 3;
        BattleMath.Grow(ref after, 1f);
        var (dead, deadGuest, newer, join) = (Make(CharaRace.mouse, 3), Make(CharaRace.mouse, 2), Make(CharaRace.rabbit, 2), Make(CharaRace.rabbit, 4));
        // What BattleEngine.UpdateParty hands over after a win.
        var raw = new ResultRawData { newPartyPower = 1000, formation = Formation.circle };
        raw.grows.Add((before, after));
        raw.deads.Add((dead, MemberRole.member));
        raw.deads.Add((deadGuest, MemberRole.guest));
        raw.newer.Add(newer);
        raw.joins.Add(join);
        raw.items.Add(ItemID.woolHat);
        raw.flashed.Add(BattleCommand.charge);
        var sum = BattleMath.CalcPower(after) - BattleMath.CalcPower(before) - BattleMath.CalcPower(dead) + BattleMath.CalcPower(newer) + BattleMath.CalcPower(join);

        var closed = false;
        IEnumerator Run() { yield return window.ShowResult(raw); closed = true; }
        window.StartCoroutine(Run());
        for (int i = 0; i < 200 && !window.transform.Find("total").gameObject.activeSelf; i++) Engine.Step(0.1f);
        // The old power first: the new total less the rows' changes (a dead guest counts 0).
        Assert.Equal((1000 - sum).ToString("#,0;"), text("totalPowerText"));

        var rows = window.GetComponentsInChildren<ResultCharaItem>().Select(r => (r.name, r.transform.Find("status").GetComponent<Text>().text)).ToArray();
        string Info<T>(T id) where T : struct, Enum => SingletonBehaviour<InfoTable<T>>.Instance.GetInfo(id).name;
        Assert.Equal(new[] { (after.name, "lv up !"), (dead.name, "dead..."), (deadGuest.name, "dead..."), (newer.name, "join !"), (join.name, "join !"),
            (Info(ItemID.woolHat), "get !"), (Info(BattleCommand.charge), "new !"), (Info(Formation.circle), "learn !") }, rows);

        for (int i = 0; i < 100 && text("diffPowerText") != sum.ToString("+#,0;-#,0;"); i++) Engine.Step(0.1f);
        Engine.Step(); // the count's last frame
        Assert.Equal("1,000", text("totalPowerText"));
        Assert.False(closed);
        Press();
        Assert.True(closed);
    }

    [Theory]
    [InlineData(1, true)]   // the pillar's own battle: its end event sets the pillar0 flag, the trial ends
    [InlineData(0, false)]  // the battle before it: play goes on to the pillar's battle
    public void WinAtPillar0EndsTheTrialAndReturnsToTheTitle(int battle, bool trialEnds)
    {
        Prefabs.AddCurtain();
        FluffySession.Initialize(FluffySession.GameMode.story);
        FluffySession.CurrentPlaceId = PlaceID.pillar0;
        FluffySession.WillBeginBattle(FluffySession.CurrentPlace.states[0].battles[battle]);
        SceneManager.LoadSceneAsync("BattleScene");
        var engine = BattleScene.Build();
        var window = FillResultWindow(engine.GetComponentInChildren<ResultWindow>(true));
        var phase = typeof(BattleEngine).GetField("phase", BindingFlags.NonPublic | BindingFlags.Instance);
        for (int i = 0; i < 3000 && phase.GetValue(engine).ToString() != "Battle"; i++) Engine.Step();
        // The enemy team is beaten (BattleEngineController.CheckEndBattle).
        typeof(BattleEngine).GetMethod("StartEndBattle", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(engine, new object[] { BattleEngine.ctrl.Team(PartyColor.enemy).Master, true });
        var scene = SceneManager.GetActiveScene();
        Assert.Equal("BattleScene", scene.name);
        for (int i = 0; i < 3000 && SceneManager.GetActiveScene() == scene; i++)
        {
            if (window.gameObject.activeSelf) Press(); // skips, then closes the result
            else Engine.Step();
        }
        for (int i = 0; i < 100 && FluffyNavi.IsTransitioning; i++) Engine.Step(0.1f);
        Assert.True(FluffyApp.IsDemo);
        Assert.Equal(trialEnds ? "TitleScene" : "BattleScene", SceneManager.GetActiveScene().name);
        if (!trialEnds) Assert.Equal(1, FluffySession.BeganBattle.index);
    }

    [Fact]
    public void LoseCurtainOffersGiveUpAsTheSessionAllowsAndFallsBackToTheTitleWithoutABackup()
    {
        Prefabs.AddCurtain();
        FluffySession.Initialize(FluffySession.GameMode.story);
        FluffySession.WillBeginBattle(FluffySession.CurrentPlace.states[0].battles[0]);
        SceneManager.LoadSceneAsync("BattleScene");
        // The battle scene's lose curtain with its buttons.
        var lose = new GameObject("LoseCurtain", typeof(RectTransform), typeof(RawImage), typeof(CanvasGroup)).AddComponent<LoseCurtain>();
        var (giveup, backup) = (Child(lose.gameObject, "giveup"), Child(lose.gameObject, "backup"));
        lose.Set("text", Child(lose.gameObject, "text").AddComponent<Text>()).Set("firstButton", Child(lose.gameObject, "retry").AddComponent<Button>())
            .Set("giveup", giveup).Set("backup", backup);
        void Show()
        {
            lose.StartCoroutine(lose.ShowLose());
            for (int i = 0; i < 20; i++) Engine.Step(0.1f);
        }
        Show();
        // The opening is not left by giving up until it is cleared; no capture, no backup.
        Assert.False(giveup.activeSelf || backup.activeSelf);
        Assert.True(lose.GetComponent<CanvasGroup>().interactable);
        FluffySession.SetClear(FluffySession.CurrentPlace.states[0]);
        Show();
        Assert.True(giveup.activeSelf);
        Assert.False(backup.activeSelf);

        lose.BackupBattle();
        for (int i = 0; i < 100 && FluffyNavi.IsTransitioning; i++) Engine.Step(0.1f);
        Assert.Equal("TitleScene", SceneManager.GetActiveScene().name);
    }
}
