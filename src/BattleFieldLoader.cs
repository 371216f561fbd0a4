/*
 * Singleton that reads field JSON from the "fields/" directory through Util.LoadText. It also
 * serves the sprites BattleField needs: tiles by index from the serialized list, a per-terrain
 * base sprite, and an edge sprite cut from one shared texture. A tile index outside the list
 * yields null instead of throwing, and GetSprite passes that null on.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Tilemaps;

public class BattleFieldLoader : SingletonMonoBehaviour<BattleFieldLoader>
{
	[SerializeField, Disabled] string directory = "fields/";
	[SerializeField] private List<Tile> tiles;
	[SerializeField] private Texture2D edgeTexture;
	[SerializeField] private Sprite branchBase;
	[SerializeField] private Sprite flowerBase;
	[SerializeField] private Sprite craterBase;

	public FieldData Load(string name)
	{
		return JsonConvert.DeserializeObject<FieldData>(Util.LoadText(directory + name));
	}
	public Sprite GetSprite(int type)
	{
		Tile tile = GetTile(type);
		if (tile == null)
		{
			return null;
		}
		return tile.sprite;
	}
	public Tile GetTile(int index)
	{
		// When the list is unassigned or the index is outside 0..Count-1, null is returned.
		// Tilemap.SetTile with null leaves the cell empty.
		if (tiles == null || tiles.Count <= index || index < 0)
		{
			return null;
		}
		return tiles[index];
	}

	/// <summary>
	/// フィールド地形種別から、マップ外のベースとなる画像を取得する
	/// </summary>
	/// <remarks>
	/// タイルセットがめんどくさいので、もし見つからなければ手動でロジックで割り当てる
	/// 海は2個占有するからずれる
	/// </remarks>
	public Sprite GetBaseTile(PlaceType type)
	{
		// Most terrains map to fixed indices in the tile list. Flower, branch, crater, alter and
		// wall use dedicated sprites. Any type not listed falls back to tile 0.
		switch (type)
		{
			case PlaceType.forest:
			case PlaceType.pillar0:
				return GetSprite(44);
			case PlaceType.water:
			case PlaceType.pillar1:
				return GetSprite(86); // 海は2個占有するからずれる
			case PlaceType.autumn:
			case PlaceType.pillar2:
				return GetSprite(227);
			case PlaceType.snow:
			case PlaceType.pillar3:
				return GetSprite(89);
			case PlaceType.makai:
				return GetSprite(131);
			case PlaceType.town:
				return GetSprite(41);
			case PlaceType.ruins:
				return GetSprite(38);
			case PlaceType.flower:
				return flowerBase;
			case PlaceType.branch:
				return branchBase;
			case PlaceType.library:
				return GetSprite(140);
			case PlaceType.crater:
				return craterBase;
			case PlaceType.alter:
				return flowerBase;
			case PlaceType.prison:
				return GetSprite(182);
			case PlaceType.wall:
				return branchBase;
			case PlaceType.last:
				return GetSprite(131);
			default:
				return GetSprite(0);
		}
	}
	public Sprite GetEdgeSprite(PlaceType type)
	{
		// The numeric value of the enum selects which 64x64 cell of edgeTexture is cut, pivoted at
		// bottom centre. Reordering PlaceType therefore changes which edge image each terrain
		// gets.
		return edgeTexture.GetSplit((int)type, new Vector2Int(64, 64), new Vector2(0.5f, 0), cellRect: new RectInt(0, 32, 64, 96));
	}
}
