/*
 * Cycles a color's hue while keeping its saturation and value. Next adds t to the hue modulo 1,
 * and Reset returns to the base hue.
 */
using UnityEngine;

/// <summary>
/// コードカリーレ風の処理的なもの
/// hsvで回る
/// </summary>
public struct RotateColor
{
	private float hue;
	private readonly float baseH;
	private readonly float baseS;
	private readonly float baseV;

	public RotateColor(Color baseColor)
	{
		Color.RGBToHSV(baseColor, out baseH, out baseS, out baseV);
		hue = baseH;
		BaseColor = baseColor;
	}

	public Color BaseColor { get; private set; }

	public Color Next(float t)
	{
		// For example, hue 0.9 plus t 0.2 gives 0.1. Being a struct, each copy advances its own
		// hue.
		hue = (hue + t) % 1f;
		return Color.HSVToRGB(hue, baseS, baseV);
	}

	public void Reset()
	{
		hue = baseH;
	}
}
