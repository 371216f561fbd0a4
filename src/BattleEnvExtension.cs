/*
 * Maps a battle environment to the status effect it applies: rain, snow and gas each have one, and
 * every other environment yields null.
 */
using UnityEngine;
using UnityEngine.Rendering;

public static class BattleEnvExtension
{
    public static StatusEffects? StatusEffect(this BattleEnv env)
    {
        return env switch
        {
            BattleEnv.rain => StatusEffects.rain,
            BattleEnv.snow => StatusEffects.snow,
            BattleEnv.gas  => StatusEffects.gas,
            _ => null
        };
    }
}
