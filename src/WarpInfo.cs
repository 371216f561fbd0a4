using System.Collections.Generic;

public struct WarpInfo {
    public readonly PlaceID    place;
    public readonly EventFlag  flag;
    public readonly ItemID     key;
    public WarpInfo(PlaceID place, EventFlag flag, ItemID key) {
        this.place = place;
        this.flag  = flag;
        this.key   = key;
    }

    public static List<WarpInfo> Table {  get; private set; }
    /// <summary>
    /// Returns the first entry for the place, or null when the table has none.
    /// </summary>
    public static WarpInfo? Info(PlaceID place) {
        var idx = Table.FindIndex(x => x.place == place);
        if (idx == -1) { return null; }
        return Table[idx];
    }

}
