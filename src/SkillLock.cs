/*
 * Serializable skill records: a skill ID with its lock condition, plus an equip flag that is left
 * out of JSON, with enums written as names. A lock counts as new when it has no target but a
 * nonzero threshold. Setting IsNew true only clears the target, so a zero threshold stays not new.
 * Setting it false on a targetless lock zeroes the threshold.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

[Serializable]
public struct CharaSkill : IDataNewable {
    [JsonConverter(typeof(StringEnumConverter))] public SkillID id;
    public SkillLock locks;
    [JsonIgnore]                                      public bool isEquiped;
    public CharaSkill(SkillID skill, SkillLock locks = default, bool isEquiped = false) {
        this.id       = skill;
        this.locks    = locks;
        this.isEquiped = isEquiped;
    }
}
[Serializable]
public struct SkillLock : IDataNewable {
    [JsonConverter(typeof(StringEnumConverter))] public ConditionTarget target;
    public int thresholds;

    public bool IsNew {
        readonly get => target == ConditionTarget.none && thresholds != 0;
        set {
            if (value) {
                target = ConditionTarget.none;
            } else if (target == ConditionTarget.none) {
                thresholds = 0;
            }
        }
    }
}
