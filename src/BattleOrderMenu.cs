/*
 * Lists the player team's commands as selectable items and fires the chosen one on OK. Setup runs
 * once from Start: it sorts and filters the commands, resizes the item pool, hides items no active
 * member can join, marks affordability against the team gauge, shrinks the panel to fit and
 * selects the first visible item. FixedUpdate works on the items built there. Choosing an
 * unaffordable command only plays a rejection sound and keeps the menu open.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BattleOrderMenu : MonoBehaviour
{
    [SerializeField] ScrollContainer    container   = null;
    [SerializeField] GameObject         emptyLabel  = null;
    List<BattleCommandItem>             items       = null;

    void Start()
    {
        Setup(BattleEngine.ctrl.PlayerTeam.CmdDeck.Commands);
    }

    void FixedUpdate()
    {
        if (FluffyInput.IsDown(CButton.OK))
        {
            // When no item is selected, OK does nothing.
            BattleCommandItem selected = items?.Find(i => i.IsSelected);
            if (selected != null)
            {
                if (!selected.Costable)
                {
                    SoundPlayerExt.Ring(SE.boo);
                    return;
                }
                Overlay.CloseInvolvedOverlay(gameObject);
                BattleEngine.ctrl.PlayerTeam.FireCommand(selected.Cmd);
                SoundPlayer.Ring(SE.ok);
            }
        }
        else if (FluffyInput.IsDown(CButton.ShiftR))
        {
            SoundPlayer.Ring(SE.cancel);
            Overlay.CloseInvolvedOverlay(gameObject);
        }
    }

    void Setup(IEnumerable<BattleCommandInfo> list)
    {
        // The sort key puts cost first and command id second. Cost 2 with id 5 gives 2005, and
        // cost 1 with id 30 gives 1030, so the cheaper command comes first. This ordering holds
        // while ids stay below 1000.
        List<BattleCommandInfo> commands = new(list.OrderBy(c => (int)c.cmd + 1000 * c.cmd.Cost()));
        commands.RemoveAll(c => c.cmd == BattleCommand.none || c.used); // トーテムセット中は無し

        // The existing children, inactive ones included, form the item pool. items[0] is the
        // template for ResizeItems, so the container must hold at least one item.
        items = new(container.GetComponentsInChildren<BattleCommandItem>(true));
        Util.ResizeItems(ref items, commands.Count, items[0], container.transform);

        // Without a controller the gauge counts as 0 and members is null; in that case every
        // command is shown unfiltered.
        float energy = BattleEngine.ctrl?.PlayerTeam.Gauge ?? 0f;
        List<IMember> members = BattleEngine.ctrl?.PlayerTeam.ActiveCharas;
        BattleCommandItem firstItem = null;
        for (int i = 0; i < commands.Count; i++)
        {
            BattleCommandInfo command = commands[i];
            // Order-type commands are always shown. Other commands are shown only if some active
            // member can join them.
            if (command.cmd.Type() == BattleCommandType.order || members == null)
            {
                items[i].Setup(command.cmd);
            }
            else
            {
                var act = members.Exists(m => m.CanJoinCommand(command.cmd));
                if (!act)
                {
                    // A hidden item keeps its index. The continue skips both the cost check and
                    // the firstItem assignment.
                    items[i].gameObject.SetActive(false);
                    continue;
                }
                items[i].Setup(command.cmd);
            }
            items[i].Costable = command.cmd.Cost() <= energy;
            // firstItem keeps the first visible item in sorted order, and that item gets the
            // initial selection.
            firstItem ??= items[i];
        }

        // 何もコマンドがない
        if (firstItem == null)
        {
            emptyLabel.SetActive(true);
        }
        else
        {
            emptyLabel.SetActive(false);
        }
        container.DidAddChildren();
        container.GetComponent<SelectableAutoNavigator>().UpdateNavi();

        RectTransform item0 = container.transform as RectTransform;
        RectTransform transform = this.transform as RectTransform;
        LayoutRebuilder.ForceRebuildLayoutImmediate(item0);
        // The panel is only ever shrunk to the content height plus 32, never grown.
        float height = item0.sizeDelta.y + 32f;   // RootPanelは下に8pxあり、横16pxからなので
        if (transform.sizeDelta.y > height)
        {
            transform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }
        firstItem?.GetComponent<SelectableItem>().Select();
    }
}
