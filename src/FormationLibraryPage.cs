/*
 * Shows formations in the library. Every formation is treated as known, and selecting one fills
 * the name, the description and an animated position preview.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 体型ライブラリ
/// </summary>
public class FormationLibraryPage : LibraryPageBase<Formation>
{
	[SerializeField]
	private Text nameText = default;
	[SerializeField]
	private Text descText = default;
	[SerializeField]
	private FormationPositions positions = default;

	private void Start()
	{
		// Passing null as the known set makes LibraryPageBase mark every formation as known, so
		// the masking branches below never run from this page.
		AddMenu(FormationExt.All, null);
	}

	protected override void OnSelectImpl(Formation key, bool known)
	{
		var info = InfoTable<Formation>.Instance.GetInfo(key);

		nameText.text = known ? info.name : info.name.Masked();
		descText.text = known ? info.description : info.description.Masked();

		// The preview is hidden for unknown entries. When shown, it is set up for the selected key
		// before its animation starts.
		positions.gameObject.SetActive(known);
		if (known)
        {
			positions.Setup(key);
			positions.StartAnimation();
		}
	}
}
