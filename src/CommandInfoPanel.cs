/*
 * Fills a command details panel. It shows the info texts from the command table and, when a
 * membership check is given, the races that can join: the first party member's race for order
 * commands, or every CharaRace for which CanJoin holds otherwise. It also shows the cost, a target
 * description built from type and health target, and the flash level, or "-" when there is none.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CommandInfoPanel : MonoBehaviour
{
    [SerializeField]
    private InfoTexts info;
    [SerializeField]
    private RacesContainer racesContainer;
    [SerializeField]
    private Material spriteMat;
    [SerializeField]
    private Text costText, targetText, levelText;
    public void Setup(BattleCommand cmd, Func<CharaRace, bool> isMember = null)
    {
        info.Set(SingletonBehaviour<InfoTable<BattleCommand>>.Instance.GetInfo(cmd));

        if (isMember != null && racesContainer != null)
        {
            var races = new List<CharaRace>();
            if (cmd.Type() == BattleCommandType.order)
                races.Add(FluffySession.PartyMembers[0].Race);
            else
                races.AddRange(Array.FindAll((CharaRace[])Enum.GetValues(typeof(CharaRace)), r => cmd.CanJoin(r)));
            racesContainer.Setup(races, isMember);
        }

        costText.text = cmd.Cost().ToString();

        // Order, cure and buff commands start from one side's word and attack and debuff from the
        // other; any other type starts empty.
        var target = "";
        var type = cmd.Type();
        switch (type)
        {
            case BattleCommandType.order:
            case BattleCommandType.cure:
            case BattleCommandType.buff:
                target = "味方";
                break;
            case BattleCommandType.attack:
            case BattleCommandType.debuff:
                target = "テキ";
                break;
        }
        var hLevel = cmd.HealthTarget();
        // A fine health target appends a suffix, while pinch, down and dead each prepend a word to
        // the side text.
        switch (hLevel)
        {
            case HealthLevel.fine:
                target += "みんな";
                break;
            case HealthLevel.pinch:
                target = "ピンチの" + target;
                break;
            case HealthLevel.down:
                target = "たおれてる" + target;
                break;
            case HealthLevel.dead:
                target = "消えた" + target;
                break;
        }
        // These two commands replace the target text with a fixed text naming both sides.
        if (cmd == BattleCommand.tornade || cmd == BattleCommand.callRain)
            target = "テキ味方みんな";

        targetText.text = target;

        levelText.text = cmd.FlashLevel()?.ToString() ?? "-";
    }
}
