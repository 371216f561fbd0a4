/*
 * A generic vertical popup. Setup collects the SubMenuItem children, and Show opens the popup and
 * suspends the current EventSystem. Each UpdateMenuInput call then either moves the highlight or
 * reports the chosen index through OnSelected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
// "UnityEngine.EventSystems" is ambiguous
using MyEventSystems = UnityEngine.EventSystems;


[RequireComponent(typeof(HudPresenter))]
public class SubMenuWindow : MonoBehaviour
{
	[SerializeField] bool resetSelect;

	int index;
	public System.Action<int> OnSelected;

	SubMenuItem[] items;
	public IReadOnlyList<SubMenuItem> Items { get { return items; } }

	/// <summary>
	/// The open state is tied to a saved EventSystem, so if none was current when the popup was
	/// shown, IsOpened stays false.
	/// </summary>
	public bool IsOpened { get { return prevEventSystem != null; } }

	/// <summary>
	/// 汎用的な下メニュー。
	/// 呼び出し元で選択肢ごとに処理を切り分けて欲しい
	/// </summary>
	public void Setup () {
		items = GetComponentsInChildren<SubMenuItem>(true);
		// Setup must run before Show or any input handling; it highlights the remembered index.
		items[index].Highlighted = true;
	}

	public void Show(bool show) {
		if(show) {
			prevEventSystem = MyEventSystems.EventSystem.current;
			if(prevEventSystem != null) {
				prevEventSystem.enabled = false;
			}
			if(resetSelect) {
				Select(0);
			}
		}

		GetComponent<HudPresenter>().Play(show, show);

		if(!show) {
			if(prevEventSystem != null) {
				prevEventSystem.enabled = true;
				prevEventSystem = null;
			}
		}
	}

	#region Operation
	/// <returns>認識したらtrue</returns>
	public bool UpdateMenuInput() {
		if(items == null) {
			return false;
		}
		// 上下キー
		var ax = FluffyInput.GetAxisY(true);
		if(ax != 0) {
			// 選択音
			SoundPlayer.Ring(SE.cursor);
			// A positive axis moves to a lower index; with 4 items, index 0 and ax 1 go to (-1 +
			// 4) % 4 = 3.
			Select(index - ax);
			return true;
		}

		// 決定ボタン
		if(FluffyInput.IsDown(CButton.OK)) {
			// Without a handler, OK is reported as not recognised.
			if(OnSelected == null) {
				return false;
			}
			// 選択不能なら「ぶぶー」という音にする
			if(!items[index].Selectable) {
				SoundPlayer.Ring(SE.boo); 
				return true;
			}
			SoundPlayer.Ring(SE.ok); // 決定音
			OnSelected?.Invoke(index);
			return true;
		}

		return false;
	}

	private void Select(int index) {
		items[this.index].Highlighted = false;
		this.index = (index + items.Length) % items.Length;
		items[this.index].Highlighted = true;
	}
	#endregion

	MyEventSystems.EventSystem prevEventSystem;
}
