/*
 * Keeps a signed level per buff key and folds the nonzero levels into battle or health parameters
 * passed by reference. Each add or remove bumps Revision, so a caller can compare revisions to
 * decide when the buffs must be reapplied.
 */
using System.Collections.Generic;

public class BuffCalculator
{
    private readonly Dictionary<BuffKey, int> buffLevel = new();
    public int Revision { get; private set; }

    public void AddBuff(BuffKey key, int level)
    {
        // Levels accumulate per key, so adding 2 and then removing 1 leaves 1, and removing more
        // than was added leaves a negative level.
        buffLevel[key] = buffLevel.GetValueOrDefault(key) + level;
        Revision++;
    }

    public void RemoveBuff(BuffKey key, int level)
    {
        buffLevel[key] = buffLevel.GetValueOrDefault(key) - level;
        Revision++;
    }

    public void Apply(ref IBattleNode.Parameter battle)
    {
        if (TryGetValue(BuffKey.atk, out var atkLevel))
            BattleMath.ApplyBuff(ref battle.ATK, atkLevel);

        if (TryGetValue(BuffKey.def, out var defLevel))
            BattleMath.ApplyBuff(ref battle.DEF, defLevel);

        if (TryGetValue(BuffKey.men, out var menLevel))
            BattleMath.ApplyBuff(ref battle.MEN, menLevel);
    }

    public void Apply(ref IHealthNode.Parameter health)
    {
        if (TryGetValue(BuffKey.motiv, out var motivLevel))
            health.Motiv *= 1 + BattleMath.CalcBuffRate(motivLevel);
    }

    private bool TryGetValue(BuffKey key, out int level)
    {
        // A stored level of zero counts as absent, so Apply skips that stat entirely.
        return buffLevel.TryGetValue(key, out level) && level != 0;
    }
}
