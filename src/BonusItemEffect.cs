/// <summary>
/// Bonus drop effect that can't be thrown, has no item, and builds a Damage carrying the stored key
/// as its last argument.
/// </summary>
public class BonusItemEffect : IItemEffect
{
    public readonly GrowKey key;

    public DropItemPattern Pattern => DropItemPattern.bonus;

    public bool IsThrowable => false;

    public ItemID? Item => null;

    public BonusItemEffect(GrowKey key)
    {
        this.key = key;
    }

    Damage? IItemEffect.Damage(IMember owner) => new Damage(owner, default, false, null, null, null, null, key);
}
