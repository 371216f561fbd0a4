/*
 * Slides a shadow from a point to its mirror through the origin over a given number of 60 Hz
 * ticks, then hides it.
 */
using UnityEngine;

public class EffectShadow : MonoBehaviour, IUpdateSync
{
	private Vector2 pos;

	private Vector2 target;

	private float speed;

	public bool UpdateEnabled
	{
		get
		{
			return base.enabled;
		}
		set
		{
			base.enabled = value;
		}
	}

	public void Setup(Vector2 from, int frame)
	{
		pos = from;
		target = -from;
		// The path length is twice |from|: from (30, 0) with frame 60 gives length 60 and speed 60
		// per second, so it arrives after 60 ticks.
		speed = 60f / (float)frame * (target - pos).magnitude;
		GetComponent<SpriteRenderer>().flipX = from.x > 0f;
		base.transform.localPosition = pos;
	}

	private void FixedUpdate()
	{
		pos = Vector2.MoveTowards(pos, target, speed * Time.fixedDeltaTime);
		base.transform.localPosition = pos;
		if (pos == target)
		{
			base.gameObject.SetActive(value: false);
		}
	}
}
