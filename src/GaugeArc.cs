/*
 * Draws a ring-shaped gauge as a UI graphic. The full arc spans arcAngle degrees from startAngle,
 * and the progress fraction of it is filled with color. When backColor is visible and the gauge is
 * not full, the whole arc is also drawn in backColor. The property setters mark vertices dirty, so
 * Unity rebuilds the mesh through OnPopulateMesh.
 */
using System.Collections.Generic;
using UnityEngine;

public class GaugeArc : UnityEngine.UI.Graphic
{
    [Header("Arc")]
    [SerializeField] private float radius = 100f;
    [SerializeField] private float thickness = 20f;
    [SerializeField, Range(3, 360)] private int segments = 90;
    [SerializeField, Range(-360, 360)] private float arcAngle = 180f;
    [SerializeField, Range(0f, 1f)] private float progress = 1f;
    [SerializeField] private float startAngle = 0;
    [SerializeField] private Color backColor = Color.clear;

    public float StartAngle
    {
        get => startAngle;
        set
        {
            startAngle = value;
            SetVerticesDirty();
        }
    }

    public float ArcAngle
    {
        get => arcAngle;
        set
        {
            arcAngle = value;
            SetVerticesDirty();
        }
    }

    public float Progress
    {
        get => progress;
        set
        {
            progress = Mathf.Clamp01(value);
            SetVerticesDirty();
        }
    }

    protected override void OnPopulateMesh(UnityEngine.UI.VertexHelper vh)
    {
        vh.Clear();
        // The background quads are added to the mesh before the filled arc's quads.
        if (backColor.a > 0 && progress < 1)
        {
            MakeArcMesh(vh, 1, backColor);
        }
        MakeArcMesh(vh, progress, color);
    }

    private void MakeArcMesh(UnityEngine.UI.VertexHelper vh, float progress, Color color)
    {
        // The Range attribute keeps segments at 3 or more in the inspector.
        if (segments < 1) return;

        var outerVertices = new List<UIVertex>();
        var innerVertices = new List<UIVertex>();

        // Angles are in degrees, and a negative arcAngle runs the other way. For example, arcAngle
        // 180, progress 0.5 and 90 segments give a 90° arc in 1° steps.
        float actualArc = arcAngle * progress;
        float angleStep = actualArc / segments;
        float innerRadius = radius - thickness;

        // Subtracting pivot times size moves the arc centre from the pivot to the rect's
        // bottom-left corner.
        var pivotOffset = new Vector2(
            rectTransform.pivot.x * rectTransform.rect.width,
            rectTransform.pivot.y * rectTransform.rect.height
        );

        for (int i = 0; i <= segments; i++)
        {
            // The last vertex uses actualArc directly, so the end edge lands exactly on the end
            // angle.
            float rad = (startAngle + (i < segments ? i * angleStep : actualArc)) * Mathf.Deg2Rad;
            float cos = Mathf.Cos(rad);
            float sin = Mathf.Sin(rad);

            // The first list gets points at radius − thickness and the second at radius. Each quad
            // joins consecutive pairs from both lists.
            outerVertices.Add(CreateVertex(new Vector2(innerRadius * cos, innerRadius * sin), color, pivotOffset));
            innerVertices.Add(CreateVertex(new Vector2(radius * cos, radius * sin), color, pivotOffset));
        }

        for (int i = 0; i < segments; i++)
        {
            vh.AddUIVertexQuad(new UIVertex[]
            {
                outerVertices[i],
                innerVertices[i],
                innerVertices[i + 1],
                outerVertices[i + 1]
            });
        }
    }

    private UIVertex CreateVertex(Vector2 position, Color color, Vector2 pivotOffset)
    {
        var vertex = UIVertex.simpleVert;
        vertex.position = position - pivotOffset;
        vertex.color = color;
        return vertex;
    }
}
