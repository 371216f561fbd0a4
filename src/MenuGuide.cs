/*
 * Shows a short help text and per-button descriptions taken from DataSource, and watches which
 * input device is in use. When that device differs from the saved gamepad setting, FixedUpdate
 * saves the new setting and refreshes the button names of every known guide.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class MenuGuide : MonoBehaviour
{
    public interface IGuideDataSource
    {
        string ShortHelp { get; }

        string Guide(CButton button);
    }

    [SerializeField]
    private Text shortHelp = null;

    public IGuideDataSource DataSource { get; set; }

    private Dictionary<CButton, ButtonGuide> buttonGuides = new Dictionary<CButton, ButtonGuide>();

    private void FixedUpdate()
    {
        var type = FluffyInput.GetInputType();
        if (type.HasValue)
        {
            var isPad = type == FluffyInputConfigure.Type.Pad;
            if (SystemSaveData.UseGamepad != isPad)
            {
                SystemSaveData.UseGamepad = isPad;
                SystemSaveData.Save();

                // buttonGuides is filled only by UpdateGuide, so no names are refreshed here
                // before its first call.
                foreach (var guide in buttonGuides.Values)
                {
                    guide.UpdateButtonName();
                }
            }
        }
    }

    public void UpdateGuide()
    {
        if (DataSource == null)
        {
            return;
        }
        shortHelp.text = DataSource.ShortHelp;

        if (buttonGuides.Count == 0)
        {
            foreach (var guide in GetComponentsInChildren<ButtonGuide>(true))
            {
                // Filled once and includes inactive children; a later guide with the same button
                // replaces an earlier one.
                buttonGuides[guide.Button] = guide;
            }
        }

        foreach (CButton b in Enum.GetValues(typeof(CButton)))
        {
            if (buttonGuides.TryGetValue(b, out var guide))
            {
                guide.UpdateDesc(DataSource.Guide(b));
            }
        }
    }
}
