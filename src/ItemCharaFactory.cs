/*
 * Singleton that spawns ItemChara instances from a prefab and cuts item sprites out of one
 * texture. Sprites are built lazily on the first GetItemSprite call and cached by DropItemPattern.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemCharaFactory : SingletonMonoBehaviour<ItemCharaFactory>
{
    [SerializeField]
    private ItemChara item = default;

    [SerializeField]
    private Texture2D texture = default;

    [SerializeField]
    private int itemSize = 16;

    /// <summary>
    /// Removes any ItemChara children, inactive ones included, already under the factory at start.
    /// </summary>
    private void Start()
    {
        foreach (var item in GetComponentsInChildren<ItemChara>(true))
        {
            Destroy(item.gameObject);
        }
    }

    public ItemChara Make(IItemEffect itemEffect, Vector2 position)
    {
        var chara = Instantiate(item, transform);
        chara.Setup(itemEffect);
        chara.Position = position;
        return chara;
    }

    public Dictionary<DropItemPattern, Sprite> spriteDict = new();
    public Sprite GetItemSprite(DropItemPattern pattern)
    {
        // The table is built only while it is empty.
        if (spriteDict.Count == 0)
        {
            MakeSpriteTable();
        }
        if (spriteDict.TryGetValue(pattern, out var sprite))
        {
            return sprite;
        }
        // Patterns that did not fit in the texture get null.
        return null;
    }

    private void MakeSpriteTable()
    {
        var sheet = new CharaSprites();

        var anchor = new Vector2(0.5f, 0.125f);
        var width = itemSize;
        var origin = new Vector2Int(0, texture.height - width);
        foreach (DropItemPattern pattern in System.Enum.GetValues(typeof(DropItemPattern)))
        {
            var i = (int)pattern;

            // Cells run four to a row from the top-left in enum value order: with itemSize 16 and
            // a 64 tall texture, value 5 sits at x 16, y 32.
            var pos = new Vector2Int(origin.x + i % 4 * width, origin.y - i / 4 * width);
            // The loop stops at the first pattern whose row falls below the texture, so later
            // patterns get no sprite either.
            if (pos.y < 0) break;
            // Pivot at the horizontal center, one eighth of the way up, with one pixel per unit.
            var sprite = Sprite.Create(texture, new Rect(pos, new Vector2(width, width)), anchor, 1f);
            spriteDict.Add(pattern, sprite);
        }
    }
}
