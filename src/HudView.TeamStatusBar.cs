/*
 * Shows one team's HUD bar: total power, a morale effect, a row of member status bars, an optional
 * gauge and an optional boss life bar. Setup binds the team and fills each part. After that,
 * FixedUpdate eases the shown power toward the team's value and steps the morale effect, and
 * Notify forwards member events to the list. FixedUpdate and Notify both do nothing until Setup
 * has run.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(HudPresenter))]
public class TeamStatusBar : MonoBehaviour, IUpdateSync
{
    [SerializeField] private TeamPowerText  powerText   = default;
    [SerializeField] private GraphicParticle moraleGp   = default;

    [SerializeField] private TeamStatusCharaList miniList   = default;
    [SerializeField] private TeamGauge           gauge      = default;

    [SerializeField] private LifeBar         bossLifeBar    = default;
    [SerializeField] private Text            bossName       = default;

    private TeamObject team;

    private int totalPower = 0;
    private float morale = 0;

    public bool UpdateEnabled { get => enabled; set => enabled = value; }


    public void Show(bool show, bool animation)
    {
        GetComponent<HudPresenter>().Play(show, animation);
    }

    public void Setup(TeamObject team)
    {
        this.team = team;
        var teamColor = team.PartyColor;

        SetTotalPower(team.TotalPower);

        // Enemy teams get a reversed list, which grows from the opposite side.
        miniList.Setup(team.AllCharas, teamColor == PartyColor.enemy);
        
        if (gauge != null)
        {
            gauge.gameObject.SetActive(team.IsOrderable);
            gauge.UpdateGauge();
        }

        if (bossLifeBar != null)
        {
            // The boss bar is used only when the master is a BattleChara with a unique ID;
            // otherwise it is hidden.
            if (team.Master is BattleChara chara && chara.OrgData.unique != UniqueID.none)
            {
                bossLifeBar.Setup(chara);
                bossName.text = chara.Name;
            }
            else
            {
                bossLifeBar.gameObject.SetActive(false);
            }
        }
    }

    public void Notify(IMember member, TeamStatusNotice notice)
    {
        if (team == null)
        {
            return;
        }
        miniList.Notify(member, notice);
    }

    private void SetTotalPower(int power)
    {
        totalPower = power;
        powerText.SetPower(totalPower);
    }

    private void FixedUpdate()
    {
        if (team == null)
        {
            return;
        }

        int iPower = team.TotalPower;
        if (totalPower != iPower)
        {
            // Shown power moves a tenth of the remaining difference per fixed update, but at least
            // 10. From 0 to 1000 the steps are 100, then 90, and so on. MoveTowards never
            // overshoots the target.
            int diff = Mathf.Abs((iPower - totalPower) / 10);
            int next = Mathf.RoundToInt(Mathf.MoveTowards(totalPower, iPower, Mathf.Max(10, diff)));
            SetTotalPower(next);
        }

        // Morale is 1 - Stamina rounded down to thirds, so the effect changes only at 0, 1/3, 2/3
        // and 1. Stamina 0.5 gives floor(1.5) / 3 = 1/3.
        float iMorale = Mathf.Floor((1 - team.Stamina) * 3) / 3;
        if (iMorale != morale)
        {
            morale = iMorale;
            if (moraleGp != null)
            {
                moraleGp.SetPower(morale);
            }
        }
    }
}
