/*
 * Base class for tree effects. On first use it slices a sprite sheet into equal frames, cached in
 * sprites, and subclasses play them through Play, which can report each frame index to a callback.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;

public abstract class TreeEffect : MonoBehaviour
{
    [SerializeField] Texture2D  texture = null;
    [SerializeField] Vector2Int spriteSize = default;
    [SerializeField] Vector2    pivot = default;

    List<Sprite>                sprites = null;

    public abstract IEnumerator Play(Action<int> action = null);
    
    protected List<Sprite>      Sprites
    {
        get
        {
            if (sprites == null)
            {
                SetupSprites();
            }
            return sprites;
        }
    }

    void SetupSprites()
    {
        sprites = new();
        // Rows are read from the top of the texture downward, because texture y starts at the
        // bottom. Frames are thus ordered left to right, top to bottom. A 64x32 sheet with 16x16
        // frames yields 8 frames: the row at j=16 first, then j=0.
        for (int j = texture.height - spriteSize.y; j >= 0; j -= spriteSize.y)
        {
            for (int i = 0; i < texture.width; i += spriteSize.x)
            {
                sprites.Add(Sprite.Create(texture, new Rect(i, j, spriteSize.x, spriteSize.y), pivot, 1f));
            }
        }
    }
}
