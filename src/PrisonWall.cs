/*
 * Sizes a prison ceiling and its collider, then lays the wall sprite across the width in 32-pixel
 * columns. A two-column gap is left starting at each hole index. The first segment reuses the
 * serialized wall renderer, and later segments are copies of it.
 */
using UnityEngine;

public class PrisonWall : MonoBehaviour
{
	[SerializeField] private SpriteRenderer ceil;
	[SerializeField] private SpriteRenderer wall;

	public void Setup(Sprite sprite, Vector2Int size, params int[] holes)
	{
		ceil.size = size;

		var boxCollider = ceil.GetComponent<BoxCollider2D>();
		boxCollider.size = size;
		boxCollider.offset = new Vector2(0, size.y / 2 - ceil.transform.localPosition.y);

		int prev = 0;
		// Width 256 gives 8 columns. With holes {3}, one segment covers columns 0..3 at x -80, the
		// gap covers 3..5, and a second segment covers 5..8 at x 80.
		int columnMax = size.x / 32;

		int holePos = 0;
		bool wallUsed = false;
		// 穴の位置と個数を見る
		while (prev < columnMax)
		{
			var next = columnMax;
			if (holes != null && holePos < holes.Length)
			{
				next = holes[holePos];
				holePos++;
			}

			if (prev < next)
			{
				var frame = wall;
				if (wallUsed)
				{
					frame = Instantiate(wall, transform);
				}
				wallUsed = true;

				frame.sprite = sprite;
				frame.size = new Vector2(32 * (next - prev), 64);
				frame.transform.localPosition = new Vector3((32 * (prev + next) - size.x) / 2, 0, 0);
			}

			// 2個あいたほうが気持ち良い
			prev = next + 2;
		}
	}
}
