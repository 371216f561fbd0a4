/*
 * Builds explicit up/down navigation, or left/right when horizontal is set, through the enabled
 * and interactable Selectables under this object. Items follow hierarchy order, optionally
 * reversed, and each is linked to its predecessor in both directions. With loop on, the last item
 * links back to the first. With loop off and stopEndLoop on, FixedUpdate instead jumps from the
 * first item to the last on Up, and from the last to the first on Down. Navigation is set only in
 * UpdateNavi, which runs in Start, so later changes to the children need another call.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SelectableAutoNavigator : MonoBehaviour
{
    [SerializeField] bool reverse = false;
    [SerializeField] bool horizontal = false;
    [SerializeField] bool loop = true;
    [SerializeField] bool stopEndLoop = false;

    Selectable firstItem;
    Selectable lastItem;

    void Start() {
        UpdateNavi();
    }

    public void UpdateNavi() {
        firstItem = null;
        lastItem = null;

        Selectable[] selectables = GetComponentsInChildren<Selectable>();

        if (reverse) {
            Array.Reverse(selectables);
        }

        // Disabled or non-interactable Selectables are skipped and keep whatever navigation they
        // had.
        var actives = Array.FindAll(selectables, s => s.enabled && s.interactable);
        if (actives.Length == 0) {
            return;
        }

        // Starting with the last item as the predecessor makes the first item point back to it and
        // the last item point forward to the first. Without loop, the first item's up/left link is
        // null.
        Selectable before = loop ? actives[actives.Length - 1] : null;
        foreach (var selectable in actives) {
            if (firstItem == null) {
                firstItem = selectable;
            }
            var nav = selectable.navigation;
            nav.mode = Navigation.Mode.Explicit;

            if (horizontal) {
                nav.selectOnLeft = before;
            }
            else {
                nav.selectOnUp = before;
            }
            // Navigation is a struct, so it is copied, changed and then assigned back.
            selectable.navigation = nav;

            if (before != null) {
                var beforeNav = before.navigation;
                if (horizontal) {
                    beforeNav.selectOnRight = selectable;
                }
                else {
                    beforeNav.selectOnDown = selectable;
                }
                before.navigation = beforeNav;
            }
            before = selectable;
        }
        // After the loop, before holds the final active item.
        lastItem = before;
    }

    void FixedUpdate() {
        //ループ動作を止める機能が有効な場合
        if (!loop && stopEndLoop && EventSystem.current != null && firstItem != null) {
            var current = EventSystem.current.currentSelectedGameObject;

            //カーソルが先頭で上入力があった場合
            if (FluffyInput.IsDown(CButton.Up) && current == firstItem.gameObject) {
                SoundPlayer.Ring(SE.cursor);
                lastItem.DelaySelect();
            }
            //カーソルが最後尾で下入力があった場合
            else if (FluffyInput.IsDown(CButton.Down) && current == lastItem.gameObject) {
                SoundPlayer.Ring(SE.cursor);
                firstItem.DelaySelect();
            }
        }
    }
}
