/*
 * Places a stationary, penetrating area attack at a given position and radius.
 */
using UnityEngine;

public class AttackZone : AttackObject
{
    public void Setup(IMember owner, Damage damage, Vector2 position, float radius)
    {
        // Damage with a negative Hp value takes the other team's color for its material.
        if (!damage.Hp.HasValue || damage.Hp.Value >= 0)
        {
            Setup(owner.Team.PartyColor, Vector2.zero, damage, 0f);
        }
        else
        {
            PartyColor partyColor = owner.Team.PartyColor.Another();
            Setup(partyColor, Vector2.zero, damage, 0f);
        }
        SetPenetrate(penetrate: true);
        base.transform.localPosition = position;
        SetRadius(radius);
    }

    protected override void UpdatePosition(float progress, State state)
    {
    }
}
