/*
 * Moves a magic projectile in a straight line from the caster toward a range-clamped target,
 * spinning its body and stepping through sprites as the attack timeline advances. Subclasses
 * supply the damage.
 */
using UnityEngine;

public abstract class AttackLinearMagic : AttackObject
{
	[SerializeField] Sprite[] sprites;
	[SerializeField] float rotateDegree = 12f;
	private readonly ChangeDetector<int> indexDetector = new ChangeDetector<int>(-1);
	protected Vector2 pos0;
	protected Vector2 pos1;

	protected abstract Damage Damage(IMember owner);

	protected virtual float EffectRadiusScale => 1f;

	public virtual void Setup(IMember owner, Vector2 target, TileRange range, bool penetrate = false)
	{
		Damage damage = Damage(owner);
		Setup(owner.Team.PartyColor, target, damage, owner.Weapon.Radius.V * EffectRadiusScale);
		SetPenetrate(penetrate);
		pos0 = owner.Position;
		pos1 = pos0 + range.Clamp(target);
		// Shifting the start a third of the body size toward pos1 after pos1 is fixed launches the
		// shot outside the caster and keeps the end point where it was.
		pos0 = Vector2.MoveTowards(pos0, pos1, owner.BodySize / 3);
		UpdatePosition(0f, state);
	}

	protected override void UpdatePosition(float progress, State state)
	{
		if (state < State.post)
		{
			Vector3 localPosition = Vector2.Lerp(pos0, pos1, progress);
			base.transform.localPosition = localPosition;
		}
		if (rotateDegree != 0f)
		{
			body.transform.Rotate(Vector3.forward, rotateDegree);
		}
		// With 4 sprites, progress 0.6 gives index 2; progress 1 gives 4, which the bound check
		// skips.
		int spriteIndex = Mathf.FloorToInt(progress * sprites.Length);
		if (indexDetector.Update(spriteIndex) && spriteIndex < sprites.Length)
		{
			body.sprite = sprites[spriteIndex];
		}
	}
}
