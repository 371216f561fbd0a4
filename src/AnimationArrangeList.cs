/*
 * Lays out the RectTransforms supplied by an IItemProvider along one axis, placing each one by its
 * index, and can move them there in steps. Start finds the provider among the MonoBehaviours on
 * providerObject. UpdateArrange computes each target with CalcPosition and either snaps items
 * there or moves each by at most animationSpeed, setting isDirty while any item is still short of
 * its target. FixedUpdate repeats the animated pass while isDirty is set, so one animated call is
 * enough to carry the motion to its end.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;

public class AnimationArrangeList : MonoBehaviour {
    public interface IItemProvider {
        IEnumerable<RectTransform> ActiveItems { get; }
        float FirstOffset { get; }
    }
    [SerializeField] private GameObject            providerObject;
    [SerializeField] private RectTransform.Axis    axis;
    [SerializeField] private float                 offset;
    [SerializeField] private float                 waving;
    [SerializeField] private float                 animationSpeed = 4f;
    private                  IItemProvider         provider;
    private                  bool                  isDirty;
    public                   Vector2?              Additional { get; set; }

    private void Start() {
        // If several components implement IItemProvider, the last one in component order wins; if
        // none does, provider stays null and UpdateArrange returns false without moving anything.
        foreach (var it in providerObject.GetComponents<MonoBehaviour>()) {
            if (it is IItemProvider ip) { provider = ip; }
        }
    }

    private void FixedUpdate() {
        if (isDirty) { UpdateArrange(true); }
    }

    /// <returns>animated: アイテムの再配置が残っているならtrue</returns>
    public bool UpdateArrange(bool animated) {
        // Cleared first so the flag reflects only this pass; it is set again below when an item
        // has not yet reached its target.
        isDirty = false;
        if (provider == null) { return false; }
        var index = 0;
        foreach (var item in provider.ActiveItems) {
            var position = CalcPosition(index);
            if (item.anchoredPosition != position) {
                if (animated) {
                    // MoveTowards caps each step at animationSpeed units per call; with speed 4,
                    // an item 10 units away arrives after three FixedUpdate ticks (4, 4, 2).
                    item.anchoredPosition = Vector3.MoveTowards(item.anchoredPosition, position, animationSpeed);
                    if (!isDirty && item.anchoredPosition != position) {
                        isDirty = true;
                    }
                } else {
                    item.anchoredPosition = position;
                }
            }
            index += 1;
        }
        return isDirty;
    }

    public Vector2 CalcPosition(int index) {
        // Example on the horizontal axis with offset 100, waving 20, FirstOffset 10 and no
        // Additional: index 0 gives (0, 0), index 1 gives (110, 20), index 2 gives (210, 0).
        var mainOffset = index * offset;
        // Odd indices are pushed sideways by waving, which gives a zigzag row.
        var subOffset  = (index % 2 == 1) ? waving : 0;
        if (index > 0 && provider != null) {
            // 最初のアイテムの位置を上げる
            mainOffset += provider.FirstOffset;
        }
        // Additional adds a per-index step on the main axis and a constant shift on the cross
        // axis; the axis setting decides which of its x and y plays each role.
        if (Additional.HasValue) {
            if (axis == RectTransform.Axis.Horizontal) {
                mainOffset += Additional.Value.x * index;
                subOffset += Additional.Value.y;
            } else {
                subOffset += Additional.Value.x;
                mainOffset += Additional.Value.y * index;
            }
        }
        // The main and cross offsets are swapped into x and y according to axis.
        return (axis == RectTransform.Axis.Horizontal) ? new Vector2(mainOffset, subOffset) : new Vector2(subOffset, mainOffset);
    }
}
