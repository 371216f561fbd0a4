/// <summary>
/// Throwable status effect that drops as medicine when its StatusEffects value is a buff and as
/// poison otherwise, building a Damage with true as the seventh argument.
/// </summary>
public class StatusItemEffect : IItemEffect
{
    public readonly StatusEffects statusEffects;

    public DropItemPattern Pattern => statusEffects.IsBuff() ? DropItemPattern.medicine : DropItemPattern.poison;

    public bool IsThrowable => true;

    public ItemID? Item => null;

    public StatusItemEffect(StatusEffects statusEffects)
    {
        this.statusEffects = statusEffects;
    }

    Damage? IItemEffect.Damage(IMember owner) => new Damage(owner, default, false, null, null, null, true);
}
