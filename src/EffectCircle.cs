using System;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class EffectCircle : MonoBehaviour
{
	[SerializeField]
	private int prec = 30;

	[SerializeField]
	private Texture2D texture;

	[SerializeField]
	private Color color = new Color(1f, 1f, 1f, 0.5f);

	[SerializeField]
	private string sortingLayerName = "Effect";

	private Mesh mesh;

	private MeshRenderer meshRenderer;

	private Vector3[] vertices;

	private Color[] colors;

	private void Awake()
	{
		mesh = new Mesh();
		mesh.MarkDynamic();
		meshRenderer = GetComponent<MeshRenderer>();
		GetComponent<MeshFilter>().mesh = mesh;
		// Vertex 0 is the centre and vertices 1 to prec lie on the rim.
		vertices = new Vector3[prec + 1];
		colors = new Color[prec + 1];
	}

	private void Start()
	{
		int[] array = new int[prec * 3];
		Vector2[] array2 = new Vector2[prec + 1];
		vertices[0] = Vector3.zero;
		array2[0] = new Vector2(0f, 0f);
		for (int i = 0; i < prec; i++)
		{
			int num = i + 1;
			// The last triangle wraps to rim vertex 1, which closes the fan. For example, with
			// prec 30, i of 29 gives vertices 30 and 1.
			int num2 = (i + 1) % prec + 1;
			int num3 = i * 3;
			array[num3] = 0;
			array[num3 + 1] = num2;
			array[num3 + 2] = num;
			// The centre has UV y 0 and the rim has y 1, so the texture runs outward along the
			// radius.
			array2[num] = new Vector2(0f, 1f);
		}
		Array.Fill(colors, color);
		mesh.vertices = vertices;
		mesh.triangles = array;
		mesh.uv = array2;
		mesh.colors = colors;
		meshRenderer.sortingLayerName = sortingLayerName;
		meshRenderer.material.mainTexture = texture;
	}

	/// <summary>
	/// Does nothing before Awake has created the mesh. Rim positions are rebuilt each call, and the
	/// bounds are set by hand to match the new radius.
	/// </summary>
	public void SetRadius(float radius)
	{
		if (!(mesh == null))
		{
			float num = 360f / (float)prec;
			for (int i = 0; i < prec; i++)
			{
				float f = MathF.PI / 180f * num * (float)i;
				float x = Mathf.Cos(f) * radius;
				float y = Mathf.Sin(f) * radius;
				vertices[i + 1] = new Vector3(x, y);
			}
			mesh.vertices = vertices;
			mesh.colors = colors;
			meshRenderer.localBounds = new Bounds(Vector3.zero, Vector3.one * radius * 2f);
		}
	}

	public void SetColor(Color color)
	{
		meshRenderer.material.SetColor("_Color", color);
	}
}
