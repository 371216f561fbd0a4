/*
 * Tracks whether the player uses a gamepad or the keyboard, judged by which device updated this
 * frame. The choice is kept in SystemSaveData and saved whenever it flips, and button labels
 * follow the saved choice.
 */
using UnityEngine;

/// <summary>
/// 入力デバイス切り替えのチェック
/// </summary>
public class FluffyInputHelper
{
    private bool? useGamepad = null;

    /// <summary>
    /// 入力デバイスの切り替えをチェックする。
    /// 切り替わっていたら true を返す。
    /// </summary>
    public bool CheckChanged()
    {
        // The first call always returns true, because the cached value starts as null; after that
        // it returns true only when the saved choice differs from the last one seen.
        Update();
        if (useGamepad != SystemSaveData.UseGamepad)
        {
            useGamepad = SystemSaveData.UseGamepad;
            return true;
        }
        return false;
    }

    /// <summary>
    /// 入力デバイスチェック。
    /// 切り替わっている場合は検知して適用し保存する。
    /// </summary>
    public static bool Update()
    {
        if (FluffyInput.GetInputType() is not { } type)
            return false;

        var useGp = type == FluffyInputConfigure.Type.Pad;
        if (SystemSaveData.UseGamepad == useGp) return false;

        SystemSaveData.UseGamepad = useGp;
        SystemSaveData.Save();
        return true;
    }

    /// <summary>
    /// 指定ボタン名で表示名を返す
    /// </summary>
    public static string DisplayName(CButton button)
    {
        return SystemSaveData.UseGamepad
            ? FluffyInputConfigure.DispayName(FluffyInput.config.GetPad(button))
            : FluffyInputConfigure.DispayName(FluffyInput.config.GetKeyboard(button));
    }
}
