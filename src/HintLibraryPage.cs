/*
 * Lists every hint except the enum's zero value. It passes all hint values as the known set, so
 * each listed hint shows its real name and description.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 説明ライブラリ
/// </summary>
public class HintLibraryPage : LibraryPageBase<Hint>
{
	[SerializeField]
	private Text nameText = default;
	[SerializeField]
	private Text descText = default;

	private void Start()
	{
		var keys = (Hint[])Enum.GetValues(typeof(Hint));
		// The zero value is left out of the menu rows, but it is still in the known list; this has
		// no effect because zero is never a row.
		AddMenu(Array.FindAll(keys, i => (int)i != 0), new List<Hint>(keys));
	}

	protected override void OnSelectImpl(Hint key, bool known)
	{
		var info = InfoTable<Hint>.Instance.GetInfo(key);

		nameText.text = known ? info.name : info.name.Masked();
		descText.text = known ? info.description : info.description.Masked();
	}
}
