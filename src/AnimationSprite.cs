/*
 * Plays a list of sprites on fixed ticks, showing a new image every tempo ticks. The flip and turn
 * patterns play the list twice, with the second pass mirrored; turn also plays that pass in
 * reverse. Setup must run before anything plays, since FixedUpdate does nothing while the renderer
 * is unset. With loop off, the object deactivates once the index passes the last image.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class AnimationSprite : MonoBehaviour, IUpdateSync
{
	public enum LoopPattern
	{
		one,
		flip,
		turn
	}

	[SerializeField]
	private int tempo = 4;

	[SerializeField]
	private LoopPattern pattern = LoopPattern.flip;

	[SerializeField]
	private bool loop = true;

	[SerializeField]
	private List<Sprite> sprites;

	private SpriteRenderer spriteRendere;

	private int frame;

	private ChangeDetector<int> indexDetector = new ChangeDetector<int>(-1);

	private int animeCount;

	private int scale = 1;

	private int dir = 1;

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

	public int Scale
	{
		get
		{
			return scale;
		}
		set
		{
			scale = value;
			ApplyScale(1f, 1f);
		}
	}

	public int Dir
	{
		get
		{
			return dir;
		}
		set
		{
			dir = value;
			spriteRendere.flipX = dir > 0;
		}
	}

	public virtual void Setup()
	{
		spriteRendere = GetComponent<SpriteRenderer>();
		frame = 0;
		// Patterns other than one double the index range: 3 sprites give indices 0–5, where 0–2
		// are the first pass and 3–5 the second.
		animeCount = sprites.Count * ((pattern != LoopPattern.one) ? 2 : 1);
		if (BattleEngine.env.CurrentType == PlaceType.water)
		{
			spriteRendere.color = Color.white;
		}
		else
		{
			spriteRendere.color = new Color(1f, 0.9f, 0.9f);
		}
		UpdateImage(0);
		base.gameObject.SetActive(value: true);
	}

	private void FixedUpdate()
	{
		if (!(spriteRendere == null) && animeCount != 0)
		{
			frame++;
			int index = frame / tempo;
			if (!loop && index >= animeCount)
			{
				base.gameObject.SetActive(value: false);
				return;
			}
			index %= animeCount;
			// The image is redrawn only when the index changes, and resetting frame at index 0
			// keeps the counter bounded.
			if (indexDetector.Update(index))
			{
				UpdateImage(index);
				if (index == 0)
				{
					frame = 0;
				}
			}
		}
	}

	protected virtual void UpdateImage(int index)
	{
		bool secondHalf = index >= sprites.Count;
		// The second half always shows the opposite flip of the first, relative to the facing in
		// dir.
		spriteRendere.flipX = !(secondHalf == dir > 0);
		index %= sprites.Count;
		if (secondHalf && pattern == LoopPattern.turn)
		{
			// With 3 sprites, turn maps index 3 to sprite 2 and index 5 to sprite 0.
			index = sprites.Count - index - 1;
		}
		spriteRendere.sprite = sprites[index];
	}

	public void ApplyScale(float x, float y)
	{
		spriteRendere.transform.localScale = new Vector3(Scale * x, Scale * y, 1f);
	}
}
