/*
 * Displays a team's total power across two Text fields: a main number, plus a trailing part for
 * values of 10,000 and above. Setup runs lazily from Start or from the first SetPower, and
 * SetPower ignores repeated values through a change detector. If mainPower has an enabled
 * ContentSizeFitter, the sub text is placed at the main text's width. Otherwise the main text is
 * shifted left by the sub text's width. Both placements happen after a forced canvas update.
 */
using UnityEngine;
using UnityEngine.UI;

public class TeamPowerText : MonoBehaviour
{
    [SerializeField] private Text mainPower  = default;
    [SerializeField] private Text subPower   = default;

    private RectTransform mainRect;
    private RectTransform subRect;
    [SerializeField] private bool mainAnchor;

    /// <summary>
    /// Seeded with -1, so the first non-negative power always updates the text.
    /// </summary>
    private ChangeDetector<int> powerDetector = new ChangeDetector<int>(-1);


    private void Start()
    {
        Setup();
    }

    private void Setup()
    {
        if (mainRect != null)
        {
            return;
        }

        mainRect = mainPower.GetComponent<RectTransform>();
        subRect = subPower.GetComponent<RectTransform>();
        mainAnchor = mainPower.TryGetComponent<ContentSizeFitter>(out var fitter) && fitter.enabled;

        SetMainText("", true);
        SetSubText("", false, true);
    }

    public void SetPower(int power)
    {
        Setup();

        if (! powerDetector.Update(power))
        {
            return;
        }

        // Below 10,000 the whole number goes in main. From 10,000 up, main holds the thousands and
        // sub holds the last three digits. For example, 123456 shows "123" and ",456", with sub in
        // the small size because ex >= 100.
        int ex = power / 1000;
        int rem = power % 1000;
        if (ex < 10)
        {
            SetMainText($"{power:#,0}");
            SetSubText("", false);
        }
        else
        {
            SetMainText($"{ex:#,0}");
            SetSubText($",{rem:000}", ex >= 100);
        }
    }

    private void SetMainText(string text, bool force = false)
    {
        bool resizeText = false;
        if (mainPower.text != text || force)
        {
            // Only a change in length triggers relayout; a new text of equal length is treated as
            // keeping its width.
            resizeText = mainPower.text.Length != text.Length;
            mainPower.text = text;
        }

        if (resizeText && mainAnchor)
        {
            // Forcing a layout pass makes sizeDelta reflect the new text before it is used for
            // positioning.
            Canvas.ForceUpdateCanvases();
            subRect.anchoredPosition = new Vector2(mainRect.sizeDelta.x, 0);
        }
    }

    private void SetSubText(string text, bool small = false, bool force = false)
    {
        bool resizeText = false;
        // Small is 10 and normal is 15. A size change alone also counts as a resize.
        int size = small ? 10 : 15;
        if (subPower.fontSize != size || force)
        {
            subPower.fontSize = size;
            resizeText = true;
        }
        if (subPower.text != text || force)
        {
            resizeText |= subPower.text.Length != text.Length;
            subPower.text = text;
        }

        if (resizeText && ! mainAnchor)
        {
            Canvas.ForceUpdateCanvases();
            // With an empty sub text the main text returns to x 0.
            mainRect.anchoredPosition = new Vector2(text == "" ? 0 : -subRect.sizeDelta.x, 0);
        }
    }
}
