/// <summary>
/// Wraps an equipment item that reports the relic or item pattern by IsRelic and causes no damage.
/// </summary>
public class EquipItemEffect : IItemEffect
{
    private ItemID item;

    public DropItemPattern Pattern => item.IsRelic() ? DropItemPattern.relic : DropItemPattern.item;

    public bool IsThrowable => false;

    public ItemID? Item => item;

    public EquipItemEffect(ItemID item)
    {
        this.item = item;
    }

    Damage? IItemEffect.Damage(IMember owner) => null;
}
