/*
 * Builds the help text for a log entry that stays hidden until the descFlower flag is set; after
 * that it appends a phrase chosen by the stored soul rate.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeadSoulLog : MonoBehaviour {
    [SerializeField] private Image icon;
    public  string ShortHelp { get; private set; }

    public void Setup() {
        if (!FluffySession.HasEventFlag(EventFlag.descFlower)) {
            icon.color = LogUtil.UnknownColor;
            ShortHelp  = "???";
            return;
        }
        var soulRate = FluffySession.GetStoredSoulRate();
        ShortHelp = "ただようケモダマを感じとれるようになった";
        // The thresholds split the rate into four bands; for example 0.5 fails the first two tests
        // and gets the "little" phrase from the 0.333 band.
        if (soulRate >= 1f) {
            ShortHelp += " 今はとてもたまっている";
        } else if (soulRate >= 0.667f) {
            ShortHelp += " 今はかなりたまっている";
        } else if (soulRate >= 0.333f) {
            ShortHelp += " 今は少したまっている";
        } else {
            ShortHelp += " 今は少ないようだ";
        }
    }
}
