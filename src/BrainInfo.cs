/*
 * Draws one colored line per steering factor plus a white result line, all starting from the local
 * origin. Start builds the line set once; SetVectors is then called with one optional weighted
 * vector per factor in enum order, and any mismatch hides everything.
 */
using System.Collections.Generic;
using UnityEngine;

public class BrainInfo : MonoBehaviour
{
    private enum Type
    {
        alignment, cohesion, separation,
        battle, formation, inertia,
    }

    private List<LineRenderer> lines;

    private LineRenderer resultLine;

    // Start is called before the first frame update
    void Start()
    {
        lines = new List<LineRenderer>(GetComponentsInChildren<LineRenderer>());

        Color.RGBToHSV(lines[0].startColor, out var h, out var s, out var v);

        var types = (Type[])System.Enum.GetValues(typeof(Type));
        // Line count is matched to the six enum values, with the first child line passed as the
        // template.
        Util.ResizeItems(ref lines, types.Length, lines[0], transform);

        for (var i = 0; i < lines.Count; i++)
        {
            lines[i].name = types[i].ToString();

            var color = Color.HSVToRGB(h, s, v);
            lines[i].startColor = lines[i].endColor = color;
            // Hue advances by 1/Count per line, so six lines are spaced a sixth of the hue circle
            // apart, starting from the template's hue.
            h += 1f / lines.Count;
        }

        resultLine = Instantiate(lines[0], transform);
        resultLine.name = "result";
        resultLine.startColor = resultLine.endColor = Color.white;

        // Hides every line until real vectors arrive.
        SetVectors(null, null);
    }

    public void SetVectors(CrowdBrain.WeightVec?[] vecs, CrowdBrain.WeightVec? result)
    {
        if (lines == null || !gameObject.activeSelf)
        {
            return;
        }

        // vecs[i] maps to lines[i], so the array must hold exactly one entry per factor.
        if (vecs == null || vecs.Length != lines.Count || result == null)
        {
            lines.ForEach(l => l.gameObject.SetActive(false));
            resultLine.gameObject.SetActive(false);
            return;
        }

        for (var i = 0; i < lines.Count; i++)

        {
            SetVector(lines[i], vecs[i]);
        }

        SetVector(resultLine, result, 8, 0);
    }

    private void SetVector(LineRenderer line, CrowdBrain.WeightVec? wv, float baseW = 2f, float? endW = null)
    {
        if (!wv.HasValue)
        {
            line.gameObject.SetActive(false);
            return;
        }

        var poss = new Vector3[] { Vector3.zero, Vector3.zero };
        var v = wv.Value;
        poss[1] = v.vec;
        line.startWidth = baseW;
        // Tip width scales with the weight clamped to 0..4, e.g. weight 6 with base 2 gives 8; the
        // result line passes endW 0, so it always tapers to a point.
        line.endWidth = (endW ?? baseW) * Mathf.Clamp(v.w, 0, 4);
        line.SetPositions(poss);
        line.gameObject.SetActive(true);
    }
}
