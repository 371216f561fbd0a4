/*
 * Fills the child Images with one mini pose sprite per race, resizing the list from the first
 * image as template. Races for which containsFunc returns false are drawn dark, at half size, and
 * moved to the front of the sibling order; a null containsFunc counts every race as contained.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RacesContainer : MonoBehaviour {

    public void Setup(IReadOnlyList<CharaRace> races, Func<CharaRace, bool> containsFunc) {
        var icons = new List<UnityEngine.UI.Image>(GetComponentsInChildren<UnityEngine.UI.Image>(true));
        // A null or empty list hides every icon, including inactive ones gathered above.
        if (races == null || races.Count == 0) {
            icons.ForEach(i => i.gameObject.SetActive(false));
            return;
        }
        Util.ResizeItems(ref icons, races.Count, icons[0], transform);
        // The negative x scale mirrors every sprite horizontally.
        var scale = new Vector3(-1, 1, 1);
        for (var i = 0; i < races.Count; i++) {
            var race   = races[i];
            var sprite = CharaLoader.Sp.GetSprites(race);
            icons[i].sprite = sprite.miniPoses[MiniPose.mid];
            var contains = containsFunc == null || containsFunc(race);
            icons[i].color = contains? Color.white : new Color(0, 0, 0, 0.5f);
            icons[i].transform.localScale = contains? scale : scale * 0.5f;
            // 非表示キャラは最後尾に持ってこないと隠れる。
            if (!contains) { icons[i].transform.SetAsFirstSibling(); }
            icons[i].gameObject.SetActive(true);
        }
    }
}
