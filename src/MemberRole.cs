/// <summary>
/// Role checks for team members: member, master and newer form the team, and guest also counts as
/// regular.
/// </summary>
public static class MemberRoleExt
{
    public static bool IsTeamed(this MemberRole role) => role == MemberRole.member || role == MemberRole.master || (role == MemberRole.newer);

    public static bool IsRegular(this MemberRole role) => role == MemberRole.member || role == MemberRole.master || role == MemberRole.newer || (role == MemberRole.guest);

    /// <summary>
    /// Only summon lacks a body.
    /// </summary>
    public static bool HasBody(this MemberRole role) => role != MemberRole.summon;

    /// <summary>
    /// Covers the same roles as IsTeamed.
    /// </summary>
    public static bool IsScoutable(this MemberRole role) => role == MemberRole.member || role == MemberRole.master || role == MemberRole.newer;

    /// <summary>
    /// Members, masters and any other role get the generic join notice.
    /// </summary>
    public static TeamStatusNotice Notice(this MemberRole role) => role switch
    {
        MemberRole.newer => TeamStatusNotice.joinNewer,
        MemberRole.guest => TeamStatusNotice.joinGuest,
        MemberRole.summon => TeamStatusNotice.joinSummon,
        _ => TeamStatusNotice.joinMember,
    };
}
