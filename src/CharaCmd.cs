/*
 * Character event commands. The base class takes the selector before the last dot of args[0]
 * (p1.walk gives p1), resolves it to a character and hands that character to the subclass; it does
 * nothing when no character matches. Instant commands set a property and return null. Timed
 * commands are coroutines stepped on WaitForFixedUpdate, and when skipping they jump straight to
 * their end state. Several commands act only on BattleChara and end quietly for other IEventChara
 * kinds. Fall, Show and Fade are also exposed as static helpers, and Fall itself calls Show.
 */
using System.Collections;
using UnityEngine;

abstract class CharaCmd : EventCmd
{
    public override IEnumerator Execute(bool skip)
    {
        // 操作対象を判別
        var charaSelector = EventParser.SplitSelector(args[0]).Item1;
        IEventChara chara = EventParser.GetChara(charaSelector);
        if (chara == null)
            return null;
        
        return Execute(chara, skip);
    }

    protected abstract IEnumerator Execute(IEventChara chara, bool skip);
}

class CharaPositionCmd : CharaCmd, ISyncableEvent
{
    protected override IEnumerator Execute(IEventChara chara, bool skip) // p1.position 0 1080
    {
        Vector2Int pos = new Vector2Int(int.Parse(args[1]), int.Parse(args[2]));
        chara.Position = pos;
        return null;
    }
}

class CharaZCmd : CharaCmd, ISyncableEvent
{
    protected override IEnumerator Execute(IEventChara chara, bool skip) // p1.z 100
    {
        BattleChara itemCmp = chara as BattleChara;
        if (itemCmp != null)
        {
            float z = EventParser.ParseF(args[1]);
            itemCmp.SetRotateAndZ(itemCmp.RotateRad, z);
        }
        return null;
    }
}

class CharaRotateCmd : CharaCmd, ISyncableEvent
{
    protected override IEnumerator Execute(IEventChara chara, bool skip) // p1.rotate 0 -1
    {
        Vector2Int dir;
        // With a single argument that names a character, this character turns to face it, using
        // the difference of their positions as the direction.
        if (args.Length == 2)
        {
            var target = EventParser.GetChara(args[1]);
            if (target != null)
            {
                chara.Dir2 = target.Position - chara.Position;
                return null;
            }
        }

        dir = new Vector2Int(int.Parse(args[1]), int.Parse(args[2]));
        chara.Dir2 = dir;
        return null;
    }
}

class CharaScaleCmd : CharaCmd, ISyncableEvent
{
    protected override IEnumerator Execute(IEventChara chara, bool skip) // p1.scale 1
    {
        chara.Scale = int.Parse(args[1]);
        return null;
    }
}

class CharaActionCmd : CharaCmd, ISyncableEvent
{
    protected override IEnumerator Execute(IEventChara chara, bool skip) // p1.action walk
    {
        // Action names parse case-insensitively; an optional third argument is passed on as a
        // start offset for the action.
        CharaAction action = (CharaAction)System.Enum.Parse(typeof(CharaAction), args[1], true);
        
        int rnd = 0;
        if (args.Length >= 3) // 行動の開始時間をずらす
        {
            rnd = int.Parse(args[2]);
        }
        chara.SetEventAction(action, rnd);
        return null;
    }
}

class CharaTalkCmd : CharaCmd
{
    protected override IEnumerator Execute(IEventChara chara, bool skip) // p1.talk message
    {
        if (skip)
            return null;
        return BalloonFactory.Instance.PopVoice(chara, args[1..]);
    }
}

class CharaWalkCmd : CharaCmd
{
    protected override IEnumerator Execute(IEventChara chara, bool skip) // p1.walk 1040 500
    {
        // The given position is an offset from the current one, so p1.walk 100 0 adds 100 to the
        // character's x.
        Vector2 pos = chara.Position + EventParser.ParsePos(args[1..]);

        float speed = 2f;
        if (args.Length >= 4)
        {
            speed = EventParser.ParseF(args[3]);
        }

        // When skipping, the character is placed at the destination at once. With auto, the walk
        // runs as a separate coroutine on the character's MonoBehaviour and the event goes on
        // without waiting. Otherwise the event waits for the walk to finish.
        if (skip)
        {
            chara.Position = pos;
            chara.SetEventAction(CharaAction.Stop);
        }
        else if (args.Length >= 5 && args[4] == "auto")
        {
            chara.gameObject.GetComponent<MonoBehaviour>().StartCoroutine(Move(chara, pos, speed));
        }
        else
        {
            yield return Move(chara, pos, speed);
        }
    }

    /// <summary>
    /// Moves at most speed units per fixed update; MoveTowards lands exactly on the target once it
    /// is within that distance, so the equality loop ends. E.g. a 10 unit walk at speed 2 takes 5
    /// steps, after which the action returns to Stop.
    /// </summary>
    public static IEnumerator Move(IEventChara chara, Vector2 target, float speed = 2f)
    {
        chara.SetEventAction(CharaAction.Walk);

        var pos = chara.Position;
        var wait = new WaitForFixedUpdate();

        while (pos != target)
        {
            pos = Vector2.MoveTowards(pos, target, speed);
            chara.Position = pos;
            yield return wait;
        }

        chara.SetEventAction(CharaAction.Stop);
    }
}

class CharaFallCmd : CharaCmd
{
    protected override IEnumerator Execute(IEventChara chara, bool skip) // p1.fall
    {
        var itemIns = chara as BattleChara;
        if (itemIns == null)
            yield break;
        
        // Fall returns null when skipping, so nothing is yielded and the command finishes in one
        // step.
        var coroutine = Fall(itemIns, true, skip);
        if (coroutine != null)
            yield return coroutine;
    }

