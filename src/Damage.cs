using System;

/// <summary>
/// ダメージ処理対応です。
/// </summary>
/// <param name="source">攻撃者</param>
/// <param name="attr">属性</param>
/// <param name="critical">クリティカルフラグ</param>
/// <param name="hp">回復 or ダメージ（負数）</param>
/// <param name="rescue">生存効果</param>
/// <param name="status">付与ステータス効果</param>
/// <param name="clearStatus">ステータス消去かどうか</param>
/// <param name="growKey">成長キー</param>
/// <param name="partyColor">パーティ色</param>
/// <param name="both">攻守自在か</param>
public readonly struct Damage
{
    /// <summary>
    /// 誰から受けたか
    /// </summary>
    public IMember Owner
    {
        get
        {
            // A weak reference, so a damage record does not keep its attacker alive; Owner turns
            // null once the attacker is collected.
            if (ownerRef.TryGetTarget(out IMember mem))
                return mem;
            return null;
        }
    }

    /// <summary>
    /// 攻撃者参照
    /// </summary>
    readonly WeakReference<IMember> ownerRef;

    /// <summary>
    /// 所属
    /// </summary>
    public PartyColor PartyColor { get; }

    /// <summary>
    /// 属性
    /// </summary>
    public AttackAttribute Attr { get; }

    /// <summary>
    /// クリティカルかどうか
    /// </summary>
    public bool IsCritical { get; }

    /// <summary>
    /// 攻守自在
    /// </summary>
    public bool IsBoth { get; }

    /// <summary>
    /// 重量による影響です 生ダメージが妙に大きい場合はここを目安にします
    /// </summary>
    public float Weight { get; }

    /// <summary>
    /// HP効果（正数＝回復／負数＝ダメージ）
    /// </summary>
    public int? Hp { get; }

    /// <summary>
    /// 生存効果
    /// </summary>
    public int? Rescue { get; }

    /// <summary>
    /// 付与ステータス効果
    /// </summary>
    public StatusEffects? Status { get; }

    /// <summary>
    /// ステータス消去かどうか
    /// </summary>
    public bool? ClearStatus { get; }

    /// <summary>
    /// 成長キー
    /// </summary>
    public GrowKey? GrowKey { get; }

    public Damage(IMember owner,
            AttackAttribute attr = AttackAttribute.phycis,
            bool critical = false,
            int? hp = null,
            int? rescue = null,
            StatusEffects? status = null,
            bool? clearStatus = null,
            GrowKey? growKey = null,
            PartyColor? partyColor = null,
            bool both = false)
    {
        ownerRef = new WeakReference<IMember>(owner);
        // For damage (negative hp) the side defaults to the owner's opposite side, otherwise to
        // the owner's own; an explicit partyColor wins either way. This reads owner.Team, so owner
        // must not be null here.
        PartyColor color = (hp is int damage && damage < 0
            ? partyColor ?? owner.Team.PartyColor.Another()
            : partyColor ?? owner.Team.PartyColor);
        this.PartyColor = color;
        Attr = attr;
        IsCritical = critical;
        IsBoth = both;
        // Half of the owner's physical weight.
        Weight = owner.Physical.Weight / 2f;
        // Only friendly effects with no explicit status get a support effect, taken from the first
        // skill the owner has in EffectSkills order.
        if (owner != null && owner.Team.PartyColor == color && status == null)
        {
            // 助け効果を付与する
            foreach ((SkillID id, StatusEffects eff) in CharaSkillExt.EffectSkills)
            {
                if (owner.HasSkill(id))
                {
                    status = eff;
                    break;
                }
            }
        }
        Hp = hp;
        Rescue = rescue;
        Status = status;
        ClearStatus = clearStatus;
        this.GrowKey = growKey;
    }
}
