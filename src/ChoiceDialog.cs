/*
 * Modal choice dialog. Show lays out the message and option labels, sizes the box, highlights the
 * default option and awaits a TaskCompletionSource. FixedUpdate completes that source on OK with
 * the highlighted index, or on Cancel with the cancel item's index; the dialog then destroys
 * itself and returns the index. Up and Down move the highlight. Strings convert implicitly to
 * plain options, and Item.Cancel is an option that is both default and cancel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class ChoiceDialog : MonoBehaviour
{
    public class Item
    {
        public static Item Cancel = new("キャンセル", true, true);

        public string label;
        public bool isDefault;
        public bool isCancel;
        public Item(string label, bool isDefault = false, bool isCancel = false)
        {
            this.label = label;
            this.isDefault = isDefault;
            this.isCancel = isCancel;
        }

        public static implicit operator Item(string label)
        {
            return new(label, false, false);
        }
    }

    [SerializeField]
    private Text message;
    [SerializeField]
    private List<Text> itemLabels;
    [SerializeField]
    private Color normalColor, selectColor;

    private TaskCompletionSource<int> answer = new();
    /// <summary>
    /// This stays null when no item is a cancel item, which disables the Cancel button for this
    /// dialog.
    /// </summary>
    private int? cancelIndex;
    public async Task<int> Show(string msg, params Item[] items)
    {
        var t = GetComponent<RectTransform>();
        t.anchoredPosition = Vector2.zero;

        // Literal backslash-n sequences become real line breaks before placeholders are parsed.
        msg = msg.Replace("\\n", "\n");
        EventParser.ParsePlaceholder(ref msg);
        message.text = msg;
        float width = message.preferredWidth;

        // The labels are resized to the item count using the first label as template, so
        // itemLabels must contain at least one label.
        Util.ResizeItems(ref itemLabels, items.Length, itemLabels[0], itemLabels[0].transform.parent);
        for (int i = 0; i < items.Length; i++)
        {
            itemLabels[i].text = items[i].label;
            width = Mathf.Max(width, itemLabels[i].preferredWidth);

            // When several items are marked cancel, the last one wins.
            if (items[i].isCancel)
                cancelIndex = i;
        }
        // The width is the widest of the message and labels plus 32, so a 200 wide message with a
        // 150 wide longest label gives 232.
        t.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width + 32);

        var height = message.preferredHeight;
        // The message rect is grown only when its preferred height exceeds 12, adding 12: a height
        // of 30 becomes 36.
        if (height > 12 && message.TryGetComponent<RectTransform>(out var mt))
        {
            mt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height + 12);
        }

        var defaultIndex = System.Array.FindIndex(items, (item) => item.isDefault);
        // Without a default item, the first option is highlighted.
        if (defaultIndex < 0)
            defaultIndex = 0;
        SelectItem(defaultIndex);

        var result = await answer.Task;
        Destroy(gameObject);
        return result;
    }

    int selection = 0;
    private void SelectItem(int index)
    {
        selection = index;
        for (int i = 0; i < itemLabels.Count; i++)
        {
            itemLabels[i].CrossFadeColor(i == selection ? selectColor : normalColor, 0, true, true);
        }
    }

    private void Choice(int answer)
    {
        this.answer.SetResult(answer);
    }

    private void FixedUpdate()
    {
        // The checks return on the first match, so in one step OK wins over Cancel, and both win
        // over cursor movement.
        if (FluffyInput.IsDown(CButton.OK))
        {
            SoundPlayer.Ring(SE.ok);
            Choice(selection);
            return;
        }
        if (cancelIndex != null && FluffyInput.IsDown(CButton.Cancel))
        {
            SoundPlayer.Ring(SE.cancel);
            Choice(cancelIndex.Value);
            return;
        }
        // Movement stops at the first and last option instead of wrapping.
        if (selection > 0 && FluffyInput.IsDown(CButton.Up))
        {
            SelectItem(selection - 1);
            SoundPlayer.Ring(SE.cursor);
            return;
        }
        if (selection + 1 < itemLabels.Count && FluffyInput.IsDown(CButton.Down))
        {
            SelectItem(selection + 1);
            SoundPlayer.Ring(SE.cursor);
            return;
        }
    }
}
