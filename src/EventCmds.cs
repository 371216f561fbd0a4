/*
 * Script commands for an event system, each run as a coroutine: most read their parameters from
 * `args` starting at index 1 and either act at once and return null or return an IEnumerator that
 * animates over frames. The `skip` flag lets a command jump straight to its end state, while parts
 * with lasting effects, such as joining a party, navigation or removing a character, run either
 * way. Several commands reuse public static helpers (WarpOut/WarpIn, FieldWarpCmd.Warp,
 * ObjectPopCmd.Pop, SystemCurtainCmd.ParseColor), so field, object and system commands chain the
 * same animations. Classes are also tagged with marker interfaces such as ISyncableEvent,
 * IDontSkipEvent, IMenuEvent, ICloseEvent and INestCmd.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

class CharaWarpCmd : CharaCmd
{
    /// <summary>
    /// Moves a character to the position in args[1]; on skip it jumps there, otherwise it fades
    /// out, pauses 0.5 s and fades in, and WarpIn adds its own 0.5 s pause after moving.
    /// </summary>
    protected override IEnumerator Execute(IEventChara chara, bool skip)
    {
        var pos = EventParser.ParsePos(args[1]);

        if (skip) { chara.Position = pos; yield break; }

        yield return WarpOut(chara, 0.25f);
        yield return new WaitForSeconds(0.5f);
        yield return WarpIn(chara, pos, 0.25f);
    }

    /// <summary>
    /// Steps alpha toward 0 by fixedDeltaTime/sec per physics step, so a full fade from 1 lasts
    /// about `sec` seconds; with fixedDeltaTime 0.02 and sec 0.25 that is 0.08 per step, 13 steps.
    /// MoveTowards lands exactly on the target, which lets the != test end the loop.
    /// </summary>
    public static IEnumerator WarpOut(IEventChara chara, float sec = 0.25f)
    {
        var a = chara.Alpha;
        const float target = 0;

        while (a != target)
        {
            a = Mathf.MoveTowards(a, target, Time.fixedDeltaTime / sec);
            chara.Alpha = a;
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Repositions while still invisible, waits 0.5 s, then fades alpha up to 1 at the same rate as
    /// WarpOut.
    /// </summary>
    public static IEnumerator WarpIn(IEventChara chara, Vector2 pos, float sec = 0.25f)
    {
        chara.Position = pos;
        yield return new WaitForSeconds(0.5f);

        var a = chara.Alpha;
        const float target = 1;

        while (a != target)
        {
            a = Mathf.MoveTowards(a, target, Time.fixedDeltaTime / sec);
            chara.Alpha = a;
            yield return new WaitForFixedUpdate();
        }
    }
}

class CharaFootprintCmd : CharaCmd, ISyncableEvent
{
    protected override IEnumerator Execute(IEventChara chara, bool skip)
    {
        // Requires the character to implement IMovable; when skipping no footprint is left.
        if (!skip) BattleEngine.env.Footprint((IMovable)chara);
        return null;
    }
}

class CharaEquipRescueCmd : CharaCmd, ISyncableEvent
{
    protected override IEnumerator Execute(IEventChara chara, bool skip)
    {
        // Runs even when skipping: a rescue item is popped from the session and equipped on the
        // character as a BattleChara.
        var bc = chara as BattleChara;
        FluffySession.BattlePopRescueItem();
        bc.EquipItem(ItemID.rescue);
        return null;
    }
}

abstract class FieldCmd : EventCmd
{
}

class FieldPutCmd : FieldCmd, ISyncableEvent, IDontSkipEvent
{
    public override IEnumerator Execute(bool skip = false)
    {
        // args[1] must match a FieldObject member exactly, since Enum.Parse is case-sensitive
        // here; args[2] is the position. The object is placed whether or not the event is skipped.
        var type = System.Enum.Parse<FieldObject>(args[1]);
        FieldObjectFactory.Instance.Make(type, EventParser.ParsePos(args[2]));
        return null;
    }
}

class FieldFlowerMenuCmd : FieldCmd, IMenuEvent, IDontSkipEvent
{
    public override IEnumerator Execute(bool skip = false)
    {
        if (skip) yield break;

        // Soul density of the current place gates the menu: above zero switches to the soul
        // environment, otherwise the "pM" character speaks a line and the command ends.
        var d = FluffySession.GetSoulDensity(FluffySession.CurrentPlaceId);
        if (d > 0)
        {
            BattleEngine.env.SetEnvironment(BattleEnv.soulL);
        }
        else
        {
            var chara = EventParser.GetChara("pM");
            yield return BalloonFactory.Instance.PopVoice(chara, "なにもないね");
            yield break;
        }

        // Seed level scales the player master's level by 0.9 plus a tenth of the density, rounded;
        // master level 20 at density 1 gives 20 × 1.0 = 20, and the soulMeter flag adds 2.
        var level = Mathf.RoundToInt(BattleEngine.ctrl.PlayerTeam.Master.OrgData.level * (0.9f + d / 10));
        if (FluffySession.HasEventFlag(EventFlag.soulMeter)) level += 2;
        var seeds = RogueEngine.SelectSeeds(level);
        // One seed is needed per bubble, so anything other than three is logged and the menu is
        // abandoned.
        if (seeds.Count != 3)
        {
            Debug.LogError($"invalid seeds {seeds.Count}");
            yield break;
        }

        // On flower2 at density 0.8 or more, with mineseed set and pickseed not, the third seed
        // becomes a dark sunnies seed of the same level; setting pickseed keeps this to one time.
        if (FluffySession.CurrentPlaceId == PlaceID.flower2 &&
             d >= 0.8f &&
             FluffySession.HasEventFlag(EventFlag.mineseed) &&
             !FluffySession.HasEventFlag(EventFlag.pickseed))
        {
            var data = CharaLoader.D.MakeCharaData(CharaRace.sunnies, level);
            seeds[2] = new FlowerSeed(data) { IsDark = true };
            FluffySession.SetEventFlag(EventFlag.pickseed);
        }

        // Bubbles appear with halving delays of 0.5, 0.25 and 0.125 s.
        var sec = 0.5f;
        var bubs = new List<FlowerBubObject>();
        for (int i = 0; i < 3; i++)
        {
            var bub = AddressablePrefabLoader.Load<FlowerBubObject>(null, FieldObjectFactory.Instance.transform);
            // Bubbles sit at x −96, 0 and 96; the middle one is 8 units lower, at y −53 instead of
            // −45.
            bub.transform.localPosition = new Vector3((i - 1) * 96, -45 + ((i == 1) ? -8 : 0));
            bub.Setup(seeds[i]);
            bub.gameObject.SetActive(true);
            bub.StartCoroutine(bub.Pop());
            bubs.Add(bub);
            yield return new WaitForSeconds(sec);
            sec *= 0.5f;
        }

        yield return new WaitForSeconds(0.25f);

        if (!skip)
        {
            // ShowDesc can return null, so the description is awaited only when one is returned.
            var current = SystemDescCmd.ShowDesc(EventFlag.descFlower);
            if (current != null) yield return current;
        }
        yield return BattleEngine.ui.PopFlowerMenu(seeds, bubs);

        // Flowers of the place are reset once the menu closes, whatever the player picked.
        FluffySession.ResetFlowers(FluffySession.CurrentPlaceId);
    }
}

class FieldForgeMenuCmd : FieldCmd, IMenuEvent, IDontSkipEvent
{
    public override IEnumerator Execute(bool skip = false)
    {
        if (skip) yield break;

        yield return BattleEngine.ui.PopForgeMenu();
        yield return new WaitForSeconds(0.2f);
    }
}

class FieldWarpCmd : FieldCmd
{
    public override IEnumerator Execute(bool skip = false)
    {
        // args[1] names the target place; when not skipping, the existing warp effect whose
        // Info.place matches is looked up, plus an optional character from args[2]. Skipping
        // leaves both null, so Warp goes straight to navigation.
        var place = System.Enum.Parse<PlaceID>(args[1]);
        EffectWarp warp = null;
        IEventChara chara = null;
        if (!skip)
        {
            warp = System.Array.Find(EffectFactory.Instance.GetComponentsInChildren<EffectWarp>(),
                                      w => w.Info.place == place);
            if (args.Length > 2) chara = EventParser.GetChara(args[2]);
        }
        return Warp(place, warp, chara, true);
    }

    /// <summary>
    /// With a warp found, the character first walks to it, then after 0.5 s the warp fires; a
    /// character then fades out and 0.25 s pass. Navigation always runs last, using the Warp
    /// transition when `inside` is true and none otherwise.
    /// </summary>
    public static IEnumerator Warp(PlaceID target, EffectWarp warp, IEventChara chara, bool inside = true)
    {
        if (warp != null || chara != null)
        {
            if (warp != null)
            {
                if (chara != null)
                {
                    yield return CharaWalkCmd.Move(chara, warp.transform.localPosition, 2);
                }
                yield return new WaitForSeconds(0.5f);
                yield return warp.Fire();
            }

            if (chara != null) yield return CharaWarpCmd.WarpOut(chara);
            yield return new WaitForSeconds(0.25f);
        }

        BattleEngine.navi.Warp(target,
            inside ? Transition.Warp : null);
    }
}

class FieldPutWarpCmd : FieldCmd, ISyncableEvent
{
    public override IEnumerator Execute(bool skip = false)
    {
        // Places one warp for every table entry except the current place, filling the three fixed
        // slots in order; `i` advances only for placed warps, so the table may list at most three
        // other places.
        var current = FluffySession.CurrentPlaceId;
        int i = 0;
        var pos = new Vector2[]
        {
            new Vector2(10, -40),
            new Vector2(60, 0),
            new Vector2(10, 40),
        };

        foreach (var info in WarpInfo.Table)
        {
            if (info.place == current) continue;

            EffectFactory.Instance.MakeWarp(pos[i], info);
            i++;
        }

        return null;
    }
}

class FieldWarpMenuCmd : FieldCmd, IMenuEvent, IDontSkipEvent
{
    public override IEnumerator Execute(bool skip = false)
    {
        if (skip) yield break;

        // Any arguments after the command are spoken by "pM" before the menu opens.
        if (args.Length > 1)
        {
            var msgs = args[1..];
            yield return BalloonFactory.Instance.PopVoice(EventParser.GetChara("pM"), msgs);
        }
        // The menu lists every warp effect currently under the effect factory.
        var warps = EffectFactory.Instance.GetComponentsInChildren<EffectWarp>();
        yield return BattleEngine.ui.PopWarpMenu(new List<EffectWarp>(warps));
        yield return new WaitForSeconds(0.2f);
    }
}

class FieldAlterMenuCmd : FieldCmd, IMenuEvent, IDontSkipEvent
{
    public override IEnumerator Execute(bool skip = false)
    {
        // Loops on item choice: cancelling (null) ends it, the alterKey sets the altered flag and
        // ends it, and any other item runs the failure event in args[1] and asks again. That event
        // is parsed once and reused on later rounds; with no args[1] the prompt simply repeats.
        EventCmd failedCmd = null;

        while (true)
        {
            ItemID? selected = null;
            yield return BattleEngine.msg.ShowItemChoice(null, (item) =>
            {
                selected = item;
            });

            if (selected == null) yield break;

            if (selected == ItemID.alterKey)
            {
                FluffySession.SetEventFlag(EventFlag.altered);
                yield break;
            }

            if (args.Length >= 2)
            {
                if (failedCmd == null) failedCmd = EventParser.ParseEvent(args[1]);
                yield return failedCmd.Execute(skip);
            }
        }
    }
}

class FieldWallCmd : FieldCmd, ISyncableEvent, IDontSkipEvent
{
    public override IEnumerator Execute(bool skip = false)
    {
        if (skip) return null;

        var sprite = BattleFieldLoader.Instance.GetEdgeSprite(PlaceType.prison);
        // Position is read from the arguments starting at args[1] and the wall's start from those
        // starting at args[3], rounded to whole units.
        var pos = EventParser.ParsePos(args[1..]);
        var start = Vector2Int.RoundToInt(EventParser.ParsePos(args[3..]));

        int[] hole = null;
        // An optional sixth argument "hole=2,5" becomes the int array [2, 5] handed to Setup.
        if (args.Length >= 6 && args[5].StartsWith("hole="))
        {
            var str = args[5];
            hole = System.Array.ConvertAll(str[5..].Split(','), s => int.Parse(s));
        }

        var wall = AddressablePrefabLoader.Load<PrisonWall>(null,
                   FieldObjectFactory.Instance.transform);
        wall.Setup(sprite, start, hole);
        wall.transform.localPosition = pos;
        return null;
    }
}

class FieldCleanCmd : FieldCmd
{
    public override IEnumerator Execute(bool skip = false)
    {
        // The key is created 12 units above the player master before the skip check, so it exists
        // in the end state either way; the rest is animation: pop up 64, face right and speak, pan
        // the camera, shine, then wait 1 s of real time.
        var chara = BattleEngine.ctrl.PlayerTeam.Master;
        var key = FieldObjectFactory.Instance.Make(FieldObject.alterKey,
                   chara.Position + new Vector2(0, 12));
        if (skip) yield break;

        yield return ObjectPopCmd.Pop(key.transform, new Vector2(0, 64));
        if (args.Length >= 2)
        {
            chara.Dir2 = Vector2.right;
            var msgs = args[1..];
            yield return BalloonFactory.Instance.PopVoice(
                        chara as Balloon.IOwner, msgs);
        }

        var cam = BattleEngine.env.GetMainCamera();
        cam.SetTarget(key.transform.position, 0.1f);
        yield return cam.WaitPan();

        EffectFactory.Instance.MakeShine(key.transform);
        yield return new WaitForSecondsRealtime(1);
    }
}

class FieldPutWallsCmd : FieldCmd, ISyncableEvent
{
    public override IEnumerator Execute(bool skip = false)
    {
        // Fills the right half of the inner field with wall characters of the level in args[1], in
        // up to three columns spaced twice the wall body size apart, starting from the right edge
        // and moving left.
        var team = BattleEngine.ctrl.Team(PartyColor.enemy);
        var level = int.Parse(args[1]);

        var box = BattleEngine.ctrl.FieldInnerLimit;
        var size = CharaRace.wall.BodySize() * 2;
        var left = (box.xMin + box.xMax) / 2 + size;
        var right = box.xMax - size;
        var lower = box.yMin + size;
        var upper = box.yMax - size;

        var middle = (lower + upper) / 2;
        var unbalance = false;
        var half = size / 2;

        const int MaxCol = 3;
        int c = 0;
        // Even columns start at the middle and odd ones half a step off; with size 16 the first
        // column gets y offsets 0, ±16, ±32 and the second ±8, ±24, until the upper bound is
        // passed. Because middle is the midpoint, the mirrored lower wall never goes below
        // `lower`.
        for (float x = right; x > left && c < MaxCol; c++)
        {
            int d = unbalance ? half : 0;
            while (true)
            {
                var fy = middle + d;
                if (fy > upper) break;

                PutWall(team, level, new Vector2(x, fy));
                // Skipped when d is 0 so the middle wall is not placed twice.
                if (d >= half) PutWall(team, level, new Vector2(x, middle - d));
                d += size;
            }

            unbalance = !unbalance;
            x -= size;
        }
        return null;
    }

    /// <summary>
    /// Each wall is an enemy member at double scale with a random left or right facing, and is
    /// recorded as a known character in the save data.
    /// </summary>
    private void PutWall(TeamObject team, int level, Vector2 pos)
    {
        var data = CharaLoader.D.MakeCharaData(CharaRace.wall, level, null, null, ItemID.none, "アワアワ");
        var chara = TeamPutCmd.MakeChara(team, MemberRole.member, data);
        chara.Position = pos;
        chara.Scale = 2;
        chara.Dir2 = Util.RandBool() ? Vector2.left : Vector2.right;
        SystemSaveData.SetCharaKnown(in data);
    }
}

class FieldPopGasCmd : FieldCmd
{
    public override IEnumerator Execute(bool skip = false)
    {
        if (skip) return null;
        var chara = EventParser.GetChara(args[1]);
        // Attaches the virus effect to the character named in args[1].
        EffectFactory.Instance.MakeVirus(chara);
        return null;
    }
}

class FieldPopCocoonCmd : FieldCmd
{
    public override IEnumerator Execute(bool skip = false)
    {
        if (skip) return null;

        var pos = EventParser.ParsePos(args[1]);
        // Creates the cocoon at args[1] and hands back its Pop animation for the runner to await.
        var cocoon = EffectFactory.Instance.MakeCocoon(pos);
        return cocoon.Pop();
    }
}

class FieldBreakCocoonCmd : FieldCmd, ISyncableEvent
{
    public override IEnumerator Execute(bool skip = false)
    {
        if (skip) return null;

        // Removes the virus effect if present and starts the cocoon's Break on the cocoon itself,
        // so the command returns without waiting for it.
        var virus = EffectFactory.Instance.GetComponentInChildren<EffectVirus>();
        if (virus != null) Object.Destroy(virus.gameObject);

        var cocoon = EffectFactory.Instance.GetComponentInChildren<EffectCocoon>();
        if (cocoon != null) cocoon.StartCoroutine(cocoon.Break());
        return null;
    }
}

abstract class ObjectEventCmd : EventCmd
{
    public override IEnumerator Execute(bool skip)
    {
        // args[0] is split into an object name and a second part that is ignored; a name with no
        // matching object makes the command do nothing.
        var (obj, _) = EventParser.SplitSelector(args[0]);
        var sr = EventParser.GetObject(obj);
        if (sr == null) return null;

        return Execute(sr, skip);
    }

    protected abstract IEnumerator Execute(SpriteRenderer obj, bool skip);
}

class ObjectMoveCmd : ObjectEventCmd, ISyncableEvent
{
    protected override IEnumerator Execute(SpriteRenderer obj, bool skip)
    {
        // Adds the parsed offset to the current position rather than moving to an absolute point,
        // and does so even when skipping.
        var goal = (Vector3)EventParser.ParsePos(args[1..]);
        obj.transform.localPosition += goal;
        return null;
    }
}

class ObjectPopCmd : ObjectEventCmd
{
    protected override IEnumerator Execute(SpriteRenderer obj, bool skip)
    {
        var goal = EventParser.ParsePos(args[1..]);
        if (skip) { obj.transform.localPosition += (Vector3)goal; return null; }
        return Pop(obj.transform, goal);
    }

    /// <summary>
    /// Eases the transform by `offset` over about one second using 1 − (1 − t)²; at t = 0.5 it has
    /// covered three quarters of the way.
    /// </summary>
    public static IEnumerator Pop(Transform obj, Vector2 offset)
    {
        var pos0 = obj.transform.localPosition;
        var target = pos0 + (Vector3)offset;

        float t = 0;
        while (t < 1)
        {
            t = Mathf.MoveTowards(t, 1, Time.deltaTime);
            var x = 1 - (1 - t) * (1 - t);
            obj.localPosition = Vector3.Lerp(pos0, target, x);
            yield return null;
        }
    }
}

class ObjectShineCmd : ObjectEventCmd
{
    protected override IEnumerator Execute(SpriteRenderer obj, bool skip)
    {
        // The argument "false" closes the object's existing shine, passing skip on; otherwise a
        // new shine is made unless skipping.
        if (args.Length >= 2 && args[1] == "false")
        {
            var shine = obj.GetComponentInChildren<EffectShine>();
            shine.Close(skip);
            yield break;
        }

        if (skip) yield break;

        EffectFactory.Instance.MakeShine(obj.transform);
        yield break;
    }
}

class ObjectSoulingCmd : ObjectEventCmd
{
    protected override IEnumerator Execute(SpriteRenderer obj, bool skip)
    {
        // The object must already carry an EffectShine, since its scale is changed below.
        var target = EventParser.GetChara(args[1]);
        var shine = obj.GetComponentInChildren<EffectShine>();

        if (!skip)
        {
            const float m = 2;
            var goal = (Vector2)obj.transform.localPosition;
            var speed = new Vector2(0, 40 * m);
            // Forty souls leave the target 0.1 s apart in real time, about 4 s in all; each curve
            // drifts upward at 80 units per unit of `a` while being pulled toward the object in
            // proportion to a².
            for (int i = 0; i < 40; i++)
            {
                var soul = EffectFactory.Instance.MakeFluffSoul((IMember)target);
                var start = (Vector2)soul.transform.localPosition;
                soul.SetCustomAnimation(2, (a) =>
                {
                    return Vector2.Lerp(start + speed * a, goal, a * a);
                });
                yield return new WaitForSecondsRealtime(0.1f);
            }

            shine.SetPlusScale(20, 5);

            // Near-death level ramps from 1 to 2 over about one second.
            float t = 0;
            while (t < 1)
            {
                t = Mathf.MoveTowards(t, 1, Time.deltaTime);
                target.SetNearDead(1 + t);
                yield return null;
            }
        }
        // Removal from the team and hiding happen even when skipping, so the end state matches;
        // the shine scale is reset at the end as well.
        target.Team.UpdateMember(target, TeamStatusNotice.removeDead);
        target.gameObject.SetActive(false);

        if (!skip) yield return new WaitForSecondsRealtime(2);
        shine.SetPlusScale(1, 1);
    }
}

class ObjectLeaveCmd : ObjectEventCmd, ISyncableEvent
{
    protected override IEnumerator Execute(SpriteRenderer obj, bool skip)
    {
        Object.Destroy(obj.gameObject);
        return null;
    }
}

class SystemDebugCmd : EventCmd, ISyncableEvent
{
    public override IEnumerator Execute(bool skip = false)
    {
        Debug.Log(args[1]);
        return null;
    }
}

class SystemSleepCmd : EventCmd
{
    float sleepSec;
    public override IEnumerator Execute(bool skip)
    {
        if (skip) yield break;
        // The seconds in args[1] are stored in the field before waiting.
        sleepSec = EventParser.ParseF(args[1]);
        yield return new WaitForSeconds(sleepSec);
    }
}

class SystemMsgCmd : EventCmd
{
    public override IEnumerator Execute(bool skip)
    {
        if (skip) return null;

        string speaker = "";
        int offset = 1;
        // A leading "name=..." argument sets the speaker and moves the message lines one step
        // later; "name=A" then "hi" shows "hi" spoken by A.
        if (args[1].StartsWith("name="))
        {
            var str = args[1];
            speaker = str["name=".Length..];
            offset++;
        }
        return BattleEngine.msg.PopMessage(null, speaker, args[offset..]);
    }
}

class SystemTalkCmd : EventCmd
{
    /// <summary>
    /// Minimal balloon owner for talk lines with no scene character: fixed LR of 1, zero body size,
    /// and a name and anchor set by ParseOwner.
    /// </summary>
    class DummyChara : Balloon.IOwner
    {
        public string Name { get; set; }
        public Vector2? BalloonAnchor { get; set; }

        public int LR { get { return 1; } }

        public int BodySize { get { return 0; } }
    }

    public override IEnumerator Execute(bool skip)
    {
        if (skip) return null;

        var owner = ParseOwner(args[1]);
        return BalloonFactory.Instance.PopVoice(owner, args[2..]);
    }

    /// <summary>
    /// Reads "&amp;"-separated key=value pairs: name is looked up as a UniqueID in the info table
    /// when it parses, otherwise used literally, and pos sets the balloon anchor. Other keys are
    /// ignored.
    /// </summary>
    private Balloon.IOwner ParseOwner(string arg)
    {
        var chara = new DummyChara();

        var list = arg.Split('&');
        foreach (var kv in list)
        {
            var p = kv.Split('=');
            if (p[0] == "name")
            {
                if (System.Enum.TryParse<UniqueID>(p[1], out var id))
                {
                    chara.Name = InfoTable<UniqueID>.Instance.GetInfo(id).name;
                }
                else
                {
                    chara.Name = p[1];
                }
            }
            else if (p[0] == "pos")
            {
                chara.BalloonAnchor = EventParser.ParsePos(p[1]);
            }
        }
        return chara;
    }
}

class SystemJoinCmd : EventCmd, ISyncableEvent, IDontSkipEvent
{
    public override IEnumerator Execute(bool skip)
    {
        // Joins the named character's original data to the party even when skipping.
        FluffySession.BattleTryJoin(EventParser.GetChara(args[1]).OrgData);
        return null;
    }
}

class SystemJoinMsgCmd : EventCmd
{
    public override IEnumerator Execute(bool skip)
    {
        if (skip) return null;

        var chara = EventParser.GetChara(args[1]);
        return BattleEngine.msg.PopMessage(null, "",
            $"{chara.OrgData.name} が\n仲間になった！");
    }
}

class SystemBgmCmd : EventCmd, ISyncableEvent
{
    /// <summary>
    /// Parsed case-insensitively on every read of Source.
    /// </summary>
    public BGM Source { get { return System.Enum.Parse<BGM>(args[1], true); } }

    public override IEnumerator Execute(bool skip)
    {
        SoundPlayer.Play(Source);
        return null;
    }
}

class SystemBgmLoadCmd : EventCmd, ISyncableEvent
{
    public override IEnumerator Execute(bool skip)
    {
        // Unknown names are logged instead of throwing.
        if (System.Enum.TryParse<BGM>(args[1], true, out var result))
        {
            SoundPlayer.Load(result);
        }
        else
        {
            Debug.LogError("unknown bgm " + args[1]);
        }
        return null;
    }
}

class SystemBgmStopCmd : EventCmd, ISyncableEvent
{
    float sec;
    public override IEnumerator Execute(bool skip)
    {
        // args[1] is the fade-out time in seconds.
        sec = EventParser.ParseF(args[1]);
        SoundPlayer.StopBGM(sec);
        return null;
    }
}

class SystemSeCmd : EventCmd, ISyncableEvent
{
    public override IEnumerator Execute(bool skip)
    {
        if (skip) return null;

        if (System.Enum.TryParse<SE>(args[1], true, out var result))
        {
            SoundPlayer.Ring(result);
        }
        else
        {
            Debug.LogError("unknown se " + args[1]);
        }
        return null;
    }
}

class SystemBackCmd : EventCmd, IDontSkipEvent, ICloseEvent
{
    public override IEnumerator Execute(bool skip)
    {
        // The 0.25 s pause is dropped when skipping, but navigation back always happens; Next and
        // Clear below follow the same pattern.
        if (!skip) yield return new WaitForSeconds(0.25f);
        BattleEngine.navi.GoBack();
    }
}

class SystemNextCmd : EventCmd, IDontSkipEvent, ICloseEvent
{
    public override IEnumerator Execute(bool skip)
    {
        if (!skip) yield return new WaitForSeconds(0.25f);
        BattleEngine.navi.GoNext();
    }
}

class SystemClearCmd : EventCmd, IDontSkipEvent, ICloseEvent
{
    public override IEnumerator Execute(bool skip)
    {
        if (!skip) yield return new WaitForSeconds(0.25f);
        BattleEngine.navi.ClearState();
    }
}

class SystemSetCloseCmd : EventCmd, ISyncableEvent, ICloseEvent, IDontSkipEvent
{
    // Nothing to do
    public override IEnumerator Execute(bool skip = false) { return null; }
}

class SystemSetMenuEventCmd : EventCmd, ISyncableEvent, IMenuEvent, IDontSkipEvent
{
    // Nothing to do
    public override IEnumerator Execute(bool skip = false) { return null; }
}

class SystemLastBattleCmd : EventCmd, ISyncableEvent
{
    public override IEnumerator Execute(bool skip = false)
    {
        BattleEngine.navi.SetLastBattle(bool.Parse(args[1]));
        return null;
    }
}

class SystemReadyCmd : EventCmd, ISyncableEvent, IDontSkipEvent, INestCmd
{
    public bool Skippable { get; set; }

    public IEnumerable<EventCmd> Cmds { get; private set; }

    public override IEnumerator Execute(bool skip)
    {
        // Skippable is set when args[1] contains "skip"; the remaining arguments are parsed into
        // nested commands with a one-second sleep appended, and Execute only builds Cmds without
        // running them.
        Skippable = args[1].Contains("skip");
        var cmds = EventParser.ParseEvent(args[2..]);
        cmds.Add(EventParser.ParseEvent("sleep\t1"));
        Cmds = cmds;
        return null;
    }
}

class SystemExitCmd : EventCmd, ISyncableEvent, IDontSkipEvent
{
    public override IEnumerator Execute(bool skip)
    {
        // Nothing to do. For client sync only.
        return null;
    }
}

class SystemCurtainCmd : EventCmd, ISyncableEvent
{
    public override IEnumerator Execute(bool skip)
    {
        // With no argument the curtain is black; "off" gives null and is passed to SetCurtain as
        // such.
        var color = args.Length > 1 ? ParseColor(args[1]) : Color.black;
        BattleEngine.ui.SetCurtain(color);
        return null;
    }

    public static Color? ParseColor(string arg)
    {
        if (arg == "off") return null;
        // Accepts HTML color strings such as "#FF0000" or "red"; anything else falls back to
        // black.
        return ColorUtility.TryParseHtmlString(arg, out var color) ?
               color : Color.black;
    }
}

class SystemCurtainFadeCmd : EventCmd
{
    public override IEnumerator Execute(bool skip)
    {
        var color = SystemCurtainCmd.ParseColor(args[1]);
        // Fade time defaults to 1 second; skipping sets the final curtain color at once.
        var sec = args.Length >= 3 ? EventParser.ParseF(args[2]) : 1;
        if (skip)
        {
            BattleEngine.ui.SetCurtain(color);
            return null;
        }

        return BattleEngine.ui.SetCurtainFade(color, sec);
    }
}
