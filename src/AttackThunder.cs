/*
 * Strikes a fixed point near the owner with penetrating magic damage. A sprite bolt plays in the
 * first quarter of the timeline, then a ring expands and thins until the end.
 */
using UnityEngine;

public class AttackThunder : AttackObject
{
	[SerializeField] Sprite[] sprites;
	[SerializeField] CircleRange circle;
	private readonly ChangeDetector<int> indexDetector = new ChangeDetector<int>(-1);
	Vector2 pos;

	public void Setup(IMember owner, Vector2 target)
	{
		Setup(owner.Team.PartyColor, Vector2.zero, new Damage(owner, AttackAttribute.magic, critical: false, Mathf.CeilToInt(owner.Battle.ATK)), owner.BodySize);
		SetPenetrate(penetrate: true);
		pos = owner.Position + target;
		circle.gameObject.SetActive(value: false);
		circle.SetRadius(0f);
		UpdatePosition(0f, state);
	}

	protected override void UpdatePosition(float progress, State state)
	{
		base.transform.localPosition = new Vector3(pos.x, pos.y, progress);
		if (progress < 0.25f)
		{
			// Bolt frames span progress 0 to 0.25; with 4 sprites, progress 0.1 gives frame 1, and
			// each new frame is flipped at random.
			int spriteIndex = Mathf.FloorToInt(progress * sprites.Length / 0.25f);
			if (indexDetector.Update(spriteIndex))
			{
				body.flipX = Util.RandBool(50, 100);
				body.sprite = sprites[spriteIndex];
			}
		}
		else if (indexDetector.Update(-1))
		{
			body.sprite = null;
		}
		if (progress >= 0.25f && progress < 0.5f)
		{
			float growProgress = (progress - 0.25f) / 0.25f;
			circle.SetRadius(growProgress * AttackRadius / 2f);
			circle.SetWidth(growProgress * AttackRadius);
		}
		else if (progress >= 0.5f && progress < 1f)
		{
			// With AttackRadius 32, progress 0.75 gives radius 24 and width 16.
			float fadeProgress = (progress - 0.5f) / 0.5f;
			circle.SetRadius((1f + fadeProgress) * AttackRadius / 2f);
			circle.SetWidth((1f - fadeProgress) * AttackRadius);
		}
	}

	protected override void SetState(State state)
	{
		// this.state still holds the previous state here, so the ring shows only while in hit.
		if (this.state == State.pre && state == State.hit)
		{
			circle.gameObject.SetActive(value: true);
		}
		else if (this.state == State.hit && state != State.hit)
		{
			circle.gameObject.SetActive(value: false);
		}
		base.SetState(state);
	}
}
