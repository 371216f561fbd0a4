/*
 * One stone of a totem stack. Setup(TotemID) sets the sprite and the firing tempo, and
 * Setup(IMember) sets the owner, HP, materials and fire colour. Both have to run before Action,
 * since Fire reads the holder. The holder calls Action on each fixed step. Action counts down the
 * highlight and the heat timer, and when the timer runs out it calls Fire, which sends a zone
 * effect for damage, healing or a status change. BreakDown slides the stone away and destroys it.
 */
using System.Collections;
using UnityEngine;

/// <summary>トーテムのパーツ。</summary>
public class TotemStone : MonoBehaviour
{
    [SerializeField] SpriteRenderer spriteRenderer;
    [SerializeField] SpriteRenderer poleRenderer;
    TotemID totem;
    int hp;
    int highlightCount;
    Color fireColor;
    int heatFrame = 60, tempoFrame = 60;
    IMember holder;
    public TotemID id { get { return totem; } }
    public bool IsAlive { get { return hp > 0; } }
    /// <summary>高さを設定し、高さに応じて奥行きも決める</summary>
    public void SetY(float y) { transform.localPosition = new Vector3(0, y, -y - y /2100); }
    /// <summary>トーテムをこの石に変身させる</summary>
    public void Setup(TotemID totem)
    {
        this.totem = totem;
        this.spriteRenderer.sprite = SingletonMonoBehaviour<TotemFactory>.Instance.GetSprite(totem);
        this.tempoFrame = totem.TempoFrame();
        // The first firing comes after 80 to 100 % of the tempo, so a tempo of 420 gives a first
        // delay of 336 to 420 frames. A tempo of 0 keeps this at 0.
        this.heatFrame = Mathf.CeilToInt(tempoFrame * (Util.RandRatio() / 5 + 0.8f));
    }
    /// <summary>配属先から初期化</summary>
    public void Setup(IMember holder)
    {
        PartyColor color = holder.Team.PartyColor;
        this.holder = holder;
        // The stone's HP equals the holder's full MaxHP.
        hp = holder.Health.MaxHP;
        var pm = SingletonMonoBehaviour<CharaLoader>.Instance.GetPaletteMaterial(color);
        spriteRenderer.material = pm;
        poleRenderer.material = pm;
        poleRenderer.sprite = SingletonMonoBehaviour<TotemFactory>.Instance.GetSprite(TotemID.pole);
        fireColor = SingletonMonoBehaviour<CharaLoader>.Instance.GetPartyColor(color, new Color(0.75f, 0.75f, 0.75f, 0.75f));
    }
    /// <summary>フレーム単位の進行処理</summary>
    public void Action()
    {
        if(highlightCount > 0) {
            highlightCount -= 1;
            if(highlightCount == 0) {
                spriteRenderer.material.SetVector("_EffectColor", Color.clear);
                poleRenderer.material.SetVector("_EffectColor", Color.clear);
            }
        }
        // After the first firing, the effect repeats every tempoFrame frames exactly.
        if(heatFrame > 0) {
            heatFrame -= 1;
            if(heatFrame == 0) {
                Fire();
                heatFrame = tempoFrame;
            }
        }
    }
    /// <summary>発動させて火力を出す</summary>
    void Fire()
    {
        Damage? effect = null;
        switch(totem) {
        // The amount is a tenth of MaxHP, rounded down by integer division: 95 gives 9. Cure
        // passes the same amount negated. Cure and buf pass the holder's PartyColor.Another() as
        // the party colour, while storm and debuff don't.
        case TotemID.storm: effect = new Damage(holder, AttackAttribute.magic, false, holder.Health.MaxHP / 10); break;
        case TotemID.cure: effect = new Damage(holder, AttackAttribute.magic, false, -holder.Health.MaxHP / 10, partyColor: holder.Team.PartyColor.Another()); break;
        case TotemID.buf: effect = new Damage(holder, AttackAttribute.phycis, false, status: StatusEffects.atkUp, partyColor: holder.Team.PartyColor.Another()); break;
        case TotemID.debuff: effect = new Damage(holder, AttackAttribute.phycis, false, status: StatusEffects.atkDown); break;
        }
        // Ids without a case here, such as pole, neither light up nor send anything.
        if(effect == null) return;
        Highlight(fireColor, 8);
        SingletonMonoBehaviour<EffectFactory>.Instance.FirePrayZone(holder, effect.Value, 120);
    }
    /// <summary>ダメージを受ける</summary>
    public void ReceiveDamage(int value)
    {
        // hp can drop below 0, and IsAlive only checks whether it is above 0.
        hp -= value;
        Highlight(Color.white, 8);
    }
    /// <summary>輝きの表現</summary>
    void Highlight(Color color, int frame = 8)
    {
        spriteRenderer.material.SetVector("_EffectColor", color);
        poleRenderer.material.SetVector("_EffectColor", color);
        highlightCount = 8;
    }
    /// <summary>崩れて消える</summary>
    public IEnumerator BreakDown(Vector2? direction)
    {
        Vector3 target;
        if(direction != null) {
            target = direction.Value.normalized;
        }
        else {
            float angle = Util.RandRatio() * Mathf.PI * 2;
            target = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
        }
        var pos = transform.localPosition;
        // The stone slides 8 units toward the hit direction, or in a random direction when there
        // is none, and its z is set to −y.
        target = pos + target * 8;
        target.z = -target.y;
        // Any highlight is cleared here, because the holder has already removed this stone and
        // will not call its Action again.
        highlightCount = 0;
        spriteRenderer.material.SetVector("_EffectColor", Color.clear);
        poleRenderer.material.SetVector("_EffectColor", Color.clear);
        // Each step covers 20 % of the remaining distance. The loop stops once the squared
        // distance, z included, is 1 or less.
        while((pos - target).sqrMagnitude > 1) {
            pos = Vector3.Lerp(pos, target, 0.2f);
            transform.localPosition = pos;
            yield return new WaitForFixedUpdate();
        }
        Destroy(gameObject);
    }
}
