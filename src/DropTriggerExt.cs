internal static class DropTriggerExt
{
    /// <summary>
    /// Values not listed, including any added later, share the hit distance of 16 through the
    /// default label.
    /// </summary>
    public static float Distance(this DropTrigger trigger)
    {
        switch (trigger)
        {
            case DropTrigger.impact:
                return 50f;
            case DropTrigger.down:
                return 24f;
            default:
            case DropTrigger.hit:
                return 16f;
        }
    }
}
