/*
 * Lists the party's owned battle commands, each with an on/off check mark, and shows details of
 * the highlighted one. SetupMenu copies the owned commands and the off set from the session. It
 * sizes the child items to match the command count and registers this menu as each item's
 * listener. OnSelect keeps activeIndex current, and both UpdateInfo and the OK toggle in
 * UpdateInput read it. The local offs set mirrors the session, so check marks change without
 * rebuilding the list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//
// パーティー画面 スキル一覧・スイッチ
//
public class PartyCommandMenu : PartySubMenuBase, SelectableItem.IListener, MenuGuide.IGuideDataSource
{
    [SerializeField]
    private ScrollContainer container;
    [SerializeField]
    private CommandInfoPanel commandInfoPanel;

    private IReadOnlyList<PartyData.CommandData> cmds;
    private HashSet<BattleCommand> offs;
    private List<BattleCommandItem> cmdItems;
    /// <summary>
    /// This stays -1 until OnSelect reports a selection; SelectFirst clamps it into range before
    /// selecting.
    /// </summary>
    private int activeIndex = -1;

    protected override void SetupMenu(bool isFirst)
    {
        // データベースを取り出してスロットに詰める
        cmds = FluffySession.PartyOwnedCommands;
        offs = new(FluffySession.PartyOffCommands);
        cmdItems = new(GetComponentsInChildren<BattleCommandItem>(true));
        // The first existing child is the template, so the item count equals cmds.Count before the
        // loop indexes both lists together.
        Util.ResizeItems(ref cmdItems, cmds.Count, cmdItems[0], container.transform);

        for (int i = 0; i < cmdItems.Count; i++)
        {
            cmdItems[i].GetComponent<SelectableItem>().RegisterListener(this);
            cmdItems[i].Setup(cmds[i].id);
            cmdItems[i].IsNew = cmds[i].IsNew;
            cmdItems[i].GetComponent<CommandSwitchable>().IsCheck = !offs.Contains(cmds[i].id);
        }
        container.DidAddChildren();
        container.GetComponent<SelectableAutoNavigator>().UpdateNavi();
    }

    protected override void SelectFirst()
    {
        if (cmdItems.Count > 0)
        {
            var index = Mathf.Clamp(activeIndex, 0, cmdItems.Count - 1);
            cmdItems[index].GetComponent<SelectableItem>().DelaySelect();
        }
    }

    private void UpdateInfo()
    {
        var cmd = cmdItems[activeIndex].Cmd;

        // Collects the races present in the party, so the info panel can test each race with a set
        // lookup.
        var members = new HashSet<CharaRace>(
            SharedData.Members.ConvertAll(m => m.Data.Race));

        commandInfoPanel.Setup(cmd, (r) => members.Contains(r));
    }

    //
    // 入力受付 / サブメニュー -> メインメニューに戻る場合にtrue
    //
    public override bool UpdateInput()
    {
        if (FluffyInput.IsDown(CButton.OK))
        {
            SoundPlayerExt.Ring(SE.ok, 1);
            var cmd = cmdItems[activeIndex].Cmd;
            // The return value is taken as the command's new on state: true removes it from offs
            // and false adds it.
            if (FluffySession.PartyToggleCommand(cmd))
            {
                offs.Remove(cmd);
            }
            else
            {
                offs.Add(cmd);
            }
            cmdItems[activeIndex].GetComponent<CommandSwitchable>().IsCheck = !offs.Contains(cmd);
        }
        return false;
    }

    //
    // Interface impl by SelectableItem.IListener
    //
    public void OnSelect(SelectableItem item, bool isSelect)
    {
        var index = cmdItems.FindIndex(i => i.gameObject == item.gameObject);
        if (index < 0)
        {
            return;
        }

        if (isSelect)
        {
            activeIndex = index;
            UpdateInfo();

            // The session marks the command as checked when it is highlighted, but the item's NEW
            // badge is cleared only when the selection leaves it.
            if (cmdItems[index].IsNew)
            {
                // 確認済みにする
                FluffySession.PartyCheckCommand(cmdItems[index].Cmd);
                // cmdItem layout はEnableで切り替わるのでno update
            }
        }
        else
        {
            if (cmdItems[index].IsNew)
            {
                cmdItems[index].IsNew = false;
            }
        }
    }

    public string ShortHelp => "おぼえたコマンドをかくにんできます";

    public string Guide(CButton button)
    {
        if (button == CButton.OK)
        {
            return "使用ON/OFF";
        }
        return null;
    }
}
