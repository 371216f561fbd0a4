/*
 * Builds the battle arena from field data fetched through the BattleFieldLoader singleton. Load
 * deserializes the data by name. SetData then clears the tilemap, sets the movement rectangle
 * centred on the origin, sizes both ground sprites, passes the rectangle to the limit guard to
 * build walls, paints tiles and sets default start positions. InnerLimit is derived from Limit and
 * the guard's margin, so it only reflects the field after SetData has run.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// 戦闘が行われるフィールド
/// </summary>
public class BattleField : MonoBehaviour
{
	[SerializeField] private SpriteRenderer ground;
	[SerializeField] private SpriteRenderer groundBase;
	[SerializeField] private Tilemap groundTilemap;
	[SerializeField] private BattleLimitGuard limitGuard;
	/// <summary>フィールドデータID</summary>
	[SerializeField] private string id = "1";
	/// <summary>地形ID</summary>
	[SerializeField] private PlaceType type;

	/// <summary>
	/// 移動限界矩形
	/// </summary>
	/// <remarks>
	/// 原点中心
	/// </remarks>
	public RectInt Limit { get; private set; }
	/// <summary>
	/// 壁を除いた内部の限界矩形
	/// </summary>
	/// <remarks>
	/// 原点中心
	/// </remarks>
	public Rect InnerLimit
	{
		get
		{
			RectInt limit = Limit;
			RectOffset margin = limitGuard.Margin;
			return new Rect(limit.xMin + margin.left, limit.yMin + margin.bottom, limit.width - margin.horizontal, limit.height - margin.vertical);
		}
	}
	public Vector2Int DefaultPlayerPos { get; private set; }
	public Vector2Int DefaultEnemyPos { get; private set; }

	public void Load(string name)
	{
		SetData(SingletonMonoBehaviour<BattleFieldLoader>.Instance.Load(name));
	}
	private void SetData(FieldData data)
	{
		groundTilemap.ClearAllTiles();

		type = data.type;
		id = data.id;

		Vector2Int tileSize = Vector2Int.RoundToInt(groundTilemap.layoutGrid.cellSize);
		// フィールドの広さ
		Vector2Int size = tileSize * (Vector2Int)data.size;
		// Limit is centred on the origin: data.size 20x12 with 32-pixel cells gives size 640x384
		// and a rectangle starting at (-320,-192).
		Limit = new RectInt(-size / 2, size);

		Sprite baseTile = SingletonMonoBehaviour<BattleFieldLoader>.Instance.GetBaseTile(type);
		ground.size = size;
		ground.sprite = baseTile;
		// The base sprite is twice the field size, so it extends past every edge of the playable
		// area.
		groundBase.size = size * 2;
		groundBase.sprite = baseTile;

		limitGuard.SetLimit(Limit, SingletonMonoBehaviour<BattleFieldLoader>.Instance.GetEdgeSprite(type), type);

		if (data.version == 0)
		{
			foreach (TileData item in data.tiles)
			{
				Vector3Int pos = new Vector3Int(item.pos.x, item.pos.y, 0);
				// Version 0 stores indices for an 8-column layout and maps them to the 16-column
				// tile list: data 19 gives col 2, rol 3, tile 35.
				int col = item.data / 8;
				int rol = item.data % 8;
				int tile_no = col * 16 + rol;
				groundTilemap.SetTile(pos, SingletonMonoBehaviour<BattleFieldLoader>.Instance.GetTile(tile_no));
			}
		}
		else if (data.version == 1)
		{
			int size_all = data.size.x * data.size.y;
			var center = (Vector2Int)data.size / 2;

			// Version 1 is run-length data. t counts cells in row-major order, and a negative
			// value skips -value cells. The loop stops when either every cell or every value is
			// used. On width 4, [-3, 5] places tile 5 at cell 3.
			for (int i = 0, t = 0; t < size_all && i < data.tiles1.Length; i++)
			{
				int value = data.tiles1[i];
				if (value < 0)
				{
					t += -value;
					continue;
				}

				// Cells are shifted by half the grid so tile coordinates share Limit's centring:
				// on width 4, cell t=3 gives x = 3 - 2 = 1.
				Vector3Int pos = new Vector3Int(t % data.size.x - center.x, t / data.size.x - center.y, 0);
				groundTilemap.SetTile(pos, SingletonMonoBehaviour<BattleFieldLoader>.Instance.GetTile(value));
				t++;
			}
		}

		// Start positions sit a quarter of the width from the centre on each side. The column
		// count is divided first, so 20 columns of 32-pixel tiles give 160, and 22 columns also
		// give 160.
		int offset = data.size.x / 4 * tileSize.x;
		DefaultPlayerPos = new Vector2Int(-offset, 0);
		DefaultEnemyPos = new Vector2Int(offset, 0);
	}
	public void SetEnvLight(float light)
	{
		ground.color = new Color(light, light, light);
		groundTilemap.color = new Color(light, light, light);
	}
}
