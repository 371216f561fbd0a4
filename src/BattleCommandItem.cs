/*
 * Drives one entry in a battle command list. Setup stores the command and passes it to a
 * BattleCommandPanel on the same GameObject, which draws it. The required SelectableItem is
 * fetched in Awake and provides the selection state and listener registration. Setting Costable to
 * false greys the entry out: it turns off the text outlines and blends the normal and selected
 * colors halfway toward transparent white.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(SelectableItem))]
public class BattleCommandItem : MonoBehaviour
{
    public BattleCommand Cmd { get; private set; }
    private BattleCommandPanel panel;
    [SerializeField]
    private RawImage newBadge;
    public bool IsNew
    {
        get => newBadge?.enabled ?? false;
        set { if (newBadge != null) newBadge.enabled = value; }
    }

    private bool costable = true;
    public bool Costable
    {
        get => costable;
        set
        {
            costable = value;
            if (!costable)
            {
                Text[] texts = GetComponentsInChildren<Text>();
                foreach (var text in texts)
                {
                    var outlines = text.GetComponents<Outline>();
                    foreach (var ol in outlines)
                        ol.enabled = false;
                }
                var cb = selectable.colors;
                // Averaging with (1,1,1,0) halves the alpha, so an opaque white color (1,1,1,1)
                // becomes (1,1,1,0.5), and the selected color fades the same way.
                cb.normalColor = (cb.normalColor + uncostableColor) * 0.5f;
                cb.selectedColor = (cb.selectedColor + uncostableColor) * 0.5f;
                selectable.colors = cb;
            }
        }
    }

    SelectableItem selectable;
    public bool IsSelected => selectable?.IsSelected ?? false;

    static readonly Color uncostableColor = new(1, 1, 1, 0);
    private void Awake()
    {
        selectable = GetComponent<SelectableItem>();
    }

    public void Setup(BattleCommand cmd)
    {
        Cmd = cmd;
        // The panel is looked up lazily on the first Setup call, so Setup requires a
        // BattleCommandPanel on this GameObject.
        if (panel is null)
            panel = GetComponent<BattleCommandPanel>();
        panel.Set(Cmd);
    }

    public void RegisterListener(SelectableItem.IListener listener)
    {
        // Awake must have run first, because selectable is only assigned there.
        selectable.RegisterListener(listener);
    }
}
