/// <summary>
/// A StatusEffectSprite with no members of its own.
/// </summary>
public class StatusEffectCrownSprite : StatusEffectSprite
{
}
