/// <summary>
/// Stays at the target point, since both ends are set to it, and until the post state it wobbles: x
/// and y scales move in opposite directions around 1 while the whole size is multiplied by (1 +
/// 2·progress). From the post state on it switches once to burstSprite, clears rotation and scales
/// by 2·progress². Damage carries -ATK/3 as a physical value with virus.
/// </summary>
public class AttackAntiBubble : AttackLinearMagic
{
    public void Setup(IMember owner, UnityEngine.Vector2 target)
    {
        base.Setup(owner, target, owner.Weapon.Range, true);
        pos0 = target;
        pos1 = target;
        body.transform.localScale = UnityEngine.Vector3.one;
        isBurst = false;
        UpdatePosition(0, state);
    }

    protected override Damage Damage(IMember owner) => new Damage(owner,
        AttackAttribute.phycis, true, -owner.Battle.ATK / 3, null,
        StatusEffects.virus, true);

    [UnityEngine.SerializeField] private UnityEngine.Sprite burstSprite = null;
    private bool isBurst = false;
    protected override void UpdatePosition(float progress, State state)
    {
        base.UpdatePosition(progress, state);
        if (state < State.post)
        {
            var th = 25.13274f;
            var sc = 1 + 0.1f * UnityEngine.Mathf.Cos(th * progress);
            body.transform.localScale = new UnityEngine.Vector3(sc, 2 - sc, 1) * (1 + 2 * progress);
        }
        else
        {
            if (!isBurst)
            {
                isBurst = true;
                body.sprite = burstSprite;
            }
            body.transform.localRotation = UnityEngine.Quaternion.identity;
            body.transform.localScale = UnityEngine.Vector3.one * (2 * progress * progress);
        }
    }
}
