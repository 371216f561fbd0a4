/*
 * Scrolls comments from right to left across the screen in lanes of fixed height. Start pools the
 * child DanmakuComment objects and builds the list of free lane indices. PushDanmaku takes a
 * pooled comment and starts FlowComment, which claims a random free lane and moves the comment
 * until it passes the left edge. It then returns the lane and deactivates the comment. While
 * UpdateEnabled is false, comments hold still.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class DanmakuContainer : MonoBehaviour, IUpdateSync
{
    public bool UpdateEnabled { get; set; } = true;

    [SerializeField] int height = 44;
    [SerializeField] float baseVelocity = 640;
    [SerializeField] float minVelocity  =  32;
    [SerializeField] float deviation = 0.2f;
    [SerializeField] float duration  = 0.6f;
    [SerializeField] float centerT   = 0.5f;

    ComponentPool<DanmakuComment> pool;
    List<float> yList;
    int num;

    void Start()
    {
        pool = new ComponentPool<DanmakuComment>();
        foreach (var c in GetComponentsInChildren<DanmakuComment>(true))
        {
            pool.Register(c);
        }

        yList = new List<float>();
        var rect = transform as RectTransform;
        // For example, a rect 200 high with height 44 gives 4 lanes, with indices 0 to 3.
        num = Mathf.FloorToInt(rect.rect.height / height);
        for (int i = 0; i < num; i++)
        {
            yList.Add(i);
        }
    }

    public void Show(bool show, bool animation)
    {
        GetComponent<CanvasGroup>().alpha = show ? 1 : 0;
    }

    public void PushDanmaku(IMember owner, string comment, TalkType type)
    {
        // Pushes are dropped while the object is inactive or before Start has built the pool and
        // lanes.
        if (!this.gameObject.activeSelf || pool == null || yList == null) return;

        var danmaku = pool.Get(null, this.transform);
        danmaku.Setup(owner, comment);
        StartCoroutine(FlowComment(danmaku));
    }

    IEnumerator FlowComment(DanmakuComment comment)
    {
        bool indexed = false;
        float y;
        if (yList.Count > 0)
        {
            int yi = Util.Rand(0, yList.Count);
            y = yList[yi];
            yList.RemoveAt(yi);
            indexed = true;
        }
        else
        {
            // When every lane is taken, the comment rides between two lanes and is not added back
            // to the free list afterwards.
            y = Util.Rand(0, num - 1) + 0.5f;
        }

        var rect = comment.transform as RectTransform;
        float startX = FluffyApp.windowW / 2;
        float endX = -(FluffyApp.windowW / 2 + rect.rect.width);
        Vector2 pos = new Vector2(startX, -y * height);
        // The speed is scaled by travel distance over window width, so a wider comment moves
        // faster along its longer path.
        float rate = Mathf.Abs((endX - startX) / FluffyApp.windowW);

        comment.gameObject.SetActive(true);

        // midT is the moment of slowest motion. It is centerT shifted by a random amount scaled by
        // deviation, so if RandRatio is in 0..1 it spans centerT ± deviation.
        float midT = centerT + deviation * (2 * Util.RandRatio() - 1);
        float t = 0;

        while (pos.x > endX)
        {
            if (UpdateEnabled)
            {
                t += Time.deltaTime;
                float v;
                float d = Mathf.Abs(t - midT);
                // Within duration seconds of midT, the speed is a linear blend from minVelocity to
                // baseVelocity. After that it keeps growing by baseVelocity per extra second. For
                // example, d = 0.3 with the defaults gives Lerp(32, 640, 0.5) = 336.
                if (d < duration)
                {
                    v = Mathf.Lerp(minVelocity, baseVelocity, d / duration);
                }
                else
                {
                    v = baseVelocity + (d - duration) * baseVelocity;
                }
                pos.x -= v * Time.deltaTime * rate;
                rect.anchoredPosition = pos;
            }

            yield return null;
        }

        if (indexed)
        {
            yList.Add(y);
        }

        comment.gameObject.SetActive(false);
    }
}
