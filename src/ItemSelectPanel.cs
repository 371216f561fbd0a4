/*
 * Keeps a scrollable list of ItemMenuItem children in step with a list of item data, tracks which
 * entry is selected, and forwards selection events to the listener given to RegisterListener.
 * SetupItems reuses existing children and resizes the list from the first one, so at least one
 * child must exist. selectIndex is changed only through OnSelect, ChangeSort and an empty
 * SetupItems.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ItemSelectPanel : MonoBehaviour, SelectableItem.IListener
{
	[SerializeField]
	private Text title = null;
	[SerializeField]
	private ScrollContainer container = null;
	[SerializeField]
	private GameObject emptyLabel = default;

	private List<ItemMenuItem> items;

	/// <summary>
	/// If null, it is interpreted as everything is activated.
	/// </summary>
    public Func<ItemID, bool> ActivateCheck { private get; set; } = null;
	private int selectIndex = -1;
	private SelectableItem.Relay relay;

	/// <summary>
	/// Null whenever nothing is selected or the index is past the end of the current list.
	/// </summary>
	public PartyData.ItemData? SelectedData => selectIndex < 0 || items.Count <= selectIndex ? null : new PartyData.ItemData?(items[selectIndex].Data);
	public ItemID? SelectedItem => SelectedData?.id;

    private void OnDestroy()
    {
		ActivateCheck = null;
    }

    public void RegisterListener(SelectableItem.IListener listener)
	{
		this.relay = new SelectableItem.Relay(listener);
	}

	public void SetupOwnedItems()
	{
		SetupItems(FluffySession.PartyAllItems);
	}

	public void SetupItems(List<PartyData.ItemData> data)
	{
		var preCount = items?.Count ?? 0;
		if (items == null)
		{
			items = new List<ItemMenuItem>(GetComponentsInChildren<ItemMenuItem>(true));
		}

		Util.ResizeItems(ref items, data.Count, items[0], container.transform);

		// A changed count means new objects may exist, so every item is registered again.
		if (preCount != items.Count)
        {
			// when the object generated, register.
			foreach (var item in items)
			{
				item.RegisterSelectListener(this);
			}
        }

		for (int i = 0; i < data.Count; i++)
		{
			items[i].Setup(data[i]);
		}

		UpdateActivates();

		container.GetComponent<SelectableAutoNavigator>().UpdateNavi();

		if (data.Count == 0)
        {
			// invalidate selected data.
			selectIndex = -1;
        }

		emptyLabel.SetActive(data.Count == 0);
	}

	public void UpdateActivates()
	{
		if (ActivateCheck == null)
        {
			return;
        }
		for (int i = 0; i < items.Count; i++)
		{
			var item = items[i];
			item.IsActiveItem = this.ActivateCheck(item.Data.id);
		}
	}

	public void Select(int index)
    {
		// Wraps the index, so -1 with five items selects item 4.
		index = (items.Count + index) % items.Count;
		items[index].DelaySelect();
    }

	public void ChangeSort()
	{
		// Requires a current selection, since selectIndex is used directly.
		var selected = items[selectIndex];

		// シャッフルの前に、複数回ソートしたテキストメッシュが正しく更新されない問題の対策
		var layout = container.GetComponent<LayoutGroup>();
		layout.enabled = false;

		// The comparator negates b compared against a, which orders the items by ascending id.
		items.Sort((a, b) =>
		{
			var item = b.Data;
			return -item.id.CompareTo(a.Data.id);
		});
		foreach (var i in items)
		{
			// Moving each item to the last sibling in sorted order makes the hierarchy match the
			// list.
			i.transform.SetAsLastSibling();
		}

		// register sorted data.
		FluffySession.PartySortItems(items.ConvertAll(i => i.Data.id));

		// go back.
		layout.enabled = true;
		container.GetComponent<SelectableAutoNavigator>().UpdateNavi();
		selectIndex = items.FindIndex(i => i == selected);
		if (selectIndex >= 0)
		{
			container.Scroll(selected.transform as RectTransform, true);
		}
	}

	public void OnSelect(SelectableItem item, bool isSelect)
	{
		if (!item.TryGetComponent<ItemMenuItem>(out var menuItem))
		{
			return;
		}

		// A deselect leaves selectIndex at -1 until another item is selected.
		this.selectIndex = -1;
		if (isSelect)
		{
			this.selectIndex = this.items.FindIndex(i => i == menuItem);
			if (this.selectIndex >= 0)
			{
				container.Scroll(item.transform as RectTransform, true);
			}
		}
		this.relay?.OnSelect(item, isSelect);
	}
}
