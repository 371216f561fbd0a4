/*
 * Character sprite with a drop shadow. Assigning a sprite hides the image when the value is null
 * and otherwise sizes the image to the sprite's pixel rect; the shadow gets the same width at half
 * the height. Known tints the sprite instantly white or black. Pop plays a brief
 * squash-and-stretch on the image.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CharaThumbnail : MonoBehaviour
{
    [SerializeField]
    private Image raceImage;
    [SerializeField]
    private Image shadow;
    public Sprite sprite
    {
        set
        {
            raceImage.gameObject.SetActive(value != null);
            raceImage.sprite = value;
            // A null sprite falls back to 32x32; a 48x40 sprite gives a 48x20 shadow.
            var rect = (value != null ? value.rect.size : new Vector2(32, 32));
            raceImage.rectTransform.sizeDelta = rect;
            shadow.rectTransform.sizeDelta = new(rect.x, rect.y / 2);
        }
    }
    public Material material
    {
        set
        {
            raceImage.material = value;
        }
    }
    public bool Known
    {
        set => raceImage.CrossFadeColor(value ? Color.white : Color.black, 0, true, true);
    }

    public void Pop()
    {
        // Stopping first restarts a pop that is still running rather than stacking two, and
        // inactive objects are skipped because they cannot start coroutines.
        StopAllCoroutines();
        if (enabled && gameObject.activeInHierarchy)
            StartCoroutine(ScaleShape(12, 0.1f));
    }

    protected IEnumerator ScaleShape(int frame, float addScaleX)
    {
        int scale = +1;

        var t = 0f;
        while (t < 1f)
        {
            // t advances by fixedDeltaTime*60/frame on each fixed step, so with a 1/60 s step and
            // frame 12 the pop lasts 12 steps.
            t = Mathf.MoveTowards(t, 1f, Time.fixedDeltaTime * 60 / frame);
            // The parabola peaks at t=0.5 with 1+addScaleX. With 0.1 the width reaches 1.1 and the
            // height 1/1.1, so the area stays constant.
            float x = 1 + 4 * addScaleX * t * (1 - t);
            raceImage.transform.localScale = new(scale * x, scale / x, scale);
            yield return new WaitForFixedUpdate();
        }
        raceImage.transform.localScale = Vector3.one;
    }
}
