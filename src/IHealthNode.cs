/*
 * Defines a health parameter chain: each node recomputes its own Parameter and then asks its
 * parent to recompute, so a change at the base propagates upward. HealthNode is the base and owns
 * HP, the fine/pinch/down/dead level, and rescue progress. CoolDown runs once per fixed step and
 * either counts down time or decays rescue progress, while AddRescue must be called each step to
 * build progress. After 45 seconds down with no rescue, the member becomes dead.
 */
using System;
using UnityEngine;

public interface IHealthNode
{
    [Serializable]
    public struct Parameter
    {
        public int HP;
        public int MaxHP;
        public HealthLevel Level;
        public float Motiv;
        public float DownSec;
        public RescueType? RescueType;
        public bool AutoDead;
    }

    Parameter Health { get; }
    IHealthNode HealthParent { get; set; }

    void UpdateHealthImpl();

    /// <summary>
    /// The own recompute runs first so that the parent reads the fresh value.
    /// </summary>
    public void UpdateHealth()
    {
        UpdateHealthImpl();
        HealthParent?.UpdateHealth();
    }
}

public class HealthNode : IHealthNode
{
    [SerializeField]
    private IHealthNode.Parameter health;
    [SerializeField]
    float rescueSec = 0;
    bool rescueAdded = false;

    /// <summary>
    /// 2 seconds of accumulated rescue time equals 100%.
    /// </summary>
    public float RescuePercent => Mathf.Clamp(rescueSec / 2f, 0f, 1f);
    public IMember Rescuer { get; private set; }

    public HealthNode(in CharaData data)
    {
        var charaPlus = data.item.PlusBonus();
        health = new IHealthNode.Parameter()
        {
            HP = data.param.hp + (charaPlus?.hp ?? 0),
            MaxHP = data.param.hp + (charaPlus?.hp ?? 0),
            Motiv = data.item.MotivCurse() ?? 1f,
        };
    }

    public void SetHp(int hp)
    {
        // HP is clamped to 0..MaxHP; an HP of 0 moves a fine or pinch member to down through
        // UpdateHealthImpl.
        health.HP = Mathf.Clamp(hp, 0, health.MaxHP);
        (this as IHealthNode).UpdateHealth();
    }

    public void CoolDown()
    {
        if (health.Level != HealthLevel.down)
            return;

        //rescueがなければ、ダウン中やられる秒数
        if (rescueSec <= 0 && health.RescueType == null)
        {
            // Down time grows by one fixed step per call; reaching 45 seconds marks the member
            // dead with AutoDead true.
            health.DownSec += Time.fixedDeltaTime;
            if (health.DownSec >= 45f)
                SetDead(true);
            else
                (this as IHealthNode).UpdateHealth();
        }
        //救出中
        else if (rescueSec > 0 && !rescueAdded)
        {
            // Decay only runs in steps where AddRescue did not add time. It removes four fixed
            // steps per call, while AddRescue adds one, so progress drains four times faster than
            // it builds.
            rescueSec = Mathf.Clamp(rescueSec - Time.fixedDeltaTime * 2 * 2f, 0f, 2f);
            if (rescueSec <= 0f)
            {
                SetRescue(null, null);
            }
        }
        // The flag protects a single CoolDown call, so the rescuer has to call AddRescue again
        // every step.
        rescueAdded = false;
    }

    public void AddRescue(RescueType type, IMember rescuer)
    {
        SetRescue(type, rescuer);
        // If the rescue type changed, SetRescue has already zeroed rescueSec, so switching type
        // restarts progress from one step.
        rescueSec += Time.fixedDeltaTime;
    }

    public void ComebackSelf()
    {
        SetRescue(RescueType.rescue, null);
        // Set after SetRescue because a type change inside it zeroes rescueSec; 2 seconds means
        // RescuePercent is 1.
        rescueSec = 2f;
    }

    private void SetRescue(RescueType? type, IMember rescuer)
    {
        rescueAdded = type != null;
        Rescuer = rescuer;
        if (health.RescueType != type)
        {
            //救出状態が変わったらレスキューとりやめ
            health.RescueType = type;
            rescueSec = 0;
            (this as IHealthNode).UpdateHealth();
        }
    }

    //自動ダウンと復活時
    public void SetDown(float downRate)
    {
        health.HP = 0;
        health.Level = HealthLevel.down;
        // downRate pre-fills the down timer: 0.5 starts at 22.5 s and leaves 22.5 s, while 1 or
        // more makes the member dead at once with AutoDead false.
        health.DownSec = 45f * downRate;
        health.RescueType = null;
        rescueSec = 0;
        Rescuer = null;

        if (downRate >= 1f)
            SetDead(false);
        else
            (this as IHealthNode).UpdateHealth();
    }

    //やられたとき
    private void SetDead(bool autoDead)
    {
        health.Level = HealthLevel.dead;
        health.AutoDead = autoDead;
        rescueSec = 0;
        Rescuer = null;
        (this as IHealthNode).UpdateHealth();
    }

    //攻撃を受けたときのモチベダウン効果
    public void DamageMotiv()
    {
        // Each hit multiplies motivation by 0.7 down to a floor of 0.1, for example 1 → 0.7 →
        // 0.49.
        health.Motiv = Mathf.Max(0.1f, health.Motiv * 0.7f);
        (this as IHealthNode).UpdateHealth();
    }

    public IHealthNode.Parameter Health => health;
    public IHealthNode HealthParent { get; set; }
    void IHealthNode.UpdateHealthImpl()
    {
        // SetDown calls UpdateHealth again. The nested pass finds the level already down and does
        // nothing, so the recursion stops there.
        if (health.HP <= 0 || health.MaxHP <= 0)
        {
            if (health.Level == HealthLevel.fine ||
                health.Level == HealthLevel.pinch)
            {
                //やられステータスへ移行
                SetDown(0);
            }
        }
        else
        {
            // Health at or below 30% of MaxHP counts as pinch, for example 30/100 is pinch and
            // 31/100 is fine.
            if (health.HP * 1f / health.MaxHP <= 0.3f)
            {
                health.Level = HealthLevel.pinch;
            }
            else
            {
                health.Level = HealthLevel.fine;
            }
            // Any positive HP resets the level to fine or pinch even from down or dead, and clears
            // the down timer and rescuer.
            health.DownSec = 0;
            rescueAdded = false;
            Rescuer = null;
        }
    }
}
