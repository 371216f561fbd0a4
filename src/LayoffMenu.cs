/*
 * Runs the overlay for removing party members. Start fills a grid with one summary item per member
 * and selects the current member's item. Each selection moves MenuPartyData's current member. OK
 * asks for confirmation, removes the member and its item, then reselects and recounts. Cancelling
 * the overlay is refused. Within this class, the overlay closes only after a removal leaves the
 * member count at or below FluffyApp.MaxTeam.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// パーティーメンバーを離脱させるオーバーレイの処理
/// </summary>
public class LayoffMenu : MonoBehaviour, SelectableItem.IListener, Overlay.IBlockCancelDelegate
{
	[SerializeField]
	private Text countText = default;
	[SerializeField]
	private Color normalColor = Color.white;
	[SerializeField]
	private Color alertColor = Color.white;
	[SerializeField]
	private ScrollContainer charaGrid = default;
	[SerializeField]
	private Material spriteMaterial = default;
	[SerializeField]
	private CharaShortInfo shortInfo = default;
	[SerializeField]
	private DialogFactory msg = default;

	private List<CharaSummaryItem> charaSummaryList;
	private MenuPartyData party;
	/// <summary>
	/// Looks up the grid item whose ID matches party.Current. It returns null if no item has that
	/// ID.
	/// </summary>
	private CharaSummaryItem ActiveSummaryItem
	{
		get
		{
			var currentId = party.Current.Data.id;
			return charaSummaryList.Find(s => s.ID == currentId);
		}
	}

	void Start()
	{
		party = new MenuPartyData();

		Material dress = spriteMaterial.Apply(PartyColor.player);
		charaSummaryList = new List<CharaSummaryItem>(charaGrid.GetComponentsInChildren<CharaSummaryItem>(true));
		// The grid must contain at least one CharaSummaryItem child, active or not, because the
		// first one is the template when the list is resized to the member count.
		Util.ResizeItems(ref charaSummaryList, party.Members.Count, charaSummaryList[0], charaGrid.transform);
		int i = 0;
		// Items are filled in the same order as party.Members, so item i shows member i.
		foreach (var member in party.Members)
		{
			charaSummaryList[i].Setup(member, dress);
			charaSummaryList[i].GetComponent<SelectableItem>().RegisterListener(this);
			++i;
		}

		// Called only after every item is set up and has its listener registered.
		charaGrid.DidAddChildren();

		ActiveSummaryItem.GetComponent<SelectableItem>().Select();

		// 初回表示時に人数が上限より多いのをチェック
		UpdateCount();
	}

	/// <summary>
	/// 現在の人数を表示する。
	/// </summary>
	/// <returns>パーティー人数が有効ならtrue</returns>
	private bool UpdateCount()
	{
		// テキスト表示
		countText.text = string.Format("{0} / {1}", party.Members.Count, FluffyApp.MaxTeam);
		// パーティー人数チェック
		bool isValid = party.Members.Count <= FluffyApp.MaxTeam;
		// Example: if the limit were 5, six members would show "6 / 5" in alertColor and return
		// false; after one removal, "5 / 5" shows in normalColor and returns true.
		countText.CrossFadeColor(isValid ? normalColor : alertColor, 0f, true, true);

		return isValid;
	}

	/// <summary>
	/// SelectLayoff keeps msg locked while it runs, and this check stops OK from starting a second
	/// removal while a dialog is open.
	/// </summary>
	private void FixedUpdate()
	{
		// 表示中のメッセージウィンドウの処理中は操作を受け付けない
		if (msg.IsShown)
		{
			return;
		}

		if (FluffyInput.IsDown(CButton.OK))
		{
			SoundPlayer.Ring(SE.ok);
			StartCoroutine(SelectLayoff());
		}
	}

	/// <summary>
	/// メンバー離脱の処理
	/// </summary>
	/// <returns></returns>
	private IEnumerator SelectLayoff()
	{
		// Every path reaches Unlock at the end, whether the player confirms or cancels.
		msg.Lock();

		MemberData leaveChara = party.Current;

		var chaoice = msg.ShowChoice(null, $"{leaveChara.Data.name} と別れますか？", "別れる", ChoiceDialog.Item.Cancel);
		// 二択
		yield return new WaitUntil(() => chaoice.IsCompleted);

		// Index 0 is the first choice, the leave button. Any other result, including cancel, skips
		// the removal.
		bool ok = chaoice.Result == 0;
		if (ok)
        {
			// The short info panel shows the member who is about to be removed, so it is hidden
			// before LeaveCurrent changes party.Current.
			shortInfo.gameObject.SetActive(false);

			// メニューから消す
			party.LeaveCurrent();
			// 行を空ける
			{
				// 後始末
				CharaSummaryItem item = charaSummaryList.Find(s => s.ID == leaveChara.Data.id);
				// The item is found by the leaving member's saved ID, not through
				// ActiveSummaryItem, because party.Current has already moved on.
				if (item != null)
				{
					charaSummaryList.Remove(item);
					GameObject.Destroy(item.gameObject);
				}
			}

			// Selects the item of whichever member MenuPartyData made current after the removal.
			// That selection goes back through OnSelect and shows the short info again.
			ActiveSummaryItem.GetComponent<SelectableItem>().Select();

			// 音鳴らす
			SoundPlayer.Ring(SE.leave);

			// 人数チェック
			bool isValid = UpdateCount();

			yield return new WaitForFixedUpdate();
			yield return msg.PopMessage(null, null, $"{leaveChara.Data.name} と別れました");

			// 人数に問題がなければメニューを閉じる
			if (isValid)
            {
				// When the party is still over the limit, the overlay stays open so another member
				// can be removed.
				Overlay.CloseInvolvedOverlay(this.gameObject);
            }
        }

		msg.Unlock();
	}

	/// <summary>
	/// Maps the selected grid item to its member by GameObject and makes that member current in
	/// MenuPartyData. This keeps party.Current in step with the cursor that SelectLayoff acts on.
	/// </summary>
	public void OnSelect(SelectableItem item, bool isSelect)
	{
		if (isSelect)
		{
			var summaryItem = charaSummaryList.Find(c => c.gameObject == item.gameObject);

			party.SelectByID(summaryItem.ID);

			// ショートダイアログ表示
			shortInfo.Setup(party.Current);
			shortInfo.gameObject.SetActive(true);
		}
		else
		{
			// ショートダイアログ非表示
			shortInfo.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Always false, so the overlay cannot be cancelled while this menu is open.
	/// </summary>
	public bool IsOverlayCancellable => false;
}
