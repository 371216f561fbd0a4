/*
 * Shows how the gate was passed: gateBreak takes precedence and swaps in the broken icon, gateOpen
 * only changes the text, and with neither flag set the icon is dimmed and the text hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class WallLog : MonoBehaviour {
    [SerializeField] private Image  icon;
    [SerializeField] private Sprite brakeIcon;
    public  string ShortHelp { get; private set; }


    public void Setup() {
        if (FluffySession.HasEventFlag(EventFlag.gateBreak)) {
            icon.sprite = brakeIcon;
            ShortHelp   = "門と戦って通った";
        } else if (FluffySession.HasEventFlag(EventFlag.gateOpen)) {
            ShortHelp = "門を開いて通った";
        } else {
            icon.color = LogUtil.UnknownColor;
            ShortHelp  = "???";
        }
    }
}
