/*
 * Builds the icon layout of a formation. Setup resizes the list of child FormationPosIcons to
 * MaxTeam, using the first icon as template, gives each formation position to an icon along with
 * the member whose formIdx matches, then reorders siblings by height. UpdateFormation moves
 * members between the existing icons, and StartAnimation turns on each icon's outline one after
 * another.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class FormationPositions : MonoBehaviour {
    [SerializeField]
    [Disabled]
    private Formation formation;

    private List<FormationPosIcon> poss;
    public IReadOnlyList<FormationPosIcon> PosIcons => poss;
    public FormationPosIcon MasterIcon { get; private set; }

    public void Setup(Formation formation, List<MemberData> members = null) {
        // Stops a running outline animation so it does not act on icons that are being rebuilt.
        StopAllCoroutines();
        this.formation     = formation;
        if (members == null) { members = new List<MemberData>(); }
        poss = new List<FormationPosIcon>(GetComponentsInChildren<FormationPosIcon>());
        // 0番のアイコンを元に、MaxTeam数まで増やす。
        Util.ResizeItems(ref poss, FluffyApp.MaxTeam, poss[0], transform);
        // データを反映
        var i = 0;
        foreach (var pos in formation.Positions()) {
            var posIcon = poss[i];
            posIcon.Setup(pos, i);
            // Find returns null when no member has this formIdx, which leaves the slot empty.
            posIcon.SetData(members.Find(m => m.Data.formIdx == i));
            i++;
            // Positions beyond MaxTeam are ignored.
            if (i >= FluffyApp.MaxTeam) { break; }
        }
        // 先頭を忘れない
        MasterIcon = poss[0];
        // 階層を後ろからにする
        var ordered = poss
            .OrderByDescending(img => img.transform.localPosition.y)
            .ToList();
        // Icons are ordered from highest y to lowest, so lower icons come later in the hierarchy;
        // numbering starts at 1, which leaves the first sibling position to whatever already holds
        // it.
        for (var j = 0; j < ordered.Count; j++) { ordered[j].transform.SetSiblingIndex(j + 1); }
    }

    public void UpdateFormation(List<MemberData> members) {
        foreach (var m in members) {
            // Clears the icon currently showing this member before placing it, so a member never
            // shows in two slots; a negative formIdx removes the member without placing it
            // anywhere.
            var p = poss.Find(p => p.Member?.Data.id == m.Data.id);
            p?.SetData(null);
            if (m.Data.formIdx >= 0) { poss[m.Data.formIdx].SetData(m); }
        }
    }

    public void StartAnimation() {
        StopAllCoroutines();
        StartCoroutine(StartAnimationImp());
    }

    public IEnumerator StartAnimationImp() {
        // Waits 0.5 s, then enables one outline every 0.2 s; with 5 icons the last one lights 1.5
        // s after the start.
        yield return new WaitForSeconds(0.5f);
        var wait = new WaitForSeconds(0.2f);
        for (var i = 0; i < poss.Count; i++) {
            yield return wait;
            poss[i].GetComponent<UnityEngine.UI.Outline>().enabled = true;
        }
    }
}
