/*
 * Serializable per-character record: level, race, item, weapon, skill, bias, history and power,
 * kept as public fields for Newtonsoft JSON and Unity serialization. Clone copies the fields and
 * builds new bias, history and power objects with their copy constructors.
 */
using System;
using Newtonsoft.Json;

[System.Serializable]
public class CharaData
{
    [JsonConstructor]
    public CharaData()
    { }
    public CharaData(UniqueID unique)
    { this.unique = unique; }

    /// <summary> キャラクターのレベル 1~5 </summary>
    public int level;
    public CharaRace? race;
    public string name = "";
    public ItemID item = ItemID.none;
    public WeaponType? weapon;
    public CharaSkill skill;
    public SkillWeight skillWeight;

    public long bys;
    public CharaParameterC bias = new CharaParameterC();
    public CharaHistory history = new CharaHistory();
    public PowerSetting power = new PowerSetting();

    /// <summary>
    /// Formation slot, not serialized; -1 means no slot.
    /// </summary>
    [NonSerialized]
    public int formIdx = -1;

    public BattlePos? seed;
    public UniqueID unique = 0;

    /// <summary>
    /// formIdx is not copied, so every clone starts at -1.
    /// </summary>
    public CharaData Clone()
    {
        var data = new CharaData
        {
            level = level,
            race = race,
            name = name,
            weapon = weapon,

            item = item,
            skill = skill,

            bys = bys,
            bias = new CharaParameterC(bias),
            history = new CharaHistory(history),
            power = new PowerSetting(power),

            skillWeight = skillWeight,

            seed = seed,
            unique = unique
        };
        return data;
    }
}
