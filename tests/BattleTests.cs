using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Tilemaps;
using Xunit;
using static Host;

/// <summary>
/// The battle scene's objects as the scene asset holds them (their serialized fields set as the editor stores them), the
/// prefabs they load (the BattleChara prefab and the plain effect ones) and blank sprite sheets: art is an engine asset.
/// </summary>
public static class BattleScene
{
    static T Add<T>(GameObject parent, params Type[] types) where T : Component => Child(parent, typeof(T).Name, types).AddComponent<T>();

    /// <summary>A prefab's root: an inactive object holding T and the given components (added as an asset once built).</summary>
    static T Prefab<T>(string key, params Type[] types) where T : Component
    {
        var go = new GameObject(key, types);
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    public static BattleEngine Build()
    {
        foreach (CharaRace r in Enum.GetValues(typeof(CharaRace)))
            Engine.AddAsset("chara_" + r, new Texture2D(4 * r.SpriteSize().x, 5 * r.SpriteSize().y)); // 4 x 5 pose cells
        // The BattleChara prefab: body and shadow, weapon area, eye and hit ranges, collision and rester.
        var chara = Prefab<BattleChara>("BattleChara", typeof(EscapeRester));
        var go = chara.gameObject;
        go.AddComponent<CollisionChara>().Set("hitRange", Add<CircleRange>(go, typeof(Transform)));
        chara.Set("body", Child(go, "body", typeof(SpriteRenderer)).AddComponent<CharaAnimator>()).Set("shadow", Add<SpriteRenderer>(go, typeof(Transform)))
            .Set("weaponArea", Add<WeaponArea>(go, typeof(Transform))).Set("eyeRange", Add<CircleRange>(go, typeof(Transform)));
        var mat = go.GetComponentInChildren<SpriteRenderer>(true).sharedMaterial; // the materials: copies of the default sprite one
        new GameObject("CharaLoader").AddComponent<CharaLoader>().Set("charaPrefab", chara).Set("paletteMaterial", mat).Set("colorMaterial", mat)
            .Set("areaMaterial", mat).Set("partyColors", new List<PartyColorParameter> { new(), new() });
        new GameObject("BattleFieldLoader").AddComponent<BattleFieldLoader>().Set("edgeTexture", new Texture2D(64 * 20, 96)).Set("tiles", new List<Tile>());
        new GameObject("DebugHud").AddComponent<DebugHud>();
        Prefabs.AddSoundPlayer();
        var landing = Prefab<EffectLanding>("EffectLanding").Set("sprites", new List<Sprite> { Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), Vector2.zero) });
        new GameObject("EffectFactory").AddComponent<EffectFactory>();
        new GameObject("DamageTextBundle").AddComponent<DamageTextBundle>().Set("fontAsset", new UnityEngine.TextCore.Text.FontAsset()).Set("mat", mat);
        var text = Prefab<DamageText>("DamageText", typeof(SpriteRenderer), typeof(Animator));
        new GameObject("DamageTextFactory").AddComponent<DamageTextFactory>().Set("text", text.Set("sprite", text.GetComponent<SpriteRenderer>()).Set("animator", text.GetComponent<Animator>()));
        var item = Prefab<ItemChara>("ItemChara", typeof(CircleCollider2D));
        new GameObject("ItemCharaFactory").AddComponent<ItemCharaFactory>().Set("item", item.Set("body", Add<SpriteRenderer>(item.gameObject))).Set("texture", new Texture2D(64, 64));
        var bar = Prefab<CharaStatusBar>("CharaStatusBar", typeof(RectTransform), typeof(Image));
        var life = Add<LifeBar>(bar.gameObject).Set("backBar", Add<Image>(bar.gameObject)).Set("damageBar", Add<Image>(bar.gameObject));
        bar.Set("miniImage", Add<Image>(bar.gameObject)).Set("lifeBar", life);
        foreach (var c in new Component[] { chara, bar, text, landing, Prefab<EffectSoul>("EffectSoul", typeof(Animation)), Prefab<ItemPicker>("ItemPicker"), item })
            Engine.AddAsset(c.name, c.gameObject);

