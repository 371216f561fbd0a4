/*
 * Shows one character parameter as text, optionally with an up or down arrow for a change. Each
 * typed setter formats its value through Param and then calls SetValue(string), which is the only
 * code that writes the label.
 */
using UnityEngine;
using UnityEngine.UI;

//
// パーティーメニュー パラメータ表示
//
public class CharaParamLabel : MonoBehaviour
{
    [SerializeField]
    private Text valueText;

    [SerializeField]
    private UpDownArrow arrow;

    //
    // API
    //
    public void SetValue(int value)
    {
        SetValue(value.ToString());
    }

    public void SetWeight(float weight)
    {
        SetValue(Param.WeightStr(weight));
    }

    public void SetRange(TileRange range)
    {
        SetValue(Param.RangeStr(range));
    }

    public void SetTempo(float coolTime)
    {
        SetValue(Param.TempoStr(coolTime));
    }

    public void SetSpeed(float speed)
    {
        SetValue(Param.SpeedStr(speed));
    }

    public void SetValue(string value)
    {
        valueText.text = value;
    }

    public void SetDiff(int after, int before)
    {
        // The arrow gets the size of the change as text and the signed difference separately; for
        // example, after 12 and before 15 gives the text "3" and the value -3.
        arrow.Set(Mathf.Abs(after - before).ToString(), after - before);
    }

    public void SetArrow(int up)
    {
        arrow.Set(up);
    }
}
