/*
 * Snaps each object's local x and y to the nearest multiple of cellSize, sets z to 0 on moved
 * objects, and reports whether any moved.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonoQuantizer
{
	public static bool QuantizePosition<T>(IReadOnlyList<T> objects, int cellSize)
		where T : MonoBehaviour
	{
		// A zero cell size changes nothing and returns false.
		if(cellSize == 0){ return false; }

		float divSize = 1f / cellSize;
		bool isModified = false;
		for(int i=0; i<objects.Count; i++) {
			var t = objects[i].transform;
			var prev = (Vector2)t.localPosition;

			// For example, cellSize 16 and x 23: 23/16 = 1.4375 rounds to 1, giving 16.
			float x = Mathf.Round(prev.x * divSize) * cellSize;
			float y = Mathf.Round(prev.y * divSize) * cellSize;
			if(x != prev.x || y != prev.y) {
				t.localPosition = new Vector3(x, y, 0f);
				isModified = true;
			}
		}
		return isModified;
	}
}
