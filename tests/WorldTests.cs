using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static OptionTests;

public class WorldTests : TestGame
{
    public override void Dispose()
    {
        BattleEngine.env = null;
        base.Dispose();
    }

    [Fact]
    public void WorldMapOpensClearsAndOffersPractice()
    {
        var table = SingletonBehaviour<WorldMapTable>.Instance;
        Assert.Equal((new Vector2(96, 192), PlaceType.autumn), (table.GetPos(PlaceID.tree2, 2f), table.GetType(PlaceID.warp2)));  // placesheet rows

        Prefabs.AddCurtain();
        FluffyNavi.StartGame();
        Settle();
        var opening = FluffySession.ResolvePlace(PlaceID.opening);
        var tree1 = FluffySession.ResolvePlace(PlaceID.tree1);
        Assert.Same(opening.states[0], FluffySession.GetActiveState(opening));
        Assert.Null(FluffySession.GetActiveState(tree1));   // keyed on the opening's clear
        Assert.Null(FluffySession.ResolvePracticeBattle(PlaceID.opening));

        // The win clears the opening and loads the world map, which opens the places keyed on that clear that its lines
        // lead to (tree1, other1); tree2, behind tree1, stays closed.
        FluffyNavi.ClearState(FluffySession.BeganBattle.Parent);
        Settle();
        Assert.True(FluffySession.HasClearFlag(PlaceID.opening) && FluffySession.IsNowOpenedPlace(PlaceID.opening));
        Assert.Null(FluffySession.GetActiveState(opening));
        Assert.False(FluffySession.IsOpenedPlace(PlaceID.tree1));
        var places = WorldScene();
        for (int i = 0; i < 150; i++) Engine.Step();
        Assert.Equal(new[] { true, true, true, false }, places.Select(p => FluffySession.IsOpenedPlace(p.ID) && p.IsOpened));
        Assert.Same(tree1.states[0], FluffySession.GetActiveState(tree1));

        // The cleared place offers a practice battle of its enemies (two mice, rank 1); winning it closes nothing.
        var (state, battle) = FluffySession.ResolvePracticeBattle(PlaceID.opening).Value;
        Assert.Equal((true, opening, PlaceType.forest, 1), (state.IsRandom, state.Parent, battle.PlaceType, battle.enemy.rank));
        Assert.Equal(Enumerable.Repeat(CharaRace.mouse, RogueEngine.MemberCount(1)), battle.enemy.members.Select(m => m.race));
        FluffySession.WillBeginBattle(battle);
        FluffySession.SetClear(state);
        Assert.NotNull(FluffySession.ResolvePracticeBattle(PlaceID.opening));
    }

    /// <summary>
    /// The WorldScene's objects that WorldEngine.Start and the places look up, as the scene holds them: the place loader,
    /// the engine with its cursor, tree, camera and infos, and the places opening, tree1, other1, tree2 with trigger
    /// lines opening -> tree1, other1 and tree1 -> tree2 (art blank, materials the default sprite one).
    /// </summary>
    static WorldPlace[] WorldScene()
    {
        Prefabs.AddSoundPlayer();
        var s = CharaRace.fox.SpriteSize();
        Engine.AddAsset("chara_fox", new Texture2D(4 * s.x, 5 * s.y));   // the cursor: the party leader's sheet
        var mat = new SpriteRenderer().sharedMaterial;
        new GameObject("PlaceLoader").AddComponent<PlaceLoader>().Set("paletteMaterial", mat).Set("placeTexture", new Texture2D(64 * 20, 96));
        var root = new GameObject("WorldEngine");
        root.SetActive(false);
        var tree = Add<WorldTree>(root, "Tree");
        var leaf = Add<SpriteRenderer>(tree.gameObject, "mainLeaf");
        for (int i = 0; i < 4; i++) Add<TreeChangeMask>(leaf.gameObject, "clean" + i);   // the pillars' masks
        tree.Set("backImage", Add<SpriteRenderer>(tree.gameObject, "back")).Set("mainLeafImage", leaf).Set("extImage", Add<SpriteRenderer>(tree.gameObject, "ext"))
            .Set("spreadMask", Add<TreeChangeMask>(tree.gameObject, "spread")).Set("returnMask", Add<TreeChangeMask>(tree.gameObject, "return"))
            .Set("leafSprites", new Sprite[3]).Set("eventCamera", Add<BattleCamera>(root, "EventCamera"));
        var (menu, place, action) = (Add<WorldMenuInfo>(root, "MenuInfo"), Add<PlaceInfo>(root, "PlaceInfo"), Add<WorldActionInfo>(root, "ActionInfo"));
        action.gameObject.AddComponent<HudPresenterFade>();
        root.AddComponent<WorldEngine>().Set("cursor", Add<WorldCursor>(root, "Cursor")).Set("tree", tree).Set("battleCamera", Add<BattleCamera>(root, "Main Camera"))
            .Set("menuInfo", menu.Set("newBadge", Host.Child(menu.gameObject, "new"))).Set("actionInfo", action.Set("icon", Add<Image>(action.gameObject, "icon")).Set("text", Add<Text>(action.gameObject, "text")))
            .Set("placeInfo", place.Set("nameText", Add<Text>(place.gameObject, "name")).Set("descText", Add<Text>(place.gameObject, "desc")));
        var places = new[] { PlaceID.opening, PlaceID.tree1, PlaceID.other1, PlaceID.tree2 }.Select(id => Add<WorldPlace>(root, id.ToString()).Set("id", id)).ToArray();
        foreach (var (from, to, dir) in new[] { (0, 1, WorldDirection.up), (0, 2, WorldDirection.right), (1, 3, WorldDirection.up) })
        {
            var line = Add<NextConnection>(places[from].gameObject, "line");
            line.GetComponent<LineRenderer>().sharedMaterial = mat;
            line.Set("nextPlace", places[to]).Set("startDirection", dir).Set("endDirection", dir.Invert()).Set("isTrigger", true);
        }
        root.SetActive(true);
        return places;
    }

