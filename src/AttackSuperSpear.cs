/*
 * Thrusts a critical, always-penetrating spear with double weapon radius from one offset to
 * another around the owner, cycling sprites every third update.
 */
using UnityEngine;

public class AttackSuperSpear : AttackObject
{
	[SerializeField] Sprite[] sprites;

	private int index;
	private Vector2 pos0, pos1;

	public void Setup(IMember owner, Vector2 from, Vector2 to)
	{
		PartyColor partyColor = owner.Team.PartyColor;
		Vector2 direction = to - from;
		Damage damage = new Damage(owner, AttackAttribute.phycis, critical: true, Mathf.Max(owner.Battle.ATK, 1));
		float radius = owner.Weapon.Radius.V * 2f;
		Setup(partyColor, direction, damage, radius);
		SetPenetrate(penetrate: true);
		pos0 = owner.Position + from;
		pos1 = owner.Position + to;
		int halfBodySize = owner.BodySize / 2;
		pos0.y += halfBodySize;
		pos1.y += halfBodySize;
		// Positions are raised by half the body size, so the collider is lowered by the same
		// amount to keep hits at the owner's level.
		base.GetComponent<CircleCollider2D>().offset = new Vector2(0f, -halfBodySize);
		float angle = Vector2.SignedAngle(Vector2.right, to - from);
		body.flipX = from.x < 0;
		if (body.flipX)
		{
			angle -= 180f;
		}
		body.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
		UpdatePosition(0f, state);
	}

	protected override void UpdatePosition(float progress, State state)
	{
		// Sprites advance once per three calls and wrap; with 4 sprites, calls 0 to 2 show sprite
		// 0 and call 12 returns to it.
		body.sprite = sprites[index / 3 % sprites.Length];
		index++;
		if (progress <= 1f)
		{
			float moveProgress = Mathf.Min(1f, 4f * progress);
			base.transform.localPosition = Vector2.Lerp(pos0, pos1, moveProgress);
		}
	}
}
