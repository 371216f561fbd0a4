/*
 * Shows a gene seed with a party-member picker, and blooming merges the seed's genes into the
 * chosen member.
 */
using UnityEngine;
using System.Collections;

public class FlowerSeedGenePanel : FlowerSeedPanel
{
    [SerializeField]
    private GeneBars geneBars;
    [SerializeField]
    private SeedTargetSelector selector;
    [SerializeField, Disabled]
    private CharaParameterC gene;

    protected override void SetupImpl(FlowerSeed seed)
    {
        gene = seed.Gene.Value;
        geneBars.Setup(gene);
        selector.Setup();
    }

    /// <summary>
    /// Paging between members consumes the input, which holds the bloom gauge still while
    /// switching.
    /// </summary>
    internal override bool UpdateInput() => selector.UpdateInput();

    protected override IEnumerator BloomImpl()
    {
        CharaData chara = selector.Selected.Data;
        // The new genes are the average of member and seed, so 40 and 60 give 50, and a tenth of
        // that, 5, is added to parameters.
        var newGenes = (chara.gene + gene).Multiply(() => 0.5f);
        chara.param += newGenes.Multiply(() => 0.1f).ToParameter();
        chara.gene.ApplyBest(newGenes);
        FluffySession.PartyUpdateMember(chara);
        yield return msg.PopMessage(null, null, $"{chara.name} が\nすこし成長した！");
    }
}
