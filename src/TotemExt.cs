/// <summary>トーテムスキルと結びついた周期情報の棚</summary>
public static class TotemExt
{
    /// <summary>発動周期(1=1/60秒)を返す</summary>
    public static int TempoFrame(this TotemID totem)
    {
        // Frames count 60 per second, so storm repeats every 420 frames, or 7 seconds. Unlisted
        // ids use 300.
        switch(totem) {
        // A tempo of 0 makes TotemStone's heat countdown never start, so the pole never fires.
        case TotemID.pole: return 0;
        case TotemID.storm: return 60 * 7;
        case TotemID.buf: return 60 * 8;
        case TotemID.debuff: return 60 * 9;
        case TotemID.cure: return 60 * 8;
        }
        return 60 * 5;
    }
}
