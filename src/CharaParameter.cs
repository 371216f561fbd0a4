/*
 * Integer stat block of hp, atk, def and men with addition, scaling and conversion to the
 * hundredths-based CharaParameterC. ToCenti and CharaParameterC.ToParameter move values between
 * the two scales.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public struct CharaParameter
{
    public int hp;
    public int atk;
    public int def;
    public int men;

    /// <summary>
    /// The second argument is stored in atk.
    /// </summary>
    public CharaParameter(int hp, int str, int def, int men)
    {
        this.hp = hp;
        this.atk = str;
        this.def = def;
        this.men = men;
    }

    public static CharaParameter operator +(CharaParameter param1, CharaParameter param2)
    {
        return new CharaParameter(param1.hp + param2.hp, param1.atk + param2.atk, param1.def + param2.def, param1.men + param2.men);
    }

    /// <summary>
    /// Calls multiplier once per stat, four times in all, so a delegate returning varying values
    /// scales each stat differently; each product is rounded to the nearest int.
    /// </summary>
    public readonly CharaParameter Multiply(Func<float> multiplier)
    {
        return new CharaParameter(
            Mathf.RoundToInt(hp * multiplier()),
            Mathf.RoundToInt(atk * multiplier()),
            Mathf.RoundToInt(def * multiplier()),
            Mathf.RoundToInt(men * multiplier()));
    }

    /// <summary>
    /// Scales this struct in place by the bonus rates, where a bonus hp of 150 means 1.5, so hp 10
    /// becomes 15. Called on a copy, only that copy changes.
    /// </summary>
    public void Multiply(CharaParameterC bonus)
    {
        hp = Mathf.RoundToInt(hp * bonus.HpF);
        atk = Mathf.RoundToInt(atk * bonus.AtkF);
        def = Mathf.RoundToInt(def * bonus.DefF);
        men = Mathf.RoundToInt(men * bonus.MenF);
    }

    /// <summary>
    /// Each stat is multiplied by 100, so hp 7 becomes 700.
    /// </summary>
    public readonly CharaParameterC ToCenti()
    {
        return new CharaParameterC
        {
            hp = Mathf.RoundToInt(hp * CharaParameterC.Prec),
            atk = Mathf.RoundToInt(atk * CharaParameterC.Prec),
            def = Mathf.RoundToInt(def * CharaParameterC.Prec),
            men = Mathf.RoundToInt(men * CharaParameterC.Prec)
        };
    }
}
