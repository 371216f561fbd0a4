// Stand-in of the Unity engine for this build (not Unity's code): Grid and Tilemap holding tiles by cell.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GridLayout : Behaviour
    {
        public Vector3 cellSize { get; set; } = new Vector3(1f, 1f, 0f);
    }

    public class Grid : GridLayout { }
}

namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : Object { }

    public class Tile : TileBase
    {
        public Sprite sprite { get; set; }
    }

    // Tiles by cell position; the layout grid is the Grid above it in the hierarchy.
    public class Tilemap : GridLayout
    {
        Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();
        public Color color { get; set; } = Color.white;
        public GridLayout layoutGrid => GetComponentInParent<Grid>();
        public void SetTile(Vector3Int position, TileBase tile) { if (tile == null) tiles.Remove(position); else tiles[position] = tile; }
        public TileBase GetTile(Vector3Int position) => tiles.TryGetValue(position, out var t) ? t : null;
        public void ClearAllTiles() => tiles.Clear();
    }
}
