/*
 * Keeps a chara's 2D physics body in step with its battle state. Setup sizes the circle collider
 * and hit range from the race and sets the mass. SetState raises mass as the chara gets busier and
 * shrinks the radius when it is down. A permanent flag plus a counter of temporary holds decides
 * whether position is frozen.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(CircleCollider2D))]
public class CollisionChara : MonoBehaviour, IScaleResponder
{
    [SerializeField] private float baseMass = 1f;
    [SerializeField] private float baseMassScale = 1f;
    [SerializeField] private float baseRadius = 12f;
    [SerializeField] private CircleRange hitRange = default;

    public bool IsReceivable { get; private set; } = true;
    public float BodyHeight { get; set; }
    public bool IsCollidable
    {
        get { return circle != null && circle.enabled; }
        set { circle.enabled = value; }
    }
    private Rigidbody2D body = null;
    private CircleCollider2D circle = null;
    public IDamageReceiver damageReceiver = null;

    public int Scale // 初期設定専用とする
    {
        set { baseMassScale = value; SetMassScale(1f); }
    }
    public float BaseMass  // 初期設定専用とする
    {
        set { baseMass = value; SetMassScale(1f); }
    }
    /// <summary>
    /// Position stays frozen while needsFix is set or fixCount is above zero, so AddFix and
    /// ReleaseFix must be paired.
    /// </summary>
    private bool needsFix = default;   // キャラチップ毎（移動不可設定）
    private int fixCount = default;    // 実行毎（微調整用）
    private bool IsFreezePos
    {
        get { return body.constraints == (RigidbodyConstraints2D.FreezePositionX 
            | RigidbodyConstraints2D.FreezePositionY | RigidbodyConstraints2D.FreezeRotation); }
        // Rotation is always frozen; position is frozen when needsFix or the assigned value is
        // true, so assigning false cannot free a permanently fixed chara.
        set { body.constraints = needsFix | value ? 
            RigidbodyConstraints2D.FreezePosition | RigidbodyConstraints2D.FreezeRotation : 
            RigidbodyConstraints2D.FreezeRotation; }
    }

    /// <summary>事前設定。ゲーム開始時に1度だけ呼ばれる。</summary>
    public void Setup(CharaRace race, float mass, bool needsFix)
    {
        BaseMass = mass;
        // The radius is half the race's body size and BodyHeight the full size, so body size 24
        // gives radius 12.
        baseRadius = race.BodySize() / 2;
        BodyHeight = baseRadius * 2f;
        hitRange.SetRadius(baseRadius);

        SetMassScale(1f);
        SetRadiusScale(1f);
        // Non-chara races are always fixed in place.
        SetNeedsFix(needsFix || !race.IsChara());
    }

    public void SetNeedsFix(bool fix)
    {
        IsFreezePos = needsFix = fix;
    }

    public void AddFix()
    {
        fixCount++;
        if (fixCount > 0)
            IsFreezePos = true;
    }
    public void ReleaseFix()
    {
        fixCount--;
        if (fixCount <= 0)
            IsFreezePos = needsFix;
    }

    /// <summary>Massを状態に応じて変更する。</summary>
    private void SetMassScale(float scale)
    {
        if (body == null)
            body = GetComponent<Rigidbody2D>(); // Initializeより前に実行されるので
        // Mass = baseMass × baseMassScale × state factor; baseMass 1 with Scale 2 in Attack gives
        // 4.
        body.mass = baseMass * baseMassScale * scale;
    }

    /// <summary>Radiusを状態に応じて変更する。</summary>
    private void SetRadiusScale(float scale)
    {
        if (circle == null)
            circle = GetComponent<CircleCollider2D>(); // Initializeより前に実行されるので
        circle.radius = baseRadius * scale;
        BodyHeight = baseRadius * scale * 2f;
    }

    public void SetState(BattleCharaState state)
    {
        // States not listed below leave mass and radius unchanged; only IsReceivable is updated.
        IsReceivable = state.IsAlive();
        switch (state)
        {
            // 王子AIが優先度の高いキャラに集中してしまうのを防ぐ意味合いが主
            // 判定スプライトを変えるのが面倒なので近似でサイズ操作
            case BattleCharaState.Search: SetMassScale(1f); SetRadiusScale(1f); break;
            case BattleCharaState.Ready: SetMassScale(1.5f); SetRadiusScale(1f); break;
            case BattleCharaState.Attack: SetMassScale(2f); SetRadiusScale(1f); break;
            case BattleCharaState.Escape: SetMassScale(3f); SetRadiusScale(1f); break;
            case BattleCharaState.Bound: SetMassScale(5f); SetRadiusScale(1f); break;
            case BattleCharaState.Down: SetMassScale(8f); SetRadiusScale(0.25f); break;
        }
    }
}
