using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;
using UnityEngine.UI;

/// <summary>Builds menu objects as their scene or prefab holds them: every serialized reference filled with an object of its type.</summary>
public static class MenuScene
{
    const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    public static T Make<T>(Transform parent = null, bool active = true) where T : Component => (T)Make(typeof(T), parent, active);

    public static Component Make(Type type, Transform parent = null, bool active = true) => Make(type, parent, 5, active);

    static Component Make(Type type, Transform parent, int depth, bool active = true)
    {
        var go = new GameObject(type.Name, typeof(RectTransform));
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        var c = type == typeof(RectTransform) ? go.transform : go.AddComponent(type);
        if (depth > 0) foreach (var b in go.GetComponents<MonoBehaviour>()) Wire(b, go.transform, depth - 1);
        go.SetActive(active);
        return c;
    }

    // a component beside others on one object, filled as Make fills them
    public static T Add<T>(Component at) where T : Component
    {
        var c = at.gameObject.AddComponent<T>();
        Wire(c, at.transform, 4);
        return c;
    }

    static void Wire(Component c, Transform at, int depth)
    {
        for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(F))
            {
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(c) != null) continue;
                var ft = f.FieldType;
                var el = ft.IsArray ? ft.GetElementType() : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
                if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract) f.SetValue(c, Make(ft, at, depth));
                else if (el != null && typeof(Component).IsAssignableFrom(el) && !el.IsAbstract)
                {
                    // a list is grown from one template row; an array holds fixed slots (CharaInfoPanel fills 8 labels)
                    var list = (IList)Activator.CreateInstance(ft, ft.IsArray ? new object[] { 8 } : null);
                    for (int i = 0; i < (ft.IsArray ? 8 : 1); i++)
                        if (ft.IsArray) list[i] = Make(el, at, depth); else list.Add(Make(el, at, depth));
                    f.SetValue(c, list);
                }
                else if (ft == typeof(GameObject)) f.SetValue(c, Make(typeof(RectTransform), at, 0).gameObject);
                else if (ft == typeof(Material)) f.SetValue(c, new SpriteRenderer().sharedMaterial);
            }
    }

    // a prefab built by Make, loadable under its type name
    public static T Prefab<T>() where T : Component
    {
        var c = Make<T>(null, false);
        Engine.AddAsset(typeof(T).Name, c.gameObject);
        return c;
    }

    /// <summary>What a menu test stands on: the sound player prefab, sprite sheets, the balloon prefab and an EventSystem.</summary>
    public static void Boot()
    {
        Prefabs.AddSoundPlayer();
        Prefab<Balloon>();
        Make<EventSystem>();
        foreach (CharaRace r in Enum.GetValues(typeof(CharaRace)))
        {
            var s = r.SpriteSize();
            Engine.AddAsset("chara_" + r, new Texture2D(4 * s.x, 5 * s.y));
        }
    }

    // an item row as the lists hold it (its CanvasGroup dims rows that cannot be used)
    public static ItemMenuItem Item(Transform list)
    {
        var item = Make<ItemMenuItem>(list);
        item.gameObject.AddComponent<CanvasGroup>();
        return item;
    }

    public static void Tap(params Key[] keys)
    {
        foreach (var k in keys)
        {
            Keyboard.current.Press(k);
            Engine.Step();
            Keyboard.current.Release(k);
            Engine.Step();
        }
    }

    public static IEnumerator Then(IEnumerator e, Action end) { yield return e; end(); }

    public static void Run(Func<bool> until, int max = 2000, Key? hold = null)
    {
        for (var i = 0; i < max && !until(); i++)
        {
            if (hold is Key k) { if (i % 2 == 0) Keyboard.current.Press(k); else Keyboard.current.Release(k); }
            Engine.Step();
        }
        if (hold is Key key) Keyboard.current.Release(key);
    }
}

public class FlowerTests : TestGame
{

