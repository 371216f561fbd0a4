/*
 * Base class for seed panels. Setup records the seed's souls and hands the seed to the subclass.
 * Bloom spends those souls, plays the bub animation when one is attached, then runs the subclass
 * effect. Subclasses supply SetupImpl and BloomImpl and may override UpdateInput to take input
 * before the menu's gauge sees it. The selectable components are fetched on first use of
 * IsSelected or Select.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(SelectableItem), typeof(SeedSelectablePanel))]
public abstract class FlowerSeedPanel : MonoBehaviour
{
    SelectableItem selectable;
    List<int> souls;
    /// <summary>
    /// Dialog used for bloom messages; FlowerMenu assigns it before calling Setup.
    /// </summary>
    public DialogFactory msg { get; set; }
    public SeedSelectablePanel SelectablePanel { get; private set; }
    /// <summary>
    /// Also caches SelectablePanel; FlowerMenu reads SelectablePanel only from the panel it found
    /// through IsSelected, so it is set by then.
    /// </summary>
    internal bool IsSelected
    {
        get
        {
            if (selectable == null)
            {
                selectable = GetComponent<SelectableItem>();
                SelectablePanel = GetComponent<SeedSelectablePanel>();
            }
            return selectable.IsSelected;
        }
    }
    internal void Select()
    {
        if (selectable == null)
        {
            selectable = GetComponent<SelectableItem>();
            SelectablePanel = GetComponent<SeedSelectablePanel>();
        }
        selectable.Select();
    }
    internal void Setup(FlowerSeed seed)
    {
        souls = seed.Souls;
        SetupImpl(seed);
    }

    protected abstract void SetupImpl(FlowerSeed seed);
    internal IEnumerator Bloom()
    {
        // Souls are spent before any animation or effect runs.
        if (souls != null && souls.Count > 0)
        {
            FluffySession.UseSouls(souls);
        }
        // Seeds shown without bubs (rogue rewards) bloom without the bub animation.
        if (Bub != null) yield return Bub.Bloom();
        yield return BloomImpl();
    }
    protected abstract IEnumerator BloomImpl();
    /// <summary>
    /// By default a panel takes no input of its own, so the menu always drives the gauge.
    /// </summary>
    internal virtual bool UpdateInput() => false;
    public FlowerBubObject Bub { get; set; }
}
