/// <summary>
/// CButton の拡張
/// </summary>
public static class CButtonEx
{
    /// <summary>
    /// 方向ボタンなら 0、それ以外は 1 を返す
    /// </summary>
    public static int ControlGroup(this CButton button)
    {
        // Relies on the four direction buttons being the first four enum values.
        return (int)button <= 3 ? 0 : 1;
    }

    public static string DisplayName(this CButton button) => FluffyInputHelper.DisplayName(button);
}
