/*
 * Lists every nonzero ItemID and marks those found in SystemSaveData.KnownItems as known.
 * Selecting an item picks the relic or ordinary sprite, tints it black when unknown, and shows the
 * name and description in masked form when unknown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ItemLibraryPage : LibraryPageBase<ItemID>
{
	[SerializeField]
	private Image itemImage = default;
	[SerializeField]
	private Sprite itemSprite = default;
	[SerializeField]
	private Sprite relicSprite = default;
	[SerializeField]
	private Text nameText = default;
	[SerializeField]
	private Text descText = default;

	private void Start()
	{
		var keys = (ItemID[])Enum.GetValues(typeof(ItemID));
		// Zero is excluded from the rows, so the rows run from the first nonzero ItemID upward in
		// enum order.
		AddMenu(Array.FindAll(keys, i => (int)i != 0), SystemSaveData.KnownItems);
	}

	protected override void OnSelectImpl(ItemID key, bool known)
	{
		// スプライト表示
		itemImage.sprite = key.IsRelic() ? relicSprite : itemSprite;
		// 判明してなかったら隠す
		itemImage.CrossFadeColor(known ? Color.white : Color.black, 0f, true, true);

		var info = InfoTable<ItemID>.Instance.GetInfo(key);
		// テキスト表示
		nameText.text = known ? info.name : info.name.Masked();
		descText.text = known ? info.description : info.description.Masked();
	}
}
