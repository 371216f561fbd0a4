/*
 * Large meteor that falls in a straight line onto the centre of the field's inner limit,
 * optionally shifted. It uses double ATK and a radius of 10000. Collision is allowed only once its
 * z is near zero. An explosion sound and camera shake play once from the post phase on.
 */
using UnityEngine;

public class AttackMeteoL : AttackObject
{
	[SerializeField]
    private float height = 360f;
    private Vector3 start;
    private Vector3 goal;
    private BattleCamera cam;
    private Transform selfTransform;

    private bool isRinged;

    public void Setup(IMember owner, Vector2? offset = null)
	{
		Setup(owner.Team.PartyColor, Vector2.zero, new(owner, AttackAttribute.magic, true, owner.Battle.ATK * 2), 10000);
		SetPenetrate(true);

		Vector2 center = BattleEngine.ctrl.FieldInnerLimit.center;
		if (offset != null)
		{
			center += offset.Value;
		}
		goal = center;
        goal.z = 0;
		start = goal;
		// The start is raised by height in y and pulled back by height in z, so the fall moves
		// both together.
		start.y += height;
        start.z = -height;
        cam = BattleEngine.env.GetMainCamera();
		selfTransform = transform;
		UpdatePosition(0, state);
    }
    protected override void UpdatePosition(float progress, AttackObject.State state)
    {
		if (state < AttackObject.State.post)
		{
            // Eased by progress squared, so the fall starts slowly and speeds up.
            selfTransform.localPosition = Vector3.Lerp(start, goal, progress * progress);
		}
		else if (!isRinged)
		{
            SE.explosion.Ring();
            cam.Vibrate(0.2f, 4f);
			isRinged = true;
		}
    }
    protected override bool IsCollidable(CollisionChara chara)
    {
        // True only in the last unit of the fall; with height 360, that is when progress squared
        // is at least 359/360.
        return selfTransform.localPosition.z >= -1;
    }
}
