/*
 * Runs the options overlay. Start loads saved settings into the option pickers, and OnValueChanged
 * writes each change back and saves it. Each fixed step first handles OK on the cancel and reset
 * buttons. Otherwise, while a key-config row is selected, it takes a newly pressed keyboard key,
 * or failing that a gamepad button. It swaps that input with any row in the same control group
 * that already holds it, then saves the config if anything changed. Cancelling the overlay is
 * refused while any key-config row is selected.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

/// <summary>
/// オプションメニュー
/// </summary>
public class OptionMenu : MonoBehaviour, Overlay.IBlockCancelDelegate
{
	[SerializeField]
	private SelectableItem resetButton = default;
	[SerializeField]
	private SelectableItem cancelButton = default;

	/// <summary>
	/// Tracks the current gamepad's display name, so the pad labels on the key-config rows are
	/// refreshed when that name changes.
	/// </summary>
	private readonly ChangeDetector<string> padDetactor = new ChangeDetector<string>(null);
	private SelectableKeyConfig[] keyConfigItems;

	public bool IsOverlayCancellable
	{
		// Refusing to cancel while a key-config row is selected keeps that row ready to receive
		// the next pressed input.
		get => Array.Exists(keyConfigItems, item => item.IsSelected) == false;
	}

	void Start()
	{
		// Pickers with an id not listed below keep their default selection.
		var pickers = GetComponentsInChildren<OptionColumn>();
		foreach (var item in pickers)
		{
			switch (item.id)
			{
				case SettingsID.BGM:
					item.SelectOptionByValue(SystemSaveData.BgmVolume);
					break;
				case SettingsID.SE:
					item.SelectOptionByValue(SystemSaveData.SeVolume);
					break;
				case SettingsID.WindowRatio:
					item.SelectOptionByValue(SystemSaveData.WindowRatio);
					break;
				case SettingsID.ShowPlayerDamage:
				item.SelectOptionByValue(SystemSaveData.ShowPlayerDamage);
					break;
				case SettingsID.ShowEnemyDamage:
				item.SelectOptionByValue(SystemSaveData.ShowEnemyDamage);
					break;
				case SettingsID.Vibration:
				item.SelectOptionByValue(SystemSaveData.Vibration);
					break;
			}
		}

		keyConfigItems = GetComponentsInChildren<SelectableKeyConfig>();
	}

	void FixedUpdate()
	{
		// オーバーレイを解除する
		if (FluffyInput.IsDown(CButton.OK))
		{
			if (cancelButton.IsSelected)
			{
				SoundPlayer.Ring(SE.ok);
				Overlay.CloseInvolvedOverlay(this.gameObject);
				return;
			}
			else if (resetButton.IsSelected)
			{
				SoundPlayer.Ring(SE.ok);

				// The reset is saved at once, and every row redraws both its keyboard and pad
				// labels from the reset config.
				FluffyInput.config.Reset();
				FluffyInput.config.Save();
				Array.ForEach(keyConfigItems, c =>
				{
					c.UpdateKeyboardText();
					c.UpdatePadText();
				});
				return;
			}
		}

		UpdateKeyConfig();
	}

	public void OnValueChanged(OptionColumn item)
	{
		switch (item.id)
		{
			case SettingsID.BGM:
				SystemSaveData.BgmVolume = item.GetSelectedInt();
				break;
			case SettingsID.SE:
				SystemSaveData.SeVolume = item.GetSelectedInt();
				break;
			case SettingsID.WindowRatio:
				// The window size is applied immediately, then stored with the other settings.
				int ratio = item.GetSelectedInt();
				FluffyApp.SetWindowSize(ratio);
				SystemSaveData.WindowRatio = ratio;
				break;
			case SettingsID.ShowPlayerDamage:
				SystemSaveData.ShowPlayerDamage = item.GetSelectedBool();
				break;
			case SettingsID.ShowEnemyDamage:
				SystemSaveData.ShowEnemyDamage = item.GetSelectedBool();
				break;
			case SettingsID.Vibration:
				SystemSaveData.Vibration = item.GetSelectedBool();
				break;
		}

		// Runs after every change, so each option edit is written to the save at once.
		SystemSaveData.Save();
	}

	private void UpdateKeyConfig()
	{
		// パッドの接続状況が変わったら反映
		if (Gamepad.current != null && padDetactor.Update(Gamepad.current.displayName))
		{
			Array.ForEach(keyConfigItems, item => item.UpdatePadText());
		}

		var selected = Array.Find(keyConfigItems, item => item.IsSelected);
		// ボタンが選択されていない
		if (selected == null)
		{
			return;
		}

		// キーボードの値を更新
		Key key;
		GamepadButton button;
		// The keyboard is checked first. The gamepad is checked only when no assignable key was
		// pressed during the frame.
		if (GetInputKeyboard(out key))
		{
			// Swap example: the selected row holds Z and another row in the same group holds X.
			// Pressing X gives the other row Z and the selected row X, so no two rows in a group
			// share an input.
			var os = FindDuplicatedItem(selected.TargetButton, key: key);
			// When the match is the selected row itself, the input is already bound to it. Nothing
			// changes and no sound plays, which also covers a key or button held over several
			// frames.
			if (os != selected)
			{
				if(os != null)
				{
					os.SetKey(selected.GetKey());
				}
				selected.SetKey(key);
				SoundPlayer.Ring(SE.cursor);
			}
		}
		// パッドの値を更新
		else if (GetInputPad(out button))
		{
			var os = FindDuplicatedItem(selected.TargetButton, button: button);
			if (os != selected)
			{
				if(os != null)
				{
					os.SetButton(selected.GetButton());
				}
				selected.SetButton(button);
				SoundPlayer.Ring(SE.cursor);
			}
		}

		// もし更新があれば保存
		if (FluffyInput.config.IsDirty)
		{
			FluffyInput.config.Save();
		}
	}

	/// <summary>
	/// 設定変更可能なキー入力を取得する
	/// </summary>
	/// <param name="key"></param>
	/// <returns></returns>
	private bool GetInputKeyboard(out Key key)
	{
		key = Key.None;

		var keyboard = Keyboard.current;
		// Keys are scanned only on frames when the keyboard reported input.
		if (keyboard == null || !keyboard.wasUpdatedThisFrame) return false;

		// 現在使っているボタンは除外する
		var current1 = FluffyInput.config.GetKeyboard(CButton.Left);
		var current2 = FluffyInput.config.GetKeyboard(CButton.Right);
		var current3 = FluffyInput.config.GetKeyboard(CButton.Up);
		var current4 = FluffyInput.config.GetKeyboard(CButton.Down);
		// The first pressed key that passes the filters, in allKeys order, wins.
		foreach (KeyControl keyControl in keyboard.allKeys)
		{
			if (keyControl.keyCode.IsSelectable() && keyControl.isPressed &&
				keyControl.keyCode != current1 && keyControl.keyCode != current2 && keyControl.keyCode != current3 && keyControl.keyCode != current4)
			{
				key = keyControl.keyCode;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// 設定変更可能なキー入力を取得する。
	/// </summary>
	/// <param name="button"></param>
	/// <returns></returns>
	private bool GetInputPad(out GamepadButton button)
	{
		// The out value is only meaningful when the method returns true.
		button = GamepadButton.South;

		var gamepad = Gamepad.current;
		if (gamepad == null || !gamepad.wasUpdatedThisFrame) return false;

		// Buttons are tested in enum value order, and the first pressed button that passes the
		// filter wins. Alias names share values with other buttons, so some buttons are simply
		// tested twice.
		foreach (var item in Enum.GetValues(typeof(GamepadButton)))
		{
			var keyControl = gamepad[(GamepadButton)item];
			if (((GamepadButton)item).IsSelectable() && keyControl.isPressed)
			{
				// 設定可能なボタンが取得できた
				button = (GamepadButton)item;
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns the first row whose action is in the same control group as the current action and
	/// that holds the given key or button. Returns null when there is none, and may return the
	/// selected row itself.
	/// </summary>
	private SelectableKeyConfig FindDuplicatedItem(CButton current, Key? key = null, GamepadButton? button = null)
	{
		// 対象と同じ操作カテゴリとのみ競合をチェックする
		int group = current.ControlGroup();

		return Array.Find(
			keyConfigItems,
			item =>
			{
				// 操作が対象と違う
				if (item.TargetButton.ControlGroup() != group)
					return false;

				// 指定されたキーと一致する
				if (key != null && item.GetKey() == key)
					return true;
				// 指定されたボタンと一致する
				if (button != null && item.GetButton() == button)
					return true;

				return false;
			}
		);
	}
}
