/*
 * Shows an item seed by name, and blooming adds that item to the party inventory and announces it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class FlowerSeedItemPanel : FlowerSeedPanel
{
    [SerializeField]
    private Text nameText;
    [SerializeField, Disabled]
    private ItemID item;

    protected override void SetupImpl(FlowerSeed seed)
    {
        item = seed.Item.Value;
        nameText.text = InfoTable<ItemID>.Instance.GetInfo(item).name;
    }

    protected override IEnumerator BloomImpl()
    {
        FluffySession.PartyPushItem(item);
        var name = InfoTable<ItemID>.Instance.GetInfo(item).name;
        // The message uses the name shown in the panel since setup.
        yield return msg.PopMessage(null, null, $"{nameText.text} を手に入れた！");
    }
}
