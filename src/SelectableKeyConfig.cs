/*
 * A key-config entry bound to one CButton. It reads and writes that button's keyboard key and
 * gamepad button in FluffyInput.config, and refreshes the matching label after each write. Start
 * fills both labels from the current config.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

//キーコンフィグにおいて、ボタン対応を書き換えられる選択項目
public class SelectableKeyConfig : SelectableItem
{
    //対象となるボタン
    [SerializeField] CButton button;

    //文字表示用
    [SerializeField] Text keyboradText;
    [SerializeField] Text gamePadText;

    public CButton TargetButton => button;

    protected override void Start() {
        UpdateKeyboardText();
        UpdatePadText();
    }

    //ボタンに対応中のキーを取得する
    public Key GetKey() {
        // Reads the config on every call, so it reflects changes made elsewhere.
        return FluffyInput.config.GetKeyboard(button);
    }

    //ボタンに対応するキーを指定する
    public void SetKey(Key key) {
        // Only the keyboard label is refreshed here; SetButton refreshes the pad label.
        FluffyInput.config.SetKeyboard(button, key);
        UpdateKeyboardText();
        return;
    }

    //ボタンに対応中のゲームパッドボタンを取得する
    public GamepadButton GetButton() {
        return FluffyInput.config.GetPad(button);
    }

    //ボタンに対応するゲームパッドボタンを指定する
    public void SetButton(GamepadButton btn) {
        FluffyInput.config.SetPad(button, btn);
        UpdatePadText();
    }

    //キーコード表示を更新
    public void UpdateKeyboardText() {
        // A missing text field is allowed and its label is simply skipped.
        if (keyboradText != null) {
            keyboradText.text = FluffyInputConfigure.DispayName(FluffyInput.config.GetKeyboard(button));
        }
    }

    //ゲームパッド表示を更新
    public void UpdatePadText() {
        if (gamePadText != null) {
            gamePadText.text = FluffyInputConfigure.DispayName(FluffyInput.config.GetPad(button));
        }
    }
}
