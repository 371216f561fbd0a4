/*
 * Stat block stored in hundredths, so 150 stands for 1.5 of a whole stat or a 150 percent rate. It
 * serves both as scaled stats and as multiplier rates: the F properties read a field as a float
 * rate, MakeByRate and Divide produce rates, and ToParameter rounds back to whole CharaParameter
 * values.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public struct CharaParameterC
{
    public int hp;
    public int atk;
    public int def;
    public int men;

    [JsonIgnore]
    public readonly float HpF => hp / Prec;

    [JsonIgnore]
    public readonly float AtkF => atk / Prec;

    [JsonIgnore]
    public readonly float DefF => def / Prec;

    [JsonIgnore]
    public readonly float MenF => men / Prec;

    public CharaParameterC(int hp, int atk, int def, int men)
    {
        this.hp = hp;
        this.atk = atk;
        this.def = def;
        this.men = men;
    }

    /// <summary>
    /// Rates are rounded up, not to nearest: 1.234 gives 123.4 and then 124.
    /// </summary>
    public static CharaParameterC MakeByRate(float hp, float atk, float def, float mem)
    {
        return new CharaParameterC(
            Mathf.CeilToInt(hp * Prec),
            Mathf.CeilToInt(atk * Prec),
            Mathf.CeilToInt(def * Prec),
            Mathf.CeilToInt(mem * Prec));
    }

    public static CharaParameterC operator +(CharaParameterC param1, CharaParameterC param2)
    {
        return new CharaParameterC(param1.hp + param2.hp, param1.atk + param2.atk, param1.def + param2.def, param1.men + param2.men);
    }

    /// <summary>
    /// The delegate runs once for each of the four stats.
    /// </summary>
    public readonly CharaParameterC Multiply(Func<float> multiplier)
    {
        return new CharaParameterC(
            Mathf.RoundToInt(hp * multiplier()),
            Mathf.RoundToInt(atk * multiplier()),
            Mathf.RoundToInt(def * multiplier()),
            Mathf.RoundToInt(men * multiplier()));
    }

    /// <summary>
    /// Mutates this struct in place; a bonus atk of 200 doubles atk.
    /// </summary>
    public void Multiply(CharaParameterC bonus)
    {
        hp = Mathf.RoundToInt(hp * bonus.HpF);
        atk = Mathf.RoundToInt(atk * bonus.AtkF);
        def = Mathf.RoundToInt(def * bonus.DefF);
        men = Mathf.RoundToInt(men * bonus.MenF);
    }

    /// <summary>
    /// Per-stat ratio of this to other as a rate: hp 150 over 100 gives 1.5 and stores 150. A zero
    /// field in other makes that float division infinite or NaN.
    /// </summary>
    public readonly CharaParameterC Divide(CharaParameterC other)
    {
        return MakeByRate(
            1f * hp / other.hp,
            1f * atk / other.atk,
            1f * def / other.def,
            1f * men / other.men);
    }

    /// <summary>
    /// Keeps the larger value for each stat independently.
    /// </summary>
    public void ApplyBest(CharaParameterC parameter)
    {
        hp = Mathf.Max(hp, parameter.hp);
        atk = Mathf.Max(atk, parameter.atk);
        def = Mathf.Max(def, parameter.def);
        men = Mathf.Max(men, parameter.men);
    }

    public static readonly float Prec = 100f;

    /// <summary>
    /// Divides by 100 and rounds to nearest, so 1234 gives 12.
    /// </summary>
    public readonly CharaParameter ToParameter()
    {
        return new CharaParameter
        {
            hp = Mathf.RoundToInt(hp / Prec),
            atk = Mathf.RoundToInt(atk / Prec),
            def = Mathf.RoundToInt(def / Prec),
            men = Mathf.RoundToInt(men / Prec),
        };
    }
}
