/*
 * Stages a face-to-face talk scene. The camera is fixed above the origin at zoom 2, and the
 * player's master is stopped facing right. An optional partner named by args[1] is placed facing
 * left. Execute and the curtain command both go through Setup, which calls PutClone to make the
 * partner, either as a fresh unique or as a copy of an existing character at 90% of the master's
 * level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class SystemTalkEventCmd : EventCmd, ISyncableEvent
{
	public override IEnumerator Execute(bool skip = false)
	{
		Setup(args);
		return null;
	}

	public static void Setup(string[] args)
	{
		TeamObject player = BattleEngine.ctrl.PlayerTeam;
		BattleCamera camera = BattleEngine.env.GetMainCamera();
		camera.SetTarget(new Vector2(0, 18), 0);
		camera.SetZoom(2);
		var pM = (IEventChara) player.Master;
		pM.Position = new Vector2(0, 0);
		pM.Dir2 = Vector2.right;
		pM.SetEventAction(CharaAction.Stop);
		// args[1] names the partner and the optional args[2] sets the gap, 40 by default; with no
		// partner argument the master stays alone at the origin.
		if (args.Length >= 2)
		{
			var dist = 40f;
			if (args.Length >= 3)
			{
				dist = EventParser.ParseF(args[2]);
			}
			pM.Position = new Vector2(-dist, 0);
			// The partner's level is the master's level times 0.9, rounded; for example, level 20
			// gives 18.
			var chara = PutClone(args[1], Mathf.RoundToInt(pM.OrgData.level * 0.9f));
			if (chara != null)
			{
				// A pillar keeps the position it was copied with. The camera centres dist left of
				// the pillar and the master stands 2*dist left of it; a pillar at x=100 with dist
				// 40 puts the camera at 60 and the master at 20.
				if (chara.OrgData._race == CharaRace.pillar)
				{
					var pillarPos = chara.Position;
					pillarPos.x -= dist;
					camera.SetTarget(new Vector2(pillarPos.x, 18), 0);
					pillarPos.x -= dist;
					pM.Position = pillarPos;
				}
				else
				{
					chara.Position = new Vector2(dist, 0);
				}
				chara.Dir2 = Vector2.left;
				chara.SetEventAction(CharaAction.Stop);
			}
		}
		player.SetEventMode();
	}

	static BattleChara PutClone(string selector, int level)
	{
		// The word "null" yields no partner, so Setup only moves the master and the camera.
		if (selector == "null") return null;
		// A selector that parses as a UniqueID creates that unique fresh as a guest in the NPC
		// team and marks it met; any other selector is looked up as an existing character to copy.
		if (Enum.TryParse(selector, out UniqueID uId))
		{
			FluffySession.SetUniqueState(uId, UniqueState.met);
			var uData = CharaLoader.D.MakeUniqueData(uId, level, null, ItemID.none);
			return TeamPutCmd.MakeChara(BattleEngine.ctrl.NpcTeam, MemberRole.guest, uData);
		}
		var cloneFrom = EventParser.GetChara(selector);
		var fromTeam = cloneFrom?.Team;
		if (cloneFrom == null || fromTeam == null)
		{
			Debug.LogWarning("SystemTalkEventCmd: cannot find chara " + selector);
			return null;
		}

		BattleChara chara2;
		// Copying a unique rebuilds it at the new level but keeps the source's skill and item.
		if (cloneFrom.OrgData.unique != UniqueID.none)
		{
			var uData = CharaLoader.D.MakeUniqueData(cloneFrom.OrgData.unique, level);
			uData._skill = cloneFrom.OrgData._skill;
			uData.item = cloneFrom.OrgData.item;
			chara2 = CharaLoader.Instance.Create(uData);
			FluffySession.SetUniqueState(cloneFrom.OrgData.unique, UniqueState.met);
		}
		else
		{
			// A non-unique copy keeps the race, skill, item and name, and only the level changes;
			// only a pillar also inherits the source position.
			chara2 = CharaLoader.Instance.Create(cloneFrom.OrgData._race, level, cloneFrom.OrgData._skill, null, cloneFrom.OrgData.item, cloneFrom.OrgData.name);
			if (cloneFrom.OrgData._race == CharaRace.pillar)
			{
				chara2.Position = cloneFrom.Position;
			}
		}

		// The copy joins the source's team as a guest if that team is the enemy; otherwise it
		// joins the NPC team.
		var toTeam = fromTeam.PartyColor == PartyColor.enemy ? fromTeam : BattleEngine.ctrl.NpcTeam;
		BattleEngine.ctrl.OnTeamCharaChanged(chara2, TeamStatusNotice.joinGuest, toTeam);
		return chara2;
	}
}
