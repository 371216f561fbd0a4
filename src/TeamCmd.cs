/*
 * Team commands resolve args[0] to a team and return null when no team matches, so subclasses only
 * ever see a resolved team. TeamPutCmd.MakeChara turns key=value tokens into character data,
 * creates the character and registers it with the controller under a role. The put and guest-put
 * commands, and other event commands, reuse it. The formation commands set a team's formation or
 * arrange the team around the master's position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


abstract class TeamCmd : EventCmd
{
	/// <summary>
	/// Sealed, so every team command goes through the team lookup first.
	/// </summary>
	public sealed override IEnumerator Execute(bool skip)
	{
		var team = EventParser.GetTeam(args[0]);
		if (team == null) { return null; }
		return Execute(team, skip);
	}

	protected abstract IEnumerator Execute(TeamObject team, bool skip);
}

class TeamPutCmd : TeamCmd, ISyncableEvent, IDontSkipEvent
{
	/// <summary>
	/// Keys accepted in key=value tokens, matched case-insensitively.
	/// </summary>
	enum ParameterKey
	{
		race, level, pos, dir2, scale, action, skill, status, unique, downRate
	}

	protected override IEnumerator Execute(TeamObject team, bool skip)
	{
		MakeChara(team, MemberRole.newer, args);
		return null;
	}

	public static BattleChara MakeChara(TeamObject team, MemberRole role, params string[] args)
	{
		var weight = new RateTable<CharaRace>();
		int? lv = null;
		var pos0 = Vector2.zero;
		var dir2 = Vector2.right;
		var scale = 1;
		CharaAction? action = null;
		CharaSkill? skill = null;
		SkillWeight? skillW = null;
		List<StatusEffects> statuses = null;
		UniqueID? unique = null;
		var useFormPos = false;
		float? downRate = null;
		foreach (var s in args[1..])
		{
			var s0 = s.Split('=');
			// A token without exactly one '=' or with an unknown key is logged and skipped. A
			// later repeat of a key overwrites the earlier value, except race, whose weights add
			// up.
			if (s0.Length != 2 || !Enum.TryParse(s0[0], true, out ParameterKey k))
			{
				Debug.LogError("TeamPutCmd invalid args " + s);
				continue;
			}
			switch (k)
			{
				case ParameterKey.race:
					foreach(var rw in EventParser.ParseRaceWeight(s0[1])) { weight.Add(rw.weight, rw.race); }
					break;
				case ParameterKey.level:
					lv = int.Parse(s0[1]);
					break;
				case ParameterKey.pos:
					// pos=formation places the character at its formation offset from the team
					// master, replacing any fixed position.
					if (s0[1] == "formation")
					{
						useFormPos = true;
					}
					else
					{
						pos0 = EventParser.ParsePos(s0[1]);
					}
					break;
				case ParameterKey.dir2:
					dir2 = EventParser.ParsePos(s0[1]);
					break;
				case ParameterKey.scale:
					scale = int.Parse(s0[1]);
					break;
				case ParameterKey.action:
					action = Enum.Parse<CharaAction>(s0[1], true);
					break;
				case ParameterKey.skill:
					var ss0 = EventParser.ParseSkill(s0[1]);
					if (ss0.Item1 != null) { skill = new CharaSkill() { id = ss0.Item1.Value }; }
					skillW = ss0.Item2;
					break;
				case ParameterKey.status:
					statuses = new List<StatusEffects>(Array.ConvertAll(s0[1].Split('&'), (s) => Enum.Parse<StatusEffects>(s)));
					break;
				case ParameterKey.unique:
					unique = Enum.Parse<UniqueID>(s0[1],true);
					break;
				case ParameterKey.downRate:
					downRate = EventParser.ParseF(s0[1]);
					break;
			}
		}
		// The default level is the team level minus 0.5, floored: 5 gives 4, and 4.7 gives 4. A
		// player-team result of 0 or below falls back to the player team's level.
		if (lv == null) lv = Mathf.FloorToInt(team.Level - 0.5f);
		if (lv <= 0 && team.PartyColor == PartyColor.player)
		{
			lv = BattleEngine.ctrl.PlayerTeam.Level;
		}
		CharaData data;
		// unique= takes over from race and skill; without it, a race is drawn at random from the
		// race= weights.
		if (unique != null)
		{
			data = CharaLoader.D.MakeUniqueData(unique.Value, lv.Value);
		}
		else
		{
			var race = weight.Random();
			data = CharaLoader.D.MakeCharaData(race.Value, lv.Value, skill, skillW);
		}
		var chara = MakeChara(team, role, data);
		chara.Scale = scale;
		chara.Position = pos0;
		if (useFormPos)
			chara.Position = (Vector2Int)chara.FormPos.offset + team.Master.Position;
		chara.Dir2 = dir2;
		// With no action= given, the enum's default value is applied.
		chara.SetEventAction(action.GetValueOrDefault(), -1);
		if (statuses != null)
		{
			foreach (var s in statuses)
			{
				// Each listed status is applied through a Damage built with the character and that
				// status.
				chara.Receive(new Damage(chara, default, false, status: s));
			}
		}
		if (downRate != null)
		{
			chara.SetDown(downRate.Value);
		}
		return chara;
	}

	public static BattleChara MakeChara(TeamObject team, MemberRole role, CharaData data)
	{
		// Registers the new character with the controller using the role's notice; this is how
		// both overloads, and the other commands that call this method, add a member to a team.
		var chara = CharaLoader.Instance.Create(data);
		BattleEngine.ctrl.OnTeamCharaChanged(chara, role.Notice(), team);
		return chara;
	}
}

class TeamPutGuestCmd : TeamCmd, ISyncableEvent, IDontSkipEvent
{
	protected override IEnumerator Execute(TeamObject team, bool skip)
	{
		TeamPutCmd.MakeChara(team,MemberRole.guest, args);
		return null;
	}
}

class TeamFormationCmd : TeamCmd, ISyncableEvent
{
	protected override IEnumerator Execute(TeamObject team, bool skip)
	{
		// C.なかわり
		team.SetFormation(Enum.Parse<Formation>(args[1]));
		return null;
	}
}

class TeamPutFormationCmd : TeamCmd, ISyncableEvent
{
	protected override IEnumerator Execute(TeamObject team, bool skip)
	{
		// A.まきかえし
		var m = team.Master;
		// Arranges the team's formation around the master's current position.
		team.ArrangeFormation(m.Position);
		return null;
	}
}
