/*
 * Shows whether the symbol tied to one CharaFamily has been earned. Setup checks the family's auth
 * key against the session's event flags and builds ShortHelp from the family's display name when
 * the key is found; otherwise it dims the icon and uses a placeholder help text.
 */
using UnityEngine;

[RequireComponent(typeof(SelectableItem))]
public class AuthSymbolImage : MonoBehaviour {
    [SerializeField] private CharaFamily family;
    [SerializeField] private UnityEngine.UI.Image icon;
    public  CharaFamily Family => family;
    public  bool        IsAuthed { get; private set; }
    public  string ShortHelp { get; private set; }

    public void Setup() {
        var authKey = family.AuthKey();
        // A family with no auth key is never shown as earned.
        IsAuthed = authKey.HasValue && FluffySession.HasEventFlag(authKey.Value);
        if (IsAuthed) {
            var name = SingletonBehaviour<InfoTable<CharaFamily>>.Instance.GetInfo(family).name;
            ShortHelp = name + "からもらったシンライのあかし";
            return;
        }
        icon.color = LogUtil.UnknownColor;
        ShortHelp  = "???";
    }
}

public static class LogUtil {
    public static Color UnknownColor => new Color(0, 0, 0, 0.5f);
}
