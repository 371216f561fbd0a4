/*
 * Base for the library pages. AddMenu builds one row per key. It reuses the SelectableItem already
 * in the container as the first row and clones it for the rest. Each row gets the key's name,
 * masked when the key is unknown, and a dimmer colour when unknown. When a row is selected,
 * OnSelect maps it back to its key and known flag, hands them to the subclass's OnSelectImpl, and
 * scrolls the row into view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public abstract class LibraryPageBase<T> : MonoBehaviour, SelectableItem.IListener
	where T : struct	// Enum制約が付けられないので…
{
	[SerializeField]
	private ScrollContainer itemContainer = default;
	[SerializeField]
	private Color unknownColor = new Color(0.9f, 0.9f, 0.9f);

	/// <summary>
	/// Each entry holds the key, its row, and whether the key counts as known.
	/// </summary>
	private readonly List<(T, SelectableItem, bool)> items = new List<(T, SelectableItem, bool)>();

	protected abstract void OnSelectImpl(T key, bool known);

	protected void AddMenu(T[] keys, IEnumerable<T> knowns)
	{
		// A null knowns argument leaves this set null, which later makes every key count as known.
		HashSet<T> knownsSet = null;
		if (knowns != null)
		{
			knownsSet = new HashSet<T>(knowns);
		}

		var template = this.itemContainer.GetComponentInChildren<SelectableItem>();

		foreach (var key in keys)
		{
			// The first key reuses the template row, and every later key gets a clone under the
			// same container.
			var item = items.Count == 0 ? template : GameObject.Instantiate(template, this.itemContainer.transform);

			string text = InfoTable<T>.Instance.GetInfo(key).name;

			// Example: with knowns {A}, key A is known, key B is not, and with null knowns both
			// are known.
			bool known = knownsSet?.Contains(key) ?? true;

			item.GetComponent<Text>().text = known ? text : text.Masked();

			var color = item.colors;
			color.normalColor = known ? Color.white : unknownColor;
			item.colors = color;

			item.RegisterListener(this);
			item.name = key.ToString();

			items.Add((key, item, known));
		}

		// Navigation is rebuilt only after all rows exist, so the cloned rows are linked to each
		// other.
		itemContainer.GetComponent<SelectableAutoNavigator>().UpdateNavi();

		// If the template is already selected, OnSelect is called directly so the detail area
		// still shows the first key; otherwise selecting it reaches OnSelect through the
		// registered listener.
		if (template.IsSelected)
		{
			OnSelect(template, true);
		}
		else
		{
			template.Select();
		}
	}

	public void OnSelect(SelectableItem item, bool isSelect)
	{
		if (isSelect)
		{
			var tuple = items.Find(s => s.Item2 == item);
			OnSelectImpl(tuple.Item1, tuple.Item3);
			itemContainer.Scroll(item.GetComponent<RectTransform>());
		}
	}
}
