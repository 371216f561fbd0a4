/*
 * Shows the branch log entry: with the altered flag set it swaps in the done icon and the longer
 * text, otherwise it keeps the default icon. Unlike the other logs, it is never hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class TreePhaseLog : MonoBehaviour {
    [SerializeField] private Image  icon;
    [SerializeField] private Sprite doneIcon;
    public  string ShortHelp { get; private set; }


    public void Setup() {
        if (FluffySession.HasEventFlag(EventFlag.altered)) {
            icon.sprite = doneIcon;
            ShortHelp   = "メンエキパワーがこめられていたエダ 力を返して光を失った";
        } else {
            ShortHelp = "上から落ちてきた光るエダ";
        }
    }
}
