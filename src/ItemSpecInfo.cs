/*
 * Fills an item detail view with its info text, skill and stat bonuses. Each part is optional, and
 * a null item only resets the info text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemSpecInfo : MonoBehaviour
{
	[SerializeField]
	private InfoTexts info = null;
	[SerializeField]
	private SkillPanel skillPanel = null;

	[SerializeField]
	private CharaParamLabel hp = null;
	[SerializeField]
	private CharaParamLabel atk = null;
	[SerializeField]
	private CharaParamLabel def = null;
	[SerializeField]
	private CharaParamLabel men = null;

	internal void Set(ItemID? item)
	{
		if (!item.HasValue)
        {
			info.Set((InfoData)null);
			return;
        }
		if (info != null)
		{
			info.Set(InfoTable<ItemID>.Instance.GetInfo(item.Value));
		}

		if (skillPanel != null)
		{
			skillPanel.Setup(item.Value.ItemSkill(), true);
		}

		// The hp label being set stands for all four labels. A missing bonus shows "-", and "#,0"
		// turns 1234 into "1,234".
		if (hp != null)
		{
			var bonus = item.Value.PlusBonus();
			hp.SetValue(bonus?.hp.ToString("#,0") ?? "-");
			atk.SetValue(bonus?.atk.ToString("#,0") ?? "-");
			def.SetValue(bonus?.def.ToString("#,0") ?? "-");
			men.SetValue(bonus?.men.ToString("#,0") ?? "-");
		}
	}
}
