/*
 * Sweeps a fire strip across a rectangular area after a blinking warning. Setup sizes the box
 * collider and warning sprite to the rectangle and centres the object on it. It then passes magic
 * damage from the owner's ATK to the base Setup, with zero direction and zero radius. During the
 * pre phase, UpdatePosition blinks the warning warningCount times, then enables the body and moves
 * it upward from y0 to y1. The hit and post phases turn the body off.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class AttackAreaFire : AttackObject
{
	[SerializeField]
	private int warningCount = 3;
	[SerializeField]
	private SpriteRenderer warning;

    private BoxCollider2D box;
	private float y0;
	private float y1;
	private Vector3 pos;

	public void Setup(IMember owner, Rect area)
	{
        box = GetComponent<BoxCollider2D>();
        box.offset = Vector2.zero;
        box.size = area.size;
        warning.size = area.size;
        transform.localPosition = area.center;
        // The sweep starts and ends 128 units beyond the rectangle's edges. For example, a height
        // of 256 gives y0 = -256 and y1 = 256.
        y1 = area.height / 2 + 128;
        y0 = -y1;
        pos = new Vector3(0, y0, 0);
        Damage damage = new(owner, AttackAttribute.magic, false, owner.Battle.ATK);
        Setup(owner.Team.PartyColor, Vector2.zero, damage, 0);
        SetPenetrate(true);
	}
    /// <summary>
    /// Left empty because the box size set in Setup is the only sizing this attack uses.
    /// </summary>
    protected override void SetRadius(float radius)
	{
    }
	
    protected override void UpdatePosition(float progress, AttackObject.State state)
	{
        void Post()
		{
            body.enabled = false;
        }

        switch (state)
        {
            case AttackObject.State.pre:
            {
                // The body is forced off at the start of every pre-phase update, so the earlier
                // state is kept here for the sound check below.
                bool wasEnabled = body.enabled;
                body.enabled = false;
                // Pre progress is split into 2*warningCount+1 equal slots. With warningCount 3
                // there are 7 slots: slots 0, 2 and 4 show the warning, 1, 3 and 5 hide it, and
                // slot 6 is the sweep, where t1 - i1 runs from 0 to 1.
                float t1 = (2 * warningCount  + 1) * PreProgress;
                int i1 = Mathf.FloorToInt(t1);

                if (i1 < 2 * warningCount)
				{
                    warning.enabled = i1 % 2 == 0;
				}
				else
				{
					// wasEnabled holds the body state from before this update, so the sound plays
					// only on the first pre-phase update that reaches the sweep.
					if (!wasEnabled)
					{
						SE.habataki.Ring();
					}

					warning.enabled = false;
                    body.enabled = true;
                    pos.y = Mathf.Lerp(y0, y1, t1 - i1);
                    body.transform.localPosition = pos;
                }
                break;
            }
            case AttackObject.State.hit:
            {
                Post();
                break;
            }
            case AttackObject.State.post:
            {
                Post();
                break;
            }
        }
	}
}
