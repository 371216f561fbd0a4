/// <summary>
/// Throwable effect with the fire drop pattern and no item, whose Damage passes true as its seventh
/// argument.
/// </summary>
public class FireItemEffect : IItemEffect
{
    public DropItemPattern Pattern => DropItemPattern.fire;

    public bool IsThrowable => true;

    public ItemID? Item => null;

    Damage? IItemEffect.Damage(IMember owner) => new Damage(owner, default, false, null, null, null, true);
}
