/*
 * Moves a particle whose lifetime is its Animation. Setup resets position, zeroes the public
 * Scale, randomises alpha and can seek into the clip. Each fixed tick moves the particle straight
 * up, or along a custom path of the clip's normalised time, and scales it by baseScale × Scale. It
 * hides once the animation stops playing.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class EffectSoul : MonoBehaviour, IUpdateSync
{
	private Vector2 pos;

	private Vector2 vector;

	private float ang;

	private float rotate;

	private SpriteRenderer spriteRendere;

	private Animation anime;

	private float baseScale = 1f;

	private Func<float, Vector2> pathFunc;

	public float Scale;

	public bool UpdateEnabled
	{
		get
		{
			return base.enabled;
		}
		set
		{
			base.enabled = value;
			if (anime != null)
			{
				foreach (AnimationState item in anime)
				{
					// Pausing also sets the animation states' speed to 0, so the clip time and
					// isPlaying freeze with the movement.
					item.speed = (value ? 1 : 0);
				}
			}
		}
	}

	public void Setup(Vector2 start, float baseScale, float speed, float rotate, Color color, float step = 0f)
	{
		this.baseScale = baseScale;
		pos = start;
		vector = new Vector2(0f, baseScale * speed);
		ang = 0f;
		this.rotate = rotate;
		Scale = 0f;
		pathFunc = null;
		spriteRendere = GetComponent<SpriteRenderer>();
		// Alpha is three quarters of the given alpha plus a quarter of a random ratio.
		color.a = 0.75f * color.a + 0.25f * Util.RandRatio();
		spriteRendere.color = color;
		anime = GetComponent<Animation>();
		if (step > 0f)
		{
			// A positive step starts the clip partway through.
			anime[anime.clip.name].time = step;
		}
		base.transform.localPosition = pos;
		base.transform.localScale = new Vector3(Scale, Scale);
		base.gameObject.SetActive(value: true);
	}

	public void SetCustomAnimation(float animationSpeed, Func<float, Vector2> func)
	{
		foreach (AnimationState item in anime)
		{
			if (item.enabled)
			{
				item.speed = animationSpeed;
			}
		}
		pathFunc = func;
	}

	private void FixedUpdate()
	{
		if (pathFunc != null)
		{
			// The path receives the clip's normalised time, so the speed given to
			// SetCustomAnimation sets how fast the path is traced.
			pos = pathFunc(anime[anime.clip.name].normalizedTime);
		}
		else
		{
			pos += vector * Time.fixedDeltaTime;
		}
		base.transform.localPosition = pos;
		base.transform.localScale = new Vector3(baseScale * Scale, baseScale * Scale);
		if (rotate != 0f)
		{
			// rotate is added in degrees per tick, not per second.
			ang += rotate;
			base.transform.localRotation = Quaternion.Euler(0f, 0f, ang);
		}
		if (!anime.isPlaying)
		{
			base.gameObject.SetActive(value: false);
		}
	}
}
