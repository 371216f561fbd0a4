/*
 * Shows a guide line reading "button name:description" for one CButton. Start builds the prefix
 * from the button's display name, and UpdateDesc supplies the description.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonGuide : MonoBehaviour
{
    [SerializeField]
    private CButton button;
    public CButton Button => button;

    [SerializeField]
    private Text descText;

    void Start()
    {
        UpdateButtonName();
    }

    string prefix, desc;

    public void UpdateButtonName()
    {
        prefix = $"{button.DisplayName()}:";
        UpdateGuide();
    }

    public void UpdateDesc(string desc)
    {
        this.desc = desc;
        UpdateGuide();
    }

    void UpdateGuide()
    {
        // A null description hides the whole guide object, and any non-null description shows it
        // again.
        if (desc == null)
        {
            gameObject.SetActive(false);
            return;
        }
        else
            gameObject.SetActive(true);
        var newText = prefix + desc;
        // The text is reassigned only when it actually changed.
        if (descText.text != newText)
            descText.text = newText;
    }
}
