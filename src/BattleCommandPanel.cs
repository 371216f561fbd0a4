/*
 * Fills one command display from a BattleCommand. The GameObject is renamed after the command and
 * the icon is picked by command type, with the order icon as fallback. The label shows the name
 * from the command info table, masked when requested, and one cost pip is activated per point of
 * cost.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleCommandPanel : MonoBehaviour
{
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Text label;
    [SerializeField]
    private GameObject[] costs;

    [SerializeField]
    private Sprite orderIcon, attackIcon, cureIcon, buffIcon, debuffIcon;

    public void Set(BattleCommand cmd, bool mask = false)
    {
        gameObject.name = cmd.ToString();
        icon.sprite = cmd.Type() switch
        {
            BattleCommandType.order => orderIcon,
            BattleCommandType.attack => attackIcon,
            BattleCommandType.cure => cureIcon,
            BattleCommandType.buff => buffIcon,
            BattleCommandType.debuff => debuffIcon,
            _ => orderIcon
        };
        var cmdName = SingletonBehaviour<InfoTable<BattleCommand>>.Instance.GetInfo(cmd).name;
        if (label != null)
            label.text = mask ? cmdName.Masked() : cmdName;

        // A pip is active when its index is below the cost, so a cost of 2 with four pips shows
        // pips 0 and 1 and hides pips 2 and 3.
        if (costs != null)
        {
            var cost = cmd.Cost();
            for (int i = 0; i < costs.Length; i++)
                costs[i].SetActive(i < cost);
        }
    }
}
