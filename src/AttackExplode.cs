/*
 * Explosion at the owner's position plus the target, with magic damage and the weapon's radius.
 * The sprite is mirrored for targets to the left. Frames are chosen from progress and applied only
 * when the index changes, and the second frame shakes the camera.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttackExplode : AttackObject
{
	[SerializeField]
	private List<Sprite> explodes;

	private ChangeDetector<int> indexDetector = new(-1);

	public virtual void Setup(IMember owner, Vector2 target)
	{
		indexDetector.Update(-1);
		Setup(owner.Team.PartyColor, Vector2.zero, new(owner, AttackAttribute.magic, false, owner.Battle.ATK), owner.Weapon.Radius.V);
		SetPenetrate(true);
		transform.localPosition = owner.Position + target;
		body.flipX = target.x < 0;
		UpdatePosition(0, state);
	}

	protected override void UpdatePosition(float progress, AttackObject.State state)
	{
		// With 5 frames, progress 0.3 gives index 1. An index at or past the count, as at progress
		// 1, clears the sprite.
		int iProgress = Mathf.FloorToInt(progress * this.explodes.Count);
		if (!indexDetector.Update(iProgress))
		{
			return;
		}

		body.sprite = iProgress >= 0 && iProgress < this.explodes.Count ? this.explodes[iProgress] : null;
        if (iProgress == 1)
        {
            BattleEngine.env.GetMainCamera().Vibrate(0.1f, 2f);
        }
    }
}
