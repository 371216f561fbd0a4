/*
 * Runs the party screen: a main menu of sub-menu entries and system buttons, plus the panel each
 * entry opens. Start builds the shared MenuPartyData and gives it, with itself as parent, to every
 * sub-menu. It then fills all summaries and shows the member panel. FixedUpdate routes input: an
 * open dialog blocks everything, and Pause opens saving. An active sub-menu sees input first;
 * otherwise OK submits the selected control and Right enters the visible panel. Cancel closes the
 * screen or returns to the main menu.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

//
// パーティー画面
//
public class PartyMenu : MonoBehaviour, PartyMenu.IParentMenu, Overlay.IBlockCancelDelegate,
    MenuGuide.IGuideDataSource
{
    /// <summary>
    /// Sub-menus use these callbacks to refresh main-menu summaries, return focus, and show
    /// messages or choices.
    /// </summary>
    public interface IParentMenu
    {
        void UpdateData(SubMenuType type);
        void UpdateNew(SubMenuType type);
        void BackToMainMenu();
        void UpdateGuide();
        void ShowMessage(string msg);
        void ShowError(string msg);
        void ShowChoice(string msg, string yes, string no, bool defaultSelect, System.Action<bool> action);
        (PartySubMenuBase, MenuGuide.IGuideDataSource) GetMenu(SubMenuType type);
    }

    /// <summary>
    /// Start and ShowSubMenu loop over every value, so each value needs a matching PartyMenuItem
    /// child or the dictionary lookup throws.
    /// </summary>
    public enum SubMenuType
    {
        member = 0,
        team = 1,
        formation = 2,
        equip = 3,
        commands = 4,
    }

    //
    // メニュー共有データ
    //
    private MenuPartyData partyData;

    // mainMenu内のsubMenu
    private readonly Dictionary<SubMenuType, PartyMenuItem> subMenuItems = new();

    [SerializeField]
    private CanvasGroup mainMenu;
    [SerializeField]
    private MenuGuide guide;
    [SerializeField]
    private TmpMessage tmpMessage;
    [SerializeField]
    private DialogFactory msgContainer;

    /// <summary>
    /// BackToMainMenu reads this entry's Type even when a system button was the last selection.
    /// </summary>
    private PartyMenuItem activeMenuItem;
    /// <summary>
    /// Cleared by OnMenuSelect; BackToMainMenu reselects this button in preference to
    /// activeMenuItem.
    /// </summary>
    private Button activeButtonItem;
    private PartySubMenuBase activeSubMenu;         // null: escapeキーでメニューを閉じる

    /// <summary>
    /// ActiveGuide matches these guide sources against the currently selected object.
    /// </summary>
    private MenuGuideDataSource[] systemMenus;

    //
    // Start is called before the first frame update
    //
    void Start()
    {
        guide.DataSource = this;
        partyData = new MenuPartyData();

        // Marks each current member's skill as known, once per distinct skill.
        foreach (var k in partyData.Members
            .ConvertAll(m => m.Data.Skill.id).Distinct())
        {
            SystemSaveData.SetSkillKnown(k);
        }

        foreach (var item in GetComponentsInChildren<PartyMenuItem>(true))
        {
            // Add throws on a duplicate key, so each child must have its own Type.
            subMenuItems.Add(item.Type, item);
            item.Menu.ParentMenu = this;
            item.Menu.SharedData = partyData;
        }
        systemMenus = GetComponentsInChildren<MenuGuideDataSource>(true);

        foreach (SubMenuType type in System.Enum.GetValues(typeof(SubMenuType)))
        {
            UpdateData(type);
        }

        // 最初のサブメニューを選択状態で表示する
        SoundPlayer.MuteSE = true;
        // Sound effects are muted around the first select and show, so opening the screen plays no
        // selection sound.
        subMenuItems[SubMenuType.member].Select();
        ShowSubMenu(SubMenuType.member, false);
        SoundPlayer.MuteSE = false;
    }

    private void FixedUpdate()
    {
        // While a dialog is shown, it gets all input, including Pause and Cancel.
        if (msgContainer.IsShown)
        {
            return;
        }

        if (FluffyInput.IsDown(CButton.Pause))
        {
            // ポーズボタンは常時有効
            SoundPlayer.Ring(SE.pause, 1);
            SaveData();
            return;
        }

        // サブ入力があれば入力を消化して終了
        if (activeSubMenu?.UpdateInput() ?? false)
        {
            return;
        }

        // OK and Right are handled here only when focus is on the main menu.
        if (activeSubMenu == null)
        {
            // サブメニューを開く
            if (FluffyInput.IsDown(CButton.OK))
            {
                // With nothing selected there is nothing to submit, and this frame also skips
                // Right and Cancel.
                if (EventSystem.current == null
                    || EventSystem.current.currentSelectedGameObject == null)
                {
                    return;
                }

                if (EventSystem.current.currentSelectedGameObject.TryGetComponent<ISubmitHandler>(out var submit))
                {
                    SoundPlayer.Ring(SE.ok, 1);
                    // The OK sound plays first, then the selected object's submit handler is
                    // called directly with a new event.
                    submit.OnSubmit(new(EventSystem.current));
                    return;
                }
            }

            // サブメニューウィンドウに移動する(Up/Downはボタンの移動で用いる)
            if (FluffyInput.IsDown(CButton.Right))
            {
                // Enters whichever panel is currently active; if none is, Right does nothing.
                foreach ((SubMenuType type, var item) in subMenuItems)
                {
                    if (item.Menu.gameObject.activeSelf)
                    {
                        SoundPlayer.Ring(SE.ok, 1);
                        ShowSubMenu(type, true);
                        return;
                    }
                }
            }
        }

        // In the main menu, Cancel closes the overlay; in a sub-menu, it returns to the main menu
        // only when activeMenuItem is set.
        if (FluffyInput.IsDown(CButton.Cancel))
        {
            SoundPlayer.Ring(SE.cancel, 1);

            // メインメニューで閉じる処理
            if (activeSubMenu == null)
            {
                Overlay.CloseInvolvedOverlay(gameObject);
                return;
            }

            if (activeMenuItem != null)
            {
                // サブメニューからメインメニューに戻る
                BackToMainMenu();
                return;
            }
        }
    }

    public void OnButtonSelect(Button button)
    {
        // Highlighting any main-menu control means focus has left the sub-menu, so the active
        // sub-menu is cleared.
        activeSubMenu = null;
        activeButtonItem = button;

        guide.UpdateGuide();
    }

    public void OnMenuSelect(PartyMenuItem item)
    {
        activeSubMenu = null;
        activeMenuItem = item;
        activeButtonItem = null;
        guide.UpdateGuide();
    }

    public void OnMenuClick(PartyMenuItem item)
    {
        ShowSubMenu(item.Type, true);
    }

    /// <summary>
    /// Shows the chosen panel and hides the rest. Focus moves into the panel only when selection is
    /// true and the main menu is still interactable. In that case the current selection is cleared,
    /// the main menu is locked, and the entry's NEW mark is removed. Otherwise the panel is only
    /// shown.
    /// </summary>
    private void ShowSubMenu(SubMenuType sub, bool selection)
    {
        foreach (SubMenuType type in System.Enum.GetValues(typeof(SubMenuType)))
        {
            if (type == sub)
            {
                if (selection && mainMenu.interactable)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                    activeSubMenu = subMenuItems[type].Menu;
                    mainMenu.interactable = false;

                    // 未確認表示を消しつつ表示する
                    subMenuItems[type].SetNew(false);
                }
                subMenuItems[type].Menu.Show(true, selection);
            }
            else
            {
                subMenuItems[type].Menu.Show(false, true);
            }
        }
    }

    //
    // 各種メニュー呼び出し
    //
    public void PopOptions()
    {
        FluffyNavi.Pop(FluffyMenu.OptionMenu, this);
    }

    public void PopLibrary()
    {
        FluffyNavi.Pop(FluffyMenu.LibraryMenu, this);
    }

    public void SaveData()
    {
        FluffyNavi.PopSlotMenu(SaveLoadMenu.Mode.save, this);
    }

    public void BackToTitle()
    {
        // With false, the second choice is the default; only a yes answer returns to the title.
        ShowChoice("タイトルへもどりますか？", "タイトルへもどる", "キャンセル", false,
            (ans) =>
            {
                if (ans)
                {
                    FluffyNavi.BackToTitle();
                }
            });
    }

    //
    // Interface impl by IParentMenu
    //
    public DialogFactory MsgContainer => msgContainer;

    /// <summary>
    /// Refreshes one entry's summary, or locks the entry when its feature is disabled, and then
    /// refreshes its NEW mark. Team power uses thousands separators; for example, 12345 shows as
    /// 12,345.
    /// </summary>
    public void UpdateData(SubMenuType type)
    {
        switch (type)
        {
            case SubMenuType.member:
                // Counts session members with a non-negative formIdx, while the total comes from
                // the menu's own list; for example, 3 / 8.
                int formation = FluffySession.PartyMembers.Count(m => (m.formIdx >= 0));
                subMenuItems[type].SetSummary($"{formation} / {partyData.Members.Count}");
                break;

            case SubMenuType.team:
                int tp = FluffySession.PartyTeamPower;
                subMenuItems[type].SetSummary(tp.ToString("#,0"));
                break;

            case SubMenuType.formation:
                if (!FluffySession.IsFormationEnable)
                {
                    subMenuItems[type].SetLock();
                }
                else
                {
                    var patterns = FluffySession.PartyOwnedFormations;
                    // The summary names the first owned formation.
                    var info = InfoTable<Formation>.Instance.GetInfo(patterns[0].id);
                    subMenuItems[type].SetSummary(info.name);
                }
                break;

            case SubMenuType.equip:
                if (!FluffySession.IsItemsEnable)
                {
                    subMenuItems[type].SetLock();
                }
                else
                {
                    var items = FluffySession.PartyAllItems;
                    subMenuItems[type].SetSummary($"{items.Count}");
                }
                break;

            case SubMenuType.commands:
                if (!FluffySession.IsCommandsEnable)
                {
                    subMenuItems[type].SetLock();
                }
                else
                {
                    var cmds = FluffySession.PartyOwnedCommands;
                    subMenuItems[type].SetSummary($"{cmds.Count}");
                }
                break;
        }

        UpdateNew(type);
    }

    public void UpdateNew(SubMenuType type)
    {
        // Team has no case, so its NEW mark is not changed here.
        switch (type)
        {
            case SubMenuType.member:
                subMenuItems[type].SetNew(FluffySession.PartyMembers.IsAnyChildNew());
                break;

            case SubMenuType.formation:
                subMenuItems[type].SetNew(FluffySession.PartyOwnedFormations.IsAnyChildNew());
                break;

            case SubMenuType.equip:
                subMenuItems[type].SetNew(FluffySession.PartyAllItems.IsAnyChildNew());
                break;

            case SubMenuType.commands:
                subMenuItems[type].SetNew(FluffySession.PartyOwnedCommands.IsAnyChildNew());
                break;
        }
    }

    public void BackToMainMenu()
    {
        // A highlighted system button is reselected before the menu entry. The NEW refresh always
        // uses activeMenuItem, so that field must be set.
        SoundPlayer.MuteSE = true;
        activeSubMenu = null;
        mainMenu.interactable = true;

        if (activeButtonItem != null)
        {
            activeButtonItem.Select();
        }
        else
        {
            activeMenuItem.Select();
        }
        UpdateNew(activeMenuItem.Type);
        SoundPlayer.MuteSE = false;
    }

    public void UpdateGuide()
    {
        guide.UpdateGuide();
    }

    public void ShowMessage(string msg)
    {
        tmpMessage.Show(msg, false, 2);
    }

    public void ShowError(string msg)
    {
        tmpMessage.Show(msg, true, 2);
    }

    public void PopMessage(string msg)
    {
        StartCoroutine(msgContainer.PopMessage(null, null, msg));
    }

    /// <summary>
    /// Maps the two-choice dialog to a bool: index 0 (yes) gives true and any other index gives
    /// false.
    /// </summary>
    public void ShowChoice(string msg, string yes, string no, bool defaultSelect, System.Action<bool> action)
    {
        StartCoroutine(msgContainer.ShowChoice(null, msg,
            new ChoiceDialog.Item[]{
                new (yes, defaultSelect, false),
                new (no, !defaultSelect, true),
            },
            (index) => { action(index == 0); }));
    }

    //
    // State管理
    //
    public (PartySubMenuBase, MenuGuide.IGuideDataSource) GetMenu(SubMenuType type)
    {
        // A sub-menu that supplies its own guide text is used directly; otherwise the menu entry
        // serves as the guide source.
        var menu = subMenuItems[type].Menu;
        var source = menu as MenuGuide.IGuideDataSource;
        if (source != null)
        {
            return (menu, source);
        }
        else
        {
            return (menu, subMenuItems[type]);
        }
    }

    //
    // Interface impl by IBlockCancelDelegate
    //
    public bool IsOverlayCancellable => false;

    //
    // Interface impl by IGuideDataSource
    //
    public string ShortHelp => ActiveGuide?.ShortHelp;

    /// <summary>
    /// Cancel's guide text comes only from here: a close label in the main menu, and none inside a
    /// sub-menu.
    /// </summary>
    public string Guide(CButton button)
    {
        if (button == CButton.Cancel)
        {
            return (activeSubMenu == null)
                ? "とじる"
                : null;
        }

        return ActiveGuide?.Guide(button);
    }

    /// <summary>
    /// Picks the guide source in this order: the active sub-menu if it implements the interface,
    /// then a system menu whose object is selected, then the last highlighted entry.
    /// </summary>
    private MenuGuide.IGuideDataSource ActiveGuide
    {
        get
        {
            if (activeSubMenu is MenuGuide.IGuideDataSource source)
            {
                return source;
            }
            var selected = EventSystem.current.currentSelectedGameObject;
            var systemMenu = System.Array.Find(systemMenus, s => (s.gameObject == selected));
            if (systemMenu != null)
            {
                return systemMenu;
            }
            return activeMenuItem;
        }
    }
}

//
// Extentions
//
public static class PartyMenuExt
{
    /// <summary>
    /// Labels for the member sort keys; an unknown key logs an error and returns an empty label.
    /// </summary>
    public static string DisplayName(this ParamKey key)
    {
        switch (key)
        {
            case ParamKey.id: return "パーティー加入順";
            case ParamKey.power: return "強さ順";
            case ParamKey.race: return "種族順";
            default:
                Debug.LogError($"Undefined ParamKey: {key}");
                return "";
        }
    }
}
