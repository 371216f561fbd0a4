/*
 * Sets the help text from event flags: meetParty takes precedence over lonelyParty, and with
 * neither flag set the icon is dimmed and the text hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrisonLog : MonoBehaviour {
    [SerializeField] private Image icon;
    public  string ShortHelp { get; private set; }


    public void Setup() {
        if (FluffySession.HasEventFlag(EventFlag.meetParty)) {
            ShortHelp = "ロウヤにつかまったが無事にげのびた";
        } else if (FluffySession.HasEventFlag(EventFlag.lonelyParty)) {
            ShortHelp = "つかまってロウヤに入れられた";
        } else {
            icon.color = LogUtil.UnknownColor;
            ShortHelp  = "???";
        }
    }
}
