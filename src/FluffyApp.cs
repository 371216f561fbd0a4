/*
 * Holds fixed application parameters and sets the window size so that pixel art is shown at a
 * whole multiple of a 640×360 base. SetWindowSize either applies a given multiple in a window, or
 * picks the largest multiple that a supported screen resolution matches exactly and uses it in
 * borderless full screen.
 */
using UnityEngine;

/////////////////////////////////
//
//	アプリケーションパラメータ
//
public static class FluffyApp
{
    /// <summary>
    /// デモ版
    /// </summary>
    public static readonly bool IsDemo = true;

    /// <summary>
    /// アプリケーションタイトル
    /// </summary>
    public static string Title => Application.productName;

    /// <summary>
    /// バージョン
    /// </summary>
    public static string GetVersionString()
    {
        // In demo builds, " DEMO" is appended to the player version taken from the build settings.
        return IsDemo
            ? $"{Application.version} DEMO"
            : Application.version;
    }

    /// <summary>
    /// 著作権
    /// </summary>
    public static string Copyrights => "(C) 2026 WelvoLia";

    /// <summary>
    /// ピクセルアートを実装するためのWindow幅
    /// </summary>
    public static readonly int windowW = 640;
    /// <summary>
    /// ピクセルアートを実装するためのWindow高さ
    /// </summary>
    public static readonly int windowH = 360;

    /// <summary>
    /// 物理タイルサイズ
    /// </summary>
    public const float tileSize = 32f;

    /// <summary>
    /// 最大パーティ数
    /// </summary>
    public static readonly int MaxParty = 120;

    /// <summary>
    /// 編成上限数
    /// </summary>
    public static readonly int MaxTeam = 30;

    /// <summary>
    /// 多言語対応
    /// </summary>
    public const bool localized = false;

    /// <summary>
    /// ピクセルアートを実装するためのWindowSize設定
    /// </summary>
    /// <param name="rate">倍率 (ゼロ以下の場合は最大を数える)</param>
    public static void SetWindowSize(int rate)
    {
        if (rate > 0)
        {
            // A positive rate is used as given; for example, 2 gives a 1280×720 window.
            Screen.SetResolution(
                windowW * rate,
                windowH * rate,
                FullScreenMode.Windowed);
            return;
        }

        // Starting at 1 leaves a 640×360 fallback when no resolution qualifies.
        rate = 1;
        var resolutions = Screen.resolutions;
        foreach (var e in resolutions)
        {
            // A resolution counts only if it has exactly the 640:360 shape and both sides are
            // whole multiples: 1920×1080 gives rate 3, 2560×1440 gives 4, and 1366×768 is skipped.
            if (e.width * windowH == e.height * windowW &&
                e.width % windowW == 0 &&
                e.height % windowH == 0)
            {
                rate = Mathf.Max(rate, e.width / windowW);
            }
        }

        Screen.SetResolution(windowW * rate, windowH * rate, FullScreenMode.FullScreenWindow);
    }
}
