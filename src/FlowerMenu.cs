/*
 * Presents a set of flower seeds as selectable panels and waits until the player holds OK on one
 * long enough to bloom it. Show reuses or clones panels of the concrete class that matches each
 * seed, fills them from the seeds and optional bubs, then suspends until a bloom finishes.
 * FixedUpdate drives the hold-to-bloom gauge on whichever panel is selected, after letting that
 * panel consume input first. It then starts Bloom, which hides the panels, plays the chosen
 * panel's bloom and sets the flag Show waits on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlowerMenu : MonoBehaviour
{
    /// <summary>
    /// Number of fixed updates to ignore input for; it counts down once and nothing here sets it
    /// again.
    /// </summary>
    [SerializeField]
    private int delayFrame = 30;

    List<FlowerSeedPanel> panels;
    Coroutine blooming;
    bool isSelected;

    public IEnumerator Show(List<FlowerSeed> seeds, List<FlowerBubObject> bubs)
    {
        // The panels already under this object serve as templates, and all of them are hidden so
        // only those used for these seeds appear.
        panels = new List<FlowerSeedPanel>(GetComponentsInChildren<FlowerSeedPanel>());
        panels.ForEach(p => p.gameObject.SetActive(false));

        for (int i = 0; i < seeds.Count; i++)
        {
            var panel = MakePanel(seeds[i].Type);
            panel.msg = BattleEngine.msg;
            panel.Setup(seeds[i]);
            if (bubs != null)
            {
                // bubs is indexed in step with seeds, so when given it needs at least seeds.Count
                // entries.
                panel.Bub = bubs[i];
            }
            // Moving each panel to the end makes the sibling order follow the seed order.
            panel.transform.SetAsLastSibling();
            
            // The second panel starts selected; with fewer than two seeds no panel is selected
            // here.
            if (i == 1)
            {
                panel.Select();
            }
        }

        // Navigation is rebuilt after panels were activated and reordered so it follows the new
        // set.
        GetComponent<SelectableAutoNavigator>().UpdateNavi();

        yield return new WaitUntil(() => isSelected);
    }

    void FixedUpdate()
    {
        if (delayFrame > 0)
        {
            --delayFrame;
            return;
        }

        if (blooming != null) { return; }
        if (panels == null) { return; }

        var selected = panels.Find(p => p.IsSelected);
        // A true result from UpdateInput means the panel used this frame's input, for example
        // paging to another target, so the gauge neither advances nor resets.
        if (selected == null || selected.UpdateInput()) { return; }
        // Holding OK advances the gauge one step per fixed update; any frame without it resets the
        // gauge to empty.
        if (FluffyInput.IsPress(CButton.OK))
        {
            if (selected.SelectablePanel.AddBloom())
            {
                SoundPlayer.Ring(SE.ok);
                blooming = StartCoroutine(Bloom(selected));
            }
        }
        else
        {
            selected.SelectablePanel.ResetBloom();
        }
    }

    FlowerSeedPanel MakePanel(FlowerSeed.SeedType type)
    {
        // The panel class is found by name, so seed type Gene resolves to FlowerSeedGenePanel.
        var t = Type.GetType($"{nameof(FlowerSeed)}{type}Panel");
        // A hidden panel of that class is reused first; otherwise an active one already used in
        // this Show is cloned, so two seeds of one type get two panels.
        var obj = panels.Find(p => p.gameObject.activeSelf == false && t.IsInstanceOfType(p));
        if (obj != null)
        {
            obj.gameObject.SetActive(true);
            return obj;
        }
        var clone = Instantiate(panels.Find(p => p.gameObject.activeSelf == true && t.IsInstanceOfType(p)), transform);
        panels.Add(clone);
        return clone;
    }

    IEnumerator Bloom(FlowerSeedPanel panel)
    {
        panels.ForEach(p => p.gameObject.SetActive(false));
        yield return panel.Bloom();
        // blooming is cleared before isSelected is set, and setting isSelected releases the wait
        // in Show.
        blooming = null;
        isSelected = true;
    }
}
