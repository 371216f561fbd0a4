/*
 * A thrown bomb that flies in an arc and then explodes. Setup shortens and clamps the target,
 * records the launch point, and puts back the bomb sprite when the object is reused. In the pre
 * phase it moves along a parabola and switches itself to hit once its height reaches zero. In
 * later phases it steps through the explosion sprites, with sound and camera shake on the second
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttackBomb : AttackObject
{
	[SerializeField, Tooltip("開始高さ")]
	private int z0 = 8;
	[SerializeField, Tooltip("放物線の曲がり具合")]
	private float magnitude = 64f;

	[SerializeField]
	private List<Sprite> explodes;
	private Sprite bomb;

	private Vector2 pos0;
	private ChangeDetector<int> indexDetector = new(-1);

	public virtual void Setup(IMember owner, Vector2 target, TileRange range)
	{
		// Puts the detector back to the -1 it was created with before this object is reused.
		indexDetector.Update(-1);
		// 投げる物体の半径を取る。
		if (target.x * target.y != 0)
		{
			target *= 1f - Mathf.Min(0.5f, owner.BodySize / target.magnitude);
		}
		target = range.Clamp(target);
		SetupPhycis(owner, target, false);
		SetPenetrate(true);
		pos0 = owner.Position + target.normalized * owner.BodySize/2;
        body.flipX = target.x < 0;
		// The first Setup stores the prefab's sprite. Later calls restore that sprite and the
		// scale, because the explosion frames replace the sprite.
		if (bomb == null)
		{
			bomb = body.sprite;
		}
		else
		{
			body.sprite = bomb;
			body.transform.localScale = Vector3.one;
		}
		UpdatePosition(0, state);
	}
	protected override void UpdatePosition(float progress, AttackObject.State state)
	{
		switch (state)
		{
            case AttackObject.State.pre:
            {
				UpdateThrowing(PreProgress);
                break;
			}
			case AttackObject.State.hit:
			{
				UpdateExplosion(HitProgress);
                break;
			}
			case AttackObject.State.post:
			{
				UpdateExplosion(HitProgress);
                break;
			}
			case AttackObject.State.end:
			{
				UpdateExplosion(HitProgress);
                break;
			}
        }
	}


	private void UpdateThrowing(float progress)
	{
		// pos0 - targetで移動する。
        transform.localPosition = (Vector2)Vector2Int.RoundToInt(pos0 + target * progress);
		// 高さはzとmagnitudeで定まる。
        float z = Mathf.Max(0, z0 - magnitude * progress * (progress - 1));
        int iz = Mathf.RoundToInt(z);
		body.transform.localPosition = new Vector3(0, iz, -iz);
        
		// Tilts the bomb up to 90 degrees as it flies, mirrored when the sprite is flipped.
		float radZ = -90 * Mathf.Clamp(progress, 0, 1);
        if (body.flipX)
        {
            radZ *= -1;
        }
        body.transform.localRotation = Quaternion.Euler(0, 0, radZ);
		if (z <= 0)
		{
			SetState(State.hit);
		}
	}

    private void UpdateExplosion(float progress)
	{
		// Progress is split evenly over the frames; for example, 4 frames at progress 0.5 give
		// index 2. An index outside the list clears the sprite.
		int iProgress = Mathf.FloorToInt(progress*this.explodes.Count);
		if (!indexDetector.Update(iProgress))
		{
			return;
		}

		body.sprite = iProgress >= 0 && iProgress < this.explodes.Count ? this.explodes[iProgress] : null;
		// The second frame undoes the throw's tilt and resets the scale along with the sound and
		// shake.
		if (iProgress == 1)
		{
			SE.explosion.Ring(1f, 0f);
			BattleEngine.env.GetMainCamera().Vibrate(0.1f, 2f);
			body.transform.localRotation = Quaternion.identity;
			body.transform.localScale = Vector3.one;
		}
	}
}
