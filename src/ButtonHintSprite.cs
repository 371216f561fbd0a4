/*
 * Shows a button's display name as a centred row of glyph sprites and stretches its backing sprite
 * to fit. Pooled renderers are cleared and the row is rebuilt on Start and on every fixed tick
 * where the input helper reports a change.
 */
using UnityEngine;

public class ButtonHintSprite : MonoBehaviour
{
	[SerializeField]
	private CButton button;

	[SerializeField]
	private SpriteRenderer text;

	[SerializeField]
	private GameObject container;

	private FluffyInputHelper helper = new FluffyInputHelper();

	private ComponentPool<SpriteRenderer> textPool = new ComponentPool<SpriteRenderer>();

	private void Start()
	{
		UpdateLabel();
	}

	private void FixedUpdate()
	{
		if (helper.CheckChanged())
		{
			UpdateLabel();
		}
	}

	public void UpdateLabel()
	{
		textPool.ClearAll();
		SingletonMonoBehaviour<DamageTextBundle>.Instance.GetSprites(button.DisplayName(), out var sprites);
		SpriteRenderer backing = GetComponent<SpriteRenderer>();
		int count = sprites.Count;
		// x starts at a 1-pixel inset. Two 8-wide glyphs end at 1 + 6 + 6 = 13, which shifts the
		// container by -6.5 and makes the backing 17 wide.
		float totalWidth = 1f;
		for (int i = 0; i < count; i++)
		{
			Sprite sprite = sprites[i];
			SpriteRenderer spriteRenderer = textPool.Get(text, container.transform);
			spriteRenderer.gameObject.SetActive(value: true);
			spriteRenderer.sprite = sprite;
			spriteRenderer.transform.localPosition = new Vector3(totalWidth, -2.5f, 0f);
			// Each glyph overlaps the next by 2 pixels, and totalWidth ends as the total width.
			totalWidth += sprite.rect.width - 2f;
		}
		// Shifting by half the width centres the row on this object.
		container.transform.localPosition = new Vector3((0f - totalWidth) / 2f, 0f, 0f);
		backing.size = new Vector2(totalWidth + 4f, backing.size.y);
	}
}
