/*
 * Keeps the stack of totem stones on a BattleChara and lets them absorb its damage. The first
 * AddTotem finds the character and registers this component as a damage receiver. Hits go to the
 * bottom stone, at index 0. When that stone breaks, the stones above drop down through a
 * coroutine, and hits are ignored until the drop ends. Each fixed step calls every stone's Action,
 * which drives its periodic effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>キャラが積み上げて持つトーテムを管理する</summary>
[RequireComponent(typeof(BattleChara))]
public class TotemHolder : MonoBehaviour, IDamageReceiver, IUpdateSync
{
    BattleChara chara;
    List<TotemStone> stones = new List<TotemStone>();
    Coroutine dropCorountine;
    /// <summary>IUpdateSync.UpdateEnabled 参照</summary>
    public bool UpdateEnabled {
        get{ return this.enabled; }
        set{ this.enabled = value; }
    }
    /// <summary>今のトーテム数</summary>
    public int Count { get { return this.stones.Count; } }
    /// <summary>今のトーテム構成</summary>
    public IReadOnlyList<TotemID> Stones { get { return stones.ConvertAll(s => s.id); } }
    /// <summary>トーテム追加処理</summary>
    public void AddTotem(TotemID id)
    {
        // palette is never stacked.
        if(id == TotemID.palette) return;
        if(this.chara == null) {
            this.chara = this.GetComponentInParent<BattleChara>();
            chara.RegisterDamagerReceiver(this);
        }
        float offset = 0;
        // Each new stone is placed 21 units above the current top stone, and the first one sits at
        // 0.
        if(stones.Count > 0) offset = stones[stones.Count - 1].transform.localPosition.y + 21;
        var stone = SingletonMonoBehaviour<TotemFactory>.Instance.MakeStone(id);
        stone.Setup(this.chara);
        this.stones.Add(stone);
        stone.transform.parent = transform;
        stone.SetY(offset);
    }
    /// <summary>ダメージ</summary>
    public bool Receive(Damage damage, Vector2? direction)
    {
        if(this.stones.Count <= 0) return false;
        // While stones are falling, hits are swallowed and nothing takes damage.
        if(this.dropCorountine != null) return true; // 落下中は無効化
        int realDamage = BattleMath.CalcDamage(damage, chara);
        // A hit that computes to 0 is passed on, since Receive returns false.
        if(realDamage <= 0) return false;
        var firstStone = this.stones[0];
        firstStone.ReceiveDamage(realDamage);
        if(!firstStone.IsAlive) {
            this.stones.RemoveAt(0);
            StartCoroutine(firstStone.BreakDown(direction));
            // The stored coroutine also works as the flag that stones are falling.
            if(this.stones.Count > 0) dropCorountine = StartCoroutine(DropdownStones());
        }
        BattleEngine.env.FireHitEffect(chara.State.IsAlive(), false);
		SingletonMonoBehaviour<DamageTextFactory>.Instance.Pop(realDamage.ToString(), this.chara.CenterPos(), DamageText.Type.damage, chara.Team.PartyColor, 1);
        return true;
    }
    /// <summary>上の石が落ちた時に下の石が落ちてくるエフェクト</summary>
    IEnumerator DropdownStones()
    {
        // After the bottom stone is removed, the new bottom one sits at 21.
        float offset = this.stones[0].transform.localPosition.y;
        // The speed starts negative, so the first step lifts the stack by 1 before it falls: 21
        // becomes 22. Each step after that, the speed grows by 15 × fixedDeltaTime.
        float speed = -1;
        while(offset > 0) {
            offset = Mathf.Max(0, offset - speed);
            speed += Time.fixedDeltaTime * 15;
            for(int i = 0; i < stones.Count; i++) {
                // Every stone keeps its 21-unit spacing above the shared offset, and Mathf.Max
                // stops the offset at exactly 0.
                this.stones[i].SetY(i * 21 + offset);
            }
            yield return new WaitForFixedUpdate();
        }
        BattleEngine.env.LandingEffect(chara);
        // Clearing the handle lets Receive accept hits again.
        dropCorountine = null;
    }
    /// <summary>フレーム更新</summary>
    void FixedUpdate()
    {
        foreach(var s in stones) s.Action();
    }
}
