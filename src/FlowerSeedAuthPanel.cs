/*
 * Shows a family-trust seed with the family's icon and name. Blooming sets that family's auth
 * event flag so its members can join at random, then pops a message naming the family.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class FlowerSeedAuthPanel : FlowerSeedPanel
{
    [SerializeField]
    private Image authImage;
    [SerializeField]
    private Text authText;
    [SerializeField, Disabled]
    private EventFlag authKey;
    string familyName;

    protected override void SetupImpl(FlowerSeed seed)
    {
        var family = seed.Auth.Value;
        // AuthKey returns a nullable flag, and .Value throws for a family that has none.
        authKey = family.AuthKey().Value;
        authImage.sprite = CharaLoader.Sp.FamilyIcon(family);
        familyName = InfoTable<CharaFamily>.Instance.GetInfo(family).name;
        authText.text = $"{familyName} がランダムで仲間になるようになる";
    }
    /// <summary>
    /// This is not an iterator, so the flag is set as soon as Bloom calls it, before the message
    /// appears.
    /// </summary>
    protected override IEnumerator BloomImpl()
    {
        FluffySession.SetEventFlag(authKey);
        return msg.PopMessage(null, null, $"今後 {familyName} が\n仲間に選ばれるようになった！");
    }
}
