/*
 * Shows a skill seed and a paged party-member picker. Blooming sets the chosen member's skill to
 * the seed's skill and stores the member back through PartyUpdateMember.
 */
using UnityEngine;
using System.Collections;

public class FlowerSeedSkillPanel : FlowerSeedPanel
{
    [SerializeField]
    private SkillPanel skillPanel;
    [SerializeField]
    private SeedTargetSelector selector;
    [SerializeField, Disabled]
    private CharaSkill skill;

    protected override void SetupImpl(FlowerSeed seed)
    {
        skill = seed.Skill.Value;
        skillPanel.Setup(skill, true);
        selector.Setup();
    }

    internal override bool UpdateInput() => selector.UpdateInput();

    protected override IEnumerator BloomImpl()
    {
        CharaData chara = selector.Selected.Data;
        chara._skill = skill;
        // The edited member goes to PartyUpdateMember, which stores the new skill in the party.
        FluffySession.PartyUpdateMember(chara);
        yield return msg.PopMessage(null, null, $"{chara.name} が\nスキルを習得した！");
    }
}
