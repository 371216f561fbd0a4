/*
 * Builds and plays the ending credits roll. AddCredit, AddMember and AddSpace append entries to
 * scrollContext in call order. PrepareScroll forces a layout rebuild and returns the scroll
 * distance. Scroll then moves the content up a fixed amount on each fixed step, fading the canvas
 * in at the start and out near the end.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class EndingCurtain : MonoBehaviour
{
    [SerializeField] RectTransform scrollContext = default;
    [SerializeField] EndingCredit credit = default;
    [SerializeField] EndingCurtainMember member = default;
    public static float AnimationSpeed = 0.4f;

    public void AddCredit(string value)
    {
        var obj = Instantiate(credit, scrollContext);
        obj.gameObject.SetActive(true);
        obj.Setup(value);
    }

    public void AddMember(UniqueID uniqueID)
    {
        var obj = Instantiate(member, scrollContext);
        obj.gameObject.SetActive(true);
        // A missing state falls back to the enum's default value.
        UniqueState? state = FluffySession.GetUniqueState(uniqueID);
        var chara = FluffySession.PartyMembers.Find(m => m.unique == uniqueID);
        obj.Setup(uniqueID.Race(), uniqueID.Name(), chara.history, state.GetValueOrDefault());
    }

    public void AddMember(CharaData data)
    {
        var obj = Instantiate(member, scrollContext);
        obj.gameObject.SetActive(true);
        // Members given as plain data always show as joined.
        obj.Setup(data.Race, data.name, data.history, UniqueState.joined);
    }

    public void AddSpace()
    {
        var obj = new GameObject("space");
        var rect = obj.AddComponent<RectTransform>();
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 32);
        obj.transform.SetParent(scrollContext.transform);
    }

    public float PrepareScroll()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(scrollContext);
        // This equals the distance Scroll travels: from -windowH - margin up to sizeDelta.y -
        // margin.
        return scrollContext.sizeDelta.y + FluffyApp.windowH;
    }

    public IEnumerator Scroll()
    {
        var canvas = GetComponentInParent<CanvasGroup>();

        // For example, windowH 720 gives a margin of 90.
        int margin = FluffyApp.windowH / 8;
        Vector2 pos = new Vector2(0, -FluffyApp.windowH - margin);
        scrollContext.anchoredPosition = pos;
        yield return null;

        float target = scrollContext.sizeDelta.y - margin;
        float y0 = pos.y;
        while (pos.y != target)
        {
            // AnimationSpeed is in units per fixed step. For example, 2000 units at 0.4 takes 5000
            // steps.
            pos.y = Mathf.MoveTowards(pos.y, target, AnimationSpeed);
            // Only the applied position is rounded; pos keeps its fraction, so steps below one
            // unit still accumulate.
            scrollContext.anchoredPosition = Vector2Int.RoundToInt(pos);

            // Alpha rises from 0 to 1 over the first margin of travel and falls to 0 over the last
            // four margins. With margin 90, the fade-out covers the final 360 units.
            float h = pos.y - y0;
            if (h <= margin)
            {
                canvas.alpha = h / margin;
            }
            else if (target - pos.y <= 4 * margin)
            {
                canvas.alpha = (target - pos.y) / (4 * margin);
            }
            else
            {
                canvas.alpha = 1;
            }
            yield return new WaitForFixedUpdate();
        }
    }
}
