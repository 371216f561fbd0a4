/// <summary>
/// Water landing variant with behaviour identical to EffectLanding.
/// </summary>
public class EffectLandingWater : EffectLanding
{
}
