/*
 * Draws a circle outline of a given radius in the local XY plane on the attached LineRenderer,
 * with separate setters for width and color; each setter fetches the renderer on first use, so
 * they can be called in any order.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class CircleRange : MonoBehaviour
{
    public enum Type { other, hit, eye }

    [SerializeField] private int minArcDegree = 12;

    [SerializeField] private Type type;

    public Type RangeType => type;

    private LineRenderer line;

    public void SetRadius(float radius)
    {
        if (radius <= 0)
        {
            return;
        }

        if (line == null)
        {
            line = GetComponent<LineRenderer>();
        }

        var start = 0;
        var end = 360 - minArcDegree;
        // Uses at least 10 segments; with minArcDegree 12 the arc spans 0..348 degrees in 29 steps
        // of 12, and loop closes the final gap back to 0.
        var arcSteps = Mathf.Max(10, Mathf.CeilToInt((end - start) / (float)minArcDegree));

        line.positionCount = arcSteps + 1;
        line.loop = true;

        var vertices = new Vector3[arcSteps + 1];
        for (var i = 0; i <= arcSteps; i++)
        {
            var rad = Mathf.Deg2Rad * (start + i * (end - start) / (float)arcSteps);
            float x = Mathf.Cos(rad) * radius;
            float y = Mathf.Sin(rad) * radius;
            vertices[i] = new Vector3(x, y, 0);
        }

        line.SetPositions(vertices);
    }

    public void SetWidth(float width)
    {
        if (line == null)
        {
            line = GetComponent<LineRenderer>();
        }

        line.startWidth = width;
        line.endWidth = width;
    }

    public void SetColor(Color color)
    {
        if (line == null)
        {
            line = GetComponent<LineRenderer>();
        }

        line.startColor = color;
        line.endColor = color;
    }
}
