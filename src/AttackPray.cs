/*
 * Ring that expands from the owner's position. Damage with negative Hp is given the other party
 * colour. The circle is drawn as a band between an outer edge r1 and an inner edge r2, and the
 * collider follows r1.
 */
using UnityEngine;

public class AttackPray : AttackObject
{
	[SerializeField]
	private CircleRange circle;
	[SerializeField]
    private float middle = 0.5f;
	private Vector2 pos;
    private float radius;

	public void Setup(IMember owner, Damage damage, float radius)
	{
		if (damage.Hp != null && damage.Hp < 0)
		{
			var color = owner.Team.PartyColor.Another();
			Setup(color, Vector2.zero, damage, 0);
		}
		else
		{
			Setup(owner.Team.PartyColor, Vector2.zero, damage, 0);
		}

		SetPenetrate(true);
		this.radius = radius;
		pos = owner.Position;
		circle.SetColor(CharaLoader.Instance.GetPartyColor(owner.Team.PartyColor, new Color(0.75f, 0.75f, 0.75f, 0.15f)));
		UpdatePosition(0, state);
    }
	protected override void UpdatePosition(float progress, AttackObject.State state)
	{
		// Progress is also written into the object's z.
		transform.localPosition = new Vector3(pos.x, pos.y, progress);

		float r1 = 0;
		float r2 = 0;
		if (progress >= 0)
		{
			// r1 reaches the full radius at progress middle, while r2 starts at middle/2 and
			// reaches full at 1. With middle 0.5 at progress 0.5, r1 is the radius and r2 is a
			// third of it, so the band is centred at two thirds with a width of two thirds.
			r1 = Mathf.Min(1, (progress - 0) / (middle - 0)) * radius;
		}
		if (progress >= middle / 2)
		{
			r2 = Mathf.Min(1, (progress - middle / 2) / (1 - middle / 2)) * radius;
		}
		circle.SetRadius((r1 + r2) / 2);
		circle.SetWidth(r1 - r2);
		SetRadius(r1);
	}
}
