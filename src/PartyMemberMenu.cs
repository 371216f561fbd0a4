/*
 * Shows the party roster as a grid of member cards, with a compact or detailed info panel for the
 * focused member, and routes input to a per-member action popup and to the equip submenu.
 * SharedData.Current is the shared focus: OnSelect sets it from the selected card, and
 * ActiveSummaryItem finds that member's card by ID, so display, scrolling and every action follow
 * it. UpdateInput gives input first to the equip submenu while equipMenu is set, then to the popup
 * while it is open, and only then to OK, the shoulder-button actions and paging. Team or equipment
 * changes are pushed to sibling submenus through ParentMenu.UpdateData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PartyMemberMenu : PartySubMenuBase, SelectableItem.IListener, 
										MenuGuide.IGuideDataSource
{
	[SerializeField] Material spriteMaterial;
	[SerializeField] CharaShortInfo shortInfo;
	[SerializeField] CharaInfoPanel detailInfo;
	/// <summary>
	/// True while the detail panel and the 4-column grid are shown; false means the short info box
	/// and 8 columns.
	/// </summary>
	bool isDetail; // クエリ関数あるのマジ微妙

	[Header("Grid")]
	[SerializeField] ScrollContainer charaGrid;

	/// <summary>
	/// One card per member, always looked up by member ID rather than by index, since sorting
	/// reorders siblings and leaving removes entries.
	/// </summary>
	List<CharaSummaryItem> charaSummaryList;
	/// <summary>
	/// Set by SwitchSort so that the next UpdateInput scrolls the grid to the focused card once
	/// more.
	/// </summary>
	bool needsUpdateScroll;

	// View relative
	CharaSummaryItem ActiveSummaryItem {
		get {
			// Returns null when no card carries the current member's ID.
			int targetID = SharedData.Current.Data.id;
			return charaSummaryList.Find(s => s.ID == targetID);
		}
	}

	[Header("Sub Menu")]
	[SerializeField] SubMenuWindow subMenu;
	/// <summary>
	/// These values double as indices into subMenu.Items and come back as ints through OnSelected,
	/// so the popup's child items must follow this order.
	/// </summary>
	public enum SubMenuType {
		toggleBattle,
		equipItem,
		releaseItem,
		leaveParty,
	}
	/// <summary>
	/// Non-null only while the equip submenu is open; UpdateInput, ActiveGuide and ShortHelp switch
	/// on it.
	/// </summary>
	PartySubMenuBase equipMenu;
	MenuGuide.IGuideDataSource equipGuide;

	bool IsSubOpen {
		get { return subMenu.IsOpened; }
		set { 
			// On open, entries are enabled per member: a required member can neither sit out nor
			// leave, and release needs items enabled and something equipped.
			if(value) {
				SoundPlayer.Ring(SE.ok);
				var data = SharedData.Current.Data;
				var required = data.IsRequired();
				subMenu.Items[(int)SubMenuType.toggleBattle].Selectable = !required;
				subMenu.Items[(int)SubMenuType.equipItem].Selectable = isItemEnabled;
				subMenu.Items[(int)SubMenuType.releaseItem].Selectable = isItemEnabled && data.item != ItemID.none;
				subMenu.Items[(int)SubMenuType.leaveParty].Selectable = !required;
			}
			subMenu.Show(value);
			ParentMenu.UpdateGuide();
		}
	}

	bool isItemEnabled;

	/// <summary>
	/// menuActions maps each shoulder button to a guide label and a handler; Guide reads the label
	/// and UpdateInput runs the handler.
	/// </summary>
	void Start() {
		shortInfo.gameObject.SetActive(false);

		subMenu.Show(false);

		menuActions.Add(CButton.ShiftL, ("ひょうじへんこう", SwitchInfo));
		menuActions.Add(CButton.ShiftR, ("ソート", SwitchSort));

		// メニュー設定
		subMenu.Setup();
		// Closes the popup first, then dispatches on the chosen index cast back to SubMenuType.
		subMenu.OnSelected = type => {
			IsSubOpen = false;
			switch((SubMenuType)type)
			{
			case SubMenuType.toggleBattle:
				ToggleBattle();
				break;
			case SubMenuType.equipItem:
				ShowEquipMenu();
				break;
			case SubMenuType.releaseItem:
				ReleaseEquipItem();
				break;
			case SubMenuType.leaveParty:
				LeaveMember();
				break;
			}
		};
	}

	protected override void SetupMenu(bool isFirst)
	{
		// だいぶ気持ち悪い処理。しかたないかな
		if(isFirst) {
			// The first show builds the cards; later shows only refresh members flagged dirty and
			// clear their flag.
			var sprite = spriteMaterial.Apply(PartyColor.player);
			charaSummaryList = new List<CharaSummaryItem>(charaGrid.GetComponentsInChildren<CharaSummaryItem>(true));
			// The grid must already hold at least one card, because the first one is passed as the
			// template when the list is sized to the member count.
			Util.ResizeItems(ref charaSummaryList, SharedData.Members.Count, charaSummaryList[0], charaGrid.transform);
			var i = 0;
			foreach(var m in SharedData.Members) {
				charaSummaryList[i].Setup(m, sprite);
				charaSummaryList[i].GetComponent<SelectableItem>().RegisterListener(this);
				++i;
			}
			// Forced so that layout, page and position are set even when isDetail already matches
			// the saved setting.
			UpdateDisplay(FluffySession.PlayerSettings.displayDetail, true);
			
			isItemEnabled = FluffySession.IsItemsEnable;
			shortInfo.GetComponent<AutoCursor>().DidAddChildren();
			subMenu.GetComponent<AutoCursor>().DidAddChildren();
		} else {
			foreach(var m in SharedData.Members)
			{
				if(m.IsDirty) {
					var target = charaSummaryList.Find(c => c.ID == m.Data.id);
					if(target == null) {
						// A dirty member without a card is skipped, and its flag stays set.
						Debug.LogError("missing mapping");
						continue;
					}
					target.UpdateData(m);
					m.IsDirty = false;
				}
			}
		}
	}

	protected override void SelectFirst() {
		SelectActiveItem();
	}

	void SelectActiveItem()
	{
		var item = ActiveSummaryItem;
		if(item != null &&
		  item.TryGetComponent<SelectableItem>(out var selectable))
		{
			// Nothing is selected when no card matches the current member.
			selectable.DelaySelect();
		}
	}

	void UpdateDisplay(bool detail, bool force = false) {
		// Layout changes only when the mode flips or force is set; the panel contents below are
		// refreshed on every call.
		if(isDetail != detail || force) {
			isDetail = detail;
			detailInfo.gameObject.SetActive(isDetail);

			if(charaGrid.TryGetComponent<GridLayoutGroup>(out var gridLayout)) {
				gridLayout.constraintCount = isDetail ? 4 : 8;
			}
			
			if(isDetail) {
				// Entering detail mode always starts at page 0.
				detailInfo.DisplayPage = 0;
			}
		}
		shortInfo.gameObject.SetActive(!isDetail);

		if(isDetail) {
			detailInfo.Setup(SharedData.Current, PartyColor.player);
		} else {
			shortInfo.Setup(SharedData.Current);
		}
		UpdateInfoPosition(force);
	}

	void UpdateInfoPosition(bool force = false) {
		var activeSummary = ActiveSummaryItem;
		var tr = activeSummary.transform as RectTransform;
		// Forced calls rebuild the grid layout first, so Scroll sees the card's updated position
		// after a column change or a reorder.
		if(force) {
			LayoutRebuilder.ForceRebuildLayoutImmediate(tr.parent as RectTransform);
		}
		charaGrid.Scroll(tr);
		shortInfo.GetComponent<AutoCursor>().UpdatePosition();
		subMenu.GetComponent<AutoCursor>().UpdatePosition();
	}

	// Actions
	void ToggleBattle() {
		SoundPlayer.Ring(SE.ok);
		var m = SharedData.Current;
		if(m.Data.IsRequired()) {
			ParentMenu.ShowError(m.Data.name + " は外せません");
			return;
		}
		// isOut is true when the member is being moved into the first team; if
		// UpdateFormationIndex fails, the team is already full.
		var isOut = !m.InFirstTeam;
		if(isOut) {
			if(!m.UpdateFormationIndex()) {
				ParentMenu.ShowMessage($"戦うメンバーがいっぱいです (最大{FluffyApp.MaxTeam})");
				return;
			}
		} else {
			SharedData.TeamOut(m.Data.id);
		}

		// Who fights affects the member, team and commands views, so each one is refreshed.
		ParentMenu.UpdateData(PartyMenu.SubMenuType.member);
		ParentMenu.UpdateData(PartyMenu.SubMenuType.team);
		ParentMenu.UpdateData(PartyMenu.SubMenuType.commands);

		// 赤色反映するため
		var activeSummary = ActiveSummaryItem;
		if(activeSummary != null) {
			// Sets the card's first-team flag to the new state, so its colour updates without a
			// full refresh.
			activeSummary.IsFirst = isOut;
		}
	}

	void ShowEquipMenu() {
		(equipMenu, equipGuide) = ParentMenu.GetMenu(PartyMenu.SubMenuType.equip);
		// Both Show calls pass selection true, so the equip menu takes the cursor; HideEquipMenu
		// is handed over as the callback that brings this menu back.
		this.Show(false, true);
		equipMenu.Show(true, true);
		(equipMenu as PartyEquipMenu).SetEquipMode(true, "どのアイテムをそうびする？", HideEquipMenu);
	}

	void HideEquipMenu()
	{
		equipMenu.Show(false, true);
		this.Show(true, true);
		// Clearing these ends equip mode for UpdateInput and the guide.
		equipMenu = null;
		equipGuide = null;
		ParentMenu.UpdateGuide();
	}

	void ReleaseEquipItem()
	{
		// Equip(none) returns the item that was equipped, which goes back to the party unless it
		// was none; the unforced UpdateDisplay below only refreshes the info panel text.
		var unused = SharedData.Current.Equip(ItemID.none);
		if(unused != ItemID.none) {
			// free up
			FluffySession.PartyPushItem(unused);
		}
		ParentMenu.UpdateData(PartyMenu.SubMenuType.team);
		ParentMenu.UpdateData(PartyMenu.SubMenuType.equip);
		// dirty! 説明書き換え
		UpdateDisplay(isDetail);
		ParentMenu.ShowMessage("そうびを外しました");
	}

	void LeaveMember()
	{
		var leaveChara = SharedData.Current;
		if(leaveChara.Data.IsRequired()) {
			ParentMenu.ShowError(leaveChara.Data.name + " と別れることはできません");
			return;
		}
		string name = leaveChara.Data.name;

        ParentMenu.ShowChoice(
			$"別れるとパーティーから外れ\n二度と会えなくなります\n\n{name} と別れますか？",
			"別れる",
			"キャンセル",
			false,
			ans => {
				// Cancel leaves the party untouched.
				if(!ans) { return;}

				SharedData.LeaveCurrent();
				// Looked up after LeaveCurrent, so this finds and selects the card of whichever
				// member SharedData now holds as current.
				var activeSummary = ActiveSummaryItem;
				if(activeSummary != null && activeSummary.TryGetComponent<SelectableItem>(out var selectable)) {
					selectable.Select();
				}
				
				// Note: removeは、前詰めになってO(n)なので、
				// いっぱいメンバーいるとO(n^2)
				var targetChara = charaSummaryList.Find(s => s.ID == leaveChara.Data.id);
				if (targetChara != null)
				{
					charaSummaryList.Remove(targetChara);
					// Deactivated before Destroy because Destroy only takes effect at frame end;
					// an inactive card is already left out of the forced layout rebuild below.
					targetChara.gameObject.SetActive(false);
					Destroy(targetChara.gameObject);
					UpdateInfoPosition(true);
				}

				SoundPlayer.Ring(SE.leave);
				ParentMenu.ShowMessage($"{name} と別れました");
			}
		);
	}

	// Action (message, func)
    readonly Dictionary<CButton, (string, Action)> menuActions = new Dictionary<CButton, (string, Action)>();

	void SwitchSort()
	{
		// Advances and saves the sort key and sorts the shared list, then moves each card to last
		// sibling in sorted order so the grid's child order matches; members without a card are
		// skipped.
		var key = FluffySession.PlayerSettings.memSort.Next();
		FluffySession.PlayerSettings.memSort = key;
		SoundPlayer.Ring(SE.cursor);
		SharedData.Sort(key);
		foreach(var m in SharedData.Members) {
			var target = charaSummaryList.Find(s => s.ID == m.Data.id);
			if(target != null) {
				target.transform.SetAsLastSibling();
			}
		}
		UpdateInfoPosition(true);
		ParentMenu.ShowMessage(key.DisplayName() + "にきりかえました");
		needsUpdateScroll = true;
	}

	void SwitchInfo()
	{
		SoundPlayer.Ring(SE.cursor);

		// The toggled mode is saved in player settings, and the first show of this menu reads it
		// back.
		var detail = !FluffySession.PlayerSettings.displayDetail;
		FluffySession.PlayerSettings.displayDetail = detail;

		UpdateDisplay(detail, true);
	}



	public override bool UpdateInput()
	{
		// Runs on the first UpdateInput after a sort, before any other input is handled.
		if(needsUpdateScroll) {
			needsUpdateScroll = false;
			var activeSummary = ActiveSummaryItem;
			if(activeSummary != null) {
				charaGrid.Scroll(activeSummary.GetComponent<RectTransform>());
			}
		}

		// 装備中
		if(equipMenu != null) {
			// Cancel or Menu closes the equip submenu here; any other input is passed to it.
			if(FluffyInput.IsDown(CButton.Cancel) || FluffyInput.IsDown(CButton.Menu)) {
				SoundPlayer.Ring(SE.cancel);
				HideEquipMenu();
				return true;
			}
			return equipMenu.UpdateInput();
		}

		// While the popup is open it consumes every input, even keys it does not recognise.
		if(IsSubOpen) {
			if(FluffyInput.IsDown(CButton.Cancel) || FluffyInput.IsDown(CButton.Menu)) {
				SoundPlayer.Ring(SE.cancel);
				IsSubOpen = false;
				return true;
			}
			subMenu.UpdateMenuInput();
			return true;
		}

		// 入力リクエスト
		if(FluffyInput.IsDown(CButton.OK)) {
			// OK opens the popup for the focused member; after that the action buttons are tried
			// in dictionary order, and the first pressed one wins.
			IsSubOpen = true;
			return true;
		}
		foreach(var (button, (_, action)) in menuActions) {
			if(FluffyInput.IsDown(button)) {
				action();
				return true;
			}
		}
		if(isDetail) {
			if(FluffyInput.IsDown(CButton.PageL) || FluffyInput.IsDown(CButton.PageR)) {
				SoundPlayerExt.Ring(SE.cursor);
				// Either page button adds one to DisplayPage.
				detailInfo.DisplayPage += 1;
				return true;
			}
		}

		return false;
	}

	// Item ViewのフォーカスがあたったらリフレッシュしたいViewを適用する
	// 現時点ではonEnable/onDisable相当になっているがunity的にどうかは線引き次第
	// onSelect/onDeselectはメモリ的にもcode的にも余分になるので
	public void OnSelect(SelectableItem item, bool isSelect)
	{
		// On select the card's member becomes SharedData.Current and the panel is refreshed; the
		// card's IsNew flag is only cleared when focus leaves it.
		var target = charaSummaryList.Find(s => s.gameObject == item.gameObject);

		if(isSelect) {
			charaGrid.Scroll(item.GetComponent<RectTransform>());
			SharedData.SelectByID(target.ID);
			UpdateDisplay(isDetail);
			// SelectされてるInfoだけisNewフラグは除外される
			if(target.IsNew) {
				SharedData.Current.CheckMember();
			}
		} else {
			shortInfo.gameObject.SetActive(false);
			if(target.IsNew) {
				target.IsNew = false;
			}
		}
	}

	public string ShortHelp { 
		get {
			// While equipping, help comes from the equip menu's guide; otherwise a fixed hint is
			// shown.
			if(ActiveGuide is MenuGuide.IGuideDataSource guide) {
				return guide.ShortHelp;
			}
			return "カーソルを合わせるとかくにんできます";
		}
	
	}

	public string Guide(CButton button)
	{
		// No button guide while the popup is open; otherwise the equip guide comes first, then the
		// labels registered in menuActions.
		if(IsSubOpen) {
			return null;
		}
		if(ActiveGuide is MenuGuide.IGuideDataSource guide) {
			return guide.Guide(button);
		}
		if(menuActions.TryGetValue(button, out var action)) {
			return action.Item1;
		}
		return null;
	}

	MenuGuide.IGuideDataSource ActiveGuide {
		get {
			if(equipMenu != null) {
				return equipGuide;
			}
			return null;
		}
	}
}
