/*
 * Fills one credit entry: the first line becomes the title, the rest are joined as the info text,
 * and the height is 24 per line.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndingCredit : MonoBehaviour
{
    [SerializeField] Text title = default;
    [SerializeField] Text info  = default;

    public void Setup(string credit)
    {
        // Splits on a literal backslash followed by n, so escaped breaks in the source text become
        // separate lines; the texts array always has at least one element.
        Setup(credit.Split("\\n"));
    }

    public void Setup(params string[] texts)
    {
        title.text = texts[0];
        if (texts.Length > 1)
        {
            info.text = string.Join('\n', texts[1..]);
        }
        else
        {
            info.text = "";
        }
        GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, texts.Length * 24);
    }
}
