/*
 * Runs the shared timeline for attack objects. Setup resets to the pre phase, and FixedUpdate then
 * accumulates time through pre, hit, post and end, calling the subclass's UpdatePosition each
 * tick. The collider is on only during hit, and trigger contacts in that phase deliver the damage.
 * The attack ends on its first hit unless it penetrates. After end the object deactivates and
 * clears its damage and hit records so it can be set up again.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public abstract class AttackObject : MonoBehaviour, IUpdateSync
{
	public enum State
	{
		none,
		pre,
		hit,
		post,
		end
	}

	[SerializeField] protected SpriteRenderer body;
	[SerializeField, Tooltip("進行速さ")] private float sec = 1f;
	[SerializeField, Tooltip("発生秒")] protected float preSec;
	[SerializeField, Tooltip("硬直秒")] protected float postSec;
	[SerializeField, Tooltip("停滞")] bool stayEnabled;
	[SerializeField] CircleRange hitRange;
	public bool UpdateEnabled { get => enabled; set => enabled = value; }

	private Collider2D col;
	private float progressSec;
	private float postedSec;
	private bool penetrate;
	private HashSet<CollisionChara> hits = new HashSet<CollisionChara>();

	public Damage AttackDamage { get; protected set; }
	protected float AttackRadius { get; set; }
	protected Vector2 target;
	protected State state { get; private set; }
	protected float PreProgress => (!(preSec > 0f)) ? 1f : ((float)progressSec / preSec);
	protected float HitProgress => (float)(progressSec - preSec) / (sec - preSec);
	protected virtual bool IsPostProgress => state < State.post && progressSec >= sec;
	/// <summary>
	/// In post this is the fraction of postSec elapsed since post began. With no postSec, an early
	/// post runs out the rest of sec: sec 1 and post at 0.4 give 0.5 at 0.7. Otherwise post ends at
	/// once.
	/// </summary>
	protected float PostProgress
	{
		get
		{
			if (postSec > 0f)
			{
				return (progressSec - postedSec) / postSec;
			}
			if (progressSec < sec && sec > postedSec)
			{
				return (progressSec - postedSec) / (sec - postedSec);
			}
			return 1f;
		}
	}
	public bool IsAlive => state > State.none && state < State.end;

	protected abstract void UpdatePosition(float progress, State state);

	protected void SetupPhycis(IMember owner, Vector2 target, bool isCritical = false)
	{
		Setup(owner.Team.PartyColor, target, new Damage(owner, AttackAttribute.phycis, isCritical, Mathf.Max(owner.Battle.ATK, 1)), owner.Weapon.Radius.V);
		SetPenetrate(owner.HasSkill(SkillID.penetrate));
	}

	public void Setup(PartyColor partyColor, Vector2 target, Damage damage, float radius)
    {
        AttackDamage = damage;
		col = GetComponent<Collider2D>();
		this.target = target;
		// The layer comes from the damage's party color while the material uses the partyColor
		// argument, so the two can differ.
		gameObject.layer = AttackDamage.PartyColor.EffectLayer(AttackDamage.IsBoth);
		if (body != null)
		{
			body.material = CharaLoader.Instance.GetColorMaterial(partyColor);
		}
		SetState(State.pre);
		SetRadius(radius);
		gameObject.SetActive(value: true);
    }

    protected void SetPenetrate(bool penetrate)
	{
		this.penetrate = penetrate;
	}

	void FixedUpdate()
	{
		progressSec += Time.fixedDeltaTime;
		if (state < State.end)
		{
			float progress = progressSec / sec;
			// Checking pre to hit before UpdatePosition lets the subclass see the hit state on the
			// same tick it starts.
			if (state == State.pre && progressSec >= preSec)
			{
				SetState(State.hit);
			}
			UpdatePosition(progress, state);
			if (IsPostProgress)
			{
				SetState(State.post);
			}
		}
		// Reaching end here leaves deactivation to the next tick, where the else branch runs.
		if (state == State.post && PostProgress >= 1f)
		{
			SetState(State.end);
		}
		else if (state == State.end)
		{
			gameObject.SetActive(value: false);
			AttackDamage = default(Damage);
			hits.Clear();
		}
	}

	void OnTriggerEnter2D(Collider2D collision)
	{
		OnCollide(collision);
	}

	void OnTriggerStay2D(Collider2D collision)
	{
		if (stayEnabled)
		{
			OnCollide(collision);
		}
	}

	protected virtual void SetRadius(float radius)
	{
		Vector3 localScale = base.transform.localScale;
		if (col is CircleCollider2D circleCollider2D)
		{
			// Dividing by the x scale keeps the world-space radius equal to the argument; radius
			// 16 at scale 2 gives 8.
			circleCollider2D.radius = radius / localScale.x;
		}
		if (hitRange != null)
		{
			hitRange.SetRadius(radius / localScale.x);
		}
		AttackRadius = radius;
	}

	protected virtual void SetState(State state)
	{
		if (state == this.state)
		{
			return;
		}
		this.state = state;
		if (state == State.pre)
		{
			progressSec = 0f;
			postedSec = 0f;
			hits.Clear();
		}
		else if (state == State.post)
		{
			postedSec = progressSec;
		}
		// Only the hit state keeps the collider on, so contacts in other phases are ignored.
		bool flag = state == State.hit;
		if (flag != col.enabled)
		{
			col.enabled = flag;
		}
	}

	private void OnCollide(Collider2D collision)
	{
		if (!col.enabled || !collision.TryGetComponent<CollisionChara>(out var component))
		{
			return;
		}
		// Any exception from these checks drops the contact instead of propagating.
		try
		{
			if (!component.IsReceivable)
			{
				return;
			}
			if (!IsCollidable(component))
			{
				return;
			}
			if (AttackDamage.Owner.gameObject == component.gameObject)
			{
				return;
			}
		}
		catch
		{
			return;
		}
		// A penetrating attack damages each character at most once per activation. A
		// non-penetrating one goes to post after its first hit, which disables the collider.
		if (penetrate && !hits.Add(component))
		{
			return;
		}
		component.damageReceiver.Receive(AttackDamage, target);
		if (!penetrate)
		{
			SetState(State.post);
		}
	}

	protected virtual bool IsCollidable(CollisionChara chara)
	{
		return true;
	}
}
