/*
 * Magic shot that appears at the target point and shakes there. Setup builds damage carrying
 * defBreak, places the object at the target, and rotates the body along the line from the owner to
 * the target. Each update moves the body randomly around a point offsetY above.
 */
using UnityEngine;

public class AttackCrackShot : AttackObject
{
	[SerializeField]
	private float vibWidth = 4f;
	[SerializeField]
	private float offsetY = 8f;
	
	private Vector2 targetPos;
    
    public void Setup(IMember owner, Vector2 position)
	{
		targetPos = position;
		Vector2 offset = targetPos - owner.Position;
		Setup(owner.Team.PartyColor, position - owner.Position, new(owner, AttackAttribute.magic, false, owner.Battle.ATK, null, StatusEffects.defBreak), owner.Weapon.Radius.V);
		SetPenetrate(false);
		transform.localPosition = targetPos;
		var ang = Mathf.Atan2(offset.y, offset.x) * Mathf.Rad2Deg;
		body.transform.localRotation = Quaternion.Euler(0f, 0f, ang);
		UpdatePosition(0, state);
	}
	
	protected override void UpdatePosition(float progress, AttackObject.State state)
	{
		// The random term is scaled by 1 + progress. With vibWidth 4 and a ratio of 0.5, x is 2 at
		// progress 0 and 0 at progress 1.
		float x = vibWidth * (1 - (1 + progress) * Util.RandRatio());
		float y = offsetY + vibWidth * (1 - (1 + progress) * Util.RandRatio());
		body.transform.localPosition = new Vector3(x, y, -y);
	}
}
