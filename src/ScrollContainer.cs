/*
 * Scrolls a vertical content rect so the selected child stays in view, and stops drawing children
 * that are off screen. DidAddChildren registers this container as the selection listener of every
 * SelectableItem below it. When one of them is selected, Scroll works out a clamped target
 * anchoredPosition.y and either jumps there or runs a coroutine that moves toward it. Every
 * position change goes through OnScroll, which then culls the CanvasRenderers of direct children
 * whose world corners lie off screen. The same culling runs again on the next Update after the
 * child list changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//指定子を含むように、自動で上下スクロールするScrollRect
public class ScrollContainer : MonoBehaviour, SelectableItem.IListener
{
    [SerializeField] private float topMargin = 16;
    [SerializeField] private float bottomMargin = 16;
    [SerializeField] private bool autoSetup = true;
    [SerializeField, Tooltip("終端までスクロールしたときにbottomMarginを設けない")] bool limitBottom = false;
    [SerializeField, Tooltip("スクロール時の負荷軽減")] bool reduceDrawHitch = true;

    RectTransform selfRect;
    /// <summary>
    /// A scroll starts only when this detector reports a target y that differs from the last one.
    /// </summary>
    readonly ChangeDetector<float> scrollDetector = new ChangeDetector<float>(0);
    /// <summary>
    /// Zero means the view height has not been read yet; it is read once, on the first Scroll, and
    /// then kept.
    /// </summary>
    float viewHeight = 0;
    Coroutine scrollCoroutine;
    /// <summary>
    /// Keyed by each child's entity id so RefreshDrawable does not look up the CanvasRenderer again
    /// each time.
    /// </summary>
    readonly Dictionary<EntityId, CanvasRenderer> cachedChildren = new Dictionary<EntityId, CanvasRenderer>();

    void Start() {
        if (autoSetup) {
            DidAddChildren();
        }
    }

    /// <summary>
    /// Set by OnTransformChildrenChanged and handled in Update, so several changes in one frame
    /// lead to a single refresh.
    /// </summary>
    bool isChildChanged = false;
    void Update() {
        if (isChildChanged) {
            isChildChanged = false;
            //子要素の数が変わっている。描画を再設定する
            RefreshDrawable();
        }
    }
    private void OnTransformChildrenChanged() {
        isChildChanged = true;
    }

    //指定したRectTransformの領域がスクロール内に収まるように調整する
    public void Scroll(RectTransform focusRect, bool animation = true) {
        if (selfRect == null) {
            selfRect = GetComponent<RectTransform>();
        }

        if (viewHeight == 0) {
            //表示領域のサイズを取得する。初回の一度だけ行う
            RectTransform view = selfRect.parent.GetComponent<RectTransform>();
            // The view is the parent rect; its height is measured in the same units as the content
            // offsets.
            viewHeight = view.rect.height;
        }

        //下限位置
        float minY = -focusRect.offsetMin.y + bottomMargin - viewHeight;

        //下部の余白を設けない場合は、それ以上のスクロールを止める
        if (limitBottom) {
            // With limitBottom, minY is capped at sizeDelta.y minus the view height, which is the
            // position that shows the content's very end.
            minY = Mathf.Min(selfRect.sizeDelta.y - viewHeight, minY);
        }

        //上限位置
        float maxY = Mathf.Max(0, -focusRect.offsetMax.y - topMargin);

        //下限は0以下にはならない
        float zeroY = 0;

        //上限はターゲットのサイズを超えない
        float overflowY = Mathf.Max(0, selfRect.rect.height + topMargin + bottomMargin - viewHeight);

        //自スクロールの現在位置
        var current = selfRect.anchoredPosition;

        //現在の位置から、スクロールの上下限で指定された位置にクランプする
        //上下限自体は対象物がスクロール内に収まるように与えられている。
        //クランプすることで、スクロールすべき量を、先頭と最後から超えないように緩めていく
        var y = Mathf.Clamp(current.y, Mathf.Max(minY, zeroY), Mathf.Min(maxY, overflowY));
        // Worked example: viewHeight 300, focus offsetMin.y -500, offsetMax.y -460, both margins
        // 16, content height 1000, current y 0. Then minY = 500+16-300 = 216, maxY = 460-16 = 444
        // and overflowY = 1000+32-300 = 732. Clamp(0, 216, 444) gives 216, which puts the focus at
        // the bottom edge.
        if (scrollDetector.Update(y)) {

            //位置を変更する
            var offset = new Vector2(current.x, y);

            //スクロール中の場合は中止する
            if (scrollCoroutine != null) {
                // The running animation is stopped first so that two coroutines never write the
                // position at the same time.
                StopCoroutine(scrollCoroutine);
            }

            //スクロールする
            if (animation) {
                //アニメーションしながら
                scrollCoroutine = StartCoroutine(Scroll(offset));
            }
            else {
                //一瞬でスクロールする
                OnScroll(offset);
                scrollCoroutine = null;
            }
        }
    }

    //指定座標まで徐々にスクロールする
    IEnumerator Scroll(Vector2 target) {
        // The speed is the distance times 12 per second and is fixed at the start, so every
        // animated scroll takes about 1/12 second whatever its length. MoveTowards lands exactly
        // on the target, which ends the loop.
        Vector2 pos = selfRect.anchoredPosition;

        //そこまでの距離に応じた速さを設定
        float rate = (target - pos).magnitude * 12;

        while (pos != target) {
            //現在位置から、目標座標に近づける
            pos = Vector2.MoveTowards(pos, target, Time.deltaTime * rate);

            //スクロール座標を更新
            OnScroll(pos);
            // Moves one step per frame.
            yield return null;
        }
    }

    //自動設定するなら、このインスタンスの呼び出しは不要
    public void DidAddChildren() {
        // Clearing first lets a repeat call rebuild the cache without Add failing on keys that
        // already exist.
        cachedChildren.Clear();
        foreach (var child in GetComponentsInChildren<SelectableItem>(true)) {
            child.RegisterListener(this);

            if (child.TryGetComponent<CanvasRenderer>(out var renderer)) {
                // Only SelectableItems with their own CanvasRenderer are cached here;
                // RefreshDrawable adds any other children it finds later.
                cachedChildren.Add(renderer.gameObject.GetEntityId(), renderer);
            }
        }
    }

    /// <summary>
    /// Only selection scrolls; deselection does nothing.
    /// </summary>
    public void OnSelect(SelectableItem item, bool isSelect) {
        if (isSelect) {
            //指定項目を自動でスクロールして見えるようにする
            Scroll(item.GetComponent<RectTransform>());
        }
    }

    //スクロール座標が変わったら反映した後に再描画を行う
    void OnScroll(Vector2 offset) {
        selfRect.anchoredPosition = offset;
        RefreshDrawable();
    }

    //画面外の描画を行わないよう調整し、実行負荷軽減を促す
    void RefreshDrawable() {
        // With reduceDrawHitch off, no cull flag is ever changed.
        if (!reduceDrawHitch) {
            return;
        }

        int screenH = Screen.height;
        // Only direct children are checked.
        foreach (RectTransform child in transform) {
            var quad = new Vector3[4];
            child.GetWorldCorners(quad);
            float bottom = quad[0].y;
            // GetWorldCorners returns bottom-left, top-left, top-right and bottom-right, so
            // indexes 0 and 1 give the bottom and top y. Comparing them with Screen.height treats
            // world y as screen pixels, which holds for a screen-space overlay canvas.
            float top = quad[1].y;

            EntityId id = child.gameObject.GetEntityId();
            if (!cachedChildren.TryGetValue(id, out var renderer)) {
                if (!child.TryGetComponent<CanvasRenderer>(out renderer)) {
                    continue;
                }
                cachedChildren.Add(id, renderer);
            }

            // A child is culled only when it lies wholly above or wholly below the screen; a
            // partly visible child stays drawn.
            bool cull = (bottom > screenH) || (top < 0);
            renderer.cull = cull;
        }
    }

}
