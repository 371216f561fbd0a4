/*
 * Event commands that act on one team, each given that team and a skip flag; the command arguments
 * read here start at args[1]. Some run over several frames (walking into formation, falling,
 * fading), while others act at once and return null. With skip set, the timed commands jump to
 * their end state or drop their waits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class TeamMoveFormationCmd : TeamCmd
{
  protected override IEnumerator Execute(TeamObject team, bool skip)
  {
    var master = team.Master;
    var org = master.Position;

    // Optional args[1] sets the walking speed in units per fixed step, default 2.
    float speed = 2.0f;
    if (args.Length >= 2)
    {
      speed = EventParser.ParseF(args[1]);
    }
    foreach (var chara in team.ActiveCharas)
    {
      if (chara == master) continue;
      if (chara.FormPos != null)
      {
        // The target is the master's position at the start plus the member's formation offset, and
        // members with no formation slot stay put. Each mover runs on its own coroutine, started
        // one fixed step apart, and the command ends without waiting for them to arrive.
        var pos = org + (Vector2)chara.FormPos.offset;
        if (skip)
        {
          chara.Position = pos;
        }
        else
        {
          (chara as MonoBehaviour).StartCoroutine(Move(chara as IEventChara, pos, speed));
          yield return new WaitForFixedUpdate();
        }
      }
    }
  }

  IEnumerator Move(IEventChara chara, Vector2 target, float speed = 2.0f)
  {
    chara.SetEventAction(CharaAction.Walk);

    var pos = chara.Position;
    while (pos != target)
    {
      // MoveTowards never overshoots, so pos reaches target exactly and the loop ends; 5 units
      // away at speed 2 takes three steps.
      pos = Vector2.MoveTowards(pos, target, speed);
      chara.Position = pos;
      yield return new WaitForFixedUpdate();
    }

    chara.SetEventAction(CharaAction.Stop);
  }
}

class TeamRotateCmd : TeamCmd, ISyncableEvent
{
  protected override IEnumerator Execute(TeamObject team, bool skip)
  {
    // The direction comes from args[1] onward and applies to every member, the master included.
    var dir = EventParser.ParsePos(args[1..]);
    team.AllCharas.ForEach(m => m.Dir2 = dir);
    return null;
  }
}

class TeamJoinGuestCmd : TeamCmd, ISyncableEvent
{
  protected override IEnumerator Execute(TeamObject team, bool skip)
  {
    var chara = EventParser.GetChara(args[1]);
    if (chara == null) return null;
    // The character is first removed as leaving, then joined to this team as a guest.
    BattleEngine.ctrl.OnTeamCharaChanged(chara, TeamStatusNotice.removeLeave, null);
    BattleEngine.ctrl.OnTeamCharaChanged(chara, TeamStatusNotice.joinGuest, team);
    return null;
  }
}

class TeamStopCmd : TeamCmd, ISyncableEvent
{
  protected override IEnumerator Execute(TeamObject team, bool skip)
  {
    // 歩行停止
    foreach (var chara in team.AllCharas)
    {
      // Characters in a lock state keep their current action.
      if (chara.State.IsLockState()) continue;
      if (chara is IEventChara ev)
      {
        ev.SetEventAction(CharaAction.Stop);
      }
    }
    return null;
  }
}

class TeamShowCmd : TeamCmd, ISyncableEvent
{
  protected override IEnumerator Execute(TeamObject team, bool skip)
  {
    bool b = bool.Parse(args[1]);
    foreach (var chara in team.AllCharas)
    {
      // The master is left out; every other member is shown or hidden according to args[1] parsed
      // as a bool.
      if (chara.Role == MemberRole.master) continue;
      CharaShowCmd.Show(chara, b);
    }
    return null;
  }
}

class TeamFallRandomCmd : TeamCmd
{
  protected override IEnumerator Execute(TeamObject team, bool skip)
  {
    // [float wait minimum]
    float wait = EventParser.ParseF(args.Length >= 2 ? args[1] : "2");

    var charas = new List<IMember>(team.AllCharas);
    charas.Shuffle();

    foreach (var chara in charas)
    {
      if (chara.Role == MemberRole.master) continue;
      if (chara is BattleChara bc)
      {
        var routine = CharaFallCmd.Fall(bc, false, skip);
        if (routine != null)
        {
          bc.StartCoroutine(routine);
        }
      }
      if (!skip)
      {
        yield return new WaitForSecondsRealtime(wait);
      }
      wait *= 0.75f;
    }

    // マスター落下
    if (team.Master is BattleChara master)
    {
      if (!skip)
      {
        yield return new WaitForSecondsRealtime(1.0f);
      }
      var routine = CharaFallCmd.Fall(master, false, skip);
      if (routine != null)
      {
        yield return routine;
      }
    }
  }
}

class TeamDownAllCmd : TeamCmd
{
  protected override IEnumerator Execute(TeamObject team, bool skip)
  {
    // On skip, every active member turns transparent at once; otherwise each one fades on the
    // team's coroutine and the command waits a fixed 1 s.
    if (skip)
    {
      foreach (var chara in team.ActiveCharas)
      {
        chara.Alpha = 0.0f;
      }
      yield break;
    }

    foreach (var chara in team.ActiveCharas)
    {
      team.StartCoroutine(CharaFadeCmd.Fade(chara, false));
    }
    yield return new WaitForSeconds(1.0f);
  }
}

class TeamPutTotemCmd : TeamCmd, ISyncableEvent, IDontSkipEvent
{
  protected override IEnumerator Execute(TeamObject team, bool skip)
  {
    // Creates a totem character at args[1] and joins it to the team as a guest, then adds each
    // totem id from args[2] onward, parsed without regard to case.
    var pos = EventParser.ParsePos(args[1]);
    var charaData = CharaLoader.D.MakeCharaData(CharaRace.totem, team.Level, null, null, ItemID.none, "トーテム");
    var chara = CharaLoader.Instance.Create(charaData);
    chara.Position = pos;
    BattleEngine.ctrl.OnTeamCharaChanged(chara, TeamStatusNotice.joinGuest, team);

    var t = chara.GetComponent<TotemHolder>();
    if (t != null && args.Length >= 3)
    {
      var totems = args[2..];
      foreach (var totem in totems)
      {
        var id = Enum.Parse<TotemID>(totem, true);
        t.AddTotem(id);
      }
    }
    return null;
  }
}
