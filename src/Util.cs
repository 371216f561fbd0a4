/*
 * Holds general helpers. TextureExt cuts a grid sprite sheet into sprites by cell index,
 * optionally keyed by enum values. Util builds save-file paths and reads text from Resources. It
 * also formats 60-per-second frame counts, resizes component lists and shuffles lists. It can step
 * an enum and apply smoothstep easing. The random helpers use one shared static System.Random
 * unless given a seed, in which case each call builds a fresh generator, so the same seed repeats
 * the same result.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class TextureExt
{
	public static Dictionary<T, Sprite> Split<T>(this Texture2D texture, Vector2Int size, Vector2 pivot, RectInt? cellRect = null, SpriteMeshType? meshType = null, int offset = 0) where T : Enum
	{
		var images = new Dictionary<T, Sprite>();
		foreach (var v in Enum.GetValues(typeof(T)))
		{
			// Each enum value's integer plus offset becomes the cell index, read left to right and
			// then top to bottom.
			images.Add((T)v, texture.GetSplit((int)v + offset, size, pivot, cellRect, meshType));
		}
		return images;
	}
	public static Sprite GetSplit(this Texture2D texture, int index, Vector2Int size, Vector2 pivot, RectInt? cellRect = null, SpriteMeshType? meshType = null)
	{
		// With a cellRect, its size sets the grid stride and its position offsets the grid, while
		// size still sets the sprite's own width and height.
		var realSize = cellRect.HasValue ? cellRect.Value.size : size;

		var inTexW = texture.width / realSize.x;
		var x = (index % inTexW) * realSize.x + (cellRect.HasValue ? cellRect.Value.x : 0);
		// Texture coordinates start at the bottom left, so rows counted from the top are flipped.
		// For a 256x256 texture with 32x32 cells and index 9, inTexW = 8, x = 32 and y = 256 - 32
		// - 32 = 192.
		var y = texture.height - (index / inTexW) * realSize.y - (cellRect.HasValue ? cellRect.Value.y : 0) - size.y;
		// Indexes past the last row give a negative y and return null instead of a sprite; sprites
		// use 1 pixel per unit.
		if (y >= 0)
		{
			if (meshType != null)
			{
				return Sprite.Create(texture, new Rect(x, y, size.x, size.y), pivot, 1, 0, meshType.Value);
			}
			else
			{
				return Sprite.Create(texture, new Rect(x, y, size.x, size.y), pivot, 1);
			}
		}
		return null;
	}
}

public static class Util
{
	//--------------------------------------------------------------------------------
	// MakePath
	//--------------------------------------------------------------------------------
	public static string MakePath(string filename)
	{
		return Application.persistentDataPath + "/" + filename;
	}

	//--------------------------------------------------------------------------------
	// Resourcesからファイルを読み込む
	//--------------------------------------------------------------------------------
	public static string LoadText(string path)
	{
		var res = (Resources.Load(path, typeof(TextAsset)));
		// Returns null when no TextAsset exists at the path.
		if (res == null) { return null; }

		var json = (res as TextAsset).text;

		// The text is already held as a string, so the asset can be unloaded right away.
		Resources.UnloadAsset(res);
		return json;
	}

	//--------------------------------------------------------------------------------
	// フレーム数を文字列化する
	//--------------------------------------------------------------------------------
	public static string FrameString(ulong frame, bool zeroPadding = true)
	{
		// Treats 60 frames as one second, and c is hundredths of a second. For 3725 frames: c =
		// 5*100/60 = 8, s = 2, m = 1, h = 0. The output is "0:01:02.08" with padding and "1:02.08"
		// without it.
		var c = Mathf.FloorToInt((float)(frame % 60 * 100) / 60);
		frame /= 60;
		var s = frame % 60;
		frame /= 60;
		var m = frame % 60;
		frame /= 60;
		var h = frame;

		if (zeroPadding || h > 0)
		{
			return h.ToString() + ":" + m.ToString("D2") + ":" + s.ToString("D2") + "." + c.ToString("D2");
		}
		else if (m > 0)
		{
			return m.ToString() + ":" + s.ToString("D2") + "." + c.ToString("D2");
		}
		else
		{
			return s.ToString() + "." + c.ToString("D2");
		}
	}

	//--------------------------------------------------------------------------------
	// ランダム
	//--------------------------------------------------------------------------------
	static readonly System.Random s_Rnd = new System.Random();
	/// <summary>
	/// Works only when TYPE is int, because the unboxing casts require it. max is exclusive.
	/// </summary>
	public static TYPE Rand<TYPE>(TYPE min, TYPE max, int? seed = null)
	{
		var rnd = s_Rnd;
		if (seed != null) { rnd = new System.Random(seed.Value); }
		return (TYPE)(object)rnd.Next((int)(object)min, (int)(object)max);
	}
	public static bool RandBool(int numer = 1, int denom = 2, int? seed = null)
	{
		// Gives true with chance numer/denom. With the defaults, Rand returns 0 or 1 and only 0
		// counts.
		return Rand(0, denom, seed) < numer;
	}
	public static float RandRatio(int? seed = null)
	{
		// The result falls in [0, 1) because Next never returns its upper bound.
		return Rand(0, int.MaxValue, seed) * 1.0f / int.MaxValue;
	}
	public static float RandNormal(float mean, float stddev, float? min = null, float? max = null, int? seed = null)
	{
		var rnd = s_Rnd;
		if (seed != null) { rnd = new System.Random(seed.Value); }

		// Uses the Box-Muller transform. Subtracting NextDouble from 1 gives a value in (0, 1], so
		// Log never receives zero.
		double u1 = 1.0 - rnd.NextDouble();
		double u2 = 1.0f - rnd.NextDouble();
		double randStdNormal = Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Sin(2.0 * Math.PI * u2);

		var t = mean + stddev * (float)randStdNormal;
		// With both bounds the result is clamped; with only min set it is raised to at least min.
		if (min != null && max != null)
		{
			t = Mathf.Clamp(t, min.Value, max.Value);
		}
		else if (min != null)
		{
			t = Mathf.Max(t, min.Value);
		}
		return t;
	}
	public static T RandEnum<T>(Predicate<T> checker = null)
	{
		var items = (T[])Enum.GetValues(typeof(T));
		if (checker != null) { items = Array.FindAll<T>(items, checker); }
		return items[Util.Rand<int>(0, items.Length)];
	}
	public static Vector2 RandRotate(in Vector2 pos, int s, int e)
	{
		// The angle is a whole number of degrees from s to e inclusive, hence the +1 on the
		// exclusive bound. The point is then rotated counterclockwise about the origin.
		var rad = Rand(s, e + 1) * Mathf.PI / 180.0f;
		var cos = Mathf.Cos(rad);
		var sin = Mathf.Sin(rad);
		return new Vector2(cos * pos.x - sin * pos.y, sin * pos.x + cos * pos.y);
	}
	public static T RandItem<T>(in IList<T> list)
	{
		// An empty list returns the type's default value instead of indexing.
		if (list.Count == 0) { return default(T); }
		return list[Util.Rand<int>(0, list.Count)];
	}

	//--------------------------------------------------------------------------------
	// リサイズ削除バージョン。
	// - 今のところ Resize というよりは Clear と一緒に使う文脈でしか使ってない。
	//   1. Clear すると実インスタンスは残るので、
	//   2. その後 Resize して非表示するか、
	//   3. そっちのほうが都合がいい
	// - という流れのため。
	// - なのでデータの一時的なリサイズなどに使おうとすると予期しない動きになるので注意。
	// - そもそも要素が減ったときにコンポの実体まで削除するのものなのか微妙でもある。
	//--------------------------------------------------------------------------------
	public static int ResizeItems<T>(ref List<T> items, int count, T prefab, Transform container) where T : Component
	{
		// add is positive when items are created and negative when they are removed. For example,
		// going from 5 items to 3 returns -2.
		var add = count - items.Count;

		// 足りなければ追加する
		for (int i = items.Count; i < count; i++)
		{
			T item = GameObject.Instantiate(prefab, container);
			items.Add(item);
		}

		// 多ければ削除する
		if (items.Count > count)
		{
			for (int i = items.Count - 1; i >= count; i--)
			{
				// Destroy takes effect later in the frame, so the object is deactivated first to
				// hide it at once.
				items[i].gameObject.SetActive(false);
				GameObject.Destroy(items[i].gameObject);
			}
			items.RemoveRange(count, items.Count - count);
		}
		return add;
	}

	//--------------------------------------------------------------------------------
	// リストをシャッフルする。
	//--------------------------------------------------------------------------------
	public static void Shuffle<T>(this IList<T> list, int length = 0)
	{
		int count = list.Count;
		// length limits how far ahead each swap may reach; zero or less means a full Fisher-Yates
		// shuffle. With length 1, element i only swaps with itself or i+1.
		if (length <= 0)
		{
			length = count;
		}
		for (int i = 0; i < count - 1; i++)
		{
			var j = Rand(i, Mathf.Min(count, i + length + 1));
			var tmp = list[j];
			list[j] = list[i];
			list[i] = tmp;
		}
	}
	//--------------------------------------------------------------------------------
	// Enumを次の値に進める
	//--------------------------------------------------------------------------------
	public static T Next<T>(this T current) where T : Enum
	{
		var arr = (T[])Enum.GetValues(typeof(T));
		// Steps past the last declared value and wraps back to the first.
		var idx = (Array.IndexOf(arr, current) + 1) % arr.Length;
		return arr[idx];
	}
	//--------------------------------------------------------------------------------
	// Easing
	//--------------------------------------------------------------------------------
	public static float EaseInOut(float t)
	{
		// This is smoothstep: 0 maps to 0, 0.5 to 0.5 and 1 to 1. Inputs are not clamped, so t = 2
		// gives -4.
		return 3.0f * t * t - 2.0f * t * t * t;
	}
}