    /// <summary>
    /// Shows the character first. When skipping, it sets Z to 0 at once; otherwise it starts the
    /// character at Z 400 and runs its Fall routine under a Locked state. The returned WaitUntil
    /// holds the event until the state leaves Locked.
    /// </summary>
    public static IEnumerator Fall(BattleChara target, bool rotate, bool skip)
    {
        CharaShowCmd.Show(target, true);
        if (skip)
        {
            target.SetRotateAndZ(0, 0);
            // When skipping, a Locked character gets a null state argument; any other character
            // gets Search.
            target.StartLockAction(null, target.State == BattleCharaState.Locked ? null : BattleCharaState.Search);
            return null;
        }

        target.SetRotateAndZ(0, 400);
        target.StartLockAction(target.Fall(Vector2.zero, -400, rotate,
            BattleCharaState.Search), BattleCharaState.Locked);
        return new WaitUntil(() => target.State != BattleCharaState.Locked);
    }
}

class CharaFallSlowCmd : CharaCmd
{
    protected override IEnumerator Execute(IEventChara chara, bool skip) // p1.fallSlow
    {
        BattleChara itemIns = chara as BattleChara;
        if (itemIns == null)
            yield break;
        
        if (!skip)
        {
            // Z falls linearly from its current height to 0 over 6 seconds. t advances by
            // fixedDeltaTime / 6 each fixed step, so with a 0.02 step the loop runs 300 times.
            float sec = 6;
            float height = itemIns.Z;
            float t = 0;
            var wait = new WaitForFixedUpdate();
            while (t < 1)
            {
                t = Mathf.MoveTowards(t, 1, Time.fixedDeltaTime / sec);
                itemIns.SetRotateAndZ(0, (1 - t) * height);
                yield return wait;
            }
        }
        // This runs after the loop and on skip alike, leaving Z exactly 0 and rotation 0.
        itemIns.SetRotateAndZ(0, 0);
    }
}

class CharaDeadCmd : CharaCmd
{
    protected override IEnumerator Execute(IEventChara chara, bool skip) // p1.dead
    {
        if (!skip)
        {
            // rate goes from 1 to 2 over 2 seconds of fixed steps, and each step is passed to
            // SetNearDead.
            float rate = 1;
            while (rate < 2)
            {
                rate = Mathf.MoveTowards(rate, 2, Time.fixedDeltaTime / 2 /* NearDead状態にかかる時間 */);
                chara.SetNearDead(rate, false);
                yield return new WaitForFixedUpdate();
            }
        }
        // Removal from the team and destruction happen whether or not the animation was skipped.
        chara.Team.UpdateMember(chara, TeamStatusNotice.removeDead);
        Object.Destroy(chara.gameObject);
    }
}

class CharaAttackCmd : CharaCmd
{
    protected override IEnumerator Execute(IEventChara chara, bool skip) // p1.attack 1000 500
    {
        Vector2 target;
        // A target starting with p, e or n is a character; anything else is coordinates. Either
        // way it becomes an offset from the attacker's position.
        if (args[1][0] == 'p' || args[1][0] == 'e' || args[1][0] == 'n')
            target = EventParser.GetChara(args[1]).Position; // assert non-null
        else
            target = EventParser.ParsePos(args[1..]);
        target -= chara.Position;

        return chara.EventAttack(target, skip);
    }
        
}

class CharaLeaveCmd : CharaCmd, ISyncableEvent
{
    protected override IEnumerator Execute(IEventChara chara, bool skip) // e1.leave
    {
        chara.Team.UpdateMember(chara, TeamStatusNotice.removeLeave);
        
        Object.Destroy(chara.gameObject);
        return null;
    }
}

class CharaShowCmd : CharaCmd, ISyncableEvent
{
    protected override IEnumerator Execute(IEventChara chara, bool skip) // p1.show true
    {
        bool show = bool.Parse(args[1]);
        Show(chara, show);
        return null;
    }

    public static void Show(IMember chara, bool show)
    {
        if (chara == null)
            return;
        // Visibility here is all or nothing: alpha is set to 1 or 0.
        chara.Alpha = show ? 1 : 0;
    }
}

class CharaFadeCmd : CharaCmd
{
    protected override IEnumerator Execute(IEventChara chara, bool skip) // p1.fade false 1.0
    {
        var show = bool.Parse(args[1]);
        if (skip)
        {
            CharaShowCmd.Show(chara, show);
            return null;
        }

        // When not skipping, the duration in seconds is read from args[2].
        return Fade(chara, show, EventParser.ParseF(args[2]));
    }

    /// <summary>
    /// Alpha moves by fixedDeltaTime / sec per fixed step, so a full 0 to 1 fade with sec 1 takes
    /// one second; starting from a partial alpha makes it shorter.
    /// </summary>
    public static IEnumerator Fade(IMember chara, bool show, float sec = 1f)
    {
        float a = chara.Alpha;
        float target = show ? 1 : 0;
        while (a != target)
        {
            a = Mathf.MoveTowards(a, target, Time.fixedDeltaTime / sec);
            chara.Alpha = a;
            yield return new WaitForFixedUpdate();
        }
    }
}

class CharaMaskCmd : CharaCmd, ISyncableEvent
{
    protected override IEnumerator Execute(IEventChara chara, bool skip) // p1.mask true
    {
        bool mask = bool.Parse(args[1]);
        chara.NameMasked = mask;
        return null;
    }
}
