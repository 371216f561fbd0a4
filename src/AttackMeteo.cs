/*
 * Meteor that arcs from the owner's position to a clamped target, then cracks. During pre and hit,
 * the ground position is interpolated while the height falls from the window height and the sprite
 * tilts. From the post phase on, crack sprites from index 1 onward are shown, with sound and
 * camera shake on the first crack. Collision is allowed only once the body is low enough.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttackMeteo : AttackObject
{
	[SerializeField]
	private List<Sprite> meteos;

	private Vector2 pos0;
	private Vector2 pos1;
	private float z0;
	
	private ChangeDetector<int> indexDetector = new(0);
	
	public virtual void Setup(IMember owner, Vector2 target, TileRange range)
	{
		// Matches the meteos[0] set below, so index 1 in the post phase registers as a change.
		indexDetector.Update(0);
		target = range.Clamp(target);
        Setup(owner.Team.PartyColor, target, new(owner, AttackAttribute.magic, false, owner.Battle.ATK), owner.Weapon.Radius.V);
		SetPenetrate(true);
		pos0 = owner.Position;
		pos1 = pos0 + target;
		z0 = FluffyApp.windowH;
        body.flipX = target.x < 0;
		body.sprite = meteos[0];
		UpdatePosition(0, state);
	}
	protected override void UpdatePosition(float progress, AttackObject.State state)
	{
		if (state <= AttackObject.State.hit)
		{
			float t = Mathf.Clamp01(progress);
            transform.localPosition = Vector2.Lerp(pos0, pos1, t);
			// Height falls with t squared; at t = 0.5, 0.75 of z0 is left.
			float z = Mathf.Lerp(z0, 0, t*t);
			body.transform.localPosition = new Vector3(0, z, -z);
			
			// Tilt runs from 45 degrees at t = 0 to about -18.4 at t = 1, as atan(-2) is about
			// -63.4.
			float radZ = 45 + (Mathf.Atan2(-2 * t, 1) * Mathf.Rad2Deg);
            if (body.flipX)
            {
                radZ *= -1;
            }
            body.transform.localRotation = Quaternion.Euler(0, 0, radZ);
		}
		else if (state >= AttackObject.State.post)
		{
            // Gives index 1 at PostProgress 0 and index Count at 1; the check below skips Count.
            int i = 1 + Mathf.FloorToInt(PostProgress * (meteos.Count - 1));
			if (indexDetector.Update(i))
			{
				if (i < meteos.Count)
				{
					body.sprite = meteos[i];
					// ひび割れ時に振動
					if (i == 1)
					{
						SE.fail.Ring();
						BattleEngine.env.GetMainCamera().Vibrate(0.1f, 2f);
					}
				}
			}
		}
	}
	protected override bool IsCollidable(CollisionChara chara)
    {
        // A hit counts only while the meteor's height is at or below the character's body height.
        return body.transform.localPosition.y <= chara.BodyHeight;
    }
}