    [Fact]
    public void ClearedWarpPlacesPutWarpPointsInTheThreeSlotsAndWarpBetweenThem()
    {
        Assert.Equal(EventFlag.warp2, WarpInfo.Info(PlaceID.warp2).Value.flag);
        Assert.Equal(EventFlag.warp0, WarpInfo.Info(PlaceID.opening).Value.flag);
        Assert.Null(WarpInfo.Info(PlaceID.tree1));

        // The opening won, then warp2 won: warp2's end event sets its warp flag and the opening's.
        Prefabs.AddCurtain();
        FluffyNavi.StartGame();
        Settle();
        FluffyNavi.ClearState(FluffySession.BeganBattle.Parent);
        Settle();
        var (opening, warp2) = (FluffySession.ResolvePlace(PlaceID.opening), FluffySession.ResolvePlace(PlaceID.warp2));
        Assert.Null(FluffySession.GetActiveState(opening));   // no warp point while there is none to warp to
        FluffySession.CurrentPlaceId = PlaceID.warp2;
        FluffyNavi.StartBattle(warp2.states[0].battles[0]);
        Settle();
        EventParser.Load("e_" + FluffySession.BeganBattle.script + "_end").ForEach(c => ((ISyncableEvent)c).ExecuteSync(false));
        FluffyNavi.ClearState(FluffySession.BeganBattle.Parent);
        Settle();

        // warp2 now holds its loop: an event-only battle whose begin event puts the warp points, pops the warp menu, goes back.
        var loop = FluffySession.GetActiveState(warp2);
        Assert.Equal(("loop", 0), (loop.name, loop.battles[0].enemy.members.Count));
        var cmds = EventParser.Load("e_" + loop.battles[0].script + "_begin");
        Assert.Equal(new[] { "FieldPutWarpCmd", "FieldWarpMenuCmd", "SystemBackCmd" }, cmds.Select(c => c.GetType().Name));

        // Unity's part: the battle scene's EffectFactory and the EffectWarp prefab (a circle, front/back and their fire sprites).
        var sprites = new List<Sprite> { Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), Vector2.zero) };   // art: blank
        var prefab = new GameObject("EffectWarp");
        prefab.SetActive(false);
        var warp = prefab.AddComponent<EffectWarp>().Set("circle", prefab.AddComponent<SpriteRenderer>());
        foreach (var part in new[] { "front", "back", "frontFire", "backFire" })
        {
            var go = new GameObject(part, typeof(SpriteRenderer));
            go.transform.SetParent(prefab.transform, false);
            warp.Set(part, go.AddComponent<AnimationSprite>().Set("sprites", sprites));
        }
        Engine.AddAsset("EffectWarp", prefab);
        new GameObject("Effects").AddComponent<EffectFactory>();
        new BattleEngine.BattleEngineEnvironment().Setup(null);   // the battle scene's (an open warp's sprites read its place type)

        ((ISyncableEvent)cmds[0]).ExecuteSync(false);
        var warps = EffectFactory.Instance.GetComponentsInChildren<EffectWarp>();
        Assert.Equal(new[] { PlaceID.opening, PlaceID.warp1, PlaceID.warp3 }, warps.Select(w => w.Info.place));
        Assert.Equal(new[] { new Vector2(10, -40), new Vector2(60, 0), new Vector2(10, 40) }, warps.Select(w => (Vector2)w.transform.localPosition));
        Assert.Equal(new[] { true, false, false }, warps.Select(w => w.IsOpened));   // the warp menu has one to offer

        // The warp menu's warp (FieldWarpCmd.Warp): through a warp point it begins the target's loop; without, the world map.
        FluffyNavi.Warp(PlaceID.opening, Transition.Warp);
        Settle();
        var began = FluffySession.BeganBattle.Parent;
        Assert.Equal(("BattleScene", PlaceID.opening, "loop"), (SceneManager.GetActiveScene().name, began.Parent.id, began.name));
        FluffyNavi.Warp(PlaceID.warp2, null);
        Settle();
        Assert.Equal(("WorldScene", PlaceID.warp2), (SceneManager.GetActiveScene().name, FluffySession.CurrentPlaceId));
    }

    // The active state of a place with states written "name:target value;target value", in a session with the fluffy
    // (a fox) in the party, the flag joinedHero set, and tree1 cleared on its states "main" and "loop".
    static StoryData.State Active(PlaceID id, params string[] states)
    {
        var party = new PartyData();
        party.Init(CharaLoader.D.MakeUniqueData(UniqueID.fluffy, 2, null, ItemID.none));
        FluffySession.Initialize(new PlaySaveData
        {
            story = "story_beta", party = party, eventFlags = { EventFlag.joinedHero },
            clearFlags = { new() { placeId = PlaceID.tree1, stateName = "main" }, new() { placeId = PlaceID.tree1, stateName = "loop" } },
        });
        var place = new StoryData.Place { id = id, states = states.Select(s => s.Split(':')).Select(s => new StoryData.State
        {
            name = s[0], battles = new(),
            keys = s[1].Split(';', StringSplitOptions.RemoveEmptyEntries).Select(k => k.Split(' '))
                .Select(k => new StoryData.State.Key { target = Enum.Parse<StoryData.State.Key.Target>(k[0]), value = k[1] }).ToList(),
        }).ToList() };
        new StoryData { places = new() { place } }.Normalized();
        return FluffySession.GetActiveState(place);
    }

    [Theory]
    [InlineData(PlaceID.tree2, "", true)]
    [InlineData(PlaceID.tree2, "flag joinedHero", true)]
    [InlineData(PlaceID.tree2, "flag oldhero", false)]
    [InlineData(PlaceID.tree2, "flag !oldhero", true)]
    [InlineData(PlaceID.tree2, "flag !JOINEDHERO", false)]
    [InlineData(PlaceID.tree2, "race fox", true)]
    [InlineData(PlaceID.tree2, "race mouse", false)]
    [InlineData(PlaceID.tree2, "place tree1", true)]
    [InlineData(PlaceID.tree2, "place tree2", false)]
    [InlineData(PlaceID.tree1, "place self", true)]
    [InlineData(PlaceID.tree2, "place self", false)]
    [InlineData(PlaceID.tree2, "place tree1;race fox;flag !oldhero", true)]
    [InlineData(PlaceID.tree2, "place tree1;race mouse", false)]
    public void StateIsActiveWhenEveryKeyHolds(PlaceID id, string keys, bool active)
        => Assert.Equal(active, Active(id, "x:" + keys) != null);

    [Theory]
    [InlineData(PlaceID.tree2, "b", "a:", "b:flag joinedHero")]   // the last active state wins
    [InlineData(PlaceID.tree2, "a", "a:", "b:flag oldhero")]
    [InlineData(PlaceID.tree1, null, "main:")]                     // cleared: closed
    [InlineData(PlaceID.tree1, null, "a:", "main:")]               // the last is closed: no earlier one instead
    [InlineData(PlaceID.tree1, "loop", "loop:")]                   // cleared, yet never closed
    [InlineData(PlaceID.tree1, null, "alt:")]                      // closed by any clear of its place
    [InlineData(PlaceID.tree2, "alt", "alt:")]
    public void LastActiveStateWinsUnlessClosed(PlaceID id, string name, params string[] states)
        => Assert.Equal(name, Active(id, states)?.name);

#pragma warning disable CS0649 // filled by CsvSerializer through reflection
    struct CsvRow
    {
        public static int count;
        public int hp;
        SkillID? skill;
        public PlaceType type;
        public readonly SkillID? Skill => skill;
    }

    [Fact]
    public void CsvColumnsAreTheInstanceFieldsInOrderInAnyCase()
    {
        var rows = CsvSerializer.Deserialize<CsvRow>("HP,Skill,TYPE\n5,,forest\r\n7,CUREMAGIC,Water\n");
        Assert.Equal(new[] { (5, (SkillID?)null, PlaceType.forest), (7, SkillID.cureMagic, PlaceType.water) }, rows.Select(r => (r.hp, r.Skill, r.type)));
        Assert.Null(CsvSerializer.Deserialize<CsvRow>("skill,hp,type\n,5,forest"));   // order
        Assert.Null(CsvSerializer.Deserialize<CsvRow>("hp,skill\n5,"));               // count
    }
}
