/*
 * Keeps a cursor object following whichever SelectableItem is currently selected. DidAddChildren
 * must run after the items exist: it registers this as listener on each SelectableItem child of
 * container, or of the parent when container is unset, and caches the RectTransform and
 * HudPresenter. OnSelect records the target and may show or hide the cursor, and Update then moves
 * it every frame to the target position plus offset.
 */
using System;
using UnityEngine;

public class AutoCursor : MonoBehaviour, SelectableItem.IListener {
    public                   Action<SelectableItem, bool> OnSelectChanged { private get; set; }
    [SerializeField] private Vector2        offset;
    [SerializeField] private Transform      container;
    /// <summary>アイテム選択変更に合わせて表示を切り替えるか</summary>
    [SerializeField]
    [Tooltip("アイテム選択変更に合わせて表示を切り替えるか")]
    private bool           selectTrigger = true;
    /// <summary>望まれた位置に置く</summary>
    private RectTransform target;
    private RectTransform selfRect;
    private HudPresenter  hud;

    public void DidAddChildren() {
        var c = container;
        // Falling back to the parent lets the cursor sit among the items as their sibling.
        if (c == null) { c = transform.parent; }
        foreach (Transform child in c) {
            if (child.TryGetComponent<SelectableItem>(out var selectable)) {
                selectable.RegisterListener(this);
            }
        }
        hud      = GetComponent<HudPresenter>();
        selfRect = transform as RectTransform;
    }

    public void OnSelect(SelectableItem item, bool isSelect) {
        // With selectTrigger on, the cursor is visible only while an item is selected; a deselect
        // hides it.
        if (selectTrigger && gameObject.activeSelf != isSelect) { gameObject.SetActive(isSelect); }
        if (isSelect) {
            target = item.transform as RectTransform;
            UpdatePosition();
        } else {
            target = null;
        }
        OnSelectChanged?.Invoke(item, isSelect);
    }

    private void Update() {
        UpdatePosition();
    }

    public void UpdatePosition() {
        // Does nothing until DidAddChildren has cached selfRect and an item has been selected.
        if (selfRect == null || target == null) { return; }
        var targetPos = target.position + (Vector3)offset;
        if (selfRect.position != targetPos) {
            selfRect.position  = target.position + (Vector3)offset;
            if (hud != null) {
                // The HUD origin is reset only when the cursor actually moved.
                hud.ResetOrigin();
            }
        }
    }
}
