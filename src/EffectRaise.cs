/*
 * Drops a party-coloured sprite from height above its goal to the goal at a constant speed over
 * about sec seconds, rotating it each tick, and hides it on arrival. Turning UpdateEnabled off
 * freezes it in place.
 */
using UnityEngine;

public class EffectRaise : MonoBehaviour, IUpdateSync
{
	[SerializeField]
	private float height = 32f;

	[SerializeField]
	private float rotateDegree;

	private Vector3 pos;

	private Vector3 goal;

	private float speed = 1f;

	public bool UpdateEnabled { get; set; } = true;

	public void Setup(Vector2 pos, PartyColor partyColor, float sec)
	{
		this.pos = (goal = pos);
		this.pos.y += height;
		this.pos.z -= height;
		base.transform.localPosition = this.pos;
		// The start is offset by height in both y and z, so the path is √2 × height long: height
		// 32 and sec 0.5 give speed 64, and the trip takes about 0.71 s.
		speed = height / sec;
		GetComponent<SpriteRenderer>().material = SingletonMonoBehaviour<CharaLoader>.Instance.GetColorMaterial(partyColor);
		base.gameObject.SetActive(value: true);
	}

	private void FixedUpdate()
	{
		if (UpdateEnabled)
		{
			pos = Vector3.MoveTowards(pos, goal, Time.fixedDeltaTime * speed);
			base.transform.localPosition = pos;
			base.transform.Rotate(Vector3.forward, rotateDegree);
			if (pos == goal)
			{
				base.gameObject.SetActive(value: false);
			}
		}
	}
}
