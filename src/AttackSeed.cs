/*
 * Thrown seed that raises range.s to at least 2 and uses height as the default throw magnitude.
 */
using UnityEngine;

public class AttackSeed : AttackThrowObject
{
	[SerializeField]
	private float height = 32f;

    public override void Setup(IMember owner, Vector2 target, TileRange range, float? throwMagnitude = null, bool isBig = false)
	{
		if (range.s < 2)
		{
			range.s = 2;
		}
		base.Setup(owner, target, range, throwMagnitude ?? height, isBig);
	}
}
