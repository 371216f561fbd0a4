/*
 * Counts the fixed updates a character spends at rest and returns a heal amount once RestSpan is
 * reached, then starts the count again. Poison or full HP blocks the heal.
 */
using UnityEngine;

/// <summary>静止による回復を扱う小物</summary>
public class EscapeRester : MonoBehaviour
{
    [SerializeField] int resetFrame;
    /// <summary>1回の回復量を決めるときに最大HPを割る値</summary>
    public static int HpPerRest { get { return 64; } }
    void Start() { this.BreakRest(); }
    /// <summary>静止中ならば、回復量を返す</summary>
    public int? Rest(ComputedCharaData data)
    {
        // A character at 0 HP or at full HP gets null, and the counter does not advance.
        if(data.Health.HP <= 0 || data.Health.HP >= data.Health.MaxHP) return null;
        resetFrame += 1;
        if(resetFrame < data.Physical.RestSpan || data.HasStatusEffects(StatusEffects.poison)) return null;
        BreakRest();
        // A MaxHP of 320 heals 5 per rest, and a MaxHP of 1000 computes 15, which the clamp caps
        // at 10.
        return Mathf.Clamp(data.Health.MaxHP / HpPerRest, 1, 10);
    }
    /// <summary>静止を解いたときに呼ぶ</summary>
    public void BreakRest() { resetFrame = 0; }
}
