/*
 * Extension helpers for panels. One centers a RectTransform's anchors and pivot. The other shifts
 * a panel sideways from center by a fifth of the window width plus an optional offset, mirrored
 * when invert is set, and replays its HudPresenter.
 */
using UnityEngine;

//位置調整に関する補助メソッド
public static class PanelAvoidable
{
    static readonly Vector2 Center = new Vector2(0.5f, 0.5f);

    //対象RectTransformのアンカーとピボットを中央にする
    public static void SetupPanel(this Transform transform) {

        //サイズを無視して中央寄せにする
        if (transform is RectTransform rt) {
            rt.anchorMin = Center;
            rt.anchorMax = Center;
            rt.pivot = Center;
        }
    }

    //カメラ中央からずらす:戻り値:実際にずらしたオフセット値
    public static float Offset(this Transform transform, bool invert, Vector2? offset = null) {
        //ずらす
        float w = (FluffyApp.windowW / 5 + (offset?.x ?? 0)) * (invert ? -1 : 1);
        float h = offset?.y ?? 0;
        // Example: with windowW 1000 and offset (20, 10), w = 200 + 20 = 220, or -220 with invert,
        // and h = 10.
        transform.localPosition = new Vector3(w, h, 0);

        //示し直す
        if (transform.TryGetComponent<HudPresenter>(out var presenter)) {
            presenter.ResetOrigin();
            presenter.Play(true, true);
        }

        return w;
    }
}
