/*
 * Lets the player choose a warp point on a preview of the world tree. Show reverses the given list
 * in place, binds one WarpMenuItem per warp, renders the tree preview, selects the first opened
 * warp and returns a wait that ends once ans is set. While the menu is up, FixedUpdate reads OK
 * and Cancel. OK on an opened warp hides the menu and runs Warp, which sets ans after the field
 * warp finishes; Cancel hides the menu and sets ans at once. OnSelect moves the cursor and scrolls
 * the preview to the selected place.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Linq;
using UnityEngine.UI;

public class WarpMenu : MonoBehaviour, SelectableItem.IListener {
    [SerializeField] private WorldTree    tree;
    [SerializeField] private UnityEngine.UI.RawImage treePreview;
    [SerializeField] private Transform    treeCursor;

    public IEnumerator Show(List<EffectWarp> warps) {
        this.warps = warps;
        // Reverse also changes the caller's list, because warps refers to the same object.
        this.warps.Reverse();
        items = new List<WarpMenuItem>(GetComponentsInChildren<WarpMenuItem>());
        SetupTree(tree);
        SelectableItem first = null;
        // Expects at least as many items as warps; items beyond the warp count are left untouched.
        for (var i = 0; i < warps.Count; i++) {
            items[i].Setup(warps[i]);
            var selectable = items[i].GetComponent<SelectableItem>();
            selectable.RegisterListener(this);
            if (first == null && warps[i].IsOpened) {
                first = selectable;
            }
        }
        first.Select();
        // The caller yields this WaitUntil, which completes after a finished warp or a cancel.
        return new WaitUntil(() => ans);
    }

    private void FixedUpdate() {
        // Input is ignored until Show has run, while a warp is running, and after an answer.
        if (warps == null || warping != null || ans) { return; }
        // OK hides the menu only when a warp starts; a refused choice plays the error sound.
        if (FluffyInput.IsDown(CButton.OK)) {
            var idx = items.FindIndex(i => i.IsSelected);
            if (idx >= 0 && warps[idx].IsOpened) {
                SoundPlayer.Ring(SE.ok);
                warping = StartCoroutine(Warp(warps[idx]));
                // Alpha 0 hides the menu but leaves the GameObject active, so the Warp coroutine
                // started on it keeps running.
                GetComponent<CanvasGroup>().alpha = 0;
            } else {
                SoundPlayer.Ring(SE.boo);
            }
        } else if (FluffyInput.IsDown(CButton.Cancel)) {
            SoundPlayer.Ring(SE.cancel);
            GetComponent<CanvasGroup>().alpha = 0;
            ans               = true;
        }

    }

    private List<WarpMenuItem> items;
    private List<EffectWarp>   warps;
    private Coroutine          warping;
    private bool               ans;

    private float treeScale;

    /// <summary>
    /// Renders the tree at full scale to a texture, sizes the preview to match, then scales it to
    /// cover the parent window.
    /// </summary>
    private void SetupTree(WorldTree tree) {
        tree.SetCurrentPhase();
        tree.ApplyFullScale();
        tree.EventCamera.UpdateCamera();
        var rt = tree.ActivateTextureImage();
        treePreview.texture     = rt;
        treePreview.rectTransform.sizeDelta = new Vector2(rt.width, rt.height);
        treeScale = tree.Scale;
        var imageSize  = tree.BaseSize * treeScale;
        var windowSize = treePreview.transform.parent.GetComponent<RectTransform>().rect.size;
        // Taking the larger ratio makes the image cover the window in both directions; a 400x300
        // window and an 800x1200 image give max(0.5, 0.25) = 0.5.
        var baseScale  = Mathf.Max(windowSize.x / imageSize.x, windowSize.y / imageSize.y);
        treePreview.rectTransform.localScale = new Vector3(baseScale, baseScale, 1);
        // previewMaxY is how far the scaled image reaches below the window; with the numbers
        // above, 1200 * 0.5 - 300 = 300.
        previewMaxY = Mathf.FloorToInt(imageSize.y * baseScale - windowSize.y);

        // The inverse of baseScale, so a base scale of 0.5 gives the cursor a scale of 2.
        var cursorScale = 1 / baseScale;
        treeCursor.localScale  = new Vector3(cursorScale, cursorScale, 1f);

        tree.EventCamera.SetTarget(Vector2.zero);
        tree.EventCamera.UpdateCamera();
    }

    private int previewMaxY;

    /// <summary>選択メニューにあわせてマップとカーソル位置を変更</summary>
    /// <param name="item">選択アイテム</param>
    /// <param name="isSelect">選択されたかどうか</param>
    public void OnSelect(SelectableItem item, bool isSelect) {
        // Only selection events matter; a deselect leaves the preview as it is.
        if (!isSelect) { return; }
        var index = items.FindIndex(i => i.gameObject == item.gameObject);
        if (index < 0) { return; }
        if (warps[index].IsOpened) {
            var pos = SingletonBehaviour<WorldMapTable>.Instance.GetPos(warps[index].Info.place, treeScale);
            treeCursor.localPosition = pos;
            treeCursor.gameObject.SetActive(true);
            // 表示ピクセル数の1/5余白を取る。
            var mergin = Mathf.RoundToInt(previewMaxY / 5f);
            // 表示ロケーションにあう位置を求めてキャプチャ位置を同期
            var scale = treePreview.rectTransform.localScale.y;
            // The limits keep a margin of a fifth of previewMaxY at top and bottom; with
            // previewMaxY 300 and scale 0.5 the margin is 60, giving limits of 120 and 480.
            var topLimit = mergin / scale;
            var bottomLimit = (previewMaxY - mergin) / scale;
            var newLocalPos = treePreview.rectTransform.localPosition;
            var offset = Mathf.Clamp(pos.y, topLimit, bottomLimit);
            // The preview shifts by the clamped y minus the real y, kept within [-previewMaxY, 0];
            // pos.y 600 clamps to 480, which gives a shift of -120.
            newLocalPos.y = Mathf.Clamp(offset - pos.y, -previewMaxY, 0);
            treePreview.rectTransform.localPosition = newLocalPos;
            treePreview.color = Color.white;
        } else { // 非表示
            // An unopened warp greys out the preview and hides the cursor.
            treePreview.color = Color.gray;
            treeCursor.gameObject.SetActive(false);
        }
    }

    private IEnumerator Warp(EffectWarp warp) {
        // The player team's master is the leader; the as-cast yields null if it is not a
        // BattleChara.
        var leader = BattleEngine.ctrl.PlayerTeam.Master as BattleChara;
        yield return FieldWarpCmd.Warp(warp.Info.place, warp, leader);
        // Ends the wait returned by Show and lets FixedUpdate read input again.
        ans     = true;
        warping = null;
    }
}
