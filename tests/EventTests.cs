/*
 * Tests event scripts, from parsing them to playing them. The constructor starts a story session
 * and enters its first battle. It also builds an engine object whose BattleEngine is disabled,
 * with three TeamObjects and an EventPlayer, and sets up the controller by hand. Tests either
 * parse lines through EventParser or write script files and play them with the player while
 * stepping the engine. They then check the session's flags, unique states, pins and party items.
 * Every script written is deleted in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class EventTests : TestGame
{
    /// <summary>
    /// The event player under test; Setup with a script name must come before StartBeginEvent or
    /// StartEndEvent.
    /// </summary>
    readonly EventPlayer player;
    /// <summary>
    /// Paths of the script files written by Script, removed in Dispose.
    /// </summary>
    readonly List<string> scripts = new();

    public EventTests()
    {
        FluffySession.Initialize(FluffySession.GameMode.story);
        FluffySession.WillBeginBattle(FluffySession.GetActiveState(FluffySession.CurrentPlace).battles[0]);
        // The battle scene's engine object with its teams and event player; its Start (field, members, begin event)
        // is left out, so the controller it sets up is set up here.
        var root = new GameObject("BattleEngine");
        var engine = root.AddComponent<BattleEngine>();
        engine.enabled = false;
        player = root.AddComponent<EventPlayer>();
        foreach (var team in new[] { "playerTeam", "enemyTeam", "npcTeam" })
        {
            var go = new GameObject(team);
            go.transform.SetParent(root.transform, false);
            // The string is the engine's field name, so each team lands in its matching slot.
            engine.Set(team, go.AddComponent<TeamObject>());
        }
        // Called last, once all three teams are assigned.
        new BattleEngine.BattleEngineController().Setup(engine);
    }

    public override void Dispose()
    {
        // Clears the static controller so the next test does not see this engine.
        BattleEngine.ctrl = null;
        scripts.ForEach(File.Delete);
        base.Dispose();
    }

    // A script file of the build, CRLF line ends.
    void Script(string name, params string[] lines)
    {
        // The name carries the e_ prefix and the _begin or _end suffix; Setup("evtest") with
        // StartEndEvent plays e_evtest_end.
        var path = Path.Combine(Application.dataPath, "Resources", "events", name + ".txt");
        File.WriteAllText(path, string.Join("\r\n", lines));
        scripts.Add(path);
    }

    /// <summary>
    /// Set flags in the enum's value order, so the expected arrays follow that order and not the
    /// script's.
    /// </summary>
    static EventFlag[] Flags() => Enum.GetValues<EventFlag>().Where(FluffySession.HasEventFlag).ToArray();

    [Fact]
    public void EndEventScriptChangesTheSession()
    {
        // Trace: the commented-out block never sets warp3. warp0 && met hero holds, so warp1 is
        // set. The nested If !warp1 then fails and pins tree3 instead of giving rags. The outer
        // else is skipped, so there is no warp2. The stored answer 1 picks "no", setting mineseed.
        Script("e_evtest_end",
            "// after the test battle",
            "/*", "flag\twarp3", "*/",
            "flag\twarp0",
            "item\twaterFin",
            "unique\thero\tmet",
            "pin\ttree2", "\tmain",
            "If\twarp0\t&&\tmet\thero",
            "\tflag\twarp1",
            "\tIf\t!warp1", "\t\titem\trags", "\t\telse", "\t\tpin\ttree3",
            "\telse",
            "\tflag\twarp2",
            "choice\task", "\tyes", "\t\tflag\tpickseed", "\tno", "\t\tflag\tmineseed");
        // Stored before the event starts, so the choice uses it without waiting.
        FluffySession.SetSelection("ask", 1); // answered "no" before a retry
        player.Setup("evtest");
        Assert.True(player.StartEndEvent());
        // Up to ten frames for the event to finish.
        for (int i = 0; i < 10 && player.IsPlaying; i++) Engine.Step();
        Assert.False(player.IsPlaying);

        // Flags, items and pins are checked only after the battle is ended as a win.
        FluffySession.DidEndBattle(true);
        Assert.Equal(new[] { EventFlag.mineseed, EventFlag.warp0, EventFlag.warp1 }, Flags());
        Assert.Equal(UniqueState.met, FluffySession.GetUniqueState(UniqueID.hero));
        Assert.True(FluffySession.IsPinned(PlaceID.tree2, "main") && FluffySession.IsPinned(PlaceID.tree3, ""));
        Assert.True(FluffySession.PartyHasItem(ItemID.waterFin, out _));
        Assert.False(FluffySession.PartyHasItem(ItemID.rags, out _));
    }

    [Fact]
    public void SkippedEndEventRunsOnlyTheCommandsMarkedNotToSkip()
    {
        // Trace of the skip: the flag command is not applied, so no flags are set at all. The
        // unique state and the If still run, and since warp1 is unset the If gives rags but its
        // warp2 flag is dropped. exit stops before tentacle.
        Script("e_evskip_end",
            "sleep\t1",
            "ready\tskip",
            "flag\twarp1",
            "unique\thero\tmet",
            "If\t!warp1", "\tflag\twarp2", "\titem\trags",
            "exit",
            "item\ttentacle");
        player.Setup("evskip");
        Assert.True(player.StartEndEvent());
        // Skip returns false until a skip point is reached.
        Assert.False(player.Skip()); // no skip point before `ready skip`
        // Steps of 0.1 s, at most ten seconds, until the sleep has passed and `ready skip` is
        // reached.
        for (int i = 0; i < 100 && !player.IsSkippable; i++) Engine.Step(0.1f);
        Assert.True(player.Skip());
        Assert.False(player.IsPlaying);

        Assert.Empty(Flags());
        Assert.Equal(UniqueState.met, FluffySession.GetUniqueState(UniqueID.hero));
        FluffySession.DidEndBattle(true);
        Assert.True(FluffySession.PartyHasItem(ItemID.rags, out _));
        Assert.False(FluffySession.PartyHasItem(ItemID.tentacle, out _));
    }

    [Fact]
    public void BeginEventRules()
    {
        player.Setup("");
        // An empty name and a missing script both give no begin event.
        Assert.False(player.StartBeginEvent());
        player.Setup("nosuch");
        Assert.False(player.StartBeginEvent());

        // A menu event closes the battle; a close event ends it without the battle view's clean-up (none here).
        Script("e_evmenu_begin", "setMenuEvent", "setClose", "flag\twarp1");
        player.Setup("evmenu");
        // The event returns true yet is no longer playing once the menu event has closed the
        // battle.
        Assert.True(player.StartBeginEvent());
        Assert.False(player.IsPlaying);
        Assert.False(FluffySession.IsBattle);
        FluffySession.DidEndBattle(false);
        // warp1, after setClose in the script, is still set.
        Assert.Equal(new[] { EventFlag.warp1 }, Flags());
    }

    [Fact]
    public void GetAuthGivesTheTrustBeforeItsShow()
    {
        // With true passed, the enumerator ends on its first MoveNext, and the flag is set by
        // then.
        Assert.False(EventParser.ParseEvent("getAuth\tbeast").Execute(true).MoveNext());
        Assert.Equal(new[] { EventFlag.authBeast }, Flags());
    }

    [Theory]
    [InlineData("warp0", true)]
    [InlineData("!warp0", false)]
    [InlineData("warp0\t&&\twarp1", false)]
    [InlineData("warp0\t&&\t!warp1\t&&\tmet\thero", true)]
    [InlineData("opening", true)]
    [InlineData("rags", true)]
    [InlineData("joined\thero", false)]
    [InlineData("p0", false)]
    public void IfConditions(string condition, bool then)
    {
        // Sets one flag, a met unique, an owned item and a cleared current place, so each
        // condition kind has something true to test.
        FluffySession.SetEventFlag(EventFlag.warp0);
        FluffySession.SetUniqueState(UniqueID.hero, UniqueState.met);
        FluffySession.PartyPushItem(ItemID.rags);
        FluffySession.SetClear(FluffySession.GetActiveState(FluffySession.CurrentPlace));
        var cmd = Assert.Single(EventParser.ParseEvent("If\t" + condition, "\tflag\tpickseed", "\telse", "\tflag\tmineseed"));
        // Execute is expected to return null and leave Cmds holding only the chosen branch, so
        // running all of them sets exactly one of the two flags.
        Assert.Null(cmd.Execute(false));
        foreach (var c in ((INestCmd)cmd).Cmds) c.Execute(false);
        Assert.Equal((then, !then), (FluffySession.HasEventFlag(EventFlag.pickseed), FluffySession.HasEventFlag(EventFlag.mineseed)));
    }

    [Fact]
    public void EveryCommandClassIsReachedByTheNameItImplies()
    {
        // The selector prefix each command group is reached by; System commands need none.
        var selectors = new Dictionary<string, string>
            { ["System"] = "", ["Camera"] = "cam.", ["Team"] = "p.", ["Chara"] = "p1.", ["Tree"] = "t.", ["Field"] = "f.", ["Object"] = "f0." };
        var types = typeof(EventCmd).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(EventCmd)) && !t.IsAbstract && !t.IsNested).ToList();
        // Guards against reflection finding too few classes for the loop to mean anything.
        Assert.True(types.Count > 90);
        foreach (var t in types)
        {
            var group = selectors.Keys.Single(g => t.Name.StartsWith(g) && t.Name.EndsWith("Cmd"));
            // The name is the prefix plus the class name without group and Cmd: TeamStopCmd
            // becomes "p.Stop".
            Assert.Equal(t, EventParser.ParseEvent(selectors[group] + t.Name[group.Length..^3]).GetType());
        }
    }

    /// <summary>
    /// Selectors e, n, eM, n-1, p[...] and f12 pick their groups, and the name is matched
    /// regardless of case. An unknown selector such as x1 yields null.
    /// </summary>
    [Theory]
    [InlineData("e.stop", "TeamStopCmd")]
    [InlineData("n.show", "TeamShowCmd")]
    [InlineData("eM.talk", "CharaTalkCmd")]
    [InlineData("n-1.rotate", "CharaRotateCmd")]
    [InlineData("p[Item.rags].fade", "CharaFadeCmd")]
    [InlineData("f12.pop", "ObjectPopCmd")]
    [InlineData("GETAUTH", "SystemGetAuthCmd")]
    [InlineData("x1.walk", null)]
    public void SelectorPicksTheGroup(string name, string type)
        => Assert.Equal(type, EventParser.ParseEvent(name + "\t1")?.GetType().Name);

    [Fact]
    public void LinesBelowACommandAreItsArguments()
    {
        // The leading indented line has no command and is dropped, and x.walk yields nothing. The
        // lines indented under pin become its arguments with one tab removed each.
        var cmds = EventParser.ParseEvent("\torphan", "x.walk\t1", "pin\ttree2", "\tmain\tmore", "\t\tdeep", "flag\twarp2");
        Assert.Equal(new[] { "SystemPinCmd", "SystemFlagCmd" }, cmds.Select(c => c.GetType().Name));
        Assert.Equal(new[] { "pin", "tree2", "main\tmore", "\tdeep" }, typeof(EventCmd).GetField("args", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(cmds[0]));
        // A known selector with an unknown verb throws, unlike an unknown selector.
        Assert.Throws<TypeLoadException>(() => EventParser.ParseEvent("p1.fly"));
    }

    [Fact]
    public void Placeholders()
    {
        // Item and place names and the version are filled in; {nobody} and {e0} become ???, and an
        // empty {} stays.
        var msg = "{item.waterFin}/{item.waterFin} {place.pillar0} {version} {nobody} {e0} {}";
        EventParser.ParsePlaceholder(ref msg);
        var fin = InfoTable<ItemID>.Instance.GetInfo(ItemID.waterFin).name;
        var pillar = InfoTable<PlaceID>.Instance.GetInfo(PlaceID.pillar0).name;
        Assert.Equal($"{fin}/{fin} {pillar} {FluffyApp.GetVersionString()} ??? ??? {{}}", msg);
    }

    [Fact]
    public void Positions()
    {
        var culture = CultureInfo.CurrentCulture;
        var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        // A comma decimal separator in the current culture, to show parsing does not follow it.
        CultureInfo.CurrentCulture = comma;
        try
        {
            Assert.Equal(new Vector2(12.5f, -3), EventParser.ParsePos("12.5,-3"));
            // Only the first two of three values are used; a single argument holding "1,2" is
            // split.
            Assert.Equal(new Vector2(4, 0.5f), EventParser.ParsePos(new[] { "4", "0.5", "2" }));
            Assert.Equal(new Vector2(1, 2), EventParser.ParsePos(new[] { "1,2" }));
            Assert.Throws<FormatException>(() => EventParser.ParsePos("p0")); // no such member
            // "current" is the session's current place, and place names match regardless of case.
            Assert.Equal((PlaceID.opening, PlaceID.tree2), (EventParser.ParsePlace("current"), EventParser.ParsePlace("Tree2")));
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }
}
