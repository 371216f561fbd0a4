/*
 * Makes totem stones from a prefab and cuts a sprite sheet into one sprite for each TotemID. The
 * cutting happens on the first GetSprite call.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>トーテム素材生成を扱う</summary>
public class TotemFactory : SingletonMonoBehaviour<TotemFactory>
{
    [SerializeField] TotemStone stonePrefab;
    [SerializeField] Texture2D texture;
    [SerializeField] Vector2Int size;
    Dictionary<TotemID, Sprite> totemSprites;
    /// <summary>トーテムストーンオブジェクトを生成する</summary>
    public TotemStone MakeStone(TotemID totem)
    {
        var inst = Instantiate(stonePrefab);
        inst.Setup(totem);
        return inst;
    }
    /// <summary>トーテムに対応したスプライトを返す</summary>
    public Sprite GetSprite(TotemID totem)
    {
        if(totemSprites == null) SetupTable();
        // An id without a sprite gives null.
        return totemSprites.TryGetValue(totem, out var sprite) ? sprite : null;
    }
    /// <summary>トーテムテクスチャ分解によるテーブル生成</summary>
    void SetupTable()
    {
        this.totemSprites = new Dictionary<TotemID, Sprite>();
        Vector2 pivot = new Vector2(0.5f, 0);
        // The sheet is read as a grid of size-sized cells, with ids laid out row by row from the
        // top left.
        int count = texture.width / size.x;
        foreach(TotemID totem in System.Enum.GetValues(typeof(TotemID))) {
            if(totem == TotemID.palette) continue;
            int index = (int) totem;
            int x = (index % count) * size.x;
            // With a 128-wide sheet and 32-pixel cells, count is 4, so index 5 sits at x = 32 in
            // the second row, y = height − 64.
            int y = texture.height - (1 + index / count) * size.y;
            // Reaching below the sheet ends the whole table, so this id and all later ones get no
            // sprite.
            if(y < 0) return;
            // The pivot is at the bottom centre, with 1 pixel per unit.
            Sprite sprite = Sprite.Create(texture, new Rect(x, y, size.x, size.y), pivot, 1);
            totemSprites.Add(totem, sprite);
        }
    }
}
