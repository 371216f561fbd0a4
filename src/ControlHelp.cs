/*
 * Keeps a help label showing which button does the rescue action, using the binding of the device
 * the player last used. On each fixed step it records whether the latest input came from a gamepad
 * and saves that choice when it changes. It then rebuilds the label only when the bound button
 * code or the device changed, so the text is not reassigned every step.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(HudPresenter))]
public class ControlHelp : MonoBehaviour
{
    [SerializeField] Text rescueHelp = default;

	/// <summary>
	/// Hands showing and hiding to the required HudPresenter; animation picks an animated
	/// transition or an instant switch.
	/// </summary>
	public void Show(bool show, bool animation)
	{
		GetComponent<HudPresenter>().Play(show, animation);
	}

    private void FixedUpdate()
    {
        bool force = false;
        var type = FluffyInput.GetInputType();
        // A null type means no input was seen this step, so the saved device choice is kept.
        if (type != null)
        {
            bool useGamepad = type == FluffyInputConfigure.Type.Pad;
            if (SystemSaveData.UseGamepad != useGamepad)
            {
                SystemSaveData.UseGamepad = useGamepad;
                SystemSaveData.Save();
                force = true;
            }
        }

        var name = GetName(CButton.OK, force);
        if (name != null)
        {
            rescueHelp.text = name + " : 助け起こす";
        }
    }

    private ChangeDetector<int> buttonDetector = new ChangeDetector<int>(-1);
    string GetName(CButton button, bool force)
	{
        if (SystemSaveData.UseGamepad)
        {
            var pad = FluffyInput.config.GetPad(button);
            bool updated = buttonDetector.Update((int)pad);
            // Null tells FixedUpdate to leave the label as it is. One detector tracks both pad and
            // keyboard codes, so a device switch relies on force to refresh the text.
            if (!updated && !force) return null;
            return FluffyInputConfigure.DispayName(pad);
        }
        else
        {
            var key = FluffyInput.config.GetKeyboard(button);
            bool updated = buttonDetector.Update((int)key);
            if (!updated && !force) return null;
            return FluffyInputConfigure.DispayName(key);
        }
    }
}
