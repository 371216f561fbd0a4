/*
 * Shows one floating number built from one child SpriteRenderer per character, driven by an
 * Animator. Pop lays the glyph sprites out left to right, centres them, colours them, picks a
 * random drift direction, then activates the object and starts a coroutine. That coroutine
 * deactivates the object once layer 0 reaches normalized time 1. While the object is active,
 * FixedUpdate reads animationProgress and the animator time to set scale and position. Child
 * renderers are kept and reused, so one instance can be popped again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ダメージテキストエフェクトの制御
/// </summary>
public class DamageText : MonoBehaviour, IUpdateSync
{
  public enum Type
  {
    damage,
    cure,
  }

  [SerializeField] SpriteRenderer sprite;
  [SerializeField] Animator animator;
  /// <summary>
  /// This class only reads this value. x scales the object, y adds height in units of scale *
  /// bound, and z becomes the local z.
  /// </summary>
  [SerializeField][Disabled] Vector3 animationProgress;
  /// <summary>
  /// Drift radius and height unit at scale 1; at scale 2 the text drifts up to 32 units.
  /// </summary>
  [SerializeField] float bound = 16f;
  [SerializeField] Color damageColor;
  [SerializeField] Color cureColor;

  public bool UpdateEnabled
  {
    get => animator.enabled;
    // Toggles both the animator and this component, so FixedUpdate pauses together with the
    // animation; the getter reports only the animator.
    set
    {
      animator.enabled = value;
      enabled = value;
    }
  }

  /// <summary>
  /// Grown by PrepareTexts and never shrunk; surplus entries are only deactivated.
  /// </summary>
  List<SpriteRenderer> labels = new List<SpriteRenderer>();
  Vector3 anchorPos;
  Vector2 moveDir = Vector2.up;
  int scale = 1;

  /// <summary>
  /// ダメージテキストを出す
  /// </summary>
  /// <param name="sprites">文字ごとのスプライト</param>
  /// <param name="popPos">出現位置</param>
  /// <param name="type">タイプ</param>
  /// <param name="scale">大きさ</param>
  /// <param name="mat">マテリアル</param>
  public void Pop(List<Sprite> sprites, Vector2 popPos, Type type, int scale, Material mat)
  {
    // オブジェクト確保
    PrepareTexts(sprites.Count);

    // 設定
    Vector3 pos = new Vector3();
    Color c = GetColor(type) ;
    // Each glyph advances x by its width minus 2, so neighbours overlap by 2 pixels, and a null
    // entry (space or unmapped character) advances 4. Each character also sits 1 lower in z than
    // the one before. For widths 10 and 12 the labels land at x 0 and 8, and pos.x ends at 18.
    for (int i = 0; i < sprites.Count; i++)
    {
      Sprite sp = sprites[i];
      labels[i].sprite = sp;
      labels[i].transform.localPosition = pos;
      labels[i].color = c;
      if (mat != null)
        labels[i].material = mat;
      pos.x += sp == null ? 4 : sp.rect.width - 2;
      pos.z -= 1f;
    }

    // 中心位置揃え
    pos.y = 5;
    // pos now holds the total advance, so subtracting half of it centres the row. A total of 18
    // gives an offset of (9, 2, 0), because 2.5 rounds to even.
    pos.z = 0;
    Vector3Int v = Vector3Int.RoundToInt(pos / 2);
    foreach (var item in labels)
    {
      item.transform.localPosition -= v;
    }

    // FixedUpdate offsets from anchorPos. The transform is also set now so the text is already in
    // place before the first FixedUpdate.
    anchorPos = popPos;
    transform.localPosition = popPos;

    this.scale = scale;

    // 少しランダムで散らせる(なるべく八方に散らしたいので単純な角度指定ではなく円状にランダムを取る)
    float rad = Util.Rand(0, 360) * Mathf.Deg2Rad;
    // The random angle gives a point on a circle of radius scale * bound. FixedUpdate scales this
    // by the animation time, so the text reaches that point when the animation ends; at 90° and
    // scale 1 that point is (0, 16).
    moveDir.x = this.scale * bound * Mathf.Cos(rad);
    moveDir.y = this.scale * bound * Mathf.Sin(rad);
    animator.speed = 1.1f;

    // エフェクトスタート
    gameObject.SetActive(true);
    // Activation has to come first, because Unity cannot start a coroutine on an inactive object.
    StartCoroutine(WaitAnimator());
  }

  /// <summary>
  /// オブジェクト側を構築
  /// </summary>
  /// <param name="count"></param>
  private void PrepareTexts(int count)
  {
    for (int i = 0; i < count; i++)
    {
      // New renderers are cloned from the template as children of this object.
      if (i >= labels.Count)
        labels.Add(Instantiate(sprite, transform));
      labels[i].gameObject.SetActive(true);
    }
    // Hides labels left over from a longer earlier string.
    for (int i = labels.Count - 1; i >= count; i--)
    {
      labels[i].gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// タイプによって色を変える
  /// </summary>
  /// <param name="type"></param>
  /// <returns></returns>
  private Color GetColor(Type type)
  {
    switch (type)
    {
      case Type.damage: return damageColor;
      case Type.cure: return cureColor;
      default: return Color.white;
    }
  }

  /// <summary>
  /// アニメーションが終わったら非アクティベート化
  /// </summary>
  /// <returns></returns>
  IEnumerator WaitAnimator()
  {
    // Deactivating the object also stops FixedUpdate, so the text freezes and disappears at the
    // end of the animation.
    yield return new WaitUntil(() => animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1);
    gameObject.SetActive(false);
  }

  private void FixedUpdate()
  {
    // 表示サイズ制御
    float f = animationProgress.x * scale;
    transform.localScale = new Vector2(f, f);

    // 表示位置制御
    Vector2 v = animator.GetCurrentAnimatorStateInfo(0).normalizedTime * moveDir;
    // Rounding keeps the text on whole-unit positions.
    transform.localPosition = new Vector3(
      Mathf.RoundToInt(anchorPos.x + v.x),
      Mathf.RoundToInt(anchorPos.y + v.y + scale * bound * animationProgress.y),
      animationProgress.z);
  }
}
