/// <summary>
/// Static item rules keyed by ItemID: relic test, granted skill, prerequisites, equip restrictions,
/// race override, stat bonuses and curse factor. Each mapping returns null for items it does not
/// list.
/// </summary>
public static class ItemIDExt
{
    /// <summary>
    /// Relics are identified by numeric value 100 or above.
    /// </summary>
    public static bool IsRelic(this ItemID item) => (int)item >= 100;
    
    public static SkillID? Skill(this ItemID item) => item switch
    {
        ItemID.poisonAmulet => SkillID.poisonShield,
        ItemID.stoneAmulet => SkillID.stoneShield,
        ItemID.confuseAmulet => SkillID.confuseShield,
        ItemID.rescue => SkillID.rescue,
        ItemID.scout => SkillID.scout,
        ItemID.souling => SkillID.souling,
        ItemID.magazine => SkillID.summonBomber,
        ItemID.alterKey => SkillID.immunity,
        _ => null,
    };

    /// <summary>
    /// Wraps the granted skill as an equipped CharaSkill; CharaData.Skill prefers it over the
    /// stored skill.
    /// </summary>
    public static CharaSkill? ItemSkill(this ItemID item)
    {
        var skill = item.Skill();
        if (skill == null) return null;

        return new CharaSkill { id = skill.Value, isEquiped = true };
    }

    /// <summary>
    /// Items not listed return null rather than an empty array.
    /// </summary>
    public static ItemID[] RequiredItems(this ItemID item) => item switch
    {
        ItemID.scout => new ItemID[] { ItemID.bugJelly },
        _ => null,
    };

    public static CharaRace[] EquipableRaces(this ItemID item) => item switch
    {
        ItemID.bow => new CharaRace[] { CharaRace.rabbit, CharaRace.rabbit2 },
        ItemID.golemArmor => new CharaRace[] { CharaRace.golemF },
        _ => null,
    };

    /// <summary>
    /// Replaces the wearer's race through CharaData.Race: bow, equipable by rabbit and rabbit2,
    /// turns the wearer into rabbit2, and golemArmor, equipable by golemF, turns it into golem.
    /// </summary>
    public static CharaRace? Race(this ItemID item) => item switch
    {
        ItemID.bow => CharaRace.rabbit2,
        ItemID.golemArmor => CharaRace.golem,
        _ => null,
    };

    /// <summary>
    /// Flat additions in the order hp, atk, def, men; negative values lower a stat.
    /// </summary>
    public static CharaParameter? PlusBonus(this ItemID item) => item switch
    {
        ItemID.bow => new CharaParameter(0, 2, 0, 0),
        ItemID.woolHat => new CharaParameter(0, 0, 0, 2),
        ItemID.antler => new CharaParameter(0, 2, 0, 1),
        ItemID.golemArmor => new CharaParameter(2, 0, 2, -2),
        ItemID.bugJelly => new CharaParameter(3, 0, 0, -2),
        ItemID.alterKey => new CharaParameter(0, 0, 0, 1),
        ItemID.phenix => new CharaParameter(3, 0, 0, 0),
        _ => null
    };

    public static float? MotivCurse(this ItemID item) => item switch
    {
        ItemID.bugJelly => 0.5f,
        _ => null,
    };

}
