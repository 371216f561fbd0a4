/*
 * Supplies an inspector-set short help text and returns no description for any button.
 */
using UnityEngine;
using UnityEngine.UI;
using static MenuGuide;

public class MenuGuideDataSource : MonoBehaviour, IGuideDataSource
{
    [SerializeField]

    private string shortHelp = default;

    public string ShortHelp => shortHelp;

    public string Guide(CButton button)
    {
        return null;
    }
}
