/*
 * Shows one equipment entry in the party screen list: its icon, name, equipped count over owned
 * count, and a NEW badge. Selection listeners and delayed selection are passed to the
 * SelectableItem on the same object. Setup(ItemData) refreshes the counts on every call, but
 * rebuilds the icon and name only when the item id changes.
 */
using UnityEngine;
using UnityEngine.UI;

//
// パーティー画面 装備データ表示
//
[RequireComponent(typeof(SelectableItem))]
public class ItemMenuItem : MonoBehaviour
{
    [SerializeField]
    private Image itemIcon;
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text equipsText;
    [SerializeField]
    private Text countText;
    [SerializeField]
    private RawImage newBadge;

    [SerializeField]
    private Sprite itemSprite;
    [SerializeField]
    private Sprite relicSprite;

    private SelectableItem selectable;
    private Image raceIcon;

    // 編成画面で非アクティブ装備かのフラグ
    public bool isActiveItem = true;

    public PartyData.ItemData Data { get; private set; }
    /// <summary>
    /// This flag is checked before Data is read, so the first Setup always builds the icon and
    /// name.
    /// </summary>
    private bool hasData;
    public bool IsSelected => selectable?.IsSelected ?? false;

    public bool IsNew
    {
        get => newBadge?.enabled ?? false;
        set
        {
            if (newBadge != null)
            {
                newBadge.enabled = value;
            }
        }
    }

    // 編成画面で非アクティブ装備の透過対象
    public bool IsActiveItem
    {
        get => isActiveItem;
        set
        {
            isActiveItem = value;
            // A CanvasGroup must be on the same object; inactive items are drawn at half opacity.
            GetComponent<CanvasGroup>().alpha = value ? 1f : 0.5f;
        }
    }

    // ソート用
    public string Name { get; internal set; }

    //
    // API
    //
    public void Setup(PartyData.ItemData data)
    {
        if (!hasData || Data.id != data.id)
        {
            Setup(data.id);
        }
        equipsText.text = $"{data.equips?.Count ?? 0} /";
        countText.text = data.count.ToString();
        IsNew = data.IsNew;

        Data = data;
        hasData = true;
    }

    private void Setup(ItemID item)
    {
        name = item.ToString();

        var isRelic = item.IsRelic();
        itemIcon.sprite = (isRelic) ? relicSprite : itemSprite;
        itemIcon.gameObject.SetActive(item != ItemID.none);
        // Name keeps the looked-up display name for sorting, separate from the GameObject name set
        // above.
        Name = nameText.text = InfoTable<ItemID>.Instance.GetInfo(item).name;
    }

    public void RegisterSelectListener(SelectableItem.IListener listener)
    {
        // The SelectableItem is fetched on first use, both here and in DelaySelect, so either
        // method may be called first.
        if (selectable == null)
        {
            selectable = GetComponent<SelectableItem>();
        }
        selectable.RegisterListener(listener);
    }

    // 親のEnableで子リストは有効になっていないので地道に.
    public void DelaySelect()
    {
        if (selectable == null)
        {
            selectable = GetComponent<SelectableItem>();
        }
        selectable.DelaySelect();
    }
}
