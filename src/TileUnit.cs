/*
 * Tile-unit range and value wrappers that convert to pixels at 32 per tile. TileRange can be
 * written as a tuple and clamps a vector's length into its pixel range.
 */
using UnityEngine;

/// <summary>
/// タイル単位の距離範囲
/// </summary>
[System.Serializable]
public struct TileRange
{
	public float s;
	public float e;

	public readonly float S => s * 32f;
	public readonly float E => e * 32f;

	public TileRange(float s, float e)
	{
		this.s = s;
		this.e = e;
	}
	public static implicit operator TileRange((float, float) range) => new TileRange(range.Item1, range.Item2);

	/// <summary>
	/// ベクトルの長さを範囲内に収める
	/// </summary>
	public Vector2 Clamp(Vector2 target)
	{
		float min = S;
		float max = E;
		float sqLength = target.sqrMagnitude;
		// A range of (1, 3) means 32 to 96 pixels, so a vector of length 200 is scaled to 96 and
		// one of length 10 to 32, keeping its direction.
		if (sqLength > max * max)
		{
			return target / Mathf.Sqrt(sqLength) * max;
		}
		if (sqLength < min * min)
		{
			return target / Mathf.Sqrt(sqLength) * min;
		}
		return target;
	}
}
/// <summary>
/// タイル単位の値
/// </summary>
[System.Serializable]
public struct TileFloat
{
	public float v;

	public readonly float V => v * 32f;

	public TileFloat(float v)
	{
		this.v = v;
	}
	public static implicit operator TileFloat(float v) => new TileFloat(v);
}
