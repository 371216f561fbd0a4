/*
 * Beam fired from the owner's centre along a direction. SetRadius rebuilds both the capsule
 * collider and the line renderer from the current length, offset and radius. In the pre phase the
 * radius grows from 0 while the offset moves out. In the hit phase the length grows to maxLength
 * and the sound plays once. In the post phase the radius shrinks as a fourth power while the
 * offset pushes forward.
 */
using UnityEngine;

[RequireComponent(typeof(CapsuleCollider2D))]
public class AttackLazer : AttackObject
{
	[SerializeField]
	private LineRenderer line;
	[SerializeField]
	private float maxLength = 1000;

	private float length;
	private float offset;
	private float baseRadius = 1;
	private float localScale = 1;
    
    private CapsuleCollider2D capsule;

    private bool ringed;
	
    public void Setup(IMember owner, Vector2 direction)
	{
		// Line widths are multiplied by this cached x scale in SetRadius.
		localScale = transform.localScale.x;

        baseRadius = owner.BodySize / 2;

        offset = 0;
		capsule = GetComponent<CapsuleCollider2D>();

		ringed = false;

		transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
		transform.localPosition = owner.CenterPos() + owner.Dir2 * owner.BodySize / 8;

		Damage damage = new(owner, AttackAttribute.magic, true, owner.Battle.ATK * 8 / 10);
		Setup(owner.Team.PartyColor, direction, damage, 0);
		SetPenetrate(true);

		line.material = CharaLoader.Instance.GetColorMaterial(owner.Team.PartyColor);
	}

	protected override void SetRadius(float radius)
	{
		// The capsule spans from offset - radius to offset + length + radius. For example, length
		// 100, radius 8 and offset 8 give a size of 116x16 and an x offset of 58.
		float diameter = 2 * radius;
        capsule.size = new Vector2(length + diameter, diameter);
        capsule.offset = new Vector2(length / 2 + offset, 0);
        line.SetPositions(new Vector3[2] { new(offset, 0, 0), new(offset + length, 0, 0) });
        line.startWidth = 2 * radius * this.localScale;
        line.endWidth = 2 * radius * this.localScale;
	}
    protected override void UpdatePosition(float progress, AttackObject.State state)
    {
        // States not listed below keep r = 1, the full base radius.
        float r = 1;
        switch (state)
        {
			case AttackObject.State.pre:
			{
				r = PreProgress;
                length = 0;
                offset = r * baseRadius;
				break;
			}
			case AttackObject.State.hit:
			{
				r = 1;
                length = maxLength * HitProgress;
				if (!ringed)
				{
					SE.lazer.Ring();
					ringed = true;
				}
				break;
			}
			case AttackObject.State.post:
			{
				r = 1 - PostProgress;
				// The offset moves from baseRadius to baseRadius + maxLength/8, which is 125 more
				// with the default 1000.
				offset = baseRadius + (1 - r) * maxLength / 8;
				// The fourth power makes the beam thin quickly; at PostProgress 0.5, r is 0.0625.
				r = r * r * r * r;
				break;
			}
        }
        SetRadius(r * baseRadius);
    }
}
