/*
 * Shows an up or down arrow with an optional text mark. It tints the arrow, the mark and a related
 * text for the direction, and hides itself when the direction is zero. The related text's original
 * color is captured the first time a direction is set and restored when the direction returns to
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpDownArrow : MonoBehaviour
{
    [SerializeField] Text mark;
    [SerializeField] Image arrow;
    [SerializeField] Color upColor;
    [SerializeField] Color downColor;
    [SerializeField] Text relatedText;

    Color? resumeColor;

    void Awake() {
        // Starts hidden, and records the related text's color at the same time.
        Set(0);
    }

    public void Set(int dir) {
        Set(null, dir);
    }

    public void Set(string mark, int dir) {
        this.mark.text = mark;
        // A null mark collapses the mark's width to zero.
        this.mark.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, mark != null ? this.mark.preferredWidth : 0);
        SetDirection(dir);
    }

    void SetDirection(int dir) {

        //色を取得
        if (relatedText != null && resumeColor == null) {
            // Captured only once, so colors applied later by this component are never taken for
            // the original.
            resumeColor = relatedText.color;
        }

        if (dir > 0) {
            SetColor(upColor);
            arrow.transform.localScale = new Vector3(1, 1, 1);
            arrow.rectTransform.anchoredPosition = Vector2.zero;
            gameObject.SetActive(true);
        }
        else if (dir < 0) {
            SetColor(downColor);
            // Down flips the arrow vertically and moves it one unit lower.
            arrow.transform.localScale = new Vector3(1, -1, 1);
            arrow.rectTransform.anchoredPosition = new Vector2(0, -1);
            gameObject.SetActive(true);
        }
        else {
            if (resumeColor != null) {
                SetColor(resumeColor.Value, 1);
            }
            gameObject.SetActive(false);
        }
    }

    void SetColor(Color color, float k = 0.8f) {
        arrow.color = color;
        // The mark and related text get the color scaled to 80% in RGB while alpha is kept; the
        // restore path passes k = 1, so the original color comes back exactly.
        color *= new Color(k, k, k);
        mark.color = color;
        if (relatedText != null) {
            relatedText.color = color;
        }
    }
}
