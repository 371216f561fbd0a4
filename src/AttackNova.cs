/*
 * Magic burst centred on the owner that acts only during the hit phase. It plays a sound once and
 * sets both the collider and the drawn circle to 1000 times progress squared, fading the circle to
 * half alpha.
 */
using UnityEngine;

public class AttackNova : AttackObject
{
	[SerializeField]
    private EffectCircle circle;
	[SerializeField]
    private Color color = Color.white;

    private bool isRinged;

    public void Setup(IMember owner)
    {
        color.a = 1;
        transform.localPosition = owner.CenterPos();
		Setup(owner.Team.PartyColor, Vector2.zero, new(owner, AttackAttribute.magic, true, owner.Battle.ATK), 0);
        SetPenetrate(true);
		isRinged = false;
    }
    protected override void UpdatePosition(float progress, AttackObject.State state)
    {
        if (state != AttackObject.State.hit)
        {
            return;
        }

		if (!isRinged)
		{
			SE.explosion.Ring();
			isRinged = true;
		}
        float t = progress * progress;
        float r = 1000 * t;
        SetRadius(r);
        circle.SetRadius(r);
        // At progress 1 the radius is 1000 and the alpha is 0.5.
        color.a = 1 - 0.5f*t;
        circle.SetColor(color);
    }
}
