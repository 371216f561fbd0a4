/*
 * Draws a target's health bar tinted by its party colour. Setup stores the target and derives a
 * base hue and a shifted alert colour. FixedUpdate then refreshes the bar each fixed step: it
 * redraws the fill only when the HP ratio changes, and pulses the damage bar while the target's
 * health level is not fine. Setup must run first, since every refresh reads the target it assigns.
 */
using UnityEngine;
using UnityEngine.UI;
public class LifeBar : MonoBehaviour
{
    public enum Axis
    {
        H,
        V
    }

    [SerializeField]
    private Image backBar;

    [SerializeField]
    private Image damageBar;

    [SerializeField]
    private Axis axis;

    [SerializeField]
    private GameObject shield;

    private BattleChara target;

    private readonly ChangeDetector<float> healthDetector = new ChangeDetector<float>(-1f);

    private float baseH;

    private float baseS;

    private float baseV;

    private float alertRadian;

    private Color alertColor;

    private ChangeDetector<bool> shieldDetector;

    public void Setup(BattleChara target)
    {
        this.target = target;
        // Only the hue of the party colour is kept; saturation and value are overwritten right
        // after, so every team's bar has the same brightness.
        Color.RGBToHSV(SingletonMonoBehaviour<CharaLoader>.Instance.GetPartyColor(target.Team.PartyColor, new Color(0.85f, 0.85f, 0.85f)), out baseH, out baseS, out baseV);
        baseS = 0.6f;
        baseV = 1f;
        // The hue wraps around the colour wheel: a base hue of 0.95 gives 1.05, which becomes
        // 0.05.
        float alertH = baseH + 0.1f;
        if (alertH > 1f)
        {
            alertH -= 1f;
        }
        // The alert tint has half the bar's saturation and 75% of its brightness.
        alertColor = Color.HSVToRGB(alertH, baseS * 0.5f, baseV * 0.75f);
        if (shield != null)
        {
            shieldDetector = new ChangeDetector<bool>(false);
        }
        UpdateAppearance();
    }

    private void FixedUpdate()
    {
        // Skips all work until Setup has assigned a target.
        if (!(target == null))
        {
            UpdateAppearance();
            UpdateAlert();
        }
    }

    private void UpdateAppearance()
    {
        if (shield != null && shieldDetector != null)
        {
            bool hasShield = target.Shield != null;
            if (shieldDetector.Update(hasShield))
            {
                shield.SetActive(hasShield);
                // Half alpha on the back bar marks the shield state, and a zero duration applies
                // it at once.
                backBar.CrossFadeAlpha(hasShield ? 0.5f : 1f, 0f, ignoreTimeScale: true);
            }
        }
        // Multiplying by 1f makes the division floating point even for integer HP, so 30 of 120
        // gives 0.25. Nothing below runs unless the detector reports a change.
        if (!healthDetector.Update(1f * target.Health.HP / target.Health.MaxHP))
        {
            return;
        }
        // At 0.25 health the lost ratio is 0.75. The damage bar is then scaled to 0.75 along the
        // chosen axis, and the back bar's saturation becomes 0.6 + 0.225 = 0.825.
        float lostRatio = 1f - healthDetector.Value;
        Vector3 localScale = damageBar.transform.localScale;
        switch (axis)
        {
            case Axis.H:
                localScale.x = lostRatio;
                break;
            case Axis.V:
                localScale.y = lostRatio;
                break;
        }
        damageBar.transform.localScale = localScale;
        backBar.color = Color.HSVToRGB(baseH, baseS + 0.3f * lostRatio, baseV);
    }

    private void UpdateAlert()
    {
        // Going back to fine resets the phase, so the bar turns plain white at once.
        if (target.Health.Level == HealthLevel.fine)
        {
            alertRadian = 0f;
        }
        else
        {
            alertRadian += 0.1f;
        }
        // Clamping the sine leaves its negative half white. At 0.1 per step, a cycle of about 63
        // steps is tinted for roughly half of them.
        float t = Mathf.Clamp(Mathf.Sin(alertRadian), 0f, 1f);
        Color barColor = Color.Lerp(Color.white, alertColor, t);
        if (damageBar.color != barColor)
        {
            damageBar.color = barColor;
        }
    }
}
