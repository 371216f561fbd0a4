/*
 * Compact stat row for a member. Setup writes the level, max HP, ATK, DEF and MEN as text and
 * manages an optional child SkillPanel, searched once among inactive children as well.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharaShortInfo : MonoBehaviour
{
    [SerializeField]
    private Text levelText;
    [SerializeField]
    private Text hpText;
    [SerializeField]
    private Text strText;
    [SerializeField]
    private Text defText;
    [SerializeField]
    private Text menText;

    [SerializeField]
    private bool skillPlaceholder;

    private SkillPanel skillPanel;

    public void Setup(MemberData member)
    {
        if (skillPanel == null)
            skillPanel = GetComponentInChildren<SkillPanel>(true);

        // The level text starts with a space before "Lv.", so 5 shows as " Lv.5".
        levelText.text = " Lv." + member.Data.level.ToString();
        hpText.text = member.Computed.Health.MaxHP.ToString();
        strText.text = member.Computed.Battle.ATK.ToString();
        defText.text = member.Computed.Battle.DEF.ToString();
        menText.text = member.Computed.Battle.MEN.ToString();

        // Skill handling is skipped entirely when no SkillPanel exists under this object.
        if (skillPanel != null)
        {
            var skill = member.Data.Skill;
            // A member without a skill gets an empty panel (Setup with null) when skillPlaceholder
            // is set; otherwise the panel is hidden.
            if (skill.id != SkillID.none)
            {
                skillPanel.gameObject.SetActive(true);
                skillPanel.Setup(skill, true);
            }
            else
            {
                if (skillPlaceholder)
                {
                    skillPanel.gameObject.SetActive(true);
                    skillPanel.Setup(null, true);
                }
                else
                {
                    skillPanel.gameObject.SetActive(false);
                }
            }
        }
    }
}