    // The battle scene's BattleEngine with its message container and UI sub-engine (as its Start makes it; the rest of the battle is
    // not needed), and the FlowerMenu prefab with one template panel per seed type, as BattleEngine.ui pops it.
    public FlowerTests()
    {
        MenuScene.Boot();
        Stage();
        var menu = MenuScene.Make<FlowerMenu>(null, false);
        menu.gameObject.AddComponent<SelectableAutoNavigator>();
        foreach (var t in new[] { typeof(FlowerSeedCharaPanel), typeof(FlowerSeedSkillPanel), typeof(FlowerSeedGenePanel),
            typeof(FlowerSeedItemPanel), typeof(FlowerSeedAuthPanel), typeof(FlowerSeedFormationPanel) }) MenuScene.Make(t, menu.transform);
        MenuScene.Make<FormationPosIcon>(menu.GetComponentInChildren<FormationPositions>(true).transform).gameObject.AddComponent<Outline>();
        Engine.AddAsset("FlowerMenu", menu.gameObject);
        FluffySession.Initialize(FluffySession.GameMode.story);
    }

    public override void Dispose()
    {
        BattleEngine.ui.Dispose();
        base.Dispose();
    }

    // what the menu needs of the battle scene (built again after each scene change)
    static void Stage()
    {
        var engine = new GameObject("BattleEngine");
        engine.SetActive(false);
        engine.AddComponent<BattleEngine>().Set("msgContainer", MenuScene.Make<DialogFactory>());
        new BattleEngine.BattleEngineUI().Setup(engine.GetComponent<BattleEngine>());
    }

    // Pops the menu over three seeds as RogueEngine.ShowFlowers does, and holds OK on the middle one until it has bloomed.
    static void Bloom(FlowerSeed seed, Key? page = null)
    {
        var seeds = new List<FlowerSeed> { new(ItemID.antler, new List<int> { 3 }), seed, new(Formation.cross) };
        var done = false;
        BattleEngine.msg.StartCoroutine(MenuScene.Then(RogueEngine.ShowFlowers(seeds), () => done = true));
        MenuScene.Run(() => false, 40);
        if (page is Key k) MenuScene.Run(() => false, 2, k);
        Keyboard.current.Press(Key.Space);
        MenuScene.Run(() => false, 110);
        Keyboard.current.Release(Key.Space);
        MenuScene.Run(() => done, 600, Key.Space);
        Assert.True(done);
    }

    [Fact]
    public void RogueRewardBloomsTheHeldSeedAndSpendsItsSouls()
    {
        for (int i = 0; i < 3; i++) FluffySession.StoredSouls.Add(new SoulData(i + 1, CharaLoader.D.MakeCharaData(CharaRace.mouse, 2)));
        Bloom(new FlowerSeed(CharaLoader.D.MakeCharaData(CharaRace.rabbit, 3), new List<int> { 1, 2 }));

        var joined = FluffySession.PartyMembers[1];
        Assert.Equal((CharaRace.rabbit, 1, 1), (joined.Race, joined.id, joined.formIdx));
        Assert.Equal(new[] { 3 }, FluffySession.StoredSouls.Select(s => s.id));
        Assert.Empty(FluffySession.PartyAllItems);
        Assert.Equal(Formation.boardB, FluffySession.PartyOwnedFormations[0].id);
    }