        var root = new GameObject("BattleEngine");
        root.SetActive(false);
        var engine = root.AddComponent<BattleEngine>();
        root.AddComponent<EventPlayer>();
        var grid = Child(root, "Grid", typeof(Grid));
        grid.GetComponent<Grid>().cellSize = new Vector3(32, 32, 0);
        var guard = Add<BattleLimitGuard>(grid).Set("margin", new RectOffset(32, 32, 32, 32));
        for (int i = 0; i < 4; i++) Add<BoxCollider2D>(guard.gameObject);
        guard.Set("edge", Add<SpriteRenderer>(guard.gameObject));
        var field = Add<BattleField>(grid).Set("ground", Add<SpriteRenderer>(grid)).Set("groundBase", Add<SpriteRenderer>(grid))
            .Set("groundTilemap", Add<Tilemap>(grid)).Set("limitGuard", guard);
        var canvas = Child(root, "Canvas", typeof(RectTransform), typeof(Canvas));
        var caller = Add<StartCaller>(canvas);
        caller.Set("playerCamera", Child(root, "pcam", typeof(Camera)).AddComponent<BattleCamera>()).Set("enemyCamera", Child(root, "ecam", typeof(Camera)).AddComponent<BattleCamera>())
            .Set("playerImage", Add<RawImage>(caller.gameObject)).Set("enemyImage", Add<RawImage>(caller.gameObject)).Set("nameLabel", Add<Text>(caller.gameObject))
            .Set("presenter", Add<HudPresenterFlow>(caller.gameObject).Set("playOnStart", false)).Set("requireLabel", Add<Text>(caller.gameObject));
        var lose = Add<LoseCurtain>(canvas);
        lose.Set("text", Add<Text>(lose.gameObject)).Set("firstButton", Add<Button>(lose.gameObject)).Set("giveup", Child(lose.gameObject, "giveup")).Set("backup", Child(lose.gameObject, "backup"));
        var skip = Add<EventSkipIndicator>(canvas);
        skip.Set("bar", Child(skip.gameObject, "bar", typeof(RectTransform)).transform);
        TeamStatusBar Hud(string name)
        {
            var hud = Child(canvas, name, typeof(RectTransform), typeof(HudPresenterFade)).AddComponent<TeamStatusBar>();
            var power = Add<TeamPowerText>(hud.gameObject).Set("mainPower", Add<Text>(hud.gameObject)).Set("subPower", Add<Text>(hud.gameObject));
            return hud.Set("powerText", power).Set("miniList", Add<TeamStatusCharaList>(hud.gameObject).Set("barPrefab", bar));
        }
        var danmaku = Add<DanmakuContainer>(canvas, typeof(CanvasGroup));
        ((RectTransform)danmaku.transform).sizeDelta = new Vector2(640, 220);
        var comment = Add<DanmakuComment>(danmaku.gameObject);
        comment.Set("iconImage", Add<Image>(comment.gameObject)).Set("nameText", Add<Text>(comment.gameObject)).Set("commentText", Add<Text>(comment.gameObject)).gameObject.SetActive(false);
        var cutIn = Add<CutInEffect>(canvas);
        cutIn.Set("iconImage", Add<Image>(cutIn.gameObject)).Set("nameText", Add<Text>(cutIn.gameObject));
        engine.Set("battleCamera", Child(root, "Main Camera", typeof(Camera)).AddComponent<BattleCamera>()).Set("battleField", field)
            .Set("playerTeam", Add<TeamObject>(root)).Set("enemyTeam", Add<TeamObject>(root).Set("partyColor", PartyColor.enemy)).Set("npcTeam", Add<TeamObject>(root))
            .Set("startCaller", caller).Set("closeCurtain", lose).Set("eventCurtain", Add<RawImage>(canvas)).Set("skipIndicator", skip)
            .Set("resultWindow", Add<ResultWindow>(canvas)).Set("playerTeamHud", Hud("PlayerHud")).Set("enemyTeamHud", Hud("EnemyHud"))
            .Set("danmakuContainer", danmaku).Set("cutInEffect", cutIn).Set("encloseImage", Add<Image>(canvas)).Set("msgContainer", Add<DialogFactory>(canvas));
        root.SetActive(true);
        return engine;
    }
}

