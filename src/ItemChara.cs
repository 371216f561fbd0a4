/*
 * Scene object for a dropped item that can be picked up, held, thrown or dropped. Setup binds it
 * to an IItemEffect that supplies pattern, damage and item id. ItemPicker reacts to its collider,
 * holders call OnHold, OnThrow and OnDrop, and the coroutines _MovePop and _MovePicked animate it.
 * IsActive switches the circle collider, so the item can be touched only while active, and each
 * movement coroutine turns it off first. Height above ground is kept in Z, which lifts the body
 * sprite and shrinks the shadow.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class ItemChara :
    MonoBehaviour,
    IMovable,
    IItemEffect,
    IUpdateSync,
    ObjectHolder.IHoldable
{
    [SerializeField]
    private SpriteRenderer body = default;

    [SerializeField]
    private SpriteRenderer shadow = default;

    [SerializeField]
    private IItemEffect itemEffect = default;

    public float animeZ;

    /// <summary>
    /// Disabling also freezes every animation state by setting its speed to 0, and enabling
    /// restores speed 1.
    /// </summary>
    public bool UpdateEnabled
    {
        get => enabled;
        set
        {
            enabled = value;
            if (TryGetComponent(out Animation anime))
            {
                foreach (AnimationState state in anime)
                {
                    state.speed = value ? 1 : 0;
                }
            }
        }
    }

    private bool isActive = true;

    public bool IsActive
    {
        get => isActive;
        set
        {
            isActive = value;
            if (TryGetComponent(out CircleCollider2D col))
            {
                col.enabled = value;
            }
        }
    }

    public void Setup(IItemEffect itemEffect)
    {
        this.itemEffect = itemEffect;
        // The GameObject is renamed after the pattern, and the sprite comes from the shared
        // factory's sprite table.
        name = itemEffect.Pattern.ToString();

        body.sprite = SingletonMonoBehaviour<ItemCharaFactory>.Instance.GetItemSprite(
            this.itemEffect.Pattern
        );
    }

    /// <summary>
    /// StopAllCoroutines cancels any pop in progress before the pick animation starts.
    /// </summary>
    public void MovePicked()
    {
        StopAllCoroutines();
        StartCoroutine(_MovePicked());
    }

    private IEnumerator _MovePicked()
    {
        IsActive = false;

        // Each fixed step copies animeZ and animeScale, which the animation drives, into Z and a
        // squash of 1/s wide by s tall; a scale of 0 or less is skipped so it is never divided by.
        // With no Animation the object is destroyed at once.
        if (TryGetComponent(out Animation anime))
        {
            anime.Play();
            while (anime.isPlaying)
            {
                Z = animeZ;
                if (animeScale > 0)
                {
                    body.transform.localScale = new Vector3(1 / animeScale, animeScale);
                }
                yield return new WaitForFixedUpdate();
            }
        }

        Destroy(gameObject);
    }

    public void MovePop(Vector2 move)
    {
        StopAllCoroutines();
        StartCoroutine(_MovePop(move));
    }

    public IEnumerator _MovePop(Vector2 move)
    {
        IsActive = false;

        var pos = Position;
        var t = 0f;
        // t grows by twice the fixed delta each step, so the hop lasts about half a second.
        while (t < 1f)
        {
            t = Mathf.MoveTowards(t, 1, Time.fixedDeltaTime * 2f);
            // d = 1-(t-1)^2 eases out from 0 to 1, so movement slows near the end; at t 0.5 the
            // item has covered 0.75 of move.
            var d = (1 - (t - 1) * (t - 1));
            Position = pos + move * d;
            // Z is a parabola that is 0 at both ends and peaks at 8 when t is 0.5.
            Z = 8f * (1f - 4f * (t - 0.5f) * (t - 0.5f));
            yield return new WaitForFixedUpdate();
        }

        // The item becomes touchable again only after landing.
        IsActive = true;
    }


    //IItemPattern

    public DropItemPattern Pattern => itemEffect.Pattern;

    /// <summary>
    /// An inactive item, such as one being held or in flight, is never reported as throwable.
    /// </summary>
    public bool IsThrowable => IsActive && itemEffect.IsThrowable;

    public ItemID? Item => itemEffect.Item;

    public Damage? Damage(IMember owner) => itemEffect.Damage(owner);


    //IMovable

    GameObject IMovable.gameObject => gameObject;

    public Vector2? cachedPosition;

    public Vector2 Position
    {
        get
        {
            // The getter caches localPosition and only the setter clears the cache, so writes made
            // straight to transform are not seen until then.
            cachedPosition ??= transform.localPosition;
            return cachedPosition.Value;
        }
        set
        {
            transform.localPosition = new Vector3(value.x, value.y, transform.localPosition.z);
            cachedPosition = null;
        }
    }

    [Header("Location")]
    [Disabled]
    [SerializeField]
    private float z;

    public float Z
    {
        get => z;
        set
        {
            z = value;
            // The body sprite rises by z in y and is moved by -z in depth.
            body.transform.localPosition = new Vector3(0, z, -z);

            // With BodySize 8 this is 0.7*(1 - z/16): 0.7 on the ground, 0.35 at z 8, zero at z 16
            // and negative above.
            var r = 0.7f * (1f - z / (2 * BodySize));
            shadow.transform.localScale = new Vector3(r, r);
        }
    }

    public Vector2 Dir2 { get; set; }

    /// <summary>
    /// An x of exactly 0 counts as facing right, giving 1.
    /// </summary>
    public int LR => Dir2.x >= 0 ? 1 : -1;

    public int BodySize => 8;

    public int BodyHeight => BodySize;

    /// <summary>
    /// Scale is fixed at 1 and assignments are ignored.
    /// </summary>
    public int Scale { get => 1; set { } }

    public float Alpha
    {
        get => body.color.a;
        set
        {
            // Color is reset to white with the given alpha, and the shadow gets half that alpha.
            body.color = new Color(1, 1, 1, value);
            shadow.color = new Color(1, 1, 1, value / 2);
        }
    }

    public bool OnHold(IMember holder, float z, float alpha)
    {
        // Attaches to the SpriteRenderer of the holder's first CharaAnimator child, inactive ones
        // included, at height z; the item stays inactive while held.
        var anchor = holder
            .gameObject
            .GetComponentInChildren<CharaAnimator>(true)
            .GetComponent<SpriteRenderer>();

        transform.parent = anchor.transform;
        transform.localPosition = new Vector3(0, z);

        IsActive = false;
        Alpha = alpha;
        
        return true;
    }

    public IEnumerator OnThrow(IMember holder, Vector2 direction)
    {
        // After Put the item flies along direction scaled by 300, and only on landing fires a
        // damage zone of radius 100 at its position, if its effect yields damage.
        Put(holder);

        yield return _MovePop(direction * 300);
        
        if (Damage(holder) is Damage dmg)
        {
            EffectFactory.Instance.FireDamageZone(holder, dmg, Position, 100f);
        }
    }

    public void OnDrop(IMember holder, Vector2 direction)
    {
        Put(holder);
        // Unlike OnThrow, direction is used unscaled and no damage follows.
        StartCoroutine(_MovePop(direction));
    }

    private void Put(IMovable holder)
    {
        // Reparents under the factory and starts at the holder's top, its Z plus BodySize, at full
        // opacity.
        transform.parent = ItemCharaFactory.Instance.transform;
        transform.localRotation = Quaternion.identity;

        Position = holder.Position;
        Z = holder.Z + holder.BodySize;

        Alpha = 1f;
    }

    public void UpdatePosition(Vector2 position) { }
    
    /// <summary>
    /// Driven by the pick animation and read by _MovePicked; the default 1 leaves the body
    /// unscaled.
    /// </summary>
    public float animeScale = 1;
}
