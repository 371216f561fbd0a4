/*
 * Check mark whose IsChecked setter stores the flag and tints the required Image white when
 * checked or disableColor when not; the Image is fetched on first use.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class BattleMark : MonoBehaviour
{
    [SerializeField, Disabled]
    private bool isChecked;
    [SerializeField]
    private Color disableColor;
    private Image image;

    public bool IsChecked
    {
        get => isChecked;
        set
        {
            isChecked = value;
            if (image == null)
                image = GetComponent<Image>();
            image.color = value ? Color.white : disableColor;
        }
    }
}
