/*
 * Small event commands driven by string arguments, where args[1] onward are parameters. Most
 * finish at once by returning null after changing session flags, the environment or characters.
 * Others return coroutines for fades, dialogs, messages or animations. SystemIfCmd and
 * SystemChoiceCmd do not run their branch themselves: they parse the chosen slice of arguments
 * into Cmds for the caller to run. SystemChoiceCmd also stores the answer in the session, so a
 * later pass reuses it without asking again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

class SystemEnvCmd : EventCmd, ISyncableEvent
{
	public override IEnumerator Execute(bool skip)
	{
		// An unknown environment name is ignored; the optional args[2] is passed as the second
		// value and is 0 by default.
		if (Enum.TryParse(args[1], true, out BattleEnv env))
		{
			var se = 0f;
			if (args.Length >= 3)
			{
				se = EventParser.ParseF(args[2]);
			}
			BattleEngine.env.SetEnvironment(env, se);
		}
		return null;
	}
}

class SystemGameEndCmd : EventCmd
{
	public override IEnumerator Execute(bool skip)
	{
		// Shows the ending canvas over a clear curtain, waits 2 s and then for any input, shows
		// the result menu, and returns to the title.
		BattleEngine.ui.SetCurtain(Color.clear);
		var cns0 = UnityEngine.Object.Instantiate(AddressablePrefabLoader.Load<CanvasGroup>("EndingTheEnd", null), (Transform)null);
		BattleEngine.ui.AddCurtainObj(cns0.transform);
		yield return new WaitForSeconds(2f);
		yield return new WaitUntil(() => FluffyInput.IsAnyDown());
		yield return BattleEngine.ui.PopGameResultMenu();
		FluffyNavi.BackToTitle();
		// This WaitUntil never completes, so the coroutine never finishes after the return to the
		// title.
		yield return new WaitUntil(() => false);
	}
}

class SystemIfCmd : EventCmd, ISyncableEvent, INestCmd
{
	public IEnumerable<EventCmd> Cmds { get; private set; }

	public override IEnumerator Execute(bool skip = false)
	{
		// The layout is: conditions joined by "&&", then the true branch, then optionally "else"
		// and the false branch; without "else" the true branch runs to the end of args.
		var elseI = Array.FindIndex(args, (string arg) => arg == "else");
		if (elseI < 0)
		{
			elseI = args.Length;
		}
		var b = true;
		var i = 1;
		// Conditions are read left to right. The loop stops when the token after a condition is
		// not "&&", or as soon as a condition is false, because b then becomes false.
		while (b)
		{
			if (i > 1)
			{
				if (args[i] != "&&") break;
				i++;
			}
			var cond = false;
			// A leading '!' negates the test. The token is tried in order as an event flag, a
			// cleared place, a party item, a unique state followed by a unique ID, and finally a
			// character selector; a token that matches none of these counts as false.
			var neg = args[i][0] == '!';
			var s0 = !neg ? args[i] : args[i][1..];
			if (Enum.TryParse(s0, true, out EventFlag ef))
			{
				cond = FluffySession.HasEventFlag(ef);
			}
			else if (Enum.TryParse(s0, true, out PlaceID cp))
			{
				cond = FluffySession.HasClearFlag(cp);
			}
			else if (Enum.TryParse(s0, true, out ItemID p))
			{
				cond = FluffySession.PartyHasItem(p, out _);
			}
			else if (Enum.TryParse(s0, true, out UniqueState us))
			{
				// The unique-state form uses two tokens; for example, "met capturer" tests whether
				// capturer is in state met.
				i++;
				cond = (FluffySession.GetUniqueState(Enum.Parse<UniqueID>(args[i], true)) == us);
			}
			else if (EventParser.GetChara(s0) != null)
			{
				cond = true;
			}
			if (neg) cond = !cond;
			b &= cond;
			i++;
		}
		// A false test with no else branch leaves Cmds as it was.
		if (!b && elseI + 1 >= args.Length)
		{
			return null;
		}
		// Example: args {if, flagA, &&, !flagB, cmd1, else, cmd2} with both tests true stops at
		// i=4 and gives args[4..5], that is {cmd1}; a false test gives {cmd2}.
		Cmds = EventParser.ParseEvent(b ? args[i..elseI] : args[(elseI + 1)..]);
		return null;
	}
}

class SystemChoiceCmd : EventCmd, INestCmd
{
	public IEnumerable<EventCmd> Cmds { get; private set; }

	public override IEnumerator Execute(bool skip = false)
	{
		var options = new List<(string,int)>();
		// args[1] is both the question and the selection key. From args[2] on, tokens without a
		// leading tab are the options, and the tab-prefixed tokens after each option are that
		// option's commands.
		for (int i = 2; i < args.Length; i++)
		{
			if (!args[i].StartsWith("\t"))
			{
				options.Add((args[i], i));
			}
		}
		var selectAns = 0;
		// A stored answer for this question is reused without showing the dialog; when skipping
		// with no stored answer, the first option is taken.
		if (FluffySession.TryGetSelection(args[1], out var ans))
		{
			selectAns = ans;
		}
		else if (!skip)
		{
			yield return BattleEngine.msg.ShowChoice(null, args[1],
				options.ConvertAll((o) => new ChoiceDialog.Item(o.Item1)).ToArray(),
				(ans) =>
				{
					selectAns = ans;
					FluffySession.SetSelection(args[1], ans);
				});
		}
		// Example: args {choice, Q, A, \tx, B, \ty, \tz} gives option A at index 2 and B at index
		// 4; choosing B takes args[5..7] and strips one tab from each token.
		var startOfAns = options[selectAns].Item2 + 1;
		var endOfAns = selectAns + 1 < options.Count ? options[selectAns + 1].Item2 : args.Length;
		var cmds0 = Array.ConvertAll(args[startOfAns..endOfAns], (s) => s[1..]); // 先頭のタブをすべて取る
		Cmds = EventParser.ParseEvent(cmds0);
	}
}

class SystemGetAuthCmd : EventCmd
{
	public override IEnumerator Execute(bool skip = false)
	{
		var family = Enum.Parse<CharaFamily>(args[1], true);
		// The family's auth flag is set before the skip check, so skipping still grants it.
		FluffySession.SetEventFlag(family.AuthKey().Value);
		if (skip) yield break;

		var membC = EventParser.GetChara("pM");
		var pos0 = membC.CenterPos();
		// ぽわーんと広がるやつ
		var sp = SingletonMonoBehaviour<EffectFactory>.Instance.MakeSpriteObject(pos0, CharaLoader.Sp.FamilyIcon(family));
		var sps = new List<SpriteRenderer>();
		// sps is sized to six sprites based on the icon, which is hidden while they orbit the
		// player's master.
		Util.ResizeItems(ref sps, 6, sp, sp.transform.parent);
		sp.gameObject.SetActive(false);
		var radius = 100f;
		SoundPlayer.Ring(SE.kirakira);
		var t = 0f;
		var scale = 0f;
		while (t < 1f)
		{
			// t grows by a third of a fixed step each fixed update, so the orbit lasts about 3 s.
			// Scale reaches 1 at t=0.1, and the radius shrinks as 100*(1-t^3), for example 87.5 at
			// t=0.5. Each sprite is offset by a sixth of a turn.
			t = Mathf.MoveTowards(t, 1f, Time.fixedDeltaTime / 3f);
			if (scale < 1)
			{
				scale = Mathf.Min(1, t / 0.1f);
			}
			var r0 = radius * (1 - t * t * t);
			for (int i = 0; i < sps.Count; i++)
			{
				var ofs = Mathf.PI * 2 * (t + i / 6f);
				sps[i].transform.localPosition = pos0 + new Vector2(r0 * Mathf.Cos(ofs), r0 * Mathf.Sin(ofs));
				sps[i].transform.localScale = new Vector3(scale, scale, 1);
			}
			yield return new WaitForFixedUpdate();
		}
		SoundPlayer.Ring(SE.authed);
		foreach (var sp0 in sps)
		{
			UnityEngine.Object.Destroy(sp0.gameObject);
		}
		t = 0f;
		sp.gameObject.SetActive(true);
		// The original icon then grows to double size and fades out over about 0.5 s.
		while (t < 1f)
		{
			t = Mathf.MoveTowards(t, 1f, Time.fixedDeltaTime * 2f);
			sp.transform.localScale = new Vector3(1 + t, 1 + t, 1);
			sp.color = new Color(1, 1, 1, 1 - t);
			yield return new WaitForFixedUpdate();
		}
		UnityEngine.Object.Destroy(sp.gameObject);
		yield return new WaitForSecondsRealtime(0.5f);

		// The family's display name fills both follow-up messages.
		var name = SingletonBehaviour<InfoTable<CharaFamily>>.Instance.GetInfo(family).name;
		yield return BattleEngine.msg.PopMessage(null, "", new string[] { name + "の\nシンライを得た！" });
		yield return BattleEngine.msg.PopMessage(null, "", new string[] { name + "がバトルの後\n仲間になってくれるようになった！" });
	}
}

class SystemItemCmd : EventCmd, ISyncableEvent, IDontSkipEvent
{
	public override IEnumerator Execute(bool skip = false)
	{
		FluffySession.BattlePickItem(Enum.Parse<ItemID>(args[1], true), true);
		return null;
	}
}

class SystemForgeItemCmd : EventCmd, IDontSkipEvent
{
	public override IEnumerator Execute(bool skip = false)
	{
		// args[1] is the result and args[2..] are the parts, both parsed case-sensitively, unlike
		// most commands here; the forge happens before the message coroutine is returned.
		var item0 = Enum.Parse<ItemID>(args[1]);
		var parts = new List<ItemID>();
		foreach (var s in args[2..])
		{
			parts.Add(Enum.Parse<ItemID>(s));
		}
		FluffySession.PartyForgeItem(parts, item0);
		return BattleEngine.msg.PopMessage(null, null, new string[] { SingletonBehaviour<InfoTable<ItemID>>.Instance.GetInfo(item0).name + " を手に入れた！" });
	}
}

class SystemFlagCmd : EventCmd, ISyncableEvent
{
	public override IEnumerator Execute(bool skip = false)
	{
		FluffySession.SetEventFlag(Enum.Parse<EventFlag>(args[1],true));
		return null;
	}
}

class SystemDescCmd : EventCmd, IDontSkipEvent
{
	public override IEnumerator Execute(bool skip = false)
	{
		var flag = Enum.Parse<EventFlag>(args[1], true);
		// When skipping, the flag is set without the message, so ShowDesc later treats the
		// description as already shown.
		if (skip)
		{
			FluffySession.SetEventFlag(flag);
			return null;
		}
		return ShowDesc(flag);
	}

	public static IEnumerator ShowDesc(EventFlag flag)
	{
		// Each description shows only once: a flag that is already set returns null, and the flag
		// is set before the message. The description text is split at tabs into the message
		// entries.
		if (FluffySession.HasEventFlag(flag)) { return null; }
		FluffySession.SetEventFlag(flag);
		var d = SingletonBehaviour<InfoTable<EventFlag>>.Instance.GetInfo(flag);
		return BattleEngine.msg.PopMessage(null, d.name, d.description.Split('\t'));
	}
}

class SystemRogueCmd : EventCmd, ISyncableEvent, IDontSkipEvent
{
	public override IEnumerator Execute(bool skip = false)
	{
		RogueEngine.Setup(int.Parse(args[1]));
		return null;
	}
}

class SystemRogueStarterCmd : EventCmd, IDontSkipEvent
{
	public override IEnumerator Execute(bool skip = false)
	{
		var newCandidates = new List<FlowerSeed>();
		// Offers mouse, rabbit and lizard seeds one level below the master's floored level; for
		// example, a level 13 master gets level 12 seeds.
		var level = Mathf.FloorToInt(BattleEngine.ctrl.PlayerTeam.Master.OrgData.level);
		newCandidates.Add(new FlowerSeed(CharaLoader.D.MakeCharaData(CharaRace.mouse, level - 1)));
		newCandidates.Add(new FlowerSeed(CharaLoader.D.MakeCharaData(CharaRace.rabbit, level - 1)));
		newCandidates.Add(new FlowerSeed(CharaLoader.D.MakeCharaData(CharaRace.lizard, level - 1)));
		return RogueEngine.ShowFlowers(newCandidates);
	}
}

// パーティ一覧
class SystemMeetPartyCmd : EventCmd, ISyncableEvent, IDontSkipEvent
{
	public override IEnumerator Execute(bool skip)
	{		
		var allCds = FluffySession.PartyLockedMembers;
		// Talkable members sort first because of the 10000 bonus, then by battle count; a talkable
		// member with 3 battles ranks above an untalkable one with 500.
		var cds = allCds.OrderByDescending((cd) => cd.history.battles + (cd.IsTalkable() ? 10000 : 0)).ToList();
		var team = BattleEngine.ctrl.NpcTeam;
		// At most args[1] members are shown, clamped to the party size, placed from the position
		// in args[2..].
		var n = Mathf.Min(int.Parse(args[1]), cds.Count);
		var pos0 = EventParser.ParsePos(args[2..]);
		var i = 0;
		foreach (var cd in cds.Take(n))
		{
			var chara = TeamPutCmd.MakeChara(team, MemberRole.guest, cd);
			// The first member stands at pos0.x with y=0. Every later member stands 10 further
			// left, the second at -pos0.y and the rest at +pos0.y.
			chara.Position = (i == 0) ? new Vector2(pos0.x, 0): new Vector2(pos0.x - 10, pos0.y * (i == 1? -1 : 1));
			chara.Dir2 = Vector2.right;
			i++;
		}
		FluffySession.SetEventFlag(EventFlag.meetParty);
		// Every locked member then tries to join. Members with a formation slot go first in slot
		// order, and the rest follow in id order.
		foreach (var m in allCds.OrderBy((m) => (m.formIdx >= 0 ? m.formIdx : 10000 + m.id)))
		{
			FluffySession.BattleTryJoin(m);
		}
		return null;
	}
}

// ページ図鑑
class SystemPinCmd : EventCmd, ISyncableEvent, IDontSkipEvent
{
	public override IEnumerator Execute(bool skip)
	{
		var p = Enum.Parse<PlaceID>(args[1],true);
		// Without args[2] the place is pinned with an empty string.
		if (args.Length >= 3)
		{
			FluffySession.Pin(p, args[2]);
		}
		else
		{
			FluffySession.Pin(p, "");
		}
		return null;
	}
}

class SystemShadowCmd : EventCmd, ISyncableEvent
{
	public override IEnumerator Execute(bool skip)
	{
		// The shadow starts at the negative window size, and args[1] is parsed as an int; nothing
		// is made when skipping.
		if (!skip)
		{
			// 仮面改覚醒シネムの影演出ッ!!(手抜き)
			SingletonMonoBehaviour<EffectFactory>.Instance.MakeShadow(new Vector2(-FluffyApp.windowW, -FluffyApp.windowH), int.Parse(args[1]));
		}
		return null;
	}
}

class SystemTagCmd : EventCmd, ISyncableEvent
{
	public override IEnumerator Execute(bool skip)
	{
		EventParser.TagChara(EventParser.GetChara(args[1]), args[2]);
		return null;
	}
}

class SystemPrisonCmd : EventCmd, IDontSkipEvent
{
	public override IEnumerator Execute(bool skip)
	{
		// 赤仮面の damage_prison の巻き戻し
		if (!skip)
		{
			// args[1] must name a character. The capturer unique is spawned at level 1 in the
			// enemy team, at double scale, 100 right of that character and facing left.
			var pM = BattleEngine.ctrl.PlayerTeam.Master as BattleChara;
			var miko = EventParser.GetChara(args[1]) as BattleChara;

			// サイトウ生成
			var saitou = TeamPutCmd.MakeChara(BattleEngine.ctrl.Team(PartyColor.enemy), MemberRole.guest, CharaLoader.D.MakeUniqueData(UniqueID.capturer, 1));
			var tmpPos = miko.Position;
			saitou.Position = tmpPos + new Vector2(100, 0);
			saitou.Scale = 2;
			saitou.Dir2 = Vector2.left;
			// ミコ挟み込んだところに移動して
			yield return CharaWalkCmd.Move(saitou, miko.Position, 4f);
			BattleEngine.env.FireHitEffect(false);
			// パラライズ付与
			miko.SetEventAction(CharaAction.Down);
			miko.StartCoroutine(miko.Fall(Vector2.zero, 200, true));
			// マサヒコん所に移動して
			yield return CharaWalkCmd.Move(saitou, pM.Position, 4f);
			CharaShowCmd.Show(pM, false);
			// マサヒコを連行して
			yield return CharaWalkCmd.Move(saitou, pM.Position + new Vector2(-200, 0), 4f);
			pM.Position = saitou.Position;
			// 演出
			yield return SingletonMonoBehaviour<BalloonFactory>.Instance.PopVoice(pM, new string[] { "あーれーー" });
			yield return SingletonMonoBehaviour<BalloonFactory>.Instance.PopVoice(miko, new string[] { "兄さんによろしく..." });
		}
		// The capturer is marked met and the prison transition runs whether or not the scene was
		// skipped.
		FluffySession.SetUniqueState(UniqueID.capturer, UniqueState.met);
		BattleEngine.navi.GoToPrison();
	}
}
