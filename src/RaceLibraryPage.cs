/*
 * Lists the races that pass IsLibrary and marks those in SystemSaveData.KnownRaces as known. Each
 * selection shows the race sprite twice, once with the shared material and once with a copy
 * coloured for the enemy side. Both sprites are blanked for unknown bosses, and the name and
 * description are masked when the race is unknown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 種族ライブラリ
/// </summary>
public class RaceLibraryPage : LibraryPageBase<CharaRace>
{
	[SerializeField]
	private Material spriteMaterial = default;
	[SerializeField]
	private CharaThumbnail charaImage = default;
	[SerializeField]
	private CharaThumbnail enemyImage = default;
	[SerializeField]
	private Text nameText = default;
	[SerializeField]
	private Text descText = default;

	private void Start()
	{
		var keys = (CharaRace[])Enum.GetValues(typeof(CharaRace));

		// Keys are kept in enum order after filtering, so the menu follows the CharaRace
		// declaration order.
		AddMenu(Array.FindAll(keys, r => IsLibrary(r)), SystemSaveData.KnownRaces);

		// スプライトのマテリアルは二つ別々で持つ
		charaImage.material = spriteMaterial;
		enemyImage.material = spriteMaterial.Apply(PartyColor.enemy);
	}

	protected override void OnSelectImpl(CharaRace key, bool known)
	{
		// 種族スプライト表示
		if (!known && key.IsBoss())
		{
			charaImage.sprite = null;
			enemyImage.sprite = null;
		}
		else
        {
			Sprite sprite = CharaLoader.Sp.MainSprite(key);
			charaImage.sprite = sprite;
			enemyImage.sprite = sprite;
		}

		charaImage.Known = known;
		enemyImage.Known = known;

		var info = InfoTable<CharaRace>.Instance.GetInfo(key);
		// テキスト表示
		nameText.text = known ? info.name : info.name.Masked();
		descText.text = known ? info.description : info.description.Masked();
	}

	private bool IsLibrary(CharaRace race)
	{
		// 木と金属はボスのスプライトが非同期だから省く
		if (race == CharaRace.tentacle || race == CharaRace.golem)
		{
			return false;
		}

		// Apart from the two excluded races, only races for which IsChara holds get a library row.
		return race.IsChara();
	}
}
