using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 戦闘コマンドライブラリ
/// </summary>
public class CommandLibraryPage : LibraryPageBase<BattleCommand>
{
	[SerializeField]
	private BattleCommandPanel panel = default;
	[SerializeField]
	private Text descText = default;

	private void Start()
	{
		// Only commands recorded in the system save are shown as known; none is not a command.
		AddMenu(System.Array.FindAll(BattleCommandExt.All, c => c != BattleCommand.none), SystemSaveData.KnownCommands);
	}

	protected override void OnSelectImpl(BattleCommand key, bool known)
	{
		// 判明してなければ欠ける
		var info = InfoTable<BattleCommand>.Instance.GetInfo(key);

		// The panel takes an "unknown" flag, hence the negation.
		panel.Set(key, !known);
		descText.text = known ? info.description : info.description.Masked();
	}
}
