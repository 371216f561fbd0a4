/*
 * One row of the warp menu: Setup names the GameObject after the target place and shows the
 * place's display name only when the warp is opened, and IsSelected and Select look up the
 * SelectableItem lazily, so they work before any other setup.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(SelectableItem))]
public class WarpMenuItem : MonoBehaviour {

    [SerializeField] private Text nameText;
    private SelectableItem selectable;
    internal bool IsSelected {
        get {
            if (selectable == null) { selectable = GetComponent<SelectableItem>(); }
            return selectable.IsSelected;
        }
    }

    internal void Select() {
        if (selectable == null) { selectable = GetComponent<SelectableItem>(); }
        selectable.Select();
    }

    public void Setup(EffectWarp warp) {
        name = "to " + warp.Info.place.ToString();
        if (warp.IsOpened) {
            nameText.text = SingletonBehaviour<InfoTable<PlaceID>>.Instance.GetInfo(warp.Info.place).name;
        } else {
            nameText.text = "????";
        }
    }
}
