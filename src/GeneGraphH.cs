/*
 * Draws four stacked horizontal bars that compare gene stats to the race's baseline, with a thin
 * vertical marker at the rect's horizontal middle where a bar equal to the baseline ends. Setup
 * stores one width fraction per stat and marks the mesh dirty. OnPopulateMesh lays the bars out
 * from top to bottom with AddRect.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasRenderer))]
public class GeneGraphH : Graphic
{
	[SerializeField]
	private Texture texture = null;
	[SerializeField]
	private Color[] colors = null;
	[SerializeField]
	private Color border;
	[SerializeField]
	private float separate;

	private float[] scales = new float[] { 0.5f, 0.2f, 1f, 0.6f };
	private float inv = 1f / Mathf.Log(1.8f);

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
		var v = Mathf.Log(1f * gene / normal) * inv;
		// Log base 1.8 is mapped so that gene equal to normal gives 0.5, 1.8 times normal gives 1,
		// and normal/1.8 or less gives 0. There is no upper clamp, so larger ratios run past the
		// rect width.
		return Mathf.Max(0, (v + 1) * 0.5f);
	}

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		vh.Clear();
		if (colors.Length < 4)
		{
			return;
		}

		var size = rectTransform.rect.size;
		var pivot = rectTransform.pivot;

		// Example: height 100, separate 4 and four colors give h = (100 - 12) / 4 = 22.
		var h = ((size.y - separate * (colors.Length - 1)) / colors.Length);
		var center = -size.y * pivot.y;
		var left = -size.x * pivot.x;

		var index = 0;
		{  // border

			var x = size.x * (0.5f - pivot.x);
			AddRect(vh, x - 1, center, 1, size.y, border, ref index);
		}

		// gauge
		float y = center + ((scales.Length - 1) * (h + separate));

		for (int i = 0; i < scales.Length; i++)
		{
			var s = scales[i];
			AddRect(vh, left, y, s * size.x, h, colors[i], ref index);
			y -= (h + separate);
		}

		{  // border

			AddRect(vh, left, center, 1, size.y, border, ref index);
		}
	}

	/// <summary>
	/// Appends one quad and advances index by four, so the next quad's triangles refer to its own
	/// vertices.
	/// </summary>
	private void AddRect(VertexHelper vh, float x, float y, float w, float h, Color color, ref int index)
	{
		vh.AddVert(new Vector3(x, y), color, Vector2.zero);
		vh.AddVert(new Vector3(x + w, y), color, Vector2.zero);
		vh.AddVert(new Vector3(x + w, y + h), color, Vector2.zero);
		vh.AddVert(new Vector3(x, y + h), color, Vector2.zero);
		vh.AddTriangle(index, index + 1, index + 2);
		vh.AddTriangle(index, index + 2, index + 3);

		index += 4;
	}

	public override Texture mainTexture
	{
		get
		{
			return texture != null ? texture : s_WhiteTexture;
		}
	}
}
