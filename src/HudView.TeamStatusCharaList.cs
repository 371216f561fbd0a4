/*
 * Lays out a row of CharaStatusBar items for a team's members and animates them as members fall,
 * return, join or leave. Setup rebuilds every bar from the member list. Notify adjusts the list
 * for one member and marks the layout dirty, and FixedUpdate then slides the visible bars toward
 * their slots a few units per tick until they settle. Reverse arrangement mirrors the anchors and
 * pivot of each bar and flips every horizontal step, so the row grows from the opposite side.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TeamStatusCharaList : MonoBehaviour
{
    [SerializeField] private CharaStatusBar barPrefab       = default;
    [SerializeField] [Disabled] private int itemWidth       = 10;
    [SerializeField] [Disabled] private int spacing         = -1;
    [SerializeField] [Disabled] private bool reverseArrangement = false;
    [SerializeField] private int animationSpeed = 4;

    private List<CharaStatusBar> bars = new List<CharaStatusBar>();
    private RectTransform rect;
    private bool isDirty;
    private Vector2 comebackOffset = new Vector2(0, 8);
    private Vector2 joinOffset = new Vector2(12, 0);
    private int arrayDir = 1;

    /// <summary>
    /// Horizontal distance between neighbouring bars. With the defaults 10 and -1, bars step 9
    /// units apart.
    /// </summary>
    public int UnitWidth => itemWidth + spacing;


    public void Setup(List<IMember> charas, bool reverseArrangement)
    {
        rect = GetComponent<RectTransform>();
        this.reverseArrangement = reverseArrangement;
        // arrayDir is +1 or -1 and multiplies every x step and offset, so a reversed list grows
        // the other way.
        arrayDir = reverseArrangement ? -1 : 1;

        // Clears bars left from an earlier Setup or from the scene. Destroy is deferred, so the
        // bars list is cleared here as well.
        foreach (var bar in GetComponentsInChildren<CharaStatusBar>(true))
        {
            Destroy(bar.gameObject);
        }
        bars.Clear();

        foreach (var c in charas)
        {
            var chara = c as BattleChara;
            // The member with the master role gets the master bar, which ArrangeBars spaces wider.
            bars.Add(AddBar(chara, c.Role == MemberRole.master, reverseArrangement));
        }
        // Bars are placed instantly here; the animation is used only for later changes.
        ArrangeBars(false);
    }

    private void FixedUpdate()
    {
        if (isDirty)
        {
            // The flag is cleared before arranging so that ArrangeBars can set it again when a bar
            // has not yet reached its slot, which keeps the movement going on the next tick.
            isDirty = false;
            ArrangeBars(true);
        }
    }

    public void Notify(IMember member, TeamStatusNotice notice)
    {
        // An inactive list and non-regular members are ignored, so the bars track regular members
        // only.
        if (! gameObject.activeInHierarchy || ! member.Role.IsRegular())
        {
            return;
        }

        var memberBar = bars.Find(bar => bar.IsTarget(member));
        if (memberBar != null)
        {
            // Stopping this bar's coroutines lets a new notice cut short a DownBar fall that is
            // still running.
            memberBar.StopAllCoroutines();
        }
        switch (notice)
        {
            case TeamStatusNotice.down:
                // Only a visible bar falls. DownBar disables it at once, so the other bars close
                // the gap while it drops.
                if (memberBar != null && memberBar.gameObject.activeSelf)
                {
                    memberBar.StartCoroutine(DownBar(memberBar));
                }
                break;
            case TeamStatusNotice.comeback:
                if (memberBar != null)
                {
                    memberBar.enabled = true;
                    memberBar.gameObject.SetActive(true);
                    // The returning bar starts beside the nearest active bar before it in the
                    // list, shifted by comebackOffset, and then slides into its slot on the next
                    // arrangement.
                    SetNeighbor(memberBar, comebackOffset);
                }
                break;
            case TeamStatusNotice.joinMember:
            case TeamStatusNotice.joinNewer:
                // A joining member is appended at the end of the list. A living joiner starts
                // shifted sideways by joinOffset, and a dead one is added hidden.
                memberBar = AddBar(member as BattleChara, false, reverseArrangement);
                bars.Add(memberBar);
                if (member.State.IsAlive())
                {
                    SetNeighbor(memberBar, joinOffset);
                }
                else
                {
                    memberBar.gameObject.SetActive(false);
                }
                break;
            case TeamStatusNotice.joinGuest:
            case TeamStatusNotice.joinSummon:
                Debug.LogError($"{notice} 呼ばれないはず ({member.gameObject.name}, IsRegular ={member.Role.IsRegular()})");
                break;

            case TeamStatusNotice.removeOut:
            case TeamStatusNotice.removeLeave:
            case TeamStatusNotice.removeDead:
                // A removal for a member without a bar does nothing.
                if (memberBar != null)
                {
                    bars.Remove(memberBar);
                    Destroy(memberBar.gameObject);
                }
                break;
        }
        // Every notice that passes the first check marks the layout dirty, even when no bar
        // changed.
        isDirty = true;
    }

    private CharaStatusBar AddBar(BattleChara chara, bool isMaster, bool reverseArrangement)
    {
        var bar = Instantiate(barPrefab, transform);
        // When reversed, anchors and pivot are mirrored so x positions count from the other edge;
        // anchorMin.x 0 becomes 1.
        if (reverseArrangement
            && bar.TryGetComponent<RectTransform>(out var rect))
        {
            rect.anchorMin = new Vector2(1 - rect.anchorMin.x, rect.anchorMin.y);
            rect.anchorMax = new Vector2(1 - rect.anchorMax.x, rect.anchorMax.y);
            rect.pivot     = new Vector2(1 - rect.pivot.x    , rect.pivot.y);
        }
        // As first sibling, a newer bar is drawn beneath the earlier ones.
        bar.transform.SetAsFirstSibling();
        bar.Setup(chara, isMaster, reverseArrangement);
        // Bar visibility follows whether the character is alive.
        bar.gameObject.SetActive(chara.State.IsAlive());
        isDirty = true;

        return bar;
    }

    private void ArrangeBars(bool animated)
    {
        // Only enabled and active bars take slots. Falling or hidden bars leave a gap that the
        // others close.
        var activeStateBar = bars.FindAll(bar => IsActiveBar(bar));
        Vector2 point = Vector2.zero;
        int diff = UnitWidth * arrayDir;

        foreach (var statusBar in activeStateBar)
        {
            if (statusBar.TryGetComponent<RectTransform>(out var barTransform))
            {
                if (barTransform.anchoredPosition != point)
                {
                    if (animated)
                    {
                        // Each tick moves a bar at most animationSpeed units toward its slot. Any
                        // bar still short of its slot sets isDirty, so the next FixedUpdate
                        // continues.
                        barTransform.anchoredPosition = Vector3.MoveTowards(barTransform.anchoredPosition, point, animationSpeed);
                        if (! isDirty && barTransform.anchoredPosition != point)
                        {
                            isDirty = true;
                        }
                    }
                    else
                    {
                        barTransform.anchoredPosition = point;
                    }
                }
                point.x += diff;

                // 休息中Pマークのオフセット
                if (statusBar.IsMaster)
                {
                    // The master bar gets 8 extra units after it.
                    point.x += 8 * arrayDir;
                }

                // y alternates between 0 and 2 from one bar to the next, which staggers the row.
                point.y = 2 - point.y;
            }
        }
    }

    private void SetNeighbor(CharaStatusBar bar, Vector2 offset)
    {
        if (! bar.TryGetComponent<RectTransform>(out var barTransform))
        {
            return;
        }

        float x = 0;
        int index = bars.LastIndexOf(bar);
        if (index > 0)
        {
            // Searches backward from the entry before the bar for the nearest active bar. The bar
            // is placed one UnitWidth past it, or at x 0 if there is none.
            int floor = bars.FindLastIndex(index - 1, b => IsActiveBar(b));
            if (floor >= 0 && bars[floor].TryGetComponent<RectTransform>(out var floorTransform))
            {
                x = floorTransform.anchoredPosition.x + UnitWidth * arrayDir;
            }
        }

        barTransform.anchoredPosition = new Vector2(x, 0) + offset * arrayDir;
    }

    /// <summary>
    /// Drops the bar over 1/8 second of fixed steps on an ease-in curve, down to y -8 times
    /// arrayDir, and then hides it. Because of t * t, at t 0.5 the bar has covered a quarter of the
    /// way.
    /// </summary>
    private IEnumerator DownBar(CharaStatusBar bar)
    {
        var rect = bar.GetComponent<RectTransform>();
        var origin = rect.anchoredPosition;

        bar.enabled = false;

        float t = 0f;
        while (t < 1f)
        {
            t = Mathf.MoveTowards(t, 1, Time.fixedDeltaTime * 8);
            float y = Mathf.Lerp(origin.y, -8 * arrayDir, t * t);
            rect.anchoredPosition = new Vector2(origin.x, y);
            yield return new WaitForFixedUpdate();
        }

        bar.gameObject.SetActive(false);
    }

    private bool IsActiveBar(CharaStatusBar bar)
    {
        return bar.enabled && bar.gameObject.activeSelf;
    }
}
