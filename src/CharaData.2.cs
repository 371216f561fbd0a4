/*
 * Serializable record of one owned character, written with Newtonsoft.Json. Enum fields are stored
 * by name through StringEnumConverter, so renaming an enum member changes saved data. Race and
 * Skill are computed views, kept out of JSON, that let the equipped item override the stored _race
 * and _skill.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

[Serializable]
public struct CharaData : IDataNewable
{
    public int id;

    public string name;

    [JsonConverter(typeof(StringEnumConverter))]
    public CharaRace _race;

    [JsonIgnore]
    public readonly CharaRace Race
    {
        get
        {
            // An item with a race mapping wins, so bow yields rabbit2 and golemArmor yields golem;
            // otherwise the stored _race is used.
            return item.Race() ?? _race;
        }
    }

    public int souls;

    public int level;

    public CharaParameter param;
    public CharaParameterC gene;

    public CharaHistory history;

    public CharaSkill _skill;

    [JsonIgnore]
    public readonly CharaSkill Skill
    {
        get
        {
            return item.ItemSkill() ?? _skill;
        }
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public ItemID item;

    [JsonConverter(typeof(StringEnumConverter))]
    public UniqueID unique;

    public int formIdx;

    public bool IsNewer;

    [JsonIgnore]
    public readonly bool IsNew => IsNewer || IDataNewable.IsChildNew(this);
}
