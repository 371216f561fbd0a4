/*
 * Keeps at most one IHoldable for an IMember owner. Hold asks the item to accept through OnHold,
 * and FixedUpdate then moves it to the owner's position on every fixed step. Throw, Drop and
 * OnClean each do nothing unless the held item is a MonoBehaviour. When it is, they empty the slot
 * before handing the item its throw or drop callback.
 */
using UnityEngine;

/// <summary>IMemberが持ち運びするオブジェクトのホルダー</summary>
public class ObjectHolder : MonoBehaviour
{
    IHoldable holding;
    IMember owner;
    public bool HasAny { get { return this.holding != null; } }
    public void Setup(IMember owner)
    {
        this.owner = owner;
    }
    /// <summary>オブジェクト保持。既に持っていれば失敗する</summary>
    public bool Hold(IHoldable holding, float z, float alpha = 1)
    {
        // A second Hold fails without calling OnHold on the new item.
        if(this.holding != null) return false;
        if(!holding.OnHold(owner, z, alpha)) return false;
        this.holding = holding;
        return true;
    }
    /// <summary>投げる</summary>
    public void Throw(Vector2 dir, float distance = 200)
    {
        // The slot is cleared before the item is called, so HasAny already reads false during its
        // callback.
        if(this.holding == null || !(holding is MonoBehaviour mb)) return;
        var h = holding;
        holding = null;
        // The throw coroutine runs on the item's own object, which has to be active. An inactive
        // item is dropped in place instead.
        if(mb.gameObject.activeSelf) mb.StartCoroutine(h.OnThrow(owner, dir * distance));
        else h.OnDrop(owner, Vector2.zero);
    }
    /// <summary>落とす</summary>
    public void Drop(DropTrigger trigger, Vector2? direction)
    {
        if(this.holding == null || !(holding is MonoBehaviour mb)) return;
        var h = holding;
        holding = null;
        float angle = 0;
        // With a direction, the drop angle stays within 45 degrees of it. Without one, any angle
        // is possible. trigger.Distance() then sets the length of the offset.
        if(direction != null) angle = Mathf.Atan2(direction.Value.y, direction.Value.x) + Util.Rand(-45, 45) * Mathf.Deg2Rad;
        else angle = Util.Rand(0, 360) * Mathf.Deg2Rad;
        h.OnDrop(owner, new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * trigger.Distance());
    }
    /// <summary>掃除時にその場に落とす</summary>
    public void OnClean()
    {
        // Unlike Drop, this lets the item fall at the holder's current spot, with a zero offset.
        if(this.holding == null || !(holding is MonoBehaviour mb)) return;
        var h = holding;
        holding = null;
        h.OnDrop(owner, Vector2.zero);
    }
    /// <summary>フレーム更新</summary>
    void FixedUpdate()
    {
        if(holding == null) return;
        holding.UpdatePosition(owner.Position);
    }
    /// <summary>持ち運び可存在になるためのインターフェース</summary>
    public interface IHoldable
    {
        /// <summary>持ち運び処理</summary>
        bool OnHold(IMember holder, float z, float alpha);
        System.Collections.IEnumerator OnThrow(IMember holder, Vector2 direction);
        void OnDrop(IMember holder, Vector2 direction);
        void UpdatePosition(Vector2 position);
    }
}
