/*
 * Gathers the fixed data tied to each skill as extension methods, so callers can ask a SkillID for
 * its grade, its passive team effect, which status it guards against, its summon parameters or its
 * breath effect. Grade comes from numeric ranges of the enum value, and the other lookups are
 * switches that return null for unlisted skills. The unlock methods work on CharaSkill:
 * TryUnlockSkill first filters out lock targets that can never open, then calls IsUnlocked, which
 * compares the lock threshold with a counter read from the character's history. EffectSkills is a
 * static table built on first access and shared by every caller.
 */
using System;
using System.Collections.Generic;

/// <summary>CharaSkill の拡張。スキルの基底データを集約</summary>
public static class CharaSkillExt
{
    static Dictionary<SkillID, StatusEffects> effectSkills;
    /// <summary>
    /// Builds a new array on every access, keeping each SkillID whose numeric value is not 0.
    /// </summary>
    public static SkillID[] All { get { return Array.FindAll((SkillID[]) Enum.GetValues(typeof(SkillID)), s => (int) s != 0); } }
    /// <summary>スキルのランクを返す</summary>
    public static SkillGrade Grade(this SkillID skillId)
    {
        // The checks run from the highest bound down, so each value falls into the first range it
        // reaches: 450 gives S, 199 gives C, and so does any negative value.
        if((int) skillId >= 500) return SkillGrade.X;
        if((int) skillId >= 400) return SkillGrade.S;
        if((int) skillId >= 300) return SkillGrade.A;
        if((int) skillId >= 200) return SkillGrade.B;
        return SkillGrade.C;
    }
    /// <summary>技による TeamEffect。タプルの引数2は上昇かどうかの真偽値</summary>
    public static (StatusEffects, bool)? GetPassiveTeamEffect(this SkillID skillId)
    {
        // The bool is true for the Up variants and false for the Down variants. Every skill
        // outside these eight cases gets null.
        switch(skillId) {
        case SkillID.atkAllUp: return (StatusEffects.atkUp, true);
        case SkillID.atkAllDown: return (StatusEffects.atkDown, false);
        case SkillID.defAllUp: return (StatusEffects.defUp, true);
        case SkillID.defAllDown: return (StatusEffects.defDown, false);
        case SkillID.menAllUp: return (StatusEffects.menUp, true);
        case SkillID.menAllDown: return (StatusEffects.menDown, false);
        case SkillID.motivAllUp: return (StatusEffects.motivUp, true);
        case SkillID.motivAllDown: return (StatusEffects.motivDown, false);
        }
        return null;
    }
    /// <summary>通常単体防御スキルで、消す対象となる状態異常</summary>
    public static StatusEffects[] GuardStatusList(this SkillID skill)
    {
        // stoneBreath shares the stone entry with stoneShield, and fixWeight is the only case that
        // returns two effects. Each call allocates a new array, and any other skill gets null.
        switch(skill) {
        case SkillID.poisonShield: return new StatusEffects[] { StatusEffects.poison };
        case SkillID.stoneShield: case SkillID.stoneBreath: return new StatusEffects[] { StatusEffects.stone };
        case SkillID.confuseShield: return new StatusEffects[] { StatusEffects.confuse };
        case SkillID.virusShield: return new StatusEffects[] { StatusEffects.virus };
        case SkillID.fixWeight: return new StatusEffects[] { StatusEffects.upper, StatusEffects.captured };
        }
        return null;
    }
    public static Dictionary<SkillID, StatusEffects> EffectSkills {
        get {
            // The table is built once and kept in a static field, so every caller receives the
            // same instance, and a change one caller makes to it is seen by all the others.
            if(effectSkills == null) {
                effectSkills = new Dictionary<SkillID, StatusEffects>() {
                    {  SkillID.stoneAtk, StatusEffects.stone },
                    {  SkillID.confuseAtk, StatusEffects.confuse },
                    {  SkillID.poisonAtk, StatusEffects.poison }
                };
            }
            return effectSkills;
        }
    }
    /// <summary>召喚系のスキルの召喚パラメータ</summary>
    public static (CharaRace, int)? SummonData(this SkillID skill)
    {
        // Each case pairs a race with an integer. For example, summonSlime gives (slimeS, 3). Any
        // other skill gets null.
        switch(skill) {
        case SkillID.summonLeaf: return (CharaRace.leaf, 2);
        case SkillID.summonDrone: return (CharaRace.drone, 1);
        case SkillID.summonBomber: return (CharaRace.bomber, 5);
        case SkillID.summonSlime: return (CharaRace.slimeS, 3);
        }
        return null;
    }
    /// <summary>吐息による状態異常</summary>
    public static StatusEffects? BreathEffect(this SkillID skill)
    {
        // Only stoneBreath has a breath effect, and every other skill gets null.
        return skill == SkillID.stoneBreath ? (StatusEffects?) StatusEffects.stone : null;
    }
    /// <summary>アンデッド扱いのスキルか</summary>
    public static bool IsUndead(this SkillID skill) { return skill == SkillID.downCurse || skill == SkillID.undead;}
    /// <summary>条件付きスキルが開放されているか</summary>
    public static bool IsUnlocked(this in CharaSkill skill, in CharaData data)
    {
        // count stays 0 for any target the switch does not list, so such a lock passes only when
        // its threshold is 0 or less.
        int count = 0;
        switch(skill.locks.target) {
        case ConditionTarget.none: return true;
        case ConditionTarget.systemLock: return false;
        case ConditionTarget.battleCount: count = data.history.battles; break;
        case ConditionTarget.defeatCount: count = data.history.defeats; break;
        case ConditionTarget.downCount: count = data.history.downs; break;
        case ConditionTarget.maxDamage: count = data.history.maxDamage; break;
        }
        // The comparison is inclusive: a character with 10 battles meets a battleCount threshold
        // of 10.
        return skill.locks.thresholds <= count;
    }
    /// <summary>開放の条件テキスト</summary>
    public static string UnlockKey(this in CharaSkill skill)
    {
        // none and any target not listed give null, so the caller gets no text for these.
        switch(skill.locks.target) {
        case ConditionTarget.systemLock: return "いまはねむっている力";
        case ConditionTarget.battleCount: return $"バトル数が {skill.locks.thresholds}以上 で開放";
        case ConditionTarget.defeatCount: return $"たおした数が {skill.locks.thresholds}以上 で開放";
        case ConditionTarget.downCount: return $"たおれた数が {skill.locks.thresholds}以上 で開放";
        case ConditionTarget.maxDamage: return $"最大ダメが {skill.locks.thresholds}以上 で開放";
        }
        return null;
    }
    /// <summary>スキルを開放できるならする。new 表示のフラグも立てる</summary>
    public static bool TryUnlockSkill(this ref CharaSkill skill, in CharaData org)
    {
        // Targets at or below systemLock in the enum order are rejected here, before IsUnlocked is
        // called, so a systemLock skill never reports an unlock.
        if(skill.locks.target <= ConditionTarget.systemLock) return false;
        if(!skill.IsUnlocked(org)) return false;
        // This returns true and sets IsNew again on every call while the condition holds, not only
        // on the first call.
        skill.locks.IsNew = true;
        return true;
    }
    /// <summary>スキルのレアリティを上げる</summary>
    public static SkillGrade Up(this SkillGrade grade)
    {
        // Only C and B move up one step. A, S and X come back unchanged, so repeated calls stop at
        // A.
        switch(grade) {
        case SkillGrade.C: return SkillGrade.B;
        case SkillGrade.B: return SkillGrade.A;
        }
        return grade;
    }
}
