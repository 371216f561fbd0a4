/*
 * Turns raw parameter values into the strings shown in party menus.
 */
using UnityEngine;

//
// パラメータ表示用文字列
//
public static class Param
{
    public static string WeightStr(float weight)
    {
        return $"{weight:0.0}";
    }

    public static string RangeStr(TileRange range)
    {
        return $"{Mathf.RoundToInt(range.s)}~{Mathf.CeilToInt(range.e)}";
    }

    public static string TempoStr(float coolTime)
    {
        // Thresholds are checked from slowest to fastest, so each band is half-open; for example,
        // 0.7 fails the 0.8 test but passes the 0.6 test. Values above 0 and below 0.6 reach the
        // fastest label.
        if (coolTime >= 2)
        {
            return "げきおそ";
        }
        if (coolTime >= 1.3f)
        {
            return "おそい";
        }
        if (coolTime >= 0.8f)
        {
            return "ふつう";
        }
        if (coolTime >= 0.6f)
        {
            return "はやい";
        }
        if (coolTime <= 0f)
        {
            // NonCoolTimeなどのノーマルアタック
            return "-";
        }

        return "げきはや";
    }

    public static string SpeedStr(float speed)
    {
        // A zero or negative speed shows a text label instead of a multiplier.
        if (speed <= 0.0f)
        {
            return "動かない";
        }
        else
        {
            return $"x{speed:0.0}";
        }
    }
}
