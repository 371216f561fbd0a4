/*
 * Spawns damage numbers: it honours the player and enemy display settings, fetches glyph sprites
 * and a side-specific material from DamageTextBundle, then takes a DamageText from a pool and pops
 * it under this object.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ダメージテキストを作るための制御クラス
/// </summary>
public class DamageTextFactory : SingletonMonoBehaviour<DamageTextFactory>
{
  [SerializeField] DamageText text;

  ComponentPool<DamageText> textPool = new ComponentPool<DamageText>();

  /// <summary>
  /// ダメージテキストを出す
  /// </summary>
  /// <param name="damage">テキストの文字列</param>
  /// <param name="pos">出現位置</param>
  /// <param name="type">タイプ</param>
  /// <param name="scale">大きさ</param>
  public void Pop(string damage, Vector2 pos, DamageText.Type type, PartyColor? party, int scale = 1)
  {
    // A null party passes both checks and gets no material, so the labels keep their existing
    // material.
    if (party == PartyColor.player && !SystemSaveData.ShowPlayerDamage)
      return;
    if (party == PartyColor.enemy && !SystemSaveData.ShowEnemyDamage)
      return;

    // 文字列を文字ごとのスプライトに分解
    SingletonMonoBehaviour<DamageTextBundle>.Instance.GetSprites(damage, out List<Sprite> sprites);

    // パーティカラーに応じたマテリアル取得
    Material mat = null;
    if (party != null)
      mat = SingletonMonoBehaviour<DamageTextBundle>.Instance.GetMaterial(party.Value);

    // 文字列表示
    DamageText t = textPool.Get(text, transform);
    // Names the pooled object after the text it shows.
    t.name = damage ;
    t.Pop(sprites, pos, type, scale, mat);
  }
}
