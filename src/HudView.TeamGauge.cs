/*
 * Draws the player team's gauge as a ring of arc segments, one per gauge unit, with a numeric
 * level beside it. Each fixed update reads the team from BattleEngine.ctrl and hides the object
 * when there is no orderable team. The arcs are built once from the team's MaxGauge. Fill and
 * colour are redrawn only when the (gauge, heat) pair changes. While the pair stays the same and
 * the gauge is full, the arcs cycle through colours instead.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TeamGauge : MonoBehaviour
{
    [SerializeField] private float separatorAngle = 5;
    [SerializeField] private Text           gaugeLevel  = default;

    private List<GaugeArc> arcs;
    private RotateColor rotateColor;
    private int? maxGauge = null;

    /// <summary>
    /// Seeded with (3, null), so the first reading counts as a change unless it equals that pair.
    /// </summary>
    private ChangeDetector<(float, float?)> gaugeDetector = new ChangeDetector<(float, float?)>((3, null));


    private void FixedUpdate()
    {
        UpdateGauge();
    }

    /// <summary>
    /// ゲージ表示を更新します
    /// </summary>
    public void UpdateGauge()
    {
        var team = BattleEngine.ctrl?.PlayerTeam;
        if (team == null || ! team.IsOrderable)
        {
            gameObject.SetActive(false);
            return;
        }

        // MaxGauge is captured once. The arcs and the fill loop use this first value, and later
        // changes to the team's maximum are not picked up.
        maxGauge ??= team.MaxGauge;

        if (arcs == null)
        {
            SetupArcs();
        }

        var heat = team.HeatGauge;
        var gauge = team.Gauge;
        // A team that has no heat value and no commands left is drawn as resting with an empty
        // gauge.
        if (heat == null && ! team.HasCommandsLeft)
        {
            heat = 0;
        }

        if (! gaugeDetector.Update((gauge, heat)))
        {
            // Gauge full and unchanged: the colour cycle advances by half a fixed step each tick.
            if (gauge >= maxGauge.Value)
            {
                SetArcColor(rotateColor.Next(Time.fixedDeltaTime / 2));
            }
            return;
        }

        if (heat != null)
        {
            // While resting, the arcs show the heat value in place of the gauge.
            gauge = heat.Value;
        }

        // ゲージしきい値更新
        gameObject.SetActive(true);
        for (int i = 0; i < maxGauge; i++)
        {
            // Arc i takes gauge - i clamped to 0..1. With gauge 2.4, arcs 0 and 1 are full, arc 2
            // is at 0.4 and the rest are empty.
            arcs[i].Progress = Mathf.Clamp(gauge - i, 0, 1);
        }

        if (heat != null)
        {
            // 休息中
            gaugeLevel.text = "-";
            SetArcColor(rotateColor.BaseColor * 0.95f);
            return;
        }

        int level = Mathf.FloorToInt(gauge);
        gaugeLevel.text = $"{level}";
        SetArcColor(rotateColor.BaseColor);
    }

    /// <summary>
    /// The GaugeArc on this object defines the whole span. The child arcs, excluding it, are
    /// resized to maxGauge copies of the first child, and the span is split among them with
    /// separators in between.
    /// </summary>
    private void SetupArcs()
    {
        var firstArc = GetComponent<GaugeArc>();

        var arcs = GetComponentsInChildren<GaugeArc>(true);
        this.arcs = new List<GaugeArc>(arcs);
        this.arcs.Remove(firstArc);
        this.rotateColor = new RotateColor(this.arcs[0].color);
        Util.ResizeItems(ref this.arcs, maxGauge.Value, this.arcs[0], transform);

        // For example, a 180 degree span with 5 arcs and 5 degree separators gives (180 - 20) / 5
        // = 32 degrees per arc.
        float arcWidth = (Mathf.Abs(firstArc.ArcAngle) - separatorAngle * (this.arcs.Count - 1)) / this.arcs.Count;

        float cursor = firstArc.StartAngle;
        float endAngle = firstArc.StartAngle + firstArc.ArcAngle;
        for (int i = 0; i < this.arcs.Count; i++)
        {
            var arc = this.arcs[i];
            // MoveTowards steps toward endAngle in either direction, so a negative ArcAngle also
            // works. The last arc is snapped to endAngle to absorb rounding.
            float end = Mathf.MoveTowards(cursor, endAngle, arcWidth);
            if (i == this.arcs.Count - 1)
            {
                end = endAngle;
            }

            arc.StartAngle = cursor;
            arc.ArcAngle = end - cursor;

            cursor = Mathf.MoveTowards(end, endAngle, separatorAngle);
        }
    }

    private void SetArcColor(Color color)
    {
        arcs.ForEach(arc => arc.color = color);
    }
}
