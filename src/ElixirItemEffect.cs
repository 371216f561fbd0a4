/// <summary>
/// Throwable effect with the elixir drop pattern and no item, whose Damage passes true as its
/// seventh argument.
/// </summary>
public class ElixirItemEffect : IItemEffect
{
    public DropItemPattern Pattern => DropItemPattern.elixir;

    public bool IsThrowable => true;

    public ItemID? Item => null;

    Damage? IItemEffect.Damage(IMember owner) => new Damage(owner, default, false, null, null, null, true);
}