    // A rogue run as the game plays it (`rogue 2`): each win hands the battle team over (BattleEngine.UpdateParty), EndBattle
    // pops the flowers, then the next battle begins in a new battle scene; after the last one the run ends on the world map.
    [Fact]
    public void RogueRewardsReachTheNextBattleAndStayInThePartyAfterTheRun()
    {
        Prefabs.AddCurtain();
        void Go(Action navi)
        {
            navi();
            for (int i = 0; i < 100 && FluffyNavi.IsTransitioning; i++) Engine.Step(0.05f);
            MenuScene.Make<EventSystem>();
            Stage();
        }
        void Win(FlowerSeed seed, Key? page = null)
        {
            FluffySession.BattleUpdateResult(FluffySession.ActiveTeam.members, new(), new ResultRawData());
            Bloom(seed, page);
            Go(() => FluffyNavi.NextBattle(FluffySession.BeganBattle));
        }
        Go(FluffyNavi.StartRogue);
        RogueEngine.Setup(2);
        Go(() => FluffyNavi.NextBattle(FluffySession.BeganBattle));
        Win(new FlowerSeed(CharaLoader.D.MakeCharaData(CharaRace.rabbit, 3), new List<int>()));
        Assert.Equal(new[] { CharaRace.fox, CharaRace.rabbit }, FluffySession.ActiveTeam.members.Select(m => m.Race));
        Win(new FlowerSeed(new CharaSkill { id = SkillID.cureMagic }, new List<int>()), Key.P);

        Assert.Equal("WorldScene", SceneManager.GetActiveScene().name);
        Assert.Equal((CharaRace.rabbit, SkillID.cureMagic), (FluffySession.PartyMembers[1].Race, FluffySession.PartyMembers[1]._skill.id));
    }

    // Each seed type's bloom as its panel's BloomImpl says; skill and gene go to the member paged to (fluffy first, then the rabbit).
    [Theory]
    [InlineData(FlowerSeed.SeedType.Skill)]
    [InlineData(FlowerSeed.SeedType.Gene)]
    [InlineData(FlowerSeed.SeedType.Item)]
    [InlineData(FlowerSeed.SeedType.Auth)]
    [InlineData(FlowerSeed.SeedType.Formation)]
    public void EachSeedTypeChangesThePartyAsItsPanelSays(FlowerSeed.SeedType type)
    {
        var rabbit = CharaLoader.D.MakeCharaData(CharaRace.rabbit, 3);
        FluffySession.PartyUpdateMember(rabbit);
        var fluffy = FluffySession.PartyMembers[0];
        fluffy.gene = new CharaParameterC(2000, 1000, 600, 600);
        FluffySession.PartyUpdateMember(fluffy);
        switch (type)
        {
            case FlowerSeed.SeedType.Skill:
                Bloom(new FlowerSeed(new CharaSkill { id = SkillID.cureMagic }, new List<int>()), Key.P);
                Assert.Equal(SkillID.cureMagic, FluffySession.PartyMembers[1]._skill.id);
                Assert.Equal(fluffy._skill.id, FluffySession.PartyMembers[0]._skill.id);
                break;
            case FlowerSeed.SeedType.Gene:
                Bloom(new FlowerSeed(new CharaParameterC(4000, 600, 1000, 600), new List<int>()));
                var grown = FluffySession.PartyMembers[0];
                // average (3000, 800, 800, 600): a tenth of it joins the stats, and each gene keeps the better of the two
                Assert.Equal((fluffy.param.hp + 3, fluffy.param.atk + 1, fluffy.param.def + 1, fluffy.param.men + 1), (grown.param.hp, grown.param.atk, grown.param.def, grown.param.men));
                Assert.Equal((3000, 1000, 800, 600), (grown.gene.hp, grown.gene.atk, grown.gene.def, grown.gene.men));
                break;
            case FlowerSeed.SeedType.Item:
                Bloom(new FlowerSeed(ItemID.bow, new List<int>()));
                Assert.Equal((ItemID.bow, 1), (FluffySession.PartyAllItems.Single().id, FluffySession.PartyAllItems.Single().count));
                break;
            case FlowerSeed.SeedType.Auth:
                Bloom(new FlowerSeed(CharaFamily.aqua));
                Assert.True(FluffySession.HasEventFlag(EventFlag.authAqua));
                break;
            case FlowerSeed.SeedType.Formation:
                Bloom(new FlowerSeed(Formation.circle));
                Assert.Equal(new[] { Formation.circle, Formation.boardB, Formation.boardF }, FluffySession.PartyOwnedFormations.Select(f => f.id));
                Assert.Equal(Formation.circle, FluffySession.ActiveTeam.formation);
                break;
        }
    }

