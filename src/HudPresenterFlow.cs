/*
 * Slides the element horizontally around its origin, from +margin at Progress 0 to −margin at
 * Progress 1.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class HudPresenterFlow : HudPresenter
{
    [SerializeField] float centerPos = 0.5f;

    float progress;
    RectTransform rectTransform;
    Vector2? org;
    // （画面幅+UI幅）÷2　の位置まで動かす
    // スタート直後と終了直前に対処するために曲線プロファイルを用いる
    float v(float p) => 100 * Mathf.Pow(p - centerPos, 5) + p - centerPos;

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        ResetOrigin();
        // Re-applies a value stored before Start; until then org was null, so the setter skipped
        // positioning.
        Progress = progress;
    }

    public override void ResetOrigin()
    {
        org = rectTransform.anchoredPosition;
    }

    protected override float Progress { 
        get => progress; 
        set {
            progress = value;
            if (org != null)
            {
                float margin = (FluffyApp.windowW + rectTransform.sizeDelta.x) / 2;
                float p = (v(progress) - v(0)) / (v(1) - v(0));
                float offset = Mathf.Lerp(margin, -margin, p);
                rectTransform.anchoredPosition = org.Value + new Vector2(offset, 0);
            }
        }
    }
}
