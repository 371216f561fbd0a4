/*
 * Shows a character seed with its power, bonus souls, race, sprite, summary and gene graph.
 * Blooming passes the character to PartyUpdateMember and then announces that it joined.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class FlowerSeedCharaPanel : FlowerSeedPanel
{
    [SerializeField]
    private Material spriteMat;
    [SerializeField]
    private Text powerText;
    [SerializeField]
    private Text soulText;
    [SerializeField]
    private Text raceText;
    [SerializeField]
    private CharaThumbnail charaImage;
    [SerializeField]
    private GeneGraphH gene;
    [SerializeField]
    private CharaShortInfo shortInfo;
    [SerializeField, Disabled]
    private CharaData chara;

    protected override void SetupImpl(FlowerSeed seed)
    {
        chara = seed.Chara.Value;
        // Power is shown with thousands separators, so 12345 becomes "12,345".
        powerText.text = BattleMath.CalcPower(in chara).ToString("#,0");
        // Bonus souls appear only when positive, so 3 gives "+3", while zero or less leaves the
        // text empty.
        soulText.text = chara.souls > 0 ? $"+{chara.souls}" : "";
        raceText.text = InfoTable<CharaRace>.Instance.GetInfo(chara.Race).name;
        // The sprite gets the player party's colour applied to the material.
        charaImage.material = spriteMat.Apply(PartyColor.player);
        charaImage.sprite = CharaLoader.Sp.MainSprite(chara.Race);
        shortInfo.Setup(new MemberData(chara));
        gene.Setup(chara.Race, chara.gene);
    }

    protected override IEnumerator BloomImpl()
    {
        FluffySession.PartyUpdateMember(chara);
        yield return msg.PopMessage(null, null, $"{chara.name} が\n仲間になった！");
    }
}
