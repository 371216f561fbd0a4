/*
 * Builds a filled circle as a triangle-fan mesh. Awake creates the dynamic mesh and arrays of prec
 * + 1 entries, and Start writes the fixed triangles, UVs and colours. SetRadius then rewrites only
 * the rim vertices; it does nothing until Awake has created the mesh.
 */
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
		// Index 0 is the centre and indices 1..prec are the rim points.
		vertices = new Vector3[prec + 1];
		colors = new Color[prec + 1];
	}

	private void Start()
	{
		int[] triangles = new int[prec * 3];
		Vector2[] uvs = new Vector2[prec + 1];
		vertices[0] = Vector3.zero;
		uvs[0] = new Vector2(0f, 0f);
		for (int i = 0; i < prec; i++)
		{
			int current = i + 1;
			// The last triangle wraps back to the first rim point: with prec 30, i = 29 gives
			// current 30 and next 1.
			int next = (i + 1) % prec + 1;
			int triIndex = i * 3;
			triangles[triIndex] = 0;
			triangles[triIndex + 1] = next;
			triangles[triIndex + 2] = current;
			// v runs from 0 at the centre to 1 at the rim, and u stays 0.
			uvs[current] = new Vector2(0f, 1f);
		}
		Array.Fill(colors, color);
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = uvs;
		mesh.colors = colors;
		meshRenderer.sortingLayerName = sortingLayerName;
		meshRenderer.material.mainTexture = texture;
	}

	public void SetRadius(float radius)
	{
		if (!(mesh == null))
		{
			float stepDegree = 360f / prec;
			for (int i = 0; i < prec; i++)
			{
				float angle = Mathf.Deg2Rad * stepDegree * i;
				float x = Mathf.Cos(angle) * radius;
				float y = Mathf.Sin(angle) * radius;
				vertices[i + 1] = new Vector3(x, y);
			}
			mesh.vertices = vertices;
			mesh.colors = colors;
			// The bounds are set by hand because the vertices move; a box 2 × radius wide covers
			// the whole circle.
			meshRenderer.localBounds = new Bounds(Vector3.zero, Vector3.one * radius * 2f);
		}
	}

	public void SetColor(Color color)
	{
		meshRenderer.material.SetColor("_Color", color);
	}
}
