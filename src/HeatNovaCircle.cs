/*
 * Shows the reach of a charging blast: the base circle stays at maxRadius while the charge circle
 * grows with the rate.
 */
using UnityEngine;

/// <summary>爆発エフェクトのチャージ範囲を扱う</summary>
public class HeatNovaCircle : MonoBehaviour
{
    [SerializeField] float maxRadius = 64;
    /// <summary>基本範囲を示す円</summary>
    [SerializeField] EffectCircle baseCircle;
    /// <summary>チャージ範囲を示す円</summary>
    [SerializeField] EffectCircle chargeCircle;
    void Start() { baseCircle.SetRadius(this.maxRadius); }
    /// <summary>チャージ(未チャージは0.0f)</summary>
    internal void UpdateCircle(float rate)
    {
        float radius = rate * this.maxRadius;
        chargeCircle.SetRadius(radius);
        // Alpha rises from 0.5 with no charge to 1 at full charge, for example 0.75 at a rate of
        // 0.5.
        var color = new Color(1, 1, 1, 0.5f + 0.5f * rate);
        chargeCircle.SetColor(color);
    }
}
