/*
 * Animates a flower seed. Setup gives the body its own copy of the material with the dark flag
 * set. Pop activates the object and grows it in, and Bloom pulses the scale and swaps in the
 * flower sprite. Both coroutines step once per fixed update and finish after about 0.25 s, since
 * motion advances by fixedDeltaTime*4.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 花の種
/// </summary>
public class FlowerBubObject : MonoBehaviour
{
	[SerializeField] private Sprite flowerSprite;
	[SerializeField] private SpriteRenderer body;
	[SerializeField] private SpriteRenderer shadow;
	[SerializeField] private Material material;

	public void Setup(FlowerSeed seed)
	{
		// 花の種はマテリアルを個別に差し替える
		var grayMat = new Material(material);
		grayMat.SetInt(Shader.PropertyToID("_PartyColor"), seed.IsDark ? 1 : 0);
		body.material = grayMat;
	}
	public IEnumerator Pop()
	{
		gameObject.SetActive(true);
		float motion = 0;

		while (motion < 1)
		{
			motion = Mathf.MoveTowards(motion, 1, Time.fixedDeltaTime * 4f);
			// スプライトのアニメーション
			float scale = motion * motion * (-5 * motion + 6);
			body.transform.localScale = new Vector3(scale, scale, 1);
			yield return new WaitForFixedUpdate();
		}
	}
	public IEnumerator Bloom()
	{
		float motion = 0;

		while (motion < 1)
		{
			float prev = motion;

			const float max = 1f;
			const float over = 1f;
			motion = Mathf.MoveTowards(motion, max, Time.fixedDeltaTime * 4f);

			// スプライトのアニメーション
			float scale = 1 - 0.8f * motion * (motion - max) * (3 * motion - over);
			if (prev < 0.3f && motion >= 0.3f)
			{
				body.sprite = flowerSprite;
			}
			body.transform.localScale = new Vector3(scale, scale, 1f);
			yield return new WaitForFixedUpdate();

		}
	}
}
