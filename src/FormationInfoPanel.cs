/*
 * Shows a formation's info texts from the formation info table, passes the formation and optional
 * members to FormationPositions, and exposes that component as Positions.
 */
using System.Collections.Generic;
using UnityEngine;

public class FormationInfoPanel : MonoBehaviour
{
    [SerializeField]
    private InfoTexts infoTexts;
    [SerializeField]
    private FormationPositions info;

    public FormationPositions Positions => info;
    public void Setup(Formation formation, List<MemberData> members = null)
    {
        infoTexts.Set(SingletonBehaviour<InfoTable<Formation>>.Instance.GetInfo(formation));
        info.Setup(formation, members);
    }
}
