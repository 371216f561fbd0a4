/// <summary>
/// Maps character actions and poses to fixed data: which actions animate in an endless cycle, and
/// where a held item is drawn relative to each pose.
/// </summary>
internal static class CharaActionExt
{
    /// <summary>
    /// Only these five actions wrap from their last section back to their first; every other action
    /// reports an end once its final section runs out.
    /// </summary>
    internal static bool IsLoopAction(this CharaAction action)
    {
        switch (action)
        {
            case CharaAction.Idling:
            case CharaAction.Walk:
            case CharaAction.Pinch:
            case CharaAction.Totter:
            case CharaAction.Happy:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Each pose has its own hard-coded x and y anchor pair.
    /// </summary>
    public static (float xanchor, float yanchor) ItemAnchor(this Pose pose)
    {
        switch (pose)
        {
            case Pose.Attack1:
                return (-5, 3);
            case Pose.Attack2:
                return (2, 4);
            case Pose.Attack3:
                return (-6, 6);
            case Pose.Idling1:
                return (-5, 2);
            case Pose.Idling2:
                return (-5, 3);
            case Pose.Walk1:
                return (-6, 5);
            case Pose.Walk2:
                return (1, 5);
            case Pose.Damage:
                return (-6, 10);
            case Pose.Sit1:
                return (-5, 1);
            case Pose.Sit2:
                return (-5, 0);
            case Pose.Totter1:
                return (-4, 2);
        }
        // Poses with no case above, such as Happy1, Special1–3, Down or Blank, fall through to
        // here, log an error and yield (0, 0).
        UnityEngine.Debug.LogError($"unknown pose {pose}");
        return (0, 0);
    }
}
