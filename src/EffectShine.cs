/*
 * Spins a shine whose scale combines a cosine pulse, a grow-in over expandSec, a shrink-out after
 * Close, and an extra multiplier eased toward SetPlusScale targets. Setup resets the timers. Close
 * either destroys the object at once or after 2 × expandSec.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class EffectShine : MonoBehaviour
{
	[SerializeField]
	private float rotateSpeed = 360f;

	[SerializeField]
	private float expandSec = 0.5f;

	private float progress;

	private float? closing;

	private float targetScale = 1f;

	private float plusScale = 1f;

	private float scaleSpeed;

	public void Setup()
	{
		progress = 0f;
		closing = null;
		UpdateScale();
		base.gameObject.SetActive(value: true);
	}

	public void Close(bool immediate)
	{
		if (immediate)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
		else
		{
			// UpdateScale shrinks the shine linearly to zero at this time, and then it is
			// destroyed.
			closing = progress + expandSec * 2f;
		}
	}

	public void SetPlusScale(float scale, float duration)
	{
		targetScale = scale;
		if (duration > 0f)
		{
			// The rate is taken from the current plusScale. Only a positive rate eases; a
			// shrinking target or zero duration jumps there on the next tick.
			scaleSpeed = (targetScale - plusScale) / duration;
		}
		else
		{
			scaleSpeed = 0f;
		}
	}

	private void FixedUpdate()
	{
		base.transform.Rotate(0f, 0f, rotateSpeed * Time.fixedDeltaTime);
		progress += Time.fixedDeltaTime;
		if (plusScale != targetScale)
		{
			if (scaleSpeed > 0f)
			{
				plusScale = Mathf.MoveTowards(plusScale, targetScale, scaleSpeed * Time.fixedDeltaTime);
			}
			else
			{
				plusScale = targetScale;
			}
		}
		UpdateScale();
		if (closing.HasValue && progress >= closing.Value)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private void UpdateScale()
	{
		// The pulse is ±10%, and its angular rate grows with rotateSpeed: 360 gives 5 × 2.2 = 11
		// rad/s.
		float scale = 1f + 0.1f * MathF.Cos(5f * (1f + rotateSpeed / 300f) * progress);
		if (progress < expandSec)
		{
			scale *= progress / expandSec;
		}
		if (closing.HasValue)
		{
			scale *= (closing.Value - progress) / (expandSec * 2f);
		}
		scale *= plusScale;
		base.transform.localScale = new Vector3(scale, scale, 1f);
	}
}
