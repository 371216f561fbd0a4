/*
 * Shows one row of the battle result list. SetDiff keeps the diff and writes a status label. It
 * then picks a name and thumbnail from whichever payload the diff carries: a character, item,
 * command or formation. Each branch starts a coroutine that steps through poses or scale changes
 * one fixed update at a time. MemberData and BeforeData lazily wrap the diff's character snapshots
 * for the info panels, and they need SetDiff to have run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class ResultCharaItem : MonoBehaviour
{
	public ResultDiffData Diff { get; private set; }

	public MemberData MemberData
	{
		get
		{
			// Built once and cached. It stays null when the diff has no character, which is how
			// callers tell character rows from other rows.
			if (cacheMemberData == null && Diff.data.HasValue)
			{
				cacheMemberData = new MemberData(Diff.data.Value);
			}
			return cacheMemberData;
		}
	}

	public MemberData BeforeData
	{
		get
		{
			if (cacheBeforeData == null && Diff.before.HasValue)
			{
				cacheBeforeData = new MemberData(Diff.before.Value);
			}
			return cacheBeforeData;
		}
	}

	[SerializeField]
	private CharaThumbnail thumbnail;

	[SerializeField]
	private Text nameText;

	[SerializeField]
	private Text statusText;

	[SerializeField]
	private Color growColor;

	[SerializeField]
	private Color skillColor;

	[SerializeField]
	private Color deadColor;

	[SerializeField]
	private Color newerColor;

	[SerializeField]
	private Color joinColor;

	[SerializeField]
	private Color itemColor;

	[SerializeField]
	private Sprite commandSprite;

	[SerializeField]
	private Sprite formationSprite;

	private MemberData cacheMemberData;

	private MemberData cacheBeforeData;

	public void SetDiff(ResultDiffData diff)
	{
		Diff = diff;
		SetStatus(diff.type);
		// Shown when the diff carries none of the four payloads. The payloads are checked in this
		// order, and the first one present wins.
		string text = "????";
		if (diff.data.HasValue)
		{
			CharaData value = diff.data.Value;
			text = value.name;
			SetCharaDiff(diff.type, value.Race);
		}
		else if (diff.item.HasValue)
		{
			text = SingletonBehaviour<InfoTable<ItemID>>.Instance.GetInfo(diff.item.Value).name;
			SetItemDiff(diff.type, diff.item.Value);
		}
		else if (diff.command.HasValue)
		{
			text = SingletonBehaviour<InfoTable<BattleCommand>>.Instance.GetInfo(diff.command.Value).name;
			SetCommandDiff(diff.type, diff.command.Value);
		}
		else if (diff.formation.HasValue)
		{
			text = SingletonBehaviour<InfoTable<Formation>>.Instance.GetInfo(diff.formation.Value).name;
			SetFormationDiff(diff.type, diff.formation.Value);
		}
		// The GameObject is renamed as well, so each row can be identified in the hierarchy.
		base.name = text;
		nameText.SetOmitText(text);
	}

	private void SetStatus(ResultType type)
	{
		switch (type)
		{
		case ResultType.grow:
			statusText.text = "lv up !";
			statusText.color = growColor;
			break;
		case ResultType.skill:
			statusText.text = "skill ^";
			statusText.color = growColor;
			break;
		case ResultType.dead:
			statusText.text = "dead...";
			statusText.color = deadColor;
			break;
		// newer and join share the same text and differ only in colour.
		case ResultType.newer:
			statusText.text = "join !";
			statusText.color = newerColor;
			break;
		case ResultType.join:
			statusText.text = "join !";
			statusText.color = joinColor;
			break;
		case ResultType.item:
			statusText.text = "get !";
			statusText.color = itemColor;
			break;
		case ResultType.command:
			statusText.text = "new !";
			statusText.color = itemColor;
			break;
		case ResultType.formation:
			statusText.text = "learn !";
			statusText.color = itemColor;
			break;
		default:
			Debug.LogError($"Unknown ResultType: {type}");
			break;
		}
	}

	private void SetCharaDiff(ResultType type, CharaRace race)
	{
		// The palette follows the result type: join rows use the enemy palette and all other rows
		// use the player palette.
		thumbnail.material = SingletonMonoBehaviour<CharaLoader>.Instance.GetPaletteMaterial(type.GetPartyColor());
		if (!race.IsChara())
		{
			// Races that are not characters get a single static sprite with a zero hold.
			StartCoroutine(CharaAction(((CharaLoader.Sp.MainSprite(race), 0))));
			return;
		}
		CharaSprites sprites = CharaLoader.Sp.GetSprites(race);
		switch (type)
		{
		case ResultType.grow:
		case ResultType.skill:
			// Each pair is a sprite and the number of fixed steps it is held. Here the idle pose
			// is held for 20 and the first happy pose for 4. The last pose stays on screen because
			// its count is 0.
			StartCoroutine(CharaAction((sprites.poses[Pose.Idling1], 20), (sprites.poses[Pose.Happy1], 4), (sprites.poses[Pose.Happy2], 0)));
			break;
		case ResultType.dead:
			StartCoroutine(CharaAction((sprites.poses[Pose.Damage], 6), (sprites.poses[Pose.Sit1], 6), (sprites.poses[Pose.Down], 0)));
			break;
		case ResultType.newer:
		case ResultType.join:
			StartCoroutine(CharaAction((sprites.poses[Pose.Attack1], 20), (sprites.poses[Pose.Attack2], 10), (sprites.poses[Pose.Attack3], 0)));
			break;
		default:
			Debug.LogError($"Unknown ResultType: {type}");
			break;
		}
	}

	private void SetItemDiff(ResultType type, ItemID item)
	{
		thumbnail.material = null;
		// The relic flag alone picks between two drop sprites; the specific item is shown only by
		// its name.
		thumbnail.sprite = SingletonMonoBehaviour<ItemCharaFactory>.Instance.GetItemSprite(item.IsRelic() ? DropItemPattern.relic : DropItemPattern.item);
		StartCoroutine(ItemAction((1f, 8), (1.1f, 8), (1f, 0)));
	}

	private void SetCommandDiff(ResultType type, BattleCommand command)
	{
		thumbnail.material = null;
		// The command value is not used here, so every command row gets the same sprite; formation
		// rows work the same way.
		thumbnail.sprite = commandSprite;
		StartCoroutine(ItemAction((1f, 8), (1.1f, 8), (1f, 0)));
	}

	private void SetFormationDiff(ResultType type, Formation formation)
	{
		thumbnail.material = null;
		thumbnail.sprite = formationSprite;
		StartCoroutine(ItemAction((1f, 8), (1.1f, 8), (1f, 0)));
	}

	private IEnumerator CharaAction(params (Sprite pose, int frame)[] poses)
	{
		(Sprite, int)[] array = poses;
		foreach (var (pose, frame) in array)
		{
			thumbnail.sprite = pose;
			for (int i = 0; i < frame; i++)
			{
				// Counting fixed updates ties the timing to the physics step rather than the frame
				// rate.
				yield return new WaitForFixedUpdate();
			}
		}
	}

	private IEnumerator ItemAction(params (float scale, int frame)[] poses)
	{
		(float, int)[] array = poses;
		foreach (var (scale, frame) in array)
		{
			// x is multiplied by the scale and y divided by it. A scale of 1.1 therefore gives
			// about 2.2 by 1.82, the same area as 2 by 2. This squash is held for 8 steps and then
			// returns to 2 by 2.
			thumbnail.transform.localScale = new Vector3(2f * scale, 2f / scale, 1f);
			for (int i = 0; i < frame; i++)
			{
				yield return new WaitForFixedUpdate();
			}
		}
	}
}
