/*
 * Lists the unique characters, leaving out the zero value and enemies, and marks those in
 * SystemSaveData.KnownUniques as known. Selecting one shows its race's sprite, plus a name and
 * description that are masked when unknown. For known non-NPC characters, a line describing their
 * state in the current session is appended to the description.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ユニーク情報ライブラリ
/// </summary>
public class UniqueLibraryPage : LibraryPageBase<UniqueID>
{
	[SerializeField]
	private CharaThumbnail charaImage = default;
	[SerializeField]
	private Text nameText = default;
	[SerializeField]
	private Text descText = default;

	private void Start()
	{
		var keys = (UniqueID[])Enum.GetValues(typeof(UniqueID));
		AddMenu(Array.FindAll(keys, u => (int)u != 0 && !u.IsEnemy()), SystemSaveData.KnownUniques);
	}

	protected override void OnSelectImpl(UniqueID key, bool known)
	{
		// スプライト表示
		CharaRace race = key.Race();
		charaImage.sprite = CharaLoader.Sp.MainSprite(race);
		charaImage.Known = known;

		var info = InfoTable<UniqueID>.Instance.GetInfo(key);
		// テキスト表示
		nameText.text = known ? info.name : info.name.Masked();
		// The description is masked before any state line is added, so only known entries ever get
		// a state appended.
		string desc = known ? info.description : info.description.Masked();
		// 出会った情報表示
		if (known)
		{
			// The state line stays empty for NPCs and for the unknown state.
			string state = "";
			if (!key.IsNPC())
			{
				var uniqueState = FluffySession.GetUniqueState(key);
				switch (uniqueState)
				{
					case UniqueState.unknown: state = ""; break;
					case UniqueState.met: state = "出会ったことがある"; break;
					case UniqueState.joined: state = "パーティーに参加している"; break;
					case UniqueState.missing: state = "どこかにいるようだ"; break;
					case UniqueState.left: state = "パーティーと別れてどこかに行ってしまった"; break;
					case UniqueState.dead: state = "戦いの中で消えてしまった"; break;
				}
			}
			// Example: a known character with state met ends with a line break followed by
			// 出会ったことがある, while an empty state adds nothing.
			if (state != "")
			{
				desc += "\n" + state;
			}
		}
		descText.text = desc;
	}
}
