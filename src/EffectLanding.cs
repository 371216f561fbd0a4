/*
 * Runs the base animation Setup, then sets position, scale and facing.
 */
using UnityEngine;

public class EffectLanding : AnimationSprite
{
	public void Setup(Vector2 pos, int scale, int dir)
	{
		Setup();
		base.transform.localPosition = pos;
		Scale = scale;
		Dir = dir;
	}
}
