/*
 * Lets the player browse owned items and put one on a party member in two steps. OK on an item
 * opens a member picker under previewContainer, and a confirmed pick calls EquipItem again to
 * change SharedData.Current's equipment. SetEquipMode is the one switch between list mode and
 * picker mode, and it creates and destroys the picker. Equipment changes finish in ChangeEquipItem
 * or ReleaseItems, which return displaced items to the party stock and refresh the team and equip
 * views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// パーティ > そうび
/// </summary>
public class PartyEquipMenu : PartySubMenuBase, SelectableItem.IListener, MenuGuide.IGuideDataSource
{
  private readonly Dictionary<CButton, (string, Action)> menuActions = new();

  [Header("equip")]
  [SerializeField] private ItemSelectPanel itemPanel;

  [Header("info")]
  [SerializeField] private ItemSpecInfo itemSpec;

  [Header("equiped")]
  [SerializeField] private GameObject equipsRacesContainer;
  [SerializeField] private RacesContainer equipsRaces;
  [Header("preview")]
  [SerializeField] private GameObject previewContainer;
  [SerializeField] private CharaThumbnail beforeRace;
  [SerializeField] private GameObject notEquipmentMark;

  /// <summary>
  /// Shortcuts run in list mode, and in picker mode only when a caller supplied equipAction through
  /// SetEquipMode.
  /// </summary>
  private bool CanItemPanelUpdate => !IsSubOpen && (!previewContainer.activeSelf || equipAction != null);
  private bool IsSubOpen => false;
  private MemberChoiceDialog choiceDialog;

  private void Start()
  {
    menuActions.Add(CButton.ShiftR, ("ソート", SwitchSort));
  }

  //---

  protected override void SetupMenu(bool isFirst)
  {
    if (isFirst)
    {
      itemSpec.Set(null);
      itemPanel.RegisterListener(this);
      SetEquipMode(false, null);
    }
    itemPanel.SetupOwnedItems();
    // Runs on every setup, so reopening the menu starts in list mode with a fresh owned-item list
    // and discards any picker left open.
    SetEquipMode(false, null);
  }

  protected override void SelectFirst()
  {
    itemPanel.Select(0);
  }

  public override bool UpdateInput()
  {
    // メンバー選択モード
    if (previewContainer.activeSelf)
    {
      // A null result means no decision yet and lets input fall through to the shortcuts below. A
      // non-negative id confirms the pick, and a negative one cancels back to the list.
      if (choiceDialog.UpdateInput() is { } selectedId)
      {
        if (selectedId >= 0)
        {
          EquipItem();
        }
        else
        {
          SetEquipMode(false, null);
        }
        return true;
      }
    }
    else if (FluffyInput.IsDown(CButton.OK))
    {
      // Outside picker mode, EquipItem only opens the picker.
      EquipItem();
      return true;
    }

    // アイテム操作
    if (CanItemPanelUpdate)
    {
      foreach (var (button, (_, f)) in menuActions)
      {
        if (FluffyInput.IsDown(button))
        {
          f();
          return true;
        }
      }
    }
    if (equipsRacesContainer.activeSelf && FluffyInput.IsDown(CButton.ShiftL))
    {
      ReleaseItems();
      return true;
    }

    return false;
  }

  void UpdateItemInfo()
  {
    if (itemPanel.SelectedData is not { } item) return;
    itemSpec.Set(item.id);
    UpdateEquipsInfo();
  }

  void UpdateEquipsInfo()
  {
    if (itemPanel.SelectedData is not { } item) return;
    equipsRaces.Setup(item.equips, _ => true);
  }

  void UpdateCharaParameters()
  {
    var item = itemPanel.SelectedItem;
    var memData = SharedData.Current;
    // A missing item or a null race list counts as equippable; otherwise the member's _race must
    // be listed. For example, races {A, B} and a member of race C give false, which shows the
    // cannot-equip mark.
    var isEquippable = item is { } i ? i.EquipableRaces()?.Contains(memData.Data._race) ?? true : true;

    notEquipmentMark.SetActive(!isEquippable);
    beforeRace.gameObject.SetActive(false);

    choiceDialog?.UpdateInfo();
  }

  void EquipItem()
  {
    if (itemPanel.SelectedItem is not { } item) return;
    if (!previewContainer.activeSelf)
    {
      SoundPlayer.Ring(SE.ok);
      SetEquipMode(true, null);
      return;
    }

    var itemName = SingletonBehaviour<InfoTable<ItemID>>.Instance.GetInfo(item).name;
    // The mark reflects the member last checked by UpdateCharaParameters or by the picker's
    // preview callback.
    if (notEquipmentMark.activeSelf)
    {
      ParentMenu.ShowError($"{itemName} をそうびできません");
      return;
    }

    var curMemData = SharedData.Current;
    // If the member already wears the item, this block is skipped and ChangeEquipItem below
    // returns with no change and no message.
    if (curMemData.Data.item != item)
    {
      // 何も装備していなくて余ってるか
      if (!FluffySession.PartyPopItem(item).HasValue)
      {
        SoundPlayer.Ring(SE.ok);
        ParentMenu.ShowChoice(
          "あまってません\nてきとうに他の子からはがして\nそうびしますか？",
          "はがしてそうび",
          "はがさない",
          true,
          ans =>
          {
            if (ans)
            {
              // The first wearer in NextIterator order is emptied directly, and that copy is not
              // pushed to the stock. ChangeEquipItem hands the item to curMemData and pushes only
              // curMemData's previous item.
              var other = SharedData.NextIterator.First(m => m.Data.item == item);
              if (other == null)
              {
                ParentMenu.ShowError("はがせませんでした");
                return;
              }
              other.Equip(ItemID.none);
              ChangeEquipItem(
                curMemData,
                item,
                $"{other.Data.name} から受け取って {itemName} をそうびしました"
              );
            }
          }
        );
        return;
      }
    }

    SoundPlayer.Ring(SE.ok);
    ChangeEquipItem(
      curMemData,
      item,
      $"{itemName} をそうびしました"
    );
  }

  Action equipAction;
  public void SetEquipMode(bool on, string title = null, Action equipAction = null)
  {
    itemSpec.gameObject.SetActive(!on);
    equipsRacesContainer.SetActive(!on);
    previewContainer.SetActive(on);
    // Stored before UpdateGuide, so ShortHelp and Guide already see the new mode.
    this.equipAction = equipAction;
    ParentMenu.UpdateGuide();
    if (on)
    {
      choiceDialog = AddressablePrefabLoader.Load<MemberChoiceDialog>(parent: previewContainer.transform);
      // As first sibling it is drawn behind every other child of previewContainer.
      choiceDialog.transform.SetAsFirstSibling();
      // For a member, the callback refreshes both marks and returns preview data. It returns null
      // when there is no item, the member already wears it, or the member's race is excluded. If
      // Race with the new item differs from _race, the mid mini pose of _race is shown.
      choiceDialog.Setup(title ?? "だれがそうびする？", SharedData, m =>
      {
        var item = itemPanel.SelectedItem;
        var ok = item?.EquipableRaces()?.Contains(m.Data._race) ?? true;

        notEquipmentMark.SetActive(!ok);
        beforeRace.gameObject.SetActive(false);

        if (item is not { } i ||
          (m.Data.item == i || !ok)) return null;

        var newData = m.Data;
        newData.item = (ItemID)item;
        if (newData.Race != newData._race)
        {
          beforeRace.sprite = CharaLoader.Sp.GetSprites(newData._race).miniPoses[MiniPose.mid];
          beforeRace.gameObject.SetActive(true);
        }
        return new(newData);
      });

      // 種族制限
      choiceDialog.RegisterParts(notEquipmentMark);
      choiceDialog.RegisterParts(beforeRace.gameObject);
    }
    else if (choiceDialog != null)
    {
      // Destroy only takes effect at the end of the frame, so deactivating first hides the picker
      // at once.
      choiceDialog.gameObject.SetActive(false);
      Destroy(choiceDialog.gameObject);
      choiceDialog = null;
    }
  }

  void ChangeEquipItem(MemberData target, ItemID item, string message, string error = null)
  {
    if (target.Data.item == item)
    {
      if (error != null) ParentMenu.ShowMessage(error);
      return;
    }

    // Equip returns the previously worn item, and a real item goes back to the party stock.
    var old = target.Equip(item);
    if (old != ItemID.none)
    {
      FluffySession.PartyPushItem(old);
    }
    UpdateCharaParameters();
    itemPanel.SetupOwnedItems();
    ParentMenu.UpdateData(PartyMenu.SubMenuType.team);
    ParentMenu.UpdateData(PartyMenu.SubMenuType.equip);
    ParentMenu.ShowMessage(message);
    // Invoked before SetEquipMode clears equipAction.
    equipAction?.Invoke();
    SetEquipMode(false, null);
  }

  void ReleaseItems()
  {
    if (!equipsRacesContainer.activeSelf) return;
    // Nothing is released when no item is selected, its equips count is zero, or no member wears
    // it. With a null equips list, the member search alone decides.
    if (itemPanel.SelectedData is not { } item ||
      item.equips?.Count <= 0 ||
      (SharedData.Members.FindAll(m => m.Data.item == item.id)
        is not { } members || members.Count <= 0))
    {
      ParentMenu.ShowMessage($"だれもそうびしていません");
      return;
    }

    SoundPlayer.Ring(SE.ok);
    // Each wearer is emptied, and there is one stock push per wearer.
    members.ForEach(m => FluffySession.PartyPushItem(m.Equip(ItemID.none)));
    UpdateCharaParameters();
    itemPanel.SetupOwnedItems();
    UpdateEquipsInfo();
    ParentMenu.UpdateData(PartyMenu.SubMenuType.team);
    ParentMenu.UpdateData(PartyMenu.SubMenuType.equip);
    ParentMenu.ShowMessage($"そうびを外しました");
  }

  void SwitchSort()
  {
    SoundPlayer.Ring(SE.ok);
    itemPanel.ChangeSort();
    ParentMenu.ShowMessage("整列しました");
  }

  //---

  // 選択中アイテムを変更
  public void OnSelect(SelectableItem item, bool isSelect)
  {
    // Only entries carrying ItemMenuItem drive the info panels.
    if (!item.TryGetComponent<ItemMenuItem>(out var speItem)) return;

    if (isSelect)
    {
      UpdateItemInfo();
      UpdateCharaParameters();
      ParentMenu.UpdateGuide();
      if (speItem.IsNew)
      {
        FluffySession.PartyCheckItem(speItem.Data.id);
      }
    }
    else if (speItem.IsNew)
    {
      // The new flag is cleared on leaving the entry, so the marker stays visible while the cursor
      // is on it. The session was already told on selection.
      speItem.IsNew = false;
    }
  }

  //---

  public string ShortHelp => equipAction != null ?
    "そうびするアイテムを選んでください" :
    "入手したアイテムいちらんです";

  public string Guide(CButton button)
  {
    // Shows no labels while shortcuts are disabled, matching the gate in UpdateInput.
    if (!CanItemPanelUpdate) return null;
    return menuActions.TryGetValue(button, out var a) ? a.Item1 : null;
  }
}
