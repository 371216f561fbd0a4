/*
 * Pause-time inspector that zooms the battle camera and frames one member at a time with a cursor
 * and an info panel. Focus(color, index) wraps the index within a team and records focusedTeam and
 * index. Focus(member) places and sizes the cursor in screen space. UpdateInfo runs only when the
 * target changes: it pans the camera and fills the panel, the HP bar and a width-limited status
 * line. OnDestroy restores zoom 1 and points the camera back at the player team's master.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BattlePauseMenu : MonoBehaviour
{
    [SerializeField] Image          focusCursor     = null;
    [SerializeField] CharaInfoPanel infoPanel       = null;
    [SerializeField] RectTransform  hpBar           = null;
    [SerializeField] Text           statusText      = null;
    [SerializeField] Transform      hint            = null;
    /// <summary>
    /// Zoom factor set in Start, also used to convert cursor sizes and panel offsets between zoomed
    /// and world units.
    /// </summary>
    readonly int    scale           = 2;
    BattleCamera    battleCamera    = null;
    Camera          mainCamera      = null;
    PartyColor      focusedTeam     = default;
    int             index           = 0;
    IMember         target          = null;

    void Start()
    {
        // With no environment, battleCamera stays null, which turns FixedUpdate and Focus into
        // no-ops.
        if (BattleEngine.env == null)
        {
            return;
        }
        battleCamera = BattleEngine.env.GetMainCamera();
        mainCamera = battleCamera.GetComponent<Camera>();
        battleCamera.SetZoom(scale);

        // 初期状態でLayoutGroupがセットされていないので
        if (hpBar.GetComponentInParent<LayoutGroup>()?.transform is RectTransform layout)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(layout);
        }
        Focus(PartyColor.player, 0);
    }

    void OnDestroy()
    {
        TeamObject team = BattleEngine.ctrl?.PlayerTeam;
        if (team != null)
        {
            battleCamera.SetZoom(1);
            battleCamera.SetTarget(team.Master, 0.2f, false);
        }
    }

    void FixedUpdate()
    {
        if (battleCamera == null)
        {
            return;
        }

        if (FluffyInput.IsDown(CButton.Pause))
        {
            SoundPlayer.Ring(SE.cancel);
            Overlay.CloseInvolvedOverlay(gameObject);
        }
        else
        {
            int page = FluffyInput.GetPaging(true);
            if (page != 0)
            {
                SoundPlayer.Ring(SE.cursor);
                // The index moves by the paging step, and Focus wraps the result around the team
                // size.
                Focus(focusedTeam, index + page);
            }
            else if (FluffyInput.IsDown(CButton.Up) || FluffyInput.IsDown(CButton.Down))
            {
                SoundPlayer.Ring(SE.cursor);
                // Up and Down both switch to the other team, starting at its first member.
                Focus(focusedTeam.Another(), 0);
            }
            else
            {
                // The cursor is placed in screen space, so it must be re-placed on every frame
                // where the camera position changes.
                Vector2 pos = battleCamera.CurrentCamPos;
                battleCamera.UpdateCamera();
                if (battleCamera.CurrentCamPos != pos)
                {
                    Focus(target);
                }
            }
        }
    }

    void Focus(PartyColor color, int index)
    {
        TeamObject team = BattleEngine.ctrl.Team(color);
        // Adding Count before the modulo handles a step of -1. With 5 members, -1 becomes (−1+5)%5
        // = 4 and 5 becomes 0. The team must not be empty.
        index = (index + team.AllCharas.Count) % team.AllCharas.Count;
        focusedTeam = color;
        this.index = index;
        Focus(team.AllCharas[index]);
    }

    void Focus(IMember m)
    {
        if (battleCamera == null || m == null)
        {
            return;
        }

        Vector2 screen = RectTransformUtility.WorldToScreenPoint(mainCamera, m.Position);
        // The cursor is shifted vertically by an eighth of the sprite height, times the member
        // scale and the zoom. A 32 px tall sprite at member scale 1 shifts 4*1*2 = 8 screen px.
        int top = m.OrgData.Race.SpriteSize().y / 8;
        screen.y -= top * m.Scale * scale;
        focusCursor.rectTransform.position =
            new Vector3(Mathf.Round(screen.x), Mathf.Round(screen.y), 0f);

        Vector2Int spriteSize = m.OrgData.Race.SpriteSize();

        spriteSize.x += 4;  // 12や20の時20x20のCookieを使った
        spriteSize.y += 4;
        // Each axis is the sprite size plus 4, times member scale and zoom; a 16x16 sprite at
        // scale 1 becomes 40x40. The halving is integer division, so an odd size rounds down to
        // even, e.g. 41 becomes 40.
        spriteSize *= m.Scale * scale;
        focusCursor.rectTransform.sizeDelta = new Vector2(
            Mathf.Ceil(spriteSize.x / 2) * 2, Mathf.Ceil(spriteSize.y / 2) * 2);

        // Refocusing driven by camera movement keeps the same target, so it neither re-pans nor
        // rebuilds the panel.
        if (target != m)
        {
            UpdateInfo(m);
        }
    }

    void UpdateInfo(IMember m)
    {
        target = m;
        // chara is dereferenced below, so the target must be a BattleChara.
        BattleChara chara = target as BattleChara;
        Vector2 pos = target.CenterPos();
        // The panel offset depends on which side of the camera centre the member stands. It is
        // divided by scale to move the camera in world units, and the hint is shifted the opposite
        // way.
        float offset = PanelAvoidable.Offset(infoPanel.transform, pos.x > battleCamera.CurrentCamPos.x);
        pos.x += offset / scale;
        battleCamera.SetTarget(pos, 0.2f, false);
        float y = hint.localPosition.y;
        hint.localPosition = new Vector3(-offset, y, 0f);

        MemberData memberData = chara.MemberData;   // 元データは下書き込んだらリセットされる。
        infoPanel.Setup(new MemberData(target.OrgData), m.Team.PartyColor, _ => memberData);

        if (hpBar.parent is RectTransform baseline)
        {
            // The bar's width is the missing-HP fraction of the parent's width. At HP 30 of 120 on
            // a 200 px parent, 0.75 × 200 gives a 150 px bar. The 1f * forces float division.
            float x = baseline.sizeDelta.x * (1f - 1f * memberData.Computed.Health.HP / memberData.Computed.Health.MaxHP);
            hpBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, x);
            hpBar.gameObject.SetActive(true);
        }
        else
        {
            hpBar.gameObject.SetActive(false);
        }

        List<string> status = new();
        // Down and dead members get a single line. Fine and pinch members get their status effects
        // plus one condition line. Any other level leaves the list empty.
        switch (memberData.Computed.Health.Level)
        {
            case HealthLevel.fine:
            case HealthLevel.pinch:
                List<(StatusEffects s, int i)> order = new();
                foreach (StatusEffects se in memberData.Computed.FindStatusEffects())
                {
                    // Effects with no display priority are left out, and lower priority values
                    // come first.
                    int? priority = se.DisplayPriority();
                    if (priority != null)
                    {
                        order.Add((se, (int)priority));
                    }
                }
                order.Sort((s1, s2) => s1.i - s2.i);
                status = order.ConvertAll(ss => SingletonBehaviour<InfoTable<StatusEffects>>.Instance.GetInfo(ss.s).name);

                // The low-health line takes precedence over the escaping line.
                if (memberData.Computed.Health.Level != HealthLevel.fine)
                {
                    status.Add("体力が少ない");
                }
                else if (m.State == BattleCharaState.Escape)
                {
                    status.Add("さぼっている");
                }
                else
                {
                    status.Add("元気そうだ");
                }
                break;
            case HealthLevel.down:
                status.Add("たおれている");
                break;
            case HealthLevel.dead:
                status.Add("きえてしまった");
                break;
        }
        
        if (m.OrgData.Race == CharaRace.totem && m.gameObject.GetComponent<TotemHolder>() is TotemHolder holder)
        {
            // Loaded stones are grouped, and a count suffix is added when a stone repeats: two of
            // one stone and one of another give "namex2" and "name". They are placed before all
            // other entries.
            IEnumerable<string> loadings = holder.Stones.GroupBy(s => s).Select(s =>
            {
                var name = SingletonBehaviour<InfoTable<TotemID>>.Instance.GetInfo(s.Key).name;
                if (s.Count() > 1)
                {
                    name += "x" + s.Count();
                }
                return name;
            });
            if (loadings.Any())
            {
                status.InsertRange(0, loadings);
            }
            else
            {
                status.Insert(0, "何も積まれていない");
            }
        }

        // The shield line is added for every level, after the health lines.
        if (chara.Shield != null)
        {
            status.Add("シールドをはっている");
        }
        string str = "";
        int limit = 188;    // 26字分
        // Entries are appended one at a time, and the Text's preferred width is measured after
        // each. The first entry that would exceed the limit is replaced by an ellipsis, and the
        // rest are dropped. Every entry is prefixed by a space.
        for (int i = 0; i < status.Count; i++)
        {
            statusText.text = $"{str} {status[i]}";
            if (statusText.preferredWidth > limit)
            {
                statusText.text = $"{str} ...";
                break;
            }
            else
            {
                str = $"{str} {status[i]}";
            }
        }
    }
}