    // ForgeMenu: OK on the recipe, Up to "作る", OK; materials come from the stock first, then from a member wearing one.
    [Fact]
    public void ForgingSpendsTheMaterialsAndAddsTheProduct()
    {
        MenuScene.Prefab<ChoiceDialog>();
        var forge = MenuScene.Make<ForgeMenu>(null, false);
        var list = forge.GetComponentInChildren<ScrollContainer>(true);
        list.gameObject.AddComponent<SelectableAutoNavigator>();
        MenuScene.Item(list.transform);
        var mats = MenuScene.Make<RectTransform>(forge.transform);
        MenuScene.Item(mats);
        forge.Set("materialContainer", mats);
        FluffySession.PartyPushItem(ItemID.bugJelly);
        FluffySession.PartyPushItem(ItemID.bugJelly);
        var menu = new MenuPartyData();
        FluffySession.PartyPopItem(ItemID.bugJelly);
        menu.Current.Equip(ItemID.bugJelly);
        forge.gameObject.SetActive(true);
        MenuScene.Run(() => false, 3);

        int Count(ItemID id) => FluffySession.PartyAllItems.Find(i => i.id == id).count;
        for (int i = 0; i < 3; i++)
        {
            MenuScene.Tap(Key.Space, Key.W, Key.Space);
            MenuScene.Run(() => forge.IsOverlayCancellable, 100, Key.Space);
        }
        Assert.Equal((2, 0), (Count(ItemID.scout), Count(ItemID.bugJelly)));
        Assert.Equal(ItemID.none, FluffySession.PartyMembers[0].item);
    }

    // LayoffMenu popped as an overlay scene over the battle: members leave one by one (a cancel keeps them) until the party is within MaxTeam, then it closes.
    [Fact]
    public void LayoffBringsThePartyDownToMaxTeam()
    {
        MenuScene.Prefab<ChoiceDialog>();
        for (int i = 0; i < FluffyApp.MaxTeam + 1; i++) FluffySession.PartyUpdateMember(CharaLoader.D.MakeCharaData(CharaRace.mouse, 1));
        FluffyNavi.Pop(FluffyMenu.LayoffMenu, BattleEngine.msg);
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("LayoffMenu"));
        MenuScene.Make<EventSystem>();
        var canvas = MenuScene.Make<Canvas>(null, false);
        var layoff = MenuScene.Make<LayoffMenu>(canvas.transform);
        var grid = layoff.GetComponentInChildren<ScrollContainer>(true);
        MenuScene.Make<CharaSummaryItem>(grid.transform).gameObject.AddComponent<SelectableItem>();
        var overlay = MenuScene.Make<Overlay>(canvas.transform).Set("blockCancelDelegate", layoff.gameObject);
        MenuScene.Make<Camera>(overlay.transform);
        canvas.gameObject.SetActive(true);
        MenuScene.Run(() => false, 3);

        var msg = layoff.GetComponentInChildren<DialogFactory>();
        void Leave(int id, bool ok)
        {
            grid.GetComponentsInChildren<CharaSummaryItem>().First(s => s.ID == id).GetComponent<SelectableItem>().Select();
            MenuScene.Tap(ok ? new[] { Key.Space, Key.W, Key.Space } : new[] { Key.Space, Key.Space });
            MenuScene.Run(() => !layoff || !msg.IsShown, 100, Key.Space);
        }
        Leave(5, true);
        Leave(6, false);
        Assert.True(layoff);
        Leave(7, true);
        Assert.False(layoff);
        Assert.False(SceneManager.GetSceneByName("LayoffMenu").isLoaded);
        Assert.Equal(new[] { 5, 7 }, Enumerable.Range(0, FluffyApp.MaxTeam + 2).Except(FluffySession.PartyMembers.Select(m => m.id)));
        Assert.Equal(2, FluffySession.StoredSouls.Count);
    }
}
