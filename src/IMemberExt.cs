/// <summary>
/// Member checks: joining a command needs no effective down and an accepted race; scouting needs a
/// scoutable role, no unique ID and a chara race.
/// </summary>
public static class IMemberExt
{
    /// <summary>パーティ戦闘中のダウン状態を考慮した行動可否。</summary>
    public static bool CanJoinCommand(this IMember member, BattleCommand cmd)
    {
        return !member.IsEffectiveDown && cmd.CanJoin(member.OrgData.Race);
    }

    /// <summary>スカウト対象かどうか。</summary>
    public static bool IsScoutable(this IMember member)
    {
        if (!member.Role.IsScoutable()) return false;
        if (member.OrgData.unique != UniqueID.none) return false;
        if (member.OrgData.Race.IsChara() == false) return false;
        return true;
    }
}
