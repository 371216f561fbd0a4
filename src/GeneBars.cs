/*
 * Sizes four horizontal bars for hp, attack, defense and mental values so that the largest value
 * fills fullWidth and the others scale in proportion to it; hp is halved before it is compared.
 */
using UnityEngine;
using UnityEngine.UI;

public class GeneBars : MonoBehaviour
{
	[SerializeField]
	private float fullWidth;
	[SerializeField]
	private Image hpBar;
	[SerializeField]
	private Image atkBar;
	[SerializeField]
	private Image defBar;
	[SerializeField]
	private Image menBar;

	public void Setup(CharaParameterC gene)
	{
		// Example: hp 200 and atk 80 make the halved hp of 100 the maximum, so the atk bar gets
		// 80/100 of fullWidth.
		var hp = gene.hp / 2;
		var max = Mathf.Max(hp, gene.atk, gene.def, gene.men);
		hpBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, fullWidth * hp / max);
		atkBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, fullWidth * gene.atk / max);
		defBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, fullWidth * gene.def / max);
		menBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, fullWidth * gene.men / max);
	}
}
