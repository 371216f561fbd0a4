/*
 * Spawns reinforcements for a character's team, picking races from the owner's family. Each new
 * character is placed just outside a random edge of the field's inner area and walks in with
 * collisions off. It is announced as joined after it arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

internal class ReinforceOperator
{
	internal IEnumerator Pop(BattleChara owner)
	{
		// Integer math: level 15 gives 10.
		int level = owner.OrgData.level * 7 / 10;
		// Half the opposing team's active count, held between 4 and the team maximum.
		int pops = Mathf.Clamp(BattleEngine.ctrl.OtherTeam(owner.Team.PartyColor).ActiveCharas.Count / 2, 4, FluffyApp.MaxTeam);

		var candidates = owner.OrgData.Race.Family().Races().FindAll(r => r.IsRogueable()); // 自種族同家系
		var inner = BattleEngine.ctrl.FieldInnerLimit;
		var innerLimit = new RectInt(Vector2Int.FloorToInt(inner.position), Vector2Int.FloorToInt(inner.size));
		candidates.Shuffle();
		while (candidates.Count < 3)
		{
			candidates.Add(CharaRace.mouse);
		}
		int i = 0;
        // The three loops share one index: 12 pops give 2 of candidates[2], 4 of candidates[1] and
        // 6 of candidates[0].
        for (; i < pops / 6; i++) PopChara(owner.Team, candidates[2], in innerLimit, level);
        for (; i < pops / 2; i++) PopChara(owner.Team, candidates[1], in innerLimit, level);
        for (; i < pops; i++) PopChara(owner.Team, candidates[0], in innerLimit, level);
        // With no yield, all spawning happens during the call and null is returned.
        return null;
	}

    private void PopChara(TeamObject team, CharaRace race, in RectInt inner, int level)
    {
        BattleChara chara = CharaLoader.Instance.Create(CharaLoader.D.MakeCharaData(race, level));
        var pos = ResolvePopPosition(inner);
		chara.Position = pos.popPos;
		// コールバックだとチョット面倒なので
		chara.StartLockAction(WalkIn(chara, pos.movePos, team));
    }

    private (Vector2 popPos, Vector2 movePos) ResolvePopPosition(in RectInt inner)
	{
		var (width, height) = (inner.width, inner.height);
		var perimeter = (width + height) * 2;
		// The perimeter index picks the top, bottom, left, then right edge; width 100, height 50
		// and index 230 land on the left edge at yMin + 30.
		int index = Util.Rand(0, perimeter);
		int offset = 128 + Util.Rand(0, 64);
		if (index < width)
		{
			var pos = new Vector2Int(inner.xMin + index, inner.yMax - 1);
			return ((Vector2)pos + Vector2.up * offset, pos);
		}
		index -= width;
		if (index < width)
		{
			var pos = new Vector2Int(inner.xMin + index, inner.yMin);
			return ((Vector2)pos + Vector2.down * offset, pos);
		}
		index -= width;
		if (index < height)
		{
			var pos = new Vector2Int(inner.xMin, inner.yMin + index);
			return ((Vector2)pos + Vector2.left * offset, pos);
		}
		index -= height;
		var pos2 = new Vector2Int(inner.xMax - 1, inner.yMin + index);
		return ((Vector2)pos2 + Vector2.right * offset, pos2);
    }

	private IEnumerator WalkIn(BattleChara chara, Vector2 target, TeamObject team)
	{
		chara.Team = team;
		var co = chara.GetComponent<CollisionChara>();
		// Collisions stay off while the character walks in from outside the field.
		co.IsCollidable = false;
		yield return CharaWalkCmd.Move(chara, target);
		co.IsCollidable = true;
		yield return chara.SetEventActionAsync(CharaAction.Ordered);
		yield return new WaitForSeconds(0.5f);
		BattleEngine.ctrl.OnTeamCharaChanged(chara, TeamStatusNotice.joinNewer, team);
	}
}
