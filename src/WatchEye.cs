/*
 * Answers a battle character's targeting queries against the current teams. It reports whether any
 * enemy is in sight, finds the best target for a distance band and the enemy with the highest ATK,
 * and finds the nearest ally or enemy. SetRadius with an owner must run first, since every query
 * reads owner. Whether the sight radius applies is decided on the first IsOtherInSight or
 * NearestInRange call and then cached.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WatchEye
{
    /// <summary>
    /// Reused buffer of candidates found inside the band during NearestInRange.
    /// </summary>
    private readonly List<IMember> targets = new List<IMember>();
    private IMovable owner;
    /// <summary>
    /// Squared sight radius, compared against squared distances.
    /// </summary>
    private float maxRadius2;
    /// <summary>
    /// Null until first checked; true means the radius is ignored.
    /// </summary>
    private bool? infinityRange;
    private CircleRange circle;

    /// <summary>
    /// Binds the owner and its CircleRange, then sets the radius. The one-argument overload changes
    /// only the radius.
    /// </summary>
    public void SetRadius(IMovable owner, float radius, CircleRange circle)
    {
        this.owner = owner;
        this.circle = circle;
        SetRadius(radius);
    }

    public void SetRadius(float radius)
    {
        maxRadius2 = radius * radius;
        circle.SetRadius(radius);
    }

    /// <summary>
    /// Sight is unlimited when the owner is not an IMember, its team has no master, it is the
    /// master, or its role is not regular. Nothing here resets the cached result.
    /// </summary>
    private void CheckInfinity()
    {
        var member = owner as IMember;
        infinityRange = member != null
            ? (member.Team.Master == null || member.Role == MemberRole.master || !member.Role.IsRegular())
            : true;
    }

    public bool IsOtherInSight()
    {
        if (!infinityRange.HasValue)
        {
            CheckInfinity();
        }

        var member = owner as IMember;
        var charas = BattleEngine.ctrl.OtherTeam(member.Team.PartyColor).ActiveCharas;
        if (infinityRange == true)
        {
            // With unlimited sight, any active enemy counts.
            return charas.Count > 0;
        }

        var pos = owner.Position;
        return charas.Any(c => (c.Position - pos).sqrMagnitude <= maxRadius2);
    }

    /// <summary>
    /// Returns a random enemy inside the distance band, with dir 0. Failing that, it returns the
    /// nearest one weighted by stealth, with dir -1 if it is closer than the band and 1 if it is
    /// farther. Characters with Alpha at or below 0 are skipped.
    /// </summary>
    public (IMember member, int dir) NearestInRange(
        TileRange range, (Vector2, float)? fan = null, PartyColor? partyColor = null)
    {
        if (!infinityRange.HasValue)
        {
            CheckInfinity();
        }

        IMember nearest = null;
        float nearestS2 = -1;
        var nearestDir = 0;

        var cos2 = 0f;
        // Square of the cosine of half the fan angle: a 90 degree fan gives cos 45, squared 0.5.
        if (fan.HasValue)
        {
            var cos2Value = Mathf.Cos((fan.Value.Item2 / 2f) * Mathf.Deg2Rad);
            cos2 = cos2Value * cos2Value;
        }

        var member = owner as IMember;
        var theTeam = partyColor.HasValue
            ? BattleEngine.ctrl.Team(partyColor.Value)
            : BattleEngine.ctrl.OtherTeam(member.Team.PartyColor);
        var chs = theTeam.ActiveCharas;
        var pos = owner.Position;
        targets.Clear();
        foreach (var ch in chs)
        {
            if (ch.Alpha <= 0)
                continue;
            var dir = ch.Position - pos;
            var s2 = dir.sqrMagnitude;
            if (infinityRange == false && s2 > maxRadius2)
                continue;

            if (fan.HasValue)
            {
                var d = Vector2.Dot(fan.Value.Item1, dir);
                // Keeps targets in front whose angle to the fan direction is at most half the fan,
                // when the fan vector has unit length. In the 90 degree case, a target 60 degrees
                // off has cos squared 0.25, below 0.5, and is dropped.
                if (d < 0 || d * d < cos2 * s2)
                    continue;
            }
            // The band widens by half the body size on each side. Example: band 2 to 5 with body 1
            // gives 1.5 to 5.5, or 2.25 to 30.25 squared.
            var s2Size = ch.BodySize / 2;
            var S = range.S - s2Size;
            var E = range.E + s2Size;
            var S2 = S * S;
            var E2 = E * E;
            if (s2 >= S2 && s2 <= E2)
            {
                targets.Add(ch);
                continue;
            }
            // Once any in-band target exists, nearest tracking stops, and the result ignores the
            // nearest one.
            if (targets.Count > 0)
                continue;

            // SqrStealth scales squared distance, so a larger value makes a character count as
            // farther away. Ties keep the earlier character.
            var stealthedS2 = s2 * ch.SqrStealth;
            if (nearestS2 >= 0 && stealthedS2 >= nearestS2)
                continue;

            nearestS2 = stealthedS2;
            nearest = ch;
            nearestDir = (s2 < S2) ? -1 : 1;
        }

        return (targets.Count > 0) ? (Util.RandItem<IMember>(targets), 0) : (nearest, nearestDir);
    }

    /// <summary>
    /// Takes the active enemy with the highest ATK above 0, keeping the first on ties. Gives dir 1
    /// if it is beyond the body-widened band, -1 if it is inside the inner edge, and 0 within the
    /// band. Returns (null, 0) when no enemy has positive ATK.
    /// </summary>
    public (IMember member, int dir) Strongest(TileRange range)
    {
        var member = owner as IMember;
        var another = BattleEngine.ctrl.OtherTeam(member.Team.PartyColor);

        var maxAtk = 0;
        IMember maxAtkIght = null;
        foreach (var ch in another.ActiveCharas)
        {
            if (ch.Battle.ATK <= maxAtk)
                continue;
            maxAtkIght = ch;
            maxAtk = ch.Battle.ATK;
        }
        if (maxAtkIght == null)
            return (null, 0);

        var s2Size = maxAtkIght.BodySize / 2;
        var S = range.S - s2Size;
        var E = range.E + s2Size;
        var S2 = S * S;
        var E2 = E * E;
        var disVec = (maxAtkIght.Position - member.Position);
        var dis = disVec.sqrMagnitude;

        var dir = 0;
        if (dis > E2)
            dir = 1;
        else if (dis < S2)
            dir = -1;

        return (maxAtkIght, dir);
    }

    /// <summary>
    /// Nearest active ally other than the owner. On equal distance the later ally wins, because
    /// only strictly farther ones are skipped. Null when there is no other ally.
    /// </summary>
    public IMember NearestMember()
    {
        var member = owner as IMember;
        var mems = member.Team.ActiveCharas;
        var pos = member.Position;
        IMember nearest = null;
        var nearestS = -1f;
        foreach (var mem in mems)
        {
            if (mem == member)
                continue;

            var s = (mem.Position - pos).sqrMagnitude;
            if (nearestS >= 0 && s > nearestS)
                continue;

            nearestS = s;
            nearest = mem;
        }

        return nearest;
    }

    /// <summary>
    /// Same search as NearestMember over active enemies, without the self check; null when there
    /// are none.
    /// </summary>
    public IMember NearestEnemy()
    {
        var member = owner as IMember;
        var mems = BattleEngine.ctrl.OtherTeam(member.Team.PartyColor).ActiveCharas;
        var pos = member.Position;
        IMember nearest = null;
        var nearestS = -1f;
        foreach (var mem in mems)
        {
            var s = (mem.Position - pos).sqrMagnitude;
            if (nearestS >= 0 && s > nearestS)
                continue;

            nearestS = s;
            nearest = mem;
        }

        return nearest;
    }
}
