using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// 基本となるフィールドデータ
/// </summary>
[System.Serializable]
public class FieldData
{
	/// <summary>
	/// データバージョン
	/// </summary>
	/// <remarks>
	/// <list type="table">
	/// <item> 0: 初代 </item>
	/// <item> 1: SAVE圧縮タイルデータ version2 </item>
	/// </list>
	/// </remarks>
	public int version;
	/// <summary>
	/// 使用画像種類
	/// </summary>
	[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
	public PlaceType type;
	/// <summary>
	/// 地形データ
	/// </summary>
	public string id;
	/// <summary>
	/// TileMapTool サイズ
	/// </summary>
	public FVector2Int size;
	/// <summary>
	/// タイルデータ
	/// </summary>
	public TileData[] tiles;
	/// <summary>
	/// 圧縮タイルデータ
	/// </summary>
	/// <remarks>
	/// <list type="number">
	/// <item> 先頭からX軸方向への走査順に値を読む </item>
	/// <item> 値が負の場合、絶対値の分セルが増えた物とする </item>
	/// <item> 値が0以上の場合、値に該当するタイルを置いて、セルが1増えた物とする </item>
	/// </list>
	/// </remarks>
	public int[] tiles1;
}
public class ObjectData<T>
{
	public T data;
	public FVector2Int pos;
}
[System.Serializable]
public struct FVector2Int
{
	public int x;
	public int y;

	public FVector2Int(int x, int y)
	{
		this.x = x;
		this.y = y;
	}
	public FVector2Int(Vector2Int v)
	{
		this.x = v.x;
		this.y = v.y;
	}
	/// <summary>
	/// Explicit conversion, since FVector2Int exists for JSON serialisation.
	/// </summary>
	public static explicit operator Vector2Int(FVector2Int v) => new Vector2Int(v.x, v.y);
	public static explicit operator Vector2(FVector2Int v) => new Vector2(v.x, v.y);
}
/// <summary>
/// Tileの設置情報
/// </summary>
[System.Serializable]
public class TileData : ObjectData<int> { }
