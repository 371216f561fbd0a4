/*
 * Animates a cocoon sprite through two coroutines. Pop raises the shrunken, half-transparent body,
 * holds it at the top, then drops it to half height while it grows and becomes opaque. Break steps
 * through the break sprites at a fixed rate and then hides the object. Setup places the cocoon
 * hidden until Pop runs, and ClearAll hides it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EffectCocoon : MonoBehaviour, IPoolClearable
{
	[SerializeField]
	private float popSec = 1f;

	[SerializeField]
	private float popScale = 0.1f;

	[SerializeField]
	private float waitSec = 1f;

	[SerializeField]
	private float dropSec = 2f;

	[SerializeField]
	private float topY = 80f;

	[SerializeField]
	private int breakTempo = 4;

	[SerializeField]
	private SpriteRenderer body;

	[SerializeField]
	private List<Sprite> breakSprites;

	public void Setup(Vector2 pos)
	{
		base.transform.localPosition = pos;
		base.gameObject.SetActive(value: false);
	}

	public IEnumerator Pop()
	{
		base.gameObject.SetActive(value: true);
		Vector3 pos = body.transform.localPosition;
		Vector3 scale = body.transform.localScale;
		Color color = body.color;
		// With the defaults, the phases total 1 + 1 + 2 = 4 seconds. MoveTowards clamps t to
		// total, so the loop ends exactly there.
		float total = popSec + waitSec + dropSec;
		float t = 0f;
		while (t < total)
		{
			t = Mathf.MoveTowards(t, total, Time.deltaTime);
			if (t < popSec)
			{
				float time = Util.EaseInOut(t);
				pos.y = time * topY;
				body.transform.localPosition = pos;
				// Scale and alpha are written only when they differ, so repeated frames skip
				// redundant assignments.
				if (scale.x != popScale)
				{
					scale.x = popScale;
					scale.y = popScale;
					body.transform.localScale = scale;
				}
				if (color.a != 0.5f)
				{
					color.a = 0.5f;
					body.color = color;
				}
			}
			else if (t < popSec + waitSec)
			{
				if (pos.y != topY)
				{
					pos.y = topY;
					body.transform.localPosition = pos;
				}
			}
			else
			{
				// Drop progress is normalised over dropSec: t = 3 with the defaults gives 0.5
				// before easing.
				float dropTime = Util.EaseInOut((t - popSec - waitSec) / dropSec);
				// The body ends at half the peak height, at 1 × 1.2 scale and fully opaque.
				pos.y = Mathf.Lerp(topY, topY / 2f, dropTime);
				body.transform.localPosition = pos;
				scale.x = Mathf.Lerp(popScale, 1f, dropTime);
				scale.y = Mathf.Lerp(popScale, 1.2f, dropTime);
				body.transform.localScale = scale;
				color.a = Mathf.Lerp(0.5f, 1f, dropTime);
				body.color = color;
			}
			yield return null;
		}
	}

	public IEnumerator Break()
	{
		Vector3 scale = body.transform.localScale;
		Color color = body.color;
		// Tempo counts 60 Hz ticks per sprite, so tempo 4 gives 15 sprites per second.
		float spritePerSec = 60f / breakTempo;
		int prev = -1;
		float t = 0f;
		while (true)
		{
			// The index comes from elapsed time, so a slow frame can skip sprites, and prev makes
			// sure each shown index is applied once.
			int index = Mathf.FloorToInt(t * spritePerSec);
			if (index != prev)
			{
				if (index >= breakSprites.Count)
				{
					break;
				}
				prev = index;
				body.sprite = breakSprites[index];
				// The final sprite is enlarged by 1.2 and made half transparent.
				if (index == breakSprites.Count - 1)
				{
					body.transform.localScale = scale * 1.2f;
					color.a = 0.5f;
					body.color = color;
				}
			}
			yield return null;
			// t grows only after the yield, so the first sprite shows at t = 0.
			t += Time.deltaTime;
		}
		base.gameObject.SetActive(value: false);
	}

	public void ClearAll()
	{
		base.gameObject.SetActive(value: false);
	}
}
