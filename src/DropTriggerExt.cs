internal static class DropTriggerExt
{
    /// <summary>
    /// dead and values not listed, including any added later, share the distance of 16 through the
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
            case DropTrigger.dead:
                return 16f;
        }
    }
}
