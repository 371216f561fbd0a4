/*
 * Shows a CButton's display name, refreshing at Start and on any FixedUpdate where the input
 * helper reports a change.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonHint : MonoBehaviour
{
    [SerializeField]
    private RectTransform frame;
    [SerializeField]
    private Text label;
    [SerializeField]
    private CButton button;
    FluffyInputHelper helper = new();
    void Start()
    {
        UpdateLabel();
    }

    void FixedUpdate()
    {
        if (helper.CheckChanged())
            UpdateLabel();
    }

    public void UpdateLabel()
    {
        label.text = button.DisplayName();
        if (frame != null)
            frame.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, label.preferredWidth + 5);
    }
}