public class BattleTests : TestGame
{
    readonly List<string> errors = new();
    public BattleTests()
    {
        Application.logMessageReceived += Log;
    }
    void Log(string m, string s, LogType t) { if (t == LogType.Exception) errors.Add(m); }
    public override void Dispose()
    {
        Application.logMessageReceived -= Log;
        base.Dispose();
    }

    static BattleEngine engine;
    static string Phase => typeof(BattleEngine).GetField("phase", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(engine).ToString();
    static void Run(float seconds) { for (float t = 0; t < seconds; t += 0.02f) Engine.Step(0.02f); }
    static IMember Fox => BattleEngine.ctrl.PlayerTeam.Master;
    static List<IMember> Enemies => BattleEngine.ctrl.OtherTeam(PartyColor.player).AllCharas;

    // A new story game's first battle (its enemy team replaced when given) in the battle scene, until the fight is on.
    static void Begin(TeamMeta? enemy = null, Action party = null)
    {
        FluffySession.Initialize(FluffySession.GameMode.story);
        party?.Invoke();
        var battle = FluffySession.GetActiveState(FluffySession.CurrentPlace).battles[0];
        if (enemy != null) battle.enemy = enemy.Value;
        FluffySession.WillBeginBattle(battle);
        engine = BattleScene.Build();
        for (int i = 0; i < 400 && Phase != "Battle"; i++) Engine.Step(0.02f);
        Assert.Equal("Battle", Phase);
    }

    // What an attack object hands over on a hit (AttackObject.SetupPhycis).
    static void Hit(IMember target, IMember by) => target.Receive(new Damage(by, AttackAttribute.phycis, false, Mathf.Max(by.Battle.ATK, 1)), Vector2.right);
    static void Down(IMember target, IMember by) { while (target.State.IsAlive()) Hit(target, by); }

    [Fact]
    public void AWonBattleEndsAndGrowsTheParty()
    {
        Begin();
        var mice = Enemies.ToList();
        // A bow the fox touches (its picker's trigger) is picked and leaves the field, so the win does not collect it again.
        var bow = ItemCharaFactory.Instance.Make(new EquipItemEffect(ItemID.bow), Fox.Position);
        var picker = Fox.gameObject.GetComponentInChildren<ItemPicker>();
        picker.GetType().GetMethod("OnTriggerEnter2D", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(picker, new object[] { bow.GetComponent<CircleCollider2D>() });
        Down(mice[0], Fox);
        Run(0.5f);
        Assert.Equal(1f, BattleEngine.env.Speed); // one mouse is still up: the fight goes on
        Down(mice[1], Fox);
        Assert.Equal(0.1f, BattleEngine.env.Speed); // the end has begun (slow motion)
        for (int i = 0; i < 500 && FluffySession.ActiveTeam.members[0].level == 2; i++) Engine.Step(0.02f);
        Assert.Equal("Finish", Phase);
        Assert.Equal(3, FluffySession.ActiveTeam.members[0].level); // the young hero always grows after a win
        FluffySession.DidEndBattle(true);
        Assert.Equal(1, FluffySession.PartyAllItems.Find(i => i.id == ItemID.bow).count);
        Assert.All(mice, m => Assert.False(m.gameObject.activeSelf));
        Assert.Empty(errors);
    }

    static CharaDataMeta M(CharaRace race, SkillID skill = SkillID.none, int def = 0, int men = 0) => new() { race = race, skill = skill, offsetParam = new CharaParameter { def = def, men = men } };

    [Fact]
    public void TheTeamWhoseMasterIsDownLoses()
    {
        Begin(new TeamMeta { members = new() { M(CharaRace.mouse), M(CharaRace.mouse), M(CharaRace.mouse) }, hasMaster = true, rank = 1 });
        var (master, member, wounded) = (Enemies[0], Enemies[1], Enemies[2]);
        Run(0.5f);
        // The master sees the whole field; a member only within its eye range (WatchEye over SearchBrain).
        Assert.Equal(MemberRole.master, master.Role);
        Assert.NotEqual(BattleCharaState.Search, master.State);
        Assert.Equal(BattleCharaState.Search, member.State);
        // A wounded member retreats, and its brain reports the retreat it decided: away from the fox near it.
        Hit(wounded, Fox);
        for (int i = 0; i < 200 && wounded.State != BattleCharaState.Escape; i++) Engine.Step(0.02f);
        Assert.Equal(BattleCharaState.Escape, wounded.State);
        var away = wounded.Position;
        wounded.Position = Fox.Position + new Vector2(40, 0);
        var judge = new BrainJudge();
        Assert.True(wounded.gameObject.GetComponentInChildren<AutoBrain>().Think(wounded, judge));
        Assert.True(judge.moveDir.Value.x > 0);
        wounded.Position = away;
        member.Position = Fox.Position + new Vector2(40, 0);
        Run(0.1f);
        Assert.NotEqual(BattleCharaState.Search, member.State);

        Down(member, Fox);
        Run(0.5f);
        Assert.Equal(1f, BattleEngine.env.Speed); // a member down does not end the fight
        Down(master, Fox);
        Assert.Equal(0.1f, BattleEngine.env.Speed);
        Assert.Empty(errors);
    }

    [Fact]
    public void TheFoxDownIsALoss()
    {
        Begin();
        Down(Fox, Enemies[0]);
        Assert.Equal(0.1f, BattleEngine.env.Speed);
        Run(6);
        var curtain = UnityEngine.Object.FindAnyObjectByType<LoseCurtain>(FindObjectsInactive.Include);
        Assert.True(curtain.gameObject.activeSelf);
        Assert.Equal("YOU LOSE", curtain.GetComponentInChildren<Text>().text);
        Assert.Empty(errors);
    }

    // A field with no enemies is an event: the player team keeps only its master among its active members.
    [Fact]
    public void AFieldWithNoEnemiesKeepsOnlyTheMaster()
    {
        Begin(new TeamMeta { members = new(), rank = 1 }, () => FluffySession.PartyUpdateMember(CharaLoader.D.MakeCharaData(CharaRace.rabbit, 3)));
        Assert.Equal(new[] { Fox }, BattleEngine.ctrl.PlayerTeam.ActiveCharas);
        Assert.Empty(errors);
    }

    // CalcDamage before its random spread of 10%: (value - DEF or MEN / 2) / 2, doubled (at least value / 2) on a critical,
    // times the stamina and formation rates.
    static void AssertDamage(int value, AttackAttribute attr, bool critical, IMember by, IMember to)
    {
        float p = attr == AttackAttribute.phycis ? to.Battle.DEF : to.Battle.MEN, e = (value - p / 2) / 2;
        if (critical) e = Mathf.Max(value / 2f, e * 2);
        e *= Mathf.Lerp(1, 0.75f, to.Team.Stamina) * (1 - (to.FormPos?.defEffect ?? 0) / 4f);
        var d = BattleMath.CalcDamage(new Damage(by, attr, critical, value), to);
        Assert.InRange(d, Mathf.Max(1, Mathf.FloorToInt(e * 0.9f)), Mathf.Max(1, Mathf.FloorToInt(e * 1.1f)));
    }

    [Fact]
    public void BattleRulesOnTheMembers()
    {
        Begin(new TeamMeta
        {
            members = new() { M(CharaRace.mouse, def: 100), M(CharaRace.mouse, SkillID.guard10, men: 100), M(CharaRace.owl, SkillID.poisonShield), M(CharaRace.wall), M(CharaRace.mouse, SkillID.atkAllDown) },
            rank = 1,
        });
        var (tough, wise, owl, wall, weak) = (Enemies[0], Enemies[1], Enemies[2], Enemies[3], Enemies[4]);
        // A team-wide skill buffs (here lowers) the team it aims at while its holder stands.
        var atk = Fox.OrgData.param.atk;
        Run(0.1f);
        Assert.Equal(Mathf.RoundToInt(atk * (1 - 1f / FluffyApp.MaxTeam)), Fox.Battle.ATK);
        Down(weak, Fox);
        Run(0.1f);
        Assert.Equal(atk, Fox.Battle.ATK);
        // Damage by attribute: ATK against DEF for phycis, against MEN for magic; constant as it is.
        foreach (var crit in new[] { false, true })
            foreach (var attr in new[] { AttackAttribute.phycis, AttackAttribute.magic })
                foreach (var to in new[] { tough, wise }) AssertDamage(120, attr, crit, Fox, to);
        Assert.Equal(7, BattleMath.CalcDamage(new Damage(Fox, AttackAttribute.constant, false, 7), tough));
        Assert.Equal(0, BattleMath.CalcDamage(new Damage(Fox, AttackAttribute.phycis, false, 12), wise)); // guard10 (a hit of 1 to 10)
        Assert.Equal(0, BattleMath.CalcDamage(new Damage(Fox, AttackAttribute.magic, false, -20), Fox)); // own magic does not heal
        Assert.InRange(BattleMath.CalcDamage(new Damage(tough, AttackAttribute.magic, false, -20), Fox), -19, -10);
        // Falls: floating charas take none; others weight times max HP / 25 (at most 100), spread 10%.
        Assert.Equal(0, BattleMath.CalcFallDamage(owl));
        var fall = Mathf.Min(100, Mathf.CeilToInt(tough.Physical.Weight * tough.Health.MaxHP / 25));
        Assert.InRange(BattleMath.CalcFallDamage(tough), Mathf.FloorToInt(fall * 0.9f), Mathf.FloorToInt(fall * 1.1f));
        // Knock-back: none for fixed bodies or no damage; a critical always, 10 + (damage - weight) up to 15 more.
        var critical = new Damage(Fox, AttackAttribute.phycis, true, 50);
        Assert.Null(BattleMath.EvalKnockBack(20, critical, wall));
        Assert.Null(BattleMath.EvalKnockBack(0, critical, tough));
        Assert.Equal(10 + Mathf.Clamp(20 - tough.Physical.Weight, 0, 15), BattleMath.EvalKnockBack(20, critical, tough));
        // Bad status: a guarding skill, a non-chara race and the unique master's immunity to downs stop it; curse (no rate) always takes.
        Assert.False(BattleMath.JudgeBadStatusEffect(new Damage(Fox, status: StatusEffects.poison), owl));
        Assert.False(BattleMath.JudgeBadStatusEffect(new Damage(Fox, status: StatusEffects.curse), wall));
        Assert.False(BattleMath.JudgeBadStatusEffect(new Damage(tough, status: StatusEffects.stone), Fox));
        Assert.True(BattleMath.JudgeBadStatusEffect(new Damage(Fox, status: StatusEffects.curse), tough));
        // Join and scout: never a non-chara, never one still standing.
        Assert.False(BattleMath.TryJoin(wall.OrgData, 1));
        Assert.False(BattleMath.TryScout(tough, Fox));
        Assert.Empty(errors);
    }

    static ComputedCharaData Stats(int value, ItemID item = ItemID.none)
    {
        var d = CharaLoader.D.MakeCharaData(CharaRace.mouse, 1, item: item);
        d.param = new CharaParameter { hp = value, atk = value, def = value, men = value };
        return new ComputedCharaData(d);
    }

    [Fact]
    public void StatusEffectsStackAndExpire()
    {
        Begin(new TeamMeta { members = new(), rank = 1 }); // no enemies: the battle clock runs with nobody fighting
        var p = Stats(300);
        // Buffs stack by 1/MaxTeam a step, with no time limit; a removal takes one step off; curse lowers all keys.
        p.AddStatusEffects(StatusEffects.atkUp); p.AddStatusEffects(StatusEffects.atkUp);
        Assert.Equal(320, p.Battle.ATK);
        p.RemoveStatusEffects(StatusEffects.atkUp);
        Assert.Equal(310, p.Battle.ATK);
        p.AddStatusEffects(StatusEffects.curse);
        Assert.Equal((300, 290, 290), (p.Battle.ATK, p.Battle.DEF, p.Battle.MEN));
        Assert.True(p.Health.Motiv < 1);
        for (int i = 0; i < 40; i++) p.AddStatusEffects(StatusEffects.defDown);
        Assert.Equal(0, p.Battle.DEF); // a debuff never goes below zero
        p.ResetStatusEffects();
        Assert.Equal((300, 300), (p.Battle.ATK, p.Battle.DEF));
        // Stone and defBreak multiply DEF by 8 and halve it.
        p.AddStatusEffects(StatusEffects.defBreak); p.AddStatusEffects(StatusEffects.stone);
        Assert.Equal(1200, p.Battle.DEF);
        p.ResetStatusEffects();
        // One prioritised ailment at a time: sleep replaces poison, poison does not replace sleep.
        p.AddStatusEffects(StatusEffects.poison); p.AddStatusEffects(StatusEffects.sleep); p.AddStatusEffects(StatusEffects.poison);
        Assert.Equal(new[] { StatusEffects.sleep }, p.FindStatusEffects());
        // Timed ones expire on the battle clock (sleep 15 s, confuse 10 s); buffs stay.
        p.RemoveStatusEffects(StatusEffects.sleep);
        p.AddStatusEffects(StatusEffects.confuse); p.AddStatusEffects(StatusEffects.atkUp);
        for (int i = 0; i < 490; i++) { Engine.Step(0.02f); p.CoolDown(); }
        Assert.True(p.HasStatusEffects(StatusEffects.confuse));
        for (int i = 0; i < 20; i++) { Engine.Step(0.02f); p.CoolDown(); }
        Assert.Equal(new[] { StatusEffects.atkUp }, p.FindStatusEffects());
        Assert.Empty(errors);
    }

    [Fact]
    public void CommandsCostAndChangeState()
    {
        Begin(new TeamMeta { members = new(), rank = 1 }, () =>
        {
            FluffySession.PartyUpdateCommand(BattleCommand.charge);
            FluffySession.PartyUpdateCommand(BattleCommand.megahawk);
            FluffySession.SetEventFlag(EventFlag.sysCommands);
        });
        var team = BattleEngine.ctrl.PlayerTeam;
        Assert.True(team.IsOrderable);
        team.FireCommand(BattleCommand.megahawk); // nobody with an axe: nothing happens
        Assert.Equal(CommandDeck.CommandState.usable, team.CmdDeck.State(BattleCommand.megahawk));
        var stamina = team.Stamina;
        team.FireCommand(BattleCommand.charge);
        Assert.Equal(stamina - 0.5f, team.Stamina, 3);
        Assert.Equal(CommandDeck.CommandState.limited, team.CmdDeck.State(BattleCommand.charge));
        Run(3);
        Assert.Equal(BattleCommand.charge, team.OrderCmd);
        Assert.False(team.IsCommandRunning);
        Assert.Empty(errors);
    }

    [Fact]
    public void DownTimerRunsToDeathAndAComebackResetsIt()
    {
        void Wait(ComputedCharaData c, float sec) { for (int i = 0; i < sec / 0.02f; i++) c.CoolDown(); }
        var p = Stats(100);
        p.SetHp(0);
        Assert.Equal(HealthLevel.down, p.Health.Level);
        Wait(p, 44.9f);
        Assert.Equal(HealthLevel.down, p.Health.Level);
        Wait(p, 0.2f);
        Assert.Equal((HealthLevel.dead, true), (p.Health.Level, p.Health.AutoDead));
        // A phenix feather keeps its wearer down instead.
        var phenix = Stats(100, ItemID.phenix);
        phenix.SetHp(0); Wait(phenix, 46);
        Assert.Equal(HealthLevel.down, phenix.Health.Level);
        // A rescue holds the timer only while it goes on; a full one (2 s) lets the chara come back.
        p = Stats(100);
        p.SetDown(0.5f);
        for (int i = 0; i < 50; i++) { p.AddRescue(RescueType.rescue, null); p.CoolDown(); }
        Assert.Equal(0.5f, p.RescuePercent, 2);
        Wait(p, 1);
        Assert.Equal((0f, (RescueType?)null), (p.RescuePercent, p.Health.RescueType));
        for (int i = 0; i < 110; i++) { p.AddRescue(RescueType.rescue, null); p.CoolDown(); }
        Assert.Equal(1f, p.RescuePercent);
        p.SetHp(50); // the comeback
        Assert.Equal(HealthLevel.fine, p.Health.Level);
        // Down again later, the timer runs again.
        p.SetHp(0); Wait(p, 46);
        Assert.Equal(HealthLevel.dead, p.Health.Level);
    }

    [Fact]
    public void GrowthAfterAWin()
    {
        var hero = CharaLoader.D.MakeUniqueData(UniqueID.fluffy, 2);
        hero.id = 0;
        var old = CharaLoader.D.MakeCharaData(CharaRace.mouse, 48);
        var young = CharaLoader.D.MakeCharaData(CharaRace.mouse, 1);
        for (int i = 0; i < 20; i++)
        {
            Assert.True(BattleMath.TryGrow(hero, 1, out var h) && h.level == 3 && h.param.hp > hero.param.hp); // the young hero always grows
            Assert.True(BattleMath.TryGrow(young, 1, out _)); // level 1 always grows
            Assert.False(BattleMath.TryGrow(old, 60, out var o) || o.level != old.level); // from level 48 never
            Assert.False(BattleMath.TryGrow(young, 0, out _)); // nothing to grow from
        }
        var zero = young; zero.gene = default;
        zero.Grow();
        Assert.Equal((2, young.param.hp + 1), (zero.level, zero.param.hp)); // at least one HP
    }

    [Fact]
    public void CommandDeckStates()
    {
        var deck = new CommandDeck(new() { new(BattleCommand.fullCharge), new(BattleCommand.charge) }, new() { BattleCommand.charge });
        Assert.Equal(CommandDeck.CommandState.usable, deck.State(BattleCommand.fullCharge));
        Assert.Equal(CommandDeck.CommandState.limited, deck.State(BattleCommand.charge)); // switched off
        Assert.Single(deck.Commands);
        deck.UseCommand(BattleCommand.fullCharge);
        Assert.Equal(CommandDeck.CommandState.limited, deck.State(BattleCommand.fullCharge)); // once a battle
        Assert.Equal(CommandDeck.CommandState.unknown, deck.State(BattleCommand.megahawk));
        deck.UseCommand(BattleCommand.megahawk); // a flash learns it
        deck.UseCommand(BattleCommand.megahawk);
        Assert.Equal(CommandDeck.CommandState.flashed, deck.State(BattleCommand.megahawk));
        Assert.Equal(new[] { BattleCommand.megahawk }, deck.Flashed);
        Assert.True(new CommandDeck(null, new() { BattleCommand.charge }).HasCommand);
        Assert.False(new CommandDeck(null, null).HasCommand);
    }
}
