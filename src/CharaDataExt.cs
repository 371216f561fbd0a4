/// <summary>
/// Derived checks on a character record: its usable skill, whether it is the required fluffy
/// character, and whether it can be talked to.
/// </summary>
public static class CharaDataExt
{

    public static SkillID? ActiveSkill(this CharaData data)
    {
        var skill = data.Skill;
        // A skill whose locks.target is anything but none yields null, so only unlocked skills
        // count as active.
        return skill.locks.target == ConditionTarget.none ? skill.id : null;
    }

    public static bool IsRequired(this CharaData data) => data.unique == UniqueID.fluffy;

    public static bool IsTalkable(this CharaData data)
    {
        // Only characters with a unique id can talk; Race here already reflects an equipped item's
        // override.
        if (data.unique == UniqueID.none || !data.Race.IsChara() || data.Race.IsParts()) return false;
        return data.Race.IsTalkable();
    }

    public static bool IsTalkable(this CharaRace race)
    {
        if (!race.IsChara() || race.IsParts()) return false;

        switch (race)
        {
            case CharaRace.ghost:
            case CharaRace.kigurumi:
            case CharaRace.leaf:
            case CharaRace.slimeS:
            case CharaRace.slimeL:
            case CharaRace.golem:
            case CharaRace.golemF:
            case CharaRace.alien:
            case CharaRace.alien2:
                return false;
            default:
                return true;
        }
    }
}
