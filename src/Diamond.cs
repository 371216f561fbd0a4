/*
 * UI Graphic that draws a radar-style polygon. It has one center vertex plus one vertex per entry
 * in points, each set at its fraction of the half-size along angles stepping counterclockwise from
 * the top, joined as a triangle fan.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasRenderer))]
public class Diamond : Graphic
{
    public Texture texture;
    public float[] points;
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        // With fewer than two points the mesh stays empty.
        if (points == null || points.Length < 2)
            return;

        Vector2 size = rectTransform.rect.size;
        Vector2 pivot = rectTransform.pivot;
        var center = size / 2 - size * pivot;

        vh.AddVert(center, color, Vector2.zero);

        var rStep = Mathf.PI * 2 / points.Length;
        for (int i = 0; i < points.Length; i++)
        {
            // With four points of 1.0 in a 100x100 rect, the first vertex lands at (0,50) and the
            // second at (-50,0).
            float x = Mathf.Round(points[i] * Mathf.Sin(-rStep * i) * size.x / 2);
            float y = Mathf.Round(points[i] * Mathf.Cos(-rStep * i) * size.y / 2);
            // The uv x coordinate carries the point's value, so the texture can shade by
            // magnitude.
            vh.AddVert(new(x, y), color, new(points[i], 0));
        }

        for (int i = 1; i <= points.Length; i++)
        {
            // The modulo closes the fan: with five points, the last triangle is (0,5,1).
            vh.AddTriangle(0, i, (i % points.Length) + 1);
        }
    }
    public override Texture mainTexture => texture != null ? texture : s_WhiteTexture;
}
