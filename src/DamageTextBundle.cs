/*
 * Supplies the glyph sprites and outline materials for damage text. The first GetSprites call
 * builds a map from characters to sprites by cutting one sprite per glyph out of the font asset's
 * atlas texture; later calls reuse that map. GetMaterial clones the base material once per side,
 * giving each clone a different outline colour. OnDestroy releases the generated sprites.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.TextCore.Text;

/// <summary>
/// ダメージ描画まわりの素材供給を行うクラス
/// </summary>
public class DamageTextBundle : SingletonMonoBehaviour<DamageTextBundle>
{
  [SerializeField] FontAsset fontAsset;
  [SerializeField] Material mat;
  [SerializeField] Color playerColor;
  [SerializeField] Color enemyColor;
  Material playerMat;
  Material enemyMat;

  Dictionary<char, Sprite> mapping;

  /// <summary>
  /// アトラスファイルからスプライトの分割情報を作る
  /// </summary>
  private void ParseSprites()
  {
    if (mapping == null)
      mapping = new Dictionary<char, Sprite>();

    foreach (var kv in fontAsset.characterLookupTable)
    {
      Character item = kv.Value;
      // Zero-area glyphs have nothing to cut, so they get no entry and GetSprites yields null for
      // them.
      if (item.glyph.glyphRect.width * item.glyph.glyphRect.height == 0)
        continue;

      Glyph glyph = item.glyph;
      // The rect starts 1 pixel left of where the glyph's bearing puts the pen origin, and spans
      // the full advance plus a 2-pixel margin, so each sprite carries its own spacing. For atlas
      // x 100, bearing 1 and advance 8, the rect has x 98 and width 10.
      Rect r = new Rect(
        item.glyph.glyphRect.x - glyph.metrics.horizontalBearingX - 1,
        item.glyph.glyphRect.y - 1,
        glyph.metrics.horizontalAdvance + 2,
        item.glyph.glyphRect.height + 2
      );
      // The pivot sits 1 pixel in from the left edge and on the baseline. For height 12 and
      // bearingY 9, the y pivot is (12 - 9 - 1) / 12, which is 2 pixels up.
      Vector2 pivot = new Vector2(
        1f / r.width,
        (r.height - glyph.metrics.horizontalBearingY - 1) / r.height
      );
      // With 1 pixel per unit, one atlas pixel equals one world unit, matching the pixel offsets
      // DamageText uses.
      Sprite s = Sprite.Create(fontAsset.atlasTexture, r, pivot, 1f, 1u, SpriteMeshType.Tight);

      // Add throws if two glyphs map to the same char key.
      mapping.Add((char)item.unicode, s);
    }
  }

  /// <summary>
  /// 文字列を文字単位のスプライトリストに分解
  /// </summary>
  /// <param name="damage"></param>
  /// <param name="sprites"></param>
  public void GetSprites(string damage, out List<Sprite> sprites)
  {
    // An empty map is also rebuilt, so a font that produces no sprites is parsed again on every
    // call.
    if (mapping == null || mapping.Count == 0)
      ParseSprites();

    sprites = new List<Sprite>();
    foreach (char c in damage)
    {
      // Spaces and unmapped characters become null entries, which DamageText lays out as 4-unit
      // gaps.
      if (c != ' ' && mapping.TryGetValue(c, out Sprite s))
        sprites.Add(s);
      else
        sprites.Add(null);
    }
  }

  /// <summary>
  /// パーティに応じたマテリアルを返す
  /// 初回生成した場合は生成して、以降は使い回す
  /// </summary>
  /// <param name="partyColor"></param>
  /// <returns></returns>
  public Material GetMaterial(PartyColor partyColor)
  {
    switch (partyColor)
    {
      case PartyColor.player:
        // Cloned on first request and reused afterwards. Every value other than player, including
        // enemy, gets enemyMat.
        if (playerMat == null)
        {
          playerMat = new Material(mat);
          playerMat.SetColor("_OutlineColor", playerColor);
        }

        return playerMat;

      default:
        if (enemyMat == null)
        {
          enemyMat = new Material(mat);
          enemyMat.SetColor("_OutlineColor", enemyColor);
        }

        return enemyMat;
    }
  }

  private void OnDestroy()
  {
    if (mapping != null)
    {
      foreach (var kv in mapping)
      {
        // Destroys the sprites made by Sprite.Create in ParseSprites.
        Destroy(kv.Value);
      }
    }
  }
}
