/*
 * Trigger that lets a member collect items it touches. Setup must run before any trigger or Scale
 * assignment, because owner is null until then; the owner is held weakly so this component never
 * keeps it alive.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(CircleCollider2D))]
public class ItemPicker : MonoBehaviour, IScaleResponder
{
    WeakReference<IMember> owner;
    public int Scale
    {
        // The assigned value is ignored and the radius is recomputed from the owner's body size.
        set => UpdateRadius();
    }

    public void Setup(IMember owner)
    {
        this.owner = new WeakReference<IMember>(owner);
        UpdateRadius();
    }

    private void UpdateRadius()
    {
        if (!owner.TryGetTarget(out var target)) return;
        if (!TryGetComponent(out CircleCollider2D col)) return;

        col.radius = target.BodySize / 2;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // A dead or collected owner, and colliders without an ItemChara, are ignored.
        if (!owner.TryGetTarget(out var target) || !target.State.IsAlive()) return;
        if (!collision.TryGetComponent(out ItemChara item)) return;

        PickItem(target, item);
    }

    private bool PickItem(IMember target, ItemChara item)
    {
        // Inactive items are skipped. Otherwise a throwable item is held when the owner has an
        // ObjectHolder, returning the hold result; failing that, damage is applied, or else a
        // plain item id is reported, and both of these remove the item.
        if (!item.IsActive) return false;

        if (item.IsThrowable && target.gameObject.TryGetComponent(out ObjectHolder holder))
        {
            return holder.Hold(item, 0, 1f);
        }
        else if (item.Damage(target) is Damage dmg)
        {
            target.Receive(dmg);
            item.MovePicked();
            return true;
        }
        else if (item.Item is ItemID id)
        {
            // The pick is reported and the item is removed.
            FluffySession.BattlePickItem(id);
            item.MovePicked();
            return true;
        }
        return false;
    }
}
