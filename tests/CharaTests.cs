/*
 * Checks how characters are made: the unique fox at level 2, and randomly rolled ones against
 * their genes, the names file and the skill grades asked for. Genes are kept in hundredths of a
 * stat point. AssertGrown turns a gene into the band a stat may land in after a given number of
 * growth steps.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class CharaTests : TestGame
{
    [Fact]
    public void FluffyUniqueIsTheFoxGrownToLevel2()
    {
        // Made with no skill and no item given (the last two arguments), so only the unique's own
        // data shapes it.
        var d = CharaLoader.D.MakeUniqueData(UniqueID.fluffy, 2, null, ItemID.none);
        Assert.Equal((CharaRace.fox, UniqueID.fluffy, 2), (d.Race, d.unique, d.level));
        Assert.Equal(SingletonBehaviour<InfoTable<UniqueID>>.Instance.GetInfo(UniqueID.fluffy).name, d.name);
        // charasheet's fox (22/9/6/6) times the unique's gene bonus (115/120/105/105), no random factor
        Assert.Equal(new CharaParameterC(2530, 1080, 630, 630), d.gene);
        var gene = d.gene;
        // level 1 is the gene plus 10 HP, then one growth of gene x (0.5 + 1/32) x (1 +- 0.1)
        var lv1 = gene.ToParameter();
        // Each stat is checked on its own against its own gene.
        AssertGrown(lv1.hp + 10, gene.hp, d.param.hp);
        AssertGrown(lv1.atk, gene.atk, d.param.atk);
        AssertGrown(lv1.def, gene.def, d.param.def);
        AssertGrown(lv1.men, gene.men, d.param.men);
    }

    /// <summary>
    /// Sums the growth of each step, gene x (0.5 + lv / 32), at factors of 0.9 and 1.1, turns
    /// hundredths into points, and allows one point of rounding per step either way.
    /// </summary>
    static void AssertGrown(int start, int gene, int value, int times = 1)
    {
        float lo = 0, hi = 0;
        for (int lv = 1; lv <= times; lv++) { lo += gene * (0.5f + lv / 32f) * 0.9f; hi += gene * (0.5f + lv / 32f) * 1.1f; }
        // With gene 2530 and one step: 2530 x 0.53125 = 1344.06; at 0.9 that is 1209.66, floored
        // to 12; at 1.1 it is 1478.47, ceiled to 15. So the value must lie from start + 11 to
        // start + 16.
        Assert.InRange(value, start + Mathf.FloorToInt(lo / 100) - times, start + Mathf.CeilToInt(hi / 100) + times);
    }

    [Fact]
    public void MadeCharasRollStatsSkillsAndNames()
    {
        var names = File.ReadAllLines(Path.Combine(Application.dataPath, "Resources", "texts", "names.txt"));
        var debuffs = new[] { SkillID.atkAllDown, SkillID.defAllDown, SkillID.menAllDown, SkillID.motivAllDown };
        // bearW's base parameters in hundredths, the unit genes use, so the 0.5 to 1.5 random
        // factor can be checked on the gene directly.
        var baseC = CharaRace.bearW.BaseParam().ToCenti();
        for (int i = 0; i < 100; i++)
        {
            // Base stats times a random factor of 0.5 to 1.5, grown level - 1 times.
            var d = CharaLoader.D.MakeCharaData(CharaRace.bearW, 6);
            Assert.Equal(6, d.level);
            Assert.InRange(d.gene.hp, baseC.hp / 2, baseC.hp * 3 / 2);
            Assert.InRange(d.gene.atk, baseC.atk / 2, baseC.atk * 3 / 2);
            // Level 6 is five growth steps. They start from level 1 stats of gene / 100 rounded,
            // plus 10 for HP.
            AssertGrown(Mathf.RoundToInt(d.gene.hp / 100f) + 10, d.gene.hp, d.param.hp, 5);
            AssertGrown(Mathf.RoundToInt(d.gene.atk / 100f), d.gene.atk, d.param.atk, 5);
            Assert.Contains(d.name, names);
            Assert.Equal(CharaRace.bearW.FixSkill(), d._skill.id); // no skill given, none rolled
            // A level below 1 is made as level 1.
            Assert.Equal(1, CharaLoader.D.MakeCharaData(CharaRace.mouse, -3).level);
            // A skill from the grade's pool (1 in 64 from the grade above); a given skill wins.
            var b = CharaLoader.D.MakeCharaData(CharaRace.mouse, 1, null, new SkillWeight { grade = SkillGrade.B, percent = 100 })._skill;
            Assert.Contains(b.id.Grade(), new[] { SkillGrade.B, SkillGrade.A });
            // Only a B-grade roll has its lock target checked against this list; an A-grade one
            // from the grade above is not checked.
            if (b.id.Grade() == SkillGrade.B) Assert.Contains(b.locks.target, new[] { ConditionTarget.none, ConditionTarget.battleCount, ConditionTarget.defeatCount, ConditionTarget.downCount, ConditionTarget.maxDamage });
            Assert.Contains(CharaLoader.D.MakeCharaData(CharaRace.mouse, 1, null, new SkillWeight { grade = SkillGrade.Debuff, percent = 100 })._skill.id, debuffs);
            // The lock also depends on level: an S skill at level 30 is expected to be
            // system-locked, and a B skill at level 20 to have no lock.
            Assert.Equal(ConditionTarget.systemLock, CharaLoader.D.MakeCharaData(CharaRace.mouse, 30, null, new SkillWeight { grade = SkillGrade.S, percent = 100 })._skill.locks.target);
            Assert.Equal(ConditionTarget.none, CharaLoader.D.MakeCharaData(CharaRace.mouse, 20, null, new SkillWeight { grade = SkillGrade.B, percent = 100 })._skill.locks.target);
            Assert.Equal(SkillID.rescue, CharaLoader.D.MakeCharaData(CharaRace.mouse, 1, new CharaSkill(SkillID.rescue), new SkillWeight { grade = SkillGrade.B, percent = 100 })._skill.id);
            // A weight of 0 percent rolls no skill, so the race's fixed skill stays.
            Assert.Equal(CharaRace.mouse.FixSkill(), CharaLoader.D.MakeCharaData(CharaRace.mouse, 1, null, new SkillWeight { grade = SkillGrade.B, percent = 0 })._skill.id);
        }
        // A non-chara race takes its name from the race table.
        Assert.Equal(SingletonBehaviour<InfoTable<CharaRace>>.Instance.GetInfo(CharaRace.wall).name, CharaLoader.D.MakeCharaData(CharaRace.wall, 1).name);
    }
}
