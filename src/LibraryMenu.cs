/*
 * Runs the tabbed library menu. It collects LibraryTab children and keeps only the enabled, active
 * ones. Paging input moves between tabs with a slide animation. For each tab index, selectedIndex
 * remembers which row was selected, so returning to a tab restores that row. Start shows the first
 * tab with no animation and hides every other page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ライブラリ、チュートリアルメニュー
/// </summary>
public class LibraryMenu : MonoBehaviour
{
	[SerializeField]
	private Vector3 slide = new Vector3(160f, 0f, 0f);

	private List<LibraryTab> tabs;
	private Dictionary<int, int> selectedIndex = new Dictionary<int, int>();

	void Start()
	{
		tabs = new List<LibraryTab>(GetComponentsInChildren<LibraryTab>(true));
		tabs.ForEach(t =>
		{
			// Every tab is deselected before filtering, so disabled tabs also get their disabled
			// tint even though they are dropped from the list.
			t.Select(false);
		});
		tabs = tabs.FindAll(t => (t.enabled && t.gameObject.activeSelf));
		tabs[0].Select(true);
		SetCurrentTab(0);
	}

	private void FixedUpdate()
	{
		int paging = FluffyInput.GetPaging();
		if (paging != 0)
		{
			// 入力されたならページングする
			int index = (tabs.FindIndex(t => t.IsSelected) + paging + tabs.Count) % tabs.Count;
			SetCurrentTab(index, paging);
		}
	}

	private void SetCurrentTab(int index, int? paging = null)
	{
		for (int i = 0; i < tabs.Count; ++i)
		{
			tabs[i].Select(i == index);
		}

		if(paging != null)
        {
			// Recovers the tab being left. Example: with 3 tabs, new index 2 and paging -1, the
			// result is (2 + 1 + 3) % 3 = 0.
			int pageIndex = (index - paging.Value + tabs.Count) % tabs.Count;
			// The incoming and outgoing pages get opposite slide offsets, scaled by the paging
			// sign, so both move the same way on screen.
			tabs[index].Page.slide = -slide * paging.Value;    // 今のを反転
			tabs[pageIndex].Page.slide = slide * paging.Value;

			// めくる前に選択を記録しておく
			RecordSelectItem(pageIndex);

			// 消えるページの演出再生
			tabs[pageIndex].Page.Play(false);

			SoundPlayer.Ring(SE.cursor);
		}
		else
        {
            // With no paging (the initial call), other pages are switched off directly instead of
            // playing a hide animation.
            for (int i = 0; i < tabs.Count; ++i)
            {
                if (i != index)
                {
					tabs[i].Page.gameObject.SetActive(false);
                }
            }
		}

		// 現在のページの表示
		tabs[index].Page.Play(true, paging != null);

		// 現在のページの行を記録から復元する
		RestoreSelectItem(index);
	}

	/// <summary>
	/// ページのめくる演出に入る前に、選択されている行を記録しておく
	/// </summary>
	/// <param name="pageIndex"></param>
	private void RecordSelectItem(int pageIndex)
	{
		var items = tabs[pageIndex].Page.GetComponentsInChildren<SelectableItem>();
		if (items == null) return;

		// If no row is selected, index 0 is stored, so the page reopens on its first row.
		int index = Array.FindIndex(items, item => item.IsSelected);
		if (index < 0) index = 0;

		selectedIndex[pageIndex] = index;
	}

	/// <summary>
	/// 記録された選択済み行を復元する
	/// </summary>
	/// <param name="pageIndex"></param>
	private void RestoreSelectItem(int pageIndex)
	{
		var items = tabs[pageIndex].Page.GetComponentsInChildren<SelectableItem>();
		if (items == null) return;

		// A tab with no record, such as one never left before, starts on its first row.
		if(!selectedIndex.TryGetValue(pageIndex, out var index)) index = 0;
		items[index].Select();
	}
}
