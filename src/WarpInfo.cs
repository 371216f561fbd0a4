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

    // The warp points: a place and the flag that opens its warp (EffectWarp). f.putWarp sets the
    // three other than the current place in its three slots. warp0 is the first point, at opening.
    public static List<WarpInfo> Table {  get; private set; } = new List<WarpInfo> {
        new WarpInfo(PlaceID.opening, EventFlag.warp0, ItemID.none),
        new WarpInfo(PlaceID.warp1,   EventFlag.warp1, ItemID.none),
        new WarpInfo(PlaceID.warp2,   EventFlag.warp2, ItemID.none),
        new WarpInfo(PlaceID.warp3,   EventFlag.warp3, ItemID.none),
    };
    /// <summary>
    /// Returns the first entry for the place, or null when the table has none.
    /// </summary>
    public static WarpInfo? Info(PlaceID place) {
        var idx = Table.FindIndex(x => x.place == place);
        if (idx == -1) { return null; }
        return Table[idx];
    }

}
