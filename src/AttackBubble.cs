/*
 * Linear magic bubble that wobbles while it travels, then swaps to a burst sprite that grows from
 * the post phase on.
 */
using UnityEngine;

public class AttackBubble : AttackLinearMagic
{
	[SerializeField]
	private Sprite burstSprite;
	
    private bool isBurst;
	
	protected override Damage Damage(IMember owner)
	{
		return new(owner, AttackAttribute.magic, false, owner.Battle.ATK);
	}
	
	protected override void UpdatePosition(float progress, AttackObject.State state)
	{
		// Progress 0 marks a fresh run, so the scale and burst flag from a previous use are reset.
		if (progress == 0)
		{
			body.transform.localScale = Vector3.one;
            isBurst = false;
		}
        base.UpdatePosition(progress, state);
		if (state < AttackObject.State.post)
		{
			// Width swings between 0.9 and 1.1 four times over the flight. Height is 2 - t, so the
			// two always sum to 2.
			float t = 1 + 0.1f*Mathf.Cos(4 * 2*Mathf.PI * progress);
			body.transform.localScale = new Vector3(t, 2 - t, 1);
		}
		else
		{
			if (!isBurst)
			{
				isBurst = true;
				body.sprite = burstSprite;
			}
			// 回転を上下に戻す。
			body.transform.localRotation = Quaternion.identity;
			// The burst grows with the square of progress, reaching 1.4 at progress 1.
			body.transform.localScale = Vector3.one * (1.4f * progress * progress);
		}
	}
}
