/*
 * Lets the player skip an event by holding Pause. While active, each fixed step with Pause held
 * shows the indicator and grows the bar. Once Pause has been held for skipIntervalSec, the bar is
 * full and IsSkipFired becomes true. Releasing resets the progress and hides the indicator.
 * IsSkippable maps onto the object's active state.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class EventSkipIndicator : MonoBehaviour
{
    private float skipIntervalSec = 1;

    [SerializeField] float barMaxWidth = 70;
    [SerializeField] RectTransform bar = default;
    public bool IsSkippable
    {
        get => gameObject.activeSelf;
        set
        {
            // Setting the current value again does nothing, so progress is not cleared.
            if (IsSkippable != value)
            {
                if (value)
                {
                    Open();
                }
                else
                {
                    Close();
                }
            }
        }
    }

    public bool IsSkipFired { get; internal set; }

    private float? startTime;

    void FixedUpdate()
    {
        if (FluffyInput.IsPress(CButton.Pause))
        {
            GetComponent<CanvasGroup>().alpha = 1;
            // A null startTime means the hold has not begun; the first pressed step records it.
            if (startTime == null)
            {
                startTime = Time.time;
            }

            float sec = Time.time - startTime.Value;
            if (sec >= skipIntervalSec)
            {
                IsSkipFired = true;
                // Clamped so the bar stops at barMaxWidth. IsSkipFired stays true until Pause is
                // released or the indicator closes.
                sec = skipIntervalSec;
            }

            // For example, holding for 0.5 s with the defaults gives a width of 35.
            bar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, barMaxWidth * sec / skipIntervalSec);
        }
        else
        {
            ClearProgress();
        }
    }

    public void Open()
    {
        ClearProgress();
        gameObject.SetActive(true);
    }

    public void Close()
    {
        ClearProgress();
        gameObject.SetActive(false);
    }

    void ClearProgress()
    {
        IsSkipFired = false;
        startTime = null;
        GetComponent<CanvasGroup>().alpha = 0;
        bar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
    }
}
