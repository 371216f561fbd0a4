/*
 * Builds the invisible walls and decorative edges around the movement rectangle. SetLimit places
 * four child box colliders just inside the limit, each as thick as its margin side. It then
 * destroys every previously created edge sprite except the template and rebuilds strips along the
 * top, sides and bottom from copies of that template. The strips are recorded per direction for
 * Edge. Margin also feeds BattleField.InnerLimit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// フィールド範囲外かを判定する用の
/// </summary>
public class BattleLimitGuard : MonoBehaviour
{
	[SerializeField] private RectOffset margin;
	[SerializeField] private float spriteOffset = 8f;

	[SerializeField] private SpriteRenderer edge;

	/// <summary>
	/// The lists are emptied and refilled on each SetLimit call. The template renderer is always
	/// the first entry under top.
	/// </summary>
	private readonly Dictionary<GuardDirection, List<SpriteRenderer>> edges = new()
	{
		{ GuardDirection.top, new List<SpriteRenderer>() },
		{ GuardDirection.bottom, new List<SpriteRenderer>() },
		{ GuardDirection.left, new List<SpriteRenderer>() },
		{ GuardDirection.right, new List<SpriteRenderer>() },
	};

	public RectOffset Margin => margin;

	internal void SetLimit(RectInt limit, Sprite edgeSprite, PlaceType placeType)
	{
		// Needs at least four child BoxCollider2D components. They are taken in hierarchy order
		// and renamed on every call as bottom, top, left, right, so fewer than four throws.
		BoxCollider2D[] boxes = GetComponentsInChildren<BoxCollider2D>();
		boxes[0].name = "bottom";
		// Each collider is centred half a margin inside its edge, using integer division. With
		// yMin -192 and a bottom margin of 32, the offset is y -176.
		boxes[0].offset = new Vector2(0, limit.yMin + margin.bottom / 2);
		boxes[0].size = new Vector2(limit.width, margin.bottom);
		boxes[1].name = "top";
		boxes[1].offset = new Vector2(0, limit.yMax - margin.top / 2);
		boxes[1].size = new Vector2(limit.width, margin.top);
		boxes[2].name = "left";
		boxes[2].offset = new Vector2(limit.xMin + margin.left / 2, 0);
		boxes[2].size = new Vector2(margin.left, limit.height);
		boxes[3].name = "right";
		boxes[3].offset = new Vector2(limit.xMax - margin.right / 2, 0);
		boxes[3].size = new Vector2(margin.right, limit.height);

		// Includes inactive children, so copies made by an earlier call are removed rather than
		// piling up.
		foreach (var item in GetComponentsInChildren<SpriteRenderer>(true))
		{
			if (item != edge)
			{
				Destroy(item.gameObject);
			}
		}
		foreach (var list in edges.Values)
		{
			list.Clear();
		}

		const int width = 32;
		const int length = 64;
		float top = limit.yMax - margin.top + width + spriteOffset;
		edge.sprite = edgeSprite;
		edge.size = new Vector2(limit.width + width, length);
		edge.transform.localPosition = new Vector3(0, top);
		// This writes to the shared material, so every renderer using that material, including the
		// copies made below, sees the value.
		edge.sharedMaterial.SetInt(Shader.PropertyToID("_PartyColor"), 0);
		edges[GuardDirection.top].Add(edge);

		// The second top strip is 32 wider and 32 lower than the first.
		var secondary = Instantiate(edge, edge.transform.parent);
		secondary.size = new Vector2(limit.width + 2 * width, length);
		secondary.transform.localPosition = new Vector3(0, top - 32);
		edges[GuardDirection.top].Add(secondary);

		// Side strips start 64 below the first top strip and step down 32 each row. The horizontal
		// offset alternates 0, 16, 0, 16 because width/2 - offset flips between those values.
		int offset = 0;
		top -= 64f;
		while (top >= limit.yMin)
		{
			var left = Instantiate(edge, edge.transform.parent);
			left.size = new Vector2(2 * margin.left, length);
			left.transform.localPosition = new Vector3(limit.xMin - offset - spriteOffset, top);
			edges[GuardDirection.left].Add(left);
			var right = Instantiate(edge, edge.transform.parent);
			right.size = new Vector2(2 * margin.right, length);
			right.transform.localPosition = new Vector3(limit.xMax + offset + spriteOffset, top);
			edges[GuardDirection.right].Add(right);

			top -= 32;
			offset = width / 2 - offset;
		}

		// Adds two bottom strips. The second is 32 wider and 40 lower than the first.
		top = limit.yMin + margin.bottom - 32 - spriteOffset;
		for (int i = 0; i < 2; i++)
		{
			var bottom = Instantiate(edge, edge.transform.parent);
			bottom.size = new Vector2(limit.width + (i + 1) * width, length);
			bottom.transform.localPosition = new Vector3(0, top);
			edges[GuardDirection.bottom].Add(bottom);

			top -= 32 + 8;
		}
	}

	public List<SpriteRenderer> Edge(GuardDirection dir)
	{
		return edges[dir];
	}
}
