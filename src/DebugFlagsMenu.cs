/*
 * Debug overlay menu that browses places, event flags, the current place and item counts.
 * FixedUpdate reads Cancel and the horizontal axis; whichever label's SelectableItem is selected
 * decides which index the axis steps, and the matching Update method rereads FluffySession to
 * redraw that label. Cancel either returns to the world map, when the dirty label is showing, or
 * just closes the overlay.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugFlagsMenu : MonoBehaviour, Overlay.IBlockCancelDelegate
{
    [SerializeField] private UnityEngine.UI.Text dirtyLabel;
    /// <summary>
    /// Dirty state lives in the label's enabled flag, so showing the label and marking the menu
    /// dirty are the same thing.
    /// </summary>
    private bool IsDirty { get => dirtyLabel.enabled; set => dirtyLabel.enabled = value; }

    [Header("debug")]
    [SerializeField] private DebugDataLoader debugLoader = new DebugDataLoader();

    // ボタンで弄るやつ
    [SerializeField] private Text placeLabel;
    [SerializeField] private Text flagLabel;
    [SerializeField] private Text currentLabel;
    [SerializeField] private Text placeInfo;
    [SerializeField] private Text itemLabel;
    private int placeIndex;
    private int flagIndex;
    /// <summary>
    /// Null until the Current row is first stepped; until then the session's current place is
    /// shown.
    /// </summary>
    private PlaceID? selectedPlace;
    private int itemIndex;

    private bool isTest;

    /// <summary>
    /// Wraps placeIndex into range and writes it back; one correction covers single steps, e.g.
    /// with five places -1 becomes 4 and 5 becomes 0.
    /// </summary>
    private PlaceID CurrentPlace
    {
        get
        {
            var ps = System.Enum.GetValues(typeof(PlaceID));
            if (placeIndex < 0)
            {
                placeIndex += ps.Length;
            }
            else if (placeIndex >= ps.Length)
            {
                placeIndex -= ps.Length;
            }
            return (PlaceID)ps.GetValue(placeIndex);
        }
    }
    private EventFlag CurrentFlag
    {
        get
        {
            var fs = System.Enum.GetValues(typeof(EventFlag));
            if (flagIndex < 0)
            {
                flagIndex += fs.Length;
            }
            else if (flagIndex >= fs.Length)
            {
                flagIndex -= fs.Length;
            }
            return (EventFlag)fs.GetValue(flagIndex);
        }
    }
    private ItemID CurrentItem
    {
        get
        {
            var fs = System.Enum.GetValues(typeof(ItemID));
            if (itemIndex < 0)
            {
                itemIndex += fs.Length;
            }
            else if (itemIndex >= fs.Length)
            {
                itemIndex -= fs.Length;
            }
            return (ItemID)fs.GetValue(itemIndex);
        }
    }

    private enum Mode
    {
        Place, Flag, Current, Item
    }
    /// <summary>
    /// Checks labels in the order Place, Flag, Current, Item, so the first selected one wins; null
    /// when none is selected.
    /// </summary>
    private Mode? CurrentMode => placeLabel.TryGetComponent<SelectableItem>(out var si1) && si1.IsSelected ? Mode.Place
                : flagLabel.TryGetComponent<SelectableItem>(out var si2) && si2.IsSelected ? Mode.Flag
                : currentLabel.TryGetComponent<SelectableItem>(out var si3) && si3.IsSelected ? Mode.Current
                : itemLabel.TryGetComponent<SelectableItem>(out var si4) && si4.IsSelected ? Mode.Item
                : (Mode?)null;

    /// <summary>
    /// Cancel input is handled by FixedUpdate instead.
    /// </summary>
    public bool IsOverlayCancellable => false;

    // Start is called before the first frame update
    void Start()
    {
        IsDirty = false;
        UpdatePlace();
        UpdateFlag();
        UpdateCurrent();
        UpdateItem();
    }

    void FixedUpdate()
    {
        // Cancel is checked before the axis, and returning here ignores any axis input in the same
        // step.
        if (FluffyInput.IsDown(CButton.Cancel))
        {
            if (IsDirty)
            {
                SoundPlayer.Ring(SE.ok);

                FluffyNavi.GotoWorldMap(false);
            }
            else
            {
                SoundPlayer.Ring(SE.cancel);

                Overlay.CloseInvolvedOverlay(gameObject);
            }
            return;
        }

        var dir = FluffyInput.GetAxisX(true);
        if (dir != 0)
        {
            switch (CurrentMode)
            {
                case Mode.Place:
                    placeIndex += dir;
                    UpdatePlace();
                    break;
                case Mode.Flag:
                    flagIndex += dir;
                    UpdateFlag();
                    break;
                case Mode.Current:
                    {
                        var ids = System.Enum.GetValues(typeof(PlaceID));
                        // Starts from the picked place or, if none yet, the session's current one;
                        // a value missing from the enum leaves the row unchanged.
                        var index = System.Array.IndexOf(ids, selectedPlace ?? FluffySession.CurrentPlaceId);
                        if (index < 0)
                        {
                            break;
                        }
                        // Adding Length before the modulo keeps the result non-negative, e.g.
                        // index 0, dir -1 and five places gives 4.
                        index = (index + dir + ids.Length) % ids.Length;
                        selectedPlace = (PlaceID)ids.GetValue(index);
                        UpdateCurrent();
                        break;
                    }
                case Mode.Item:
                    {
                        itemIndex += dir;
                        UpdateItem();
                        break;
                    }
                default:
                    break;
            }
            return;
        }
    }

    private void UpdatePlace()
    {
        var p = CurrentPlace;
        var open = FluffySession.IsOpenedPlace(p);
        placeLabel.text = $"{p} = {(open ? "OPEN" : "HIDE")}";
    }

    private void UpdateFlag()
    {
        var f = CurrentFlag;
        var on = FluffySession.HasEventFlag(f);
        flagLabel.text = $"{f} = {(on ? "ON" : "OFF")}";
    }

    private void UpdateCurrent()
    {
        var id = selectedPlace ?? FluffySession.CurrentPlaceId;
        // A trailing * marks a place picked in this menu rather than the session's own.
        currentLabel.text = $"current = {id}" + (selectedPlace is null ? "" : " *");

        var info = FluffySession.GetActiveState(FluffySession.ResolvePlace(id));
        // Shows name=null when no state resolves, and the first battle's script only when the list
        // has entries.
        placeInfo.text = $"name={info?.name ?? "null"}, " + (info != null && info.battles.Count > 0 ? info.battles[0].script : "no event");
    }

    private void UpdateItem()
    {
        var id = CurrentItem;
        // Looks up the party entry whose id matches the chosen item and shows its count.
        var info = FluffySession.PartyAllItems.Find(i => i.id == id);
        itemLabel.text = $"{id} = {info.count}";
    }
}
