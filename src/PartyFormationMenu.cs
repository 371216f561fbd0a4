/*
 * Lets the player choose the active formation from the owned list and edit who stands where.
 * Selecting a list entry loads that formation's positions into infoPanel. OK or Right approves it
 * and enters editing, which IsEditing represents by disabling the list entries. In editing, the
 * first OK anchors a position and the second swaps the two. Pressing it again on the same position
 * removes the member there, or opens a member picker for an empty slot, and Cancel undoes one
 * step. The sub menu and ShiftR run sort, fill and leader-only commands that rewrite members'
 * formation indexes and redraw the positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// パーティ > バトルチーム
/// </summary>
public class PartyFormationMenu : PartySubMenuBase, SelectableItem.IListener, MenuGuide.IGuideDataSource
{
  /// <summary>
  /// The sub menu index is cast straight to this enum, so the values follow the entry order: 0
  /// sorts, 1 fills and 2 leaves only the leader.
  /// </summary>
  public enum SubMenuType
  {
    sort,
    fill,
    lonely,
  }

  private readonly Dictionary<CButton, (string, Action)> menuActions = new();

  [SerializeField] private ScrollContainer list;

  [SerializeField] private FormationInfoPanel infoPanel;
  [SerializeField] private AutoCursor selectCursor;
  [SerializeField] private RectTransform anchorCursor;
  [SerializeField] private Text bonusText;

  [SerializeField] private SubMenuWindow subMenu;

  //--- 詳細用

  List<FormationItem> formations;
  FormationItem activeFormation;
  List<SelectableItem> posItems;
  SelectableItem anchored;
  MemberChoiceDialog choiceDialog;
  /// <summary>
  /// This is the empty slot being filled. It is set together with choiceDialog, and both are
  /// non-null only while the picker is open.
  /// </summary>
  FormationPosIcon choiceTarget;

  //---

  private bool IsEditing
  {
    // Editing is not stored on its own: it is true exactly when list entries are disabled, judged
    // by the first entry.
    get => !formations[0].Interactable;
    set
    {
      formations.ForEach(x => x.Interactable = !value);
      ParentMenu.UpdateGuide();
    }
  }

  //---

  protected override void SetupMenu(bool isFirst)
  {
    if (isFirst)
    {
      var items = FluffySession.PartyOwnedFormations;

      // リスト表示設定
      var formLis = new List<FormationItem>(list.GetComponentsInChildren<FormationItem>(true));
      // formLis[0] is read as the template, so the list must already hold at least one
      // FormationItem child.
      Util.ResizeItems(ref formLis, items.Count, formLis[0], list.transform);
      for (var i = 0; i < items.Count; i++)
      {
        formLis[i].Setup(items[i].id, i == 0);
        formLis[i].IsNew = items[i].IsNew;
        formLis[i].GetComponent<SelectableItem>().RegisterListener(this);
      }
      formations = formLis;

      // 詳細設定
      selectCursor.gameObject.SetActive(false);
      anchorCursor.gameObject.SetActive(false);
      bonusText.text = "";
      bonusText.gameObject.SetActive(false);
      // Describes the position under the edit cursor. A deselect, or anything that is not a
      // position icon, hides the text.
      selectCursor.OnSelectChanged = (item, isSelect) =>
      {
        if (!isSelect || !item.TryGetComponent<FormationPosIcon>(out var p))
        {
          bonusText.gameObject.SetActive(false);
          return;
        }
        bonusText.gameObject.SetActive(true);
        var texts = new List<string>();
        // eyeEffect has one wording per sign, both drawn with up arrows, while defense and hate
        // use up or down arrows. The arrow count is the absolute value, so eyeEffect -2, defEffect
        // 1 and hateEffect 0 give ひかえめ↑↑ ぼうぎょ↑.
        if (p.Pos.eyeEffect > 0)
        {
          texts.Add($"せめっ気{new string('↑', p.Pos.eyeEffect)}");
        }
        else if (p.Pos.eyeEffect < 0)
        {
          texts.Add($"ひかえめ{new string('↑', -p.Pos.eyeEffect)}");
        }
        if (p.Pos.defEffect != 0)
        {
          texts.Add($"ぼうぎょ{new string(p.Pos.defEffect > 0 ? '↑' : '↓', Mathf.Abs(p.Pos.defEffect))}");
        }
        if (p.Pos.hateEffect != 0)
        {
          texts.Add($"ヘイト{new string(p.Pos.hateEffect > 0 ? '↑' : '↓', Mathf.Abs(p.Pos.hateEffect))}");
        }
        if (texts.Count == 0)
        {
          texts.Add("なし");
        }
        bonusText.text = string.Join(' ', texts);
      };
      list.GetComponent<SelectableAutoNavigator>().UpdateNavi();

      //---

      // サブメニュー
      menuActions.Add(CButton.Menu, ("サブメニュー", OpenSubMenu));
      menuActions.Add(CButton.ShiftR, ("整列する", SortTeam));
      subMenu.Show(false);
      subMenu.Setup();
      subMenu.OnSelected = index =>
      {
        switch ((SubMenuType)index)
        {
          case SubMenuType.sort: SortTeam(); break;
          case SubMenuType.fill: FillTeam(); break;
          case SubMenuType.lonely: LonelyTeam(); break;
        }
      };
    }
  }

  protected override void SelectFirst()
  {
    IsEditing = false;
    // The approved formation is the starting point, scrolled into view without animation.
    var f = formations.Find(x => x.IsApproved);
    list.Scroll(f.GetComponent<RectTransform>(), false);
    f.DelaySelect();
  }

  public override bool UpdateInput()
  {
    // メンバー選択モード
    if (choiceDialog != null && choiceTarget != null)
    {
      // All input is consumed while the picker is open; a null result means the player is still
      // choosing.
      if (choiceDialog.UpdateInput() is { } selectedId)
      {
        var selListener = choiceTarget.GetComponent<SelectableItem>();
        var nav = selListener.navigation;
        // Restores the navigation that SwapPosition switched to None, so the cursor can leave this
        // slot again.
        nav.mode = Navigation.Mode.Automatic;
        selListener.navigation = nav;

        // A cancel id matches no member, so the picker closes with nothing placed.
        var mem = SharedData.Members.Find(x => x.Data.id == selectedId);
        if (mem != null)
        {
          // The slot was empty and the member came from outside the first team, so only this slot
          // needs redrawing.
          mem.UpdateFormationIndex(choiceTarget.Index);
          choiceTarget.SetData(mem);
          ParentMenu.ShowMessage("バトルチームに追加しました");
        }

        choiceDialog.gameObject.SetActive(false);
        Destroy(choiceDialog.gameObject);
        choiceDialog = null;
        choiceTarget = null;
      }
      return true;
    }

    // An open sub menu takes all input, and Cancel or Menu closes it.
    if (subMenu.IsOpened)
    {
      if (subMenu.UpdateMenuInput()) return true;
      if (FluffyInput.IsDown(CButton.Cancel) || FluffyInput.IsDown(CButton.Menu))
      {
        SoundPlayerExt.Ring(SE.cancel);
        subMenu.Show(false);
      }
      return true;
    }

    // Shortcuts are checked before editing input, so they also work while positions are being
    // edited.
    foreach (var (button, (_, f)) in menuActions)
    {
      if (FluffyInput.IsDown(button))
      {
        f();
        return true;
      }
    }

    if (IsEditing)
    {
      if (FluffyInput.IsDown(CButton.OK))
      {
        // The press is consumed even when no position is selected.
        var selected = posItems.Find(s => s.IsSelected);
        if (selected != null)
        {
          // 位置選択済
          if (selected.gameObject == infoPanel.Positions.MasterIcon.gameObject)
          {
            // ねいろの位置は変えられない
            SoundPlayerExt.Ring(SE.ok);
            ParentMenu.ShowError($"{UniqueID.fluffy.Name()} の位置は変えられません");
          }
          else if (anchored == null)
          {
            // The first OK anchors. The second OK on any position, including the same one, goes to
            // SwapPosition.
            AnchorPosition(selected);
          }
          else
          {
            SoundPlayerExt.Ring(SE.ok);
            SwapPosition(selected, anchored);
          }
        }
        return true;
      }
      else if (FluffyInput.IsDown(CButton.Cancel))
      {
        SoundPlayer.Ring(SE.cancel);
        if (anchored != null)
        {
          AnchorPosition(null);
        }
        else
        {
          IsEditing = false;
          activeFormation.DelaySelect();
        }
        return true;
      }
    }
    else if (FluffyInput.IsDown(CButton.OK) || FluffyInput.IsDown(CButton.Right))
    {
      SoundPlayer.Ring(SE.ok);

      // The formation is approved only if it is not already, and then it becomes the single
      // approved entry.
      if (!activeFormation.IsApproved)
      {
        FluffySession.PartySelectFormation(activeFormation.Formation);
        formations.ForEach(f => f.IsApproved = f == activeFormation);
        ParentMenu.UpdateData(PartyMenu.SubMenuType.formation);
      }

      // Editing starts on the leader's icon.
      infoPanel.Positions.MasterIcon.GetComponent<SelectableItem>().DelaySelect();
      IsEditing = true;
      return true;
    }

    return false;
  }

  void OpenSubMenu()
  {
    SoundPlayerExt.Ring(SE.ok);
    subMenu.Show(true);
  }

  void SortTeam()
  {
    SoundPlayer.Ring(SE.cursor);
    ParentMenu.ShowMessage("強さ順に整列しました");

    // Takes members at index 1 or above, weakest first. Index 0 is the leader, and -1 is what
    // removal writes.
    var sortedMem = SharedData.Members
      .FindAll(m => m.Data.formIdx >= 1)
      .OrderBy(r => r.Power).ToList();
    // Icons are ordered mainly by x, because x is weighted by 100, and |y| breaks near ties. An
    // icon at (-50, 20) scores -4980 and one at (0, -40) scores 40, so the first comes earlier.
    var iconLis = infoPanel.Positions.PosIcons
      .OrderBy(p => p.transform.localPosition.x * 100 + Mathf.Abs(p.transform.localPosition.y)).ToList();
    // Drops the leader's icon and any index above the member count, leaving indexes 1..N in screen
    // order. With powers 10, 30 and 20, power 10 takes the first remaining icon and power 30 the
    // last.
    iconLis.RemoveAll(p => p.Index == 0 || p.Index > sortedMem.Count);

    for (var i = 0; i < sortedMem.Count; i++)
    {
      sortedMem[i].UpdateFormationIndex(iconLis[i].Index);
    }

    infoPanel.Positions.UpdateFormation(sortedMem);
  }

  void FillTeam()
  {
    SoundPlayer.Ring(SE.cursor);
    ParentMenu.ShowMessage("空席をうめました");

    var sortedMem = SharedData.Members
      .FindAll(m => !m.InFirstTeam)
      .OrderBy(r => r.Power).ToList();
    // Stops when nobody is outside the team or the team already has MaxTeam members. With MaxTeam
    // 4, six members and two in the team, 4 <= 2 is false, so filling proceeds.
    if (sortedMem.Count == 0 || FluffyApp.MaxTeam <= SharedData.Members.Count - sortedMem.Count) return;
    var addedLis = new List<MemberData>();
    // Strongest first. A null slot from PartyTeamIn ends the loop and leaves the rest outside.
    foreach (var sm in sortedMem.OrderByDescending(m => m.Power))
    {
      if (FluffySession.PartyTeamIn(sm.Data.id) is not { } team) break;
      sm.UpdateFormationIndex(team);
      addedLis.Add(sm);
    }

    infoPanel.Positions.UpdateFormation(addedLis);
    ParentMenu.UpdateData(PartyMenu.SubMenuType.member);
    ParentMenu.UpdateData(PartyMenu.SubMenuType.team);
  }

  void LonelyTeam()
  {
    SoundPlayer.Ring(SE.cursor);
    ParentMenu.ShowMessage("リーダーだけになりました");

    // With nobody placed beside the leader, nothing changes.
    var updatedLis = SharedData.Members.FindAll(m => m.Data.formIdx > 0);
    if (updatedLis.Count == 0) return;
    foreach (var mem in updatedLis)
    {
      // Every placed member except the leader is set to -1, and only they are redrawn.
      mem.UpdateFormationIndex(-1);
    }

    infoPanel.Positions.UpdateFormation(updatedLis);
    ParentMenu.UpdateData(PartyMenu.SubMenuType.member);
    ParentMenu.UpdateData(PartyMenu.SubMenuType.team);
  }

  void AnchorPosition(SelectableItem item)
  {
    anchored = item;
    if (item == null)
    {
      anchorCursor.gameObject.SetActive(false);
    }
    else
    {
      SoundPlayerExt.Ring(SE.ok);
      anchorCursor.anchoredPosition = (item.transform as RectTransform).anchoredPosition;
      anchorCursor.gameObject.SetActive(true);
    }
    // Refreshed because ShortHelp depends on whether a position is anchored.
    ParentMenu.UpdateGuide();
  }

  void SwapPosition(SelectableItem item1, SelectableItem item2)
  {
    // The anchor is cleared in every case before acting.
    AnchorPosition(null);

    var icon1 = item1.GetComponent<FormationPosIcon>();
    if (icon1.gameObject != item2.gameObject)
    {
      // 入れ替え
      var icon2 = item2.GetComponent<FormationPosIcon>();
      // Each member, if any, takes the other slot's index before the icons exchange data. An empty
      // side simply receives the other member.
      icon1.Member?.UpdateFormationIndex(icon2.Index);
      icon2.Member?.UpdateFormationIndex(icon1.Index);

      var mem = icon2.Member;
      icon2.SetData(icon1.Member);
      icon1.SetData(mem); // mem は非nullの可能性あり

      ParentMenu.ShowMessage("ポジションをいれかえました");
    }
    else
    {
      // メンバーの割り当て
      if (icon1.Member != null)
      {
        // Pressing OK twice on an occupied slot removes its member from the team.
        icon1.Member?.UpdateFormationIndex(-1);
        icon1.SetData(null);
        ParentMenu.UpdateData(PartyMenu.SubMenuType.member);
        ParentMenu.UpdateData(PartyMenu.SubMenuType.team);
        ParentMenu.ShowMessage("バトルチームから外しました");
      }
      else
      {
        // Pressing OK twice on an empty slot offers everyone outside the first team; if nobody is
        // left, nothing happens.
        var teams = SharedData.Members.FindAll(m => !m.InFirstTeam);
        if (teams.Count > 0)
        {
          choiceTarget = icon1;
          var sel = choiceTarget.GetComponent<SelectableItem>();
          var nav = sel.navigation;
          // Navigation is off so the cursor stays on this slot while the picker is open;
          // UpdateInput restores it.
          nav.mode = Navigation.Mode.None;
          sel.navigation = nav;

          var menuParty = new MenuPartyData(teams, FluffySession.PlayerSettings.memSort);
          choiceDialog = AddressablePrefabLoader.Load<MemberChoiceDialog>(parent: infoPanel.transform);
          choiceDialog.Setup("だれを配置する？", menuParty);
        }
      }
    }

  }

  //---

  public void OnSelect(SelectableItem item, bool isSelect)
  {
    // Resolved on both select and deselect, so the deselect branch can clear the new flag of the
    // entry being left.
    activeFormation = formations.Find(f => f.gameObject == item.gameObject);
    if (isSelect)
    {
      list.Scroll(item.GetComponent<RectTransform>(), true);
      infoPanel.Setup(activeFormation.Formation, SharedData.Members);
      // Position icons are collected on the first selection and reused for every formation
      // afterwards.
      if (posItems == null)
      {
        posItems = new List<SelectableItem>(infoPanel.Positions.PosIcons.Count);
        foreach (var icon in infoPanel.Positions.PosIcons)
        {
          var s = icon.GetComponent<SelectableItem>();
          posItems.Add(s);
        }
        selectCursor.DidAddChildren();
      }
      // Each newly shown formation starts with the edit cursor hidden and nothing anchored.
      selectCursor.gameObject.SetActive(false);
      AnchorPosition(null);
      if (activeFormation.IsNew)
      {
        FluffySession.PartyCheckFormationm(activeFormation.Formation);
      }
    }
    else if (activeFormation.IsNew)
    {
      activeFormation.IsNew = false;
    }
  }

  //---

  public string ShortHelp => IsEditing ? anchored == null ?
    "ポジションをへんこうできます" : "いどう先を選んでください" :
    "使うフォーメーションをへんこうできます";

  public string Guide(CButton button)
  {
    // OK is always labelled, even outside editing.
    if (button == CButton.OK) return "選ぶ";
    return menuActions.TryGetValue(button, out var a) ? a.Item1 : null;
  }
}
