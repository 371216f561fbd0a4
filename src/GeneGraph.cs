/*
 * Draws four vertical bars that show how far each gene stat lies above or below the race's
 * baseline on a log scale. Setup stores each result in scales and marks the mesh dirty.
 * OnPopulateMesh then rebuilds one quad per bar plus a one-unit gray baseline across the rect, and
 * draws nothing when colors has fewer than four entries.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasRenderer))]
public class GeneGraph : Graphic
{
	[SerializeField]
	private Texture texture = null;
	[SerializeField]
	private Color[] colors = null;
	[SerializeField]
	private Color border;

	private float[] scales = new float[4];
	private float inv = 1f / Mathf.Log(1.5f);

	public void Setup(CharaRace race, in CharaParameterC gene)
	{
		var normal = race.BaseParam().ToCenti();
		scales[0] = Eval(gene.hp, normal.hp);
		scales[1] = Eval(gene.atk, normal.atk);
		scales[2] = Eval(gene.def, normal.def);
		scales[3] = Eval(gene.men, normal.men);

		SetVerticesDirty();
	}
	private float Eval(int gene, int normal)
	{
		// Example: gene 150 against normal 100 gives ln 1.5 / ln 1.5 = 1, a full-height bar. Equal
		// values give 0, and any ratio beyond 1.5 either way is clamped to ±1.
		return Mathf.Clamp(Mathf.Log(1f * gene / normal) * inv, -1f, 1f);
	}

    protected override void OnPopulateMesh(VertexHelper vh)
    {
		vh.Clear();
		if (colors.Length < 4)
		{
			return;
		}

		var rect = rectTransform.rect;
		var pivot = rectTransform.pivot;
		var size = rect.size;
		var w = size.x / colors.Length;
		var max = size.y / 2f;
		// This is the vertical midpoint of the rect in local space; with height 100 and pivot 0.5
		// it is 0.
		var center = max - size.y * pivot.y;
		var left = -size.x * pivot.x;
		var low = left;

		for (int i = 0; i < scales.Length; i++)
		{
			// Negative bars start one unit lower, so they hang below the baseline drawn from
			// center-1 to center.
			float minus = scales[i] > 0 ? 0f : -1f;
			vh.AddVert(new Vector3(low, center + minus), colors[i], Vector2.zero);
			vh.AddVert(new Vector3(low, center + minus + scales[i] * max), colors[i], Vector2.zero);
			low += w;
			vh.AddVert(new Vector3(low, center + minus + scales[i] * max), colors[i], Vector2.zero);
			vh.AddVert(new Vector3(low, center + minus), colors[i], Vector2.zero);

			var index = 4 * i;
			vh.AddTriangle(index, index + 1, index + 2);
			vh.AddTriangle(index, index + 2, index + 3);
		}

		var c = Color.gray;
		vh.AddVert(new Vector3(left, center - 1), c, Vector2.zero);
		vh.AddVert(new Vector3(left, center), c, Vector2.zero);
		vh.AddVert(new Vector3(left + size.x, center), c, Vector2.zero);
		vh.AddVert(new Vector3(left + size.x, center - 1), c, Vector2.zero);

		var bd = 4 * scales.Length;
		vh.AddTriangle(bd, bd + 1, bd + 2);
		vh.AddTriangle(bd, bd + 2, bd + 3);
    }

    public override Texture mainTexture
    {
        get
        {
			return texture != null ? texture : s_WhiteTexture;
		}
    }
}
