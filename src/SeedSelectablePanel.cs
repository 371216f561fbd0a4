/*
 * Hold-to-bloom gauge on a seed panel. AddBloom advances a frame counter and widens the gauge bar
 * to match, returning true once it reaches bloomFrame, and ResetBloom empties it. A selection
 * change shows the guide text only on the selected panel and resets the gauge.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(SelectableItem))]
public class SeedSelectablePanel : MonoBehaviour, SelectableItem.IListener
{
    [SerializeField]
    private int bloomFrame = 100;

    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Text guideText;
    [SerializeField]
    private RectTransform selectGauge;

    /// <summary>
    /// Starting at -1 means the first SetBloomFrame(0) passes the equality check and draws an empty
    /// gauge.
    /// </summary>
    private int frame = -1;

    void Start()
    {
        var item = GetComponent<SelectableItem>();
        item.RegisterListener(this);
        // Applies the current selection state once at start, as the listener was not registered
        // for earlier events.
        OnSelect(item, item.IsSelected);
    }

    public void OnSelect(SelectableItem item, bool isSelect)
    {
        guideText.gameObject.SetActive(isSelect);
        ResetBloom();
    }

    public bool AddBloom()
    {
        // After a reset the first call gives frame 1, so with bloomFrame 100 the 100th consecutive
        // call returns true.
        SetBloomFrame(frame + 1);
        if (frame >= bloomFrame)
        {
            return true;
        }
        return false;
    }
    public void ResetBloom()
    {
        SetBloomFrame(0);
    }
    void SetBloomFrame(int frame)
    {
        // Skips the layout update when the value has not changed, such as repeated resets.
        if (this.frame == frame) { return; }

        this.frame = frame;
        var size = GetComponent<RectTransform>().sizeDelta.x;
        // Width is the panel width times the clamped fraction, so a 200-wide panel at frame 50 of
        // 100 gets a bar 100 wide.
        size *= Mathf.Clamp01((float)frame / bloomFrame);
        selectGauge.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);
    }
}
