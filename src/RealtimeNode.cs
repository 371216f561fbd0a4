/*
 * Acts as the parent of a health node and a battle node and recomputes stats that change during a
 * battle. It applies the team's passive buffs plus at most one of four skills, whose strength
 * depends on race makeup, nearby allies or elapsed battle time. CoolDown is meant to run every
 * step: it refreshes health when the passive revision changes, and battle stats when the revision
 * changes or a skill is active. The owner is held weakly, so once it is gone both recomputes
 * simply copy the child values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//全体バフ
//パーティメンバーの種族により、攻撃力強化や防御力強化
public class RealtimeNode : IBattleNode, IHealthNode
{
    private WeakReference<IMember> owner;
    private SkillID skill;
    private readonly IBattleNode battleNode;
    private readonly IHealthNode healthNode;
    private static readonly List<SkillID> targetSkills = new()
    {
        SkillID.groupBuf,
        SkillID.nearBuf,
        SkillID.slowStarter,
        SkillID.fastStarter
    };
    private IHealthNode.Parameter health;
    private IBattleNode.Parameter battle;

    public static RealtimeNode Create(IMember owner, IHealthNode healthNode, IBattleNode battleNode)
    {
        if (owner is null || battleNode is null)
            return null;
        // The first skill in list order that the owner has wins; with none, Find yields the enum's
        // default value.
        var skill = targetSkills.Find(s => owner.HasSkill(s));
        return new RealtimeNode(owner, skill, healthNode, battleNode);
    }

    /// <summary>
    /// Holds the last passive Revision that was seen, starting at 0.
    /// </summary>
    private ChangeDetector<int> rev = new ChangeDetector<int>(0);
    private RealtimeNode(IMember owner, SkillID skill, IHealthNode healthNode, IBattleNode battleNode)
    {
        this.owner = new(owner);
        this.skill = skill;
        this.healthNode = healthNode;
        this.battleNode = battleNode;
        healthNode.HealthParent = this;
        battleNode.BattleParent = this;
    }

    public void CoolDown()
    {
        if (FluffySession.IsBattle && owner.TryGetTarget(out var mem) && mem.Team?.Passive is BuffCalculator passive)
        {
            var isUpdated = rev.Update(passive.Revision);
            //passiveだけで利用するステータスは、更新しないとバフ変更が見えなくなる
            if (isUpdated)
                (this as IHealthNode).UpdateHealth();
            //skillで使うステータスは、passiveに依存しているので、更新必要
            if (isUpdated || skill != SkillID.none)
                (this as IBattleNode).UpdateBattle();
        }
    }

    public IHealthNode.Parameter Health => health;
    public IHealthNode HealthParent { get; set; }
    public void UpdateHealthImpl()
    {
        // Each recompute starts from the child value, so buffs never stack across recomputes.
        health = healthNode.Health;
        if (owner.TryGetTarget(out var mem))
            mem.Team?.Passive?.Apply(ref health);
    }

    public IBattleNode.Parameter Battle => battle;
    public IBattleNode BattleParent { get; set; }
    void IBattleNode.UpdateBattleImpl()
    {
        battle = battleNode.Battle;

        // Outside a battle, or without an owner, the child's values pass through with no skill or
        // passive applied.
        if (!FluffySession.IsBattle || !owner.TryGetTarget(out var mem))
            return;

        switch (skill)
        {
            //全体強化
            case SkillID.groupBuf:
                {
                    var race = mem.OrgData.Race;
                    var sameRaceCount = mem.Team.ActiveCharas.Count(m => m.OrgData.Race == race);
                    // eff is the share of team slots filled by the owner's race, counting the
                    // owner; half the slots gives ATK and DEF times 1.25.
                    var eff = 1f * sameRaceCount / FluffyApp.MaxTeam;
                    battle.ATK = Mathf.FloorToInt(battle.ATK * (1f + 0.5f * eff));
                    battle.DEF = Mathf.FloorToInt(battle.DEF * (1f + 0.5f * eff));
                }
                break;
            //周囲強化
            case SkillID.nearBuf:
                {
                    var pos = mem.Position;
                    // r2 is the squared radius of 1.5 body sizes. Six nearby allies give ATK times
                    // 1.5, and twelve or more double it.
                    var r2 = mem.BodySize * 1.5f;
                    r2 *= r2;
                    var nearCount = mem.Team.ActiveCharas.Count(m => m != mem && (m.Position - pos).sqrMagnitude < r2);
                    var eff = Mathf.Clamp(1f * nearCount / 12f, 0f, 1f);
                    battle.ATK = Mathf.FloorToInt(battle.ATK * (1f + eff));
                }
                break;
            //後手必勝
            case SkillID.slowStarter:
                {
                    // The multiplier starts at 0.8 and rises quadratically to 1.5 at 300 s; at 150
                    // s it is 0.8 + 0.7 × 0.25 = 0.975.
                    var eff = (float)Math.Clamp(BattleEngine.env.BattleSec / 300d, 0d, 1d);
                    eff = 0.8f + 0.7f * eff * eff;
                    battle.ATK = Mathf.FloorToInt(battle.ATK * eff);
                }
                break;
            //先手必勝
            case SkillID.fastStarter:
                {
                    // The multiplier starts at 1 and falls linearly to 0.2 at 120 s; at 60 s it is
                    // 0.6.
                    var eff = (float)Math.Clamp(BattleEngine.env.BattleSec / 120d, 0d, 1d);
                    eff = 1 - 0.8f * eff;
                    battle.ATK = Mathf.FloorToInt(battle.ATK * eff);
                }
                break;
        }
        // The passive applies after the skill multiplier, so buffs work on the skill-adjusted
        // values.
        mem.Team?.Passive?.Apply(ref battle);
    }
}
