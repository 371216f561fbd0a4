/*
 * Two-page detail panel for a party member. Setup can map the member through diffFunc. When that
 * returns a member, the panel shows the mapped member's values, and SetDiffArrow then marks each
 * change against the original with up or down arrows. SetParameter first resets the race, item,
 * skill, parameter and history arrows to zero, so arrows from an earlier Setup do not linger.
 * DisplayPage switches between page 0 (parameters and skill) and page 1 (gene graph and history).
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CharaInfoPanel : MonoBehaviour
{
    [SerializeField]
    private CharaThumbnail raceImage;
    [SerializeField]
    private Material spriteMaterial;
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Image familyIcon;

    [SerializeField]
    private Sprite walkSprite, swimSprite, floatSprite, fixSprite;
    [SerializeField]
    private Text raceText;
    [SerializeField]
    private Image moveIcon;
    [SerializeField]
    private Text moveText;
    [SerializeField]
    private Text levelText;
    [SerializeField]
    [Space]
    private UpDownArrow raceArrow;
    [SerializeField]
    private SkillPanel skillPanel;
    [SerializeField]
    private Text itemText;
    [SerializeField]
    private UpDownArrow itemArrow;
    [SerializeField]
    private CharaParamLabel[] paramLabels;

    [Space]
    [SerializeField]
    private GeneGraphH geneGraph;
    [SerializeField]
    private CharaParamLabel[] historyLabels;


    [Space]
    [SerializeField]
    private Image[] pageIcons;
    /// <summary>
    /// maxPage starts at 2 and drops to 1 in Awake when the first page icon is hidden; infoPage
    /// holds the page currently shown.
    /// </summary>
    int maxPage = 2, infoPage;

    [Space]
    [SerializeField]
    private bool currentHp;

    public int DisplayPage
    {
        get => infoPage;
        set
        {
            // Adding maxPage before the modulo wraps a step below zero: with two pages, -1 becomes
            // (-1+2)%2 = 1 and 2 becomes 0.
            infoPage = (value + maxPage) % maxPage;
            // Each page is toggled through the parent of its first element, so these elements must
            // sit under one container per page.
            paramLabels[0].transform.parent.gameObject.SetActive(infoPage == 0);
            skillPanel.transform.parent.gameObject.SetActive(infoPage == 0);
            geneGraph.transform.parent.gameObject.SetActive(infoPage == 1);
            historyLabels[0].transform.parent.gameObject.SetActive(infoPage == 1);
            for (int i = 0; i < pageIcons.Length; i++)
                pageIcons[i].color = i == infoPage ? Color.red : Color.white;
        }
    }

    float? baseOffset = null;
    private void Awake()
    {
        baseOffset = (transform as RectTransform).anchoredPosition.x;
        // A hidden first page icon means single-page mode, in which every DisplayPage value wraps
        // to page 0.
        if (!pageIcons[0].gameObject.activeInHierarchy)
            maxPage = 1;
        DisplayPage = 0;
    }

    public void Setup(MemberData member, PartyColor partyColor, Func<MemberData, MemberData> diffFunc = null)
    {
        // If diffFunc is missing or returns null, only the original member is shown and no diff
        // arrows are set.
        var nextMember = diffFunc?.Invoke(member);
        SetParameter(nextMember ?? member, partyColor);
        if (nextMember != null)
            SetDiffArrow(member, nextMember);
    }
    private void SetParameter(MemberData member, PartyColor partyColor)
    {
        raceImage.material = spriteMaterial.Apply(partyColor);
        // The player party faces the opposite way, so its sprite is not mirrored while others are
        // flipped horizontally.
        raceImage.transform.localScale = new(partyColor == PartyColor.player ? 1 : -1, 1, 1);
        nameText.text = member.Data.name;
        levelText.text = $"Lv.{member.Data.level}";

        if (member.Data.item != ItemID.none)
        {
            itemText.text = SingletonBehaviour<InfoTable<ItemID>>.Instance.GetInfo(member.Data.item).name;
            // The item text is narrowed to its preferred width so the box fits the item name.
            itemText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, itemText.preferredWidth);
            itemText.gameObject.SetActive(true);
        }
        else
        {
            itemText.gameObject.SetActive(false);
        }
        itemArrow.Set(0);

        var moveType = member.Computed.Physical.MoveType;
        moveIcon.sprite = moveType switch
        {
            MoveType.walk => walkSprite,
            MoveType.swim => swimSprite,
            MoveType.floating => floatSprite,
            MoveType.fix => fixSprite,
            _ => null
        };
        moveText.text = SingletonBehaviour<InfoTable<MoveType>>.Instance.GetInfo(moveType).name;

        var race = member.Data.Race;
        raceImage.sprite = CharaLoader.Sp.MainSprite(race);
        // A positive souls count adds "+N" to the race name, so 3 souls shows the name followed by
        // "+3".
        raceText.text = SingletonBehaviour<InfoTable<CharaRace>>.Instance.GetInfo(race).name + (member.Data.souls > 0 ? $"+{member.Data.souls}" : "");
        raceArrow.Set(0);
        familyIcon.sprite = CharaLoader.Sp.FamilyIcon(race.Family());

        skillPanel.Setup(member.Data.Skill, true);
        skillPanel.SetArrow(0);

        var computed = member.Computed;
        if (currentHp)
            paramLabels[0].SetValue(computed.Health.HP);
        else
            paramLabels[0].SetValue(computed.Health.MaxHP);
        paramLabels[1].SetValue(computed.Battle.ATK);
        paramLabels[2].SetValue(computed.Battle.DEF);
        paramLabels[3].SetValue(computed.Battle.MEN);
        paramLabels[4].SetWeight(computed.Physical.Weight);
        paramLabels[5].SetRange(computed.Weapon.Range);
        paramLabels[6].SetTempo(computed.Weapon.CoolTime);
        paramLabels[7].SetSpeed(computed.Physical.WalkSpeed);
        foreach (var label in paramLabels)
            label.SetArrow(0);

        if (geneGraph != null)
        {
            geneGraph.Setup(race, member.Data.gene);
        }
        // History labels are filled only when at least four are wired; the first four show
        // battles, defeats, max damage and downs in that order.
        if (historyLabels.Length >= 4)
        {
            historyLabels[0].SetValue(member.Data.history.battles);
            historyLabels[1].SetValue(member.Data.history.defeats);
            historyLabels[2].SetValue(member.Data.history.maxDamage);
            historyLabels[3].SetValue(member.Data.history.downs);
            foreach (var label in historyLabels)
                label.SetArrow(0);
        }
    }

    private void SetDiffArrow(MemberData member, MemberData next)
    {
        var nextRace = next.Data.Race;
        // A changed race points down when it equals the member's _race field and up otherwise.
        if (nextRace != member.Data.Race)
        {
            if (nextRace == member.Data._race)
                raceArrow.Set(-1);
            else
                raceArrow.Set(1);
        }

        var nextItem = next.Data.item;
        // The item arrow points up only for a different, non-empty item; removing an item leaves
        // the arrow at zero.
        if (member.Data.item != nextItem && nextItem != ItemID.none)
        {
            itemArrow.Set(1);
        }

        var mSkill = member.Data.Skill;
        var nSkill = next.Data.Skill;
        // Losing an equipped skill points down; otherwise any change of skill id points up.
        if (!nSkill.isEquiped && mSkill.isEquiped)
        {
            skillPanel.SetArrow(-1);
        }
        else if (nSkill.id != mSkill.id)
        {
            skillPanel.SetArrow(1);
        }

        paramLabels[0].SetDiff(next.Computed.Health.MaxHP, member.Computed.Health.MaxHP);
        paramLabels[1].SetDiff(next.Computed.Battle.ATK, member.Computed.Battle.ATK);
        paramLabels[2].SetDiff(next.Computed.Battle.DEF, member.Computed.Battle.DEF);
        paramLabels[3].SetDiff(next.Computed.Battle.MEN, member.Computed.Battle.MEN);
        paramLabels[4].SetArrow(CompareFloat(next.Computed.Physical.Weight, member.Computed.Physical.Weight));
        // Range is compared only through its e component.
        paramLabels[5].SetArrow(CompareFloat(next.Computed.Weapon.Range.e, member.Computed.Weapon.Range.e));
        // Cool time is negated so that a shorter cool time reads as an improvement: next 0.8
        // against 1.0 gives -1, which is shown as an up arrow.
        paramLabels[6].SetArrow(-CompareFloat(next.Computed.Weapon.CoolTime, member.Computed.Weapon.CoolTime));
        paramLabels[7].SetArrow(CompareFloat(next.Computed.Physical.WalkSpeed, member.Computed.Physical.WalkSpeed));
    }

    /// <summary>
    /// Places the panel a fifth of FluffyApp.windowW plus offset.x to the side, mirrored when
    /// invert is set, at height offset.y. For example, windowW 640, offset (10,4) and invert give
    /// dx = -(128+10) = -138.
    /// </summary>
    private float SetOffset(bool invert, Vector2? offset = null)
    {
        float dx = (FluffyApp.windowW / 5 + (offset?.x ?? 0f)) * (invert ? -1 : 1);
        float dy = offset?.y ?? 0f;
        transform.localPosition = new(dx, dy, 0);
        return dx;
    }


    /// <summary>
    /// Differences under 0.0001 count as equal; otherwise the sign is returned, so 1.00005 against
    /// 1 gives 0 and 2 against 1 gives 1.
    /// </summary>
    private int CompareFloat(float a, float b)
    {
        float d = a - b;
        if (Mathf.Abs(d) < 0.0001)
            return 0;
        else if (d > 0)
            return 1;
        else
            return -1;
    }
}
