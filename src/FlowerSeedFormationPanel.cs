/*
 * Shows a formation seed by name and layout. Blooming teaches the formation to the party, makes it
 * the selected one, then reports the change.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class FlowerSeedFormationPanel : FlowerSeedPanel
{
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private FormationPositions pos;
    [SerializeField, Disabled]
    private Formation formation;

    protected override void SetupImpl(FlowerSeed seed)
    {
        formation = seed.Formation.Value;
        nameText.text = InfoTable<Formation>.Instance.GetInfo(formation).name;
        pos.Setup(formation);
    }

    protected override IEnumerator BloomImpl()
    {
        FluffySession.PartyLearnFormation(formation);
        FluffySession.PartySelectFormation(formation);
        // nameText still holds the name set in SetupImpl, so the message matches what the panel
        // showed.
        return msg.PopMessage(null, null, $"フォーメーションを\n{nameText.text} にへんこうした！");
    }
}
