/*
 * Holds the brains that choose special attacks for battle characters, plus the parameter object
 * that carries a chosen attack. In most of them, ThinkImpl first spends the call counting coolTime
 * down by Time.fixedDeltaTime. Once the cool-down is over, it checks the weapon and state and
 * picks a target or area. It then writes judge.next, judge.data and a move or action direction,
 * resets coolTime from the weapon's cool time, and returns true. The TriggerBrain and HoldBrain
 * subclasses only supply targets, cool-down lengths, a payload or a SpecialAttack to their base
 * classes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Breathes at a random active enemy, with the aim offset passed through range.Clamp for a 6 to 9
/// tile range. Effect is passed along with every breath attack.
/// </summary>
public class BreathBrain : Brain
{
    protected override BattleCharaState[] AcceptableStates { get; } =
        new BattleCharaState[] { BattleCharaState.Search, BattleCharaState.Ready, BattleCharaState.Attack };

    private readonly TileRange range = (TileRange)(6f, 9f);

    private float coolTime;

    public StatusEffects Effect { get; set; }

    protected override bool ThinkImpl(IMember self, BrainJudge judge)
    {
        // A call that is still cooling down only counts down; the first call that finds coolTime
        // at zero or below goes on to attack.
        if (coolTime > 0)
        {
            coolTime -= Time.fixedDeltaTime;
            return false;
        }
        if (!self.Weapon.IsAttackable || self.State == BattleCharaState.Attack)
            return false;
        var others = BattleEngine.ctrl.OtherTeam(self.Team.PartyColor).ActiveCharas;
        if (others.Count == 0)
            return false;
        var target = others[Util.Rand(0, others.Count)];
        var pos = range.Clamp(target.Position - self.Position);

        judge.next = BattleCharaState.Attack;
        judge.data = new SpecialAttackParam(SpecialAttack.Breath, pos, Effect);
        judge.SetMoveDir(pos, 0.9f);
        // Twice the weapon's cool time, so a 1.5 second weapon waits 3 seconds between breaths.
        coolTime = self.Weapon.CoolTime * 2;
        return true;
    }
}

/// <summary>
/// Heals the ally with the highest cure score, aiming a cure attack at full weapon reach in that
/// ally's direction.
/// </summary>
public class CureBrain : Brain
{
    /// <summary>
    /// Starts at 5, so no cure is chosen until 5 seconds of fixed steps have been counted down.
    /// </summary>
    private float coolTime = 5;

    protected override BattleCharaState[] AcceptableStates { get; } =
        new BattleCharaState[] { BattleCharaState.Search, BattleCharaState.Ready, BattleCharaState.Attack };

    protected override bool ThinkImpl(IMember self, BrainJudge judge)
    {
        if (coolTime > 0)
        {
            coolTime -= Time.fixedDeltaTime;
            return false;
        }
        if (!self.Weapon.IsAttackable || self.State == BattleCharaState.Attack)
            return false;

        // 回復可能対象選定
        IMember healTarget = null;
        var healPriroty = 0f;
        var from = self.Position;
        // Reach is the far end of the weapon range, and rodC triples it (4 becomes 12). Its square
        // scales distance in CalcCureScore.
        var dRange = self.Weapon.Range.E;
        if (self.Weapon.Type == WeaponType.rodC)
        {
            dRange *= 3;
        }
        var sqrRange = dRange * dRange;
        // Self is skipped, and an ally replaces the pick only with a strictly higher score. So a
        // full-HP ally, scoring 0, is never chosen, and ties keep the earlier ally.
        foreach (var target in self.Team.ActiveCharas)
        {
            if (target == self)
                continue;
            var prio = CalcCureScore(target, from, sqrRange);
            if (prio <= healPriroty)
                continue;
            healPriroty = prio;
            healTarget = target;
        }
        if (healTarget == null)
            return false;

        judge.SetMoveDir(healTarget.Position - from, 0.9f);
        judge.next = BattleCharaState.Attack;
        // The aim point is the unit direction times reach, not the ally's own position.
        judge.data = new SpecialAttackParam(SpecialAttack.Cure, (healTarget.Position - from).normalized * dRange);
        coolTime = 2 * self.Weapon.CoolTime;
        return true;
    }

    /// <summary>
    /// Score is 2 times the missing-HP fraction, times 1.5 for a unique character and times 3 at
    /// pinch. It is then divided by squared distance over squared reach once that ratio exceeds 1.
    /// Example: HP 40 of 100 gives 1.2, or 3.6 at pinch; at twice the reach the ratio is 4, giving
    /// 0.9.
    /// </summary>
    private float CalcCureScore(IMember target, Vector2 from, float sqrRange)
    {
        var point = 2f * (target.Health.MaxHP - target.Health.HP) / target.Health.MaxHP;
        if (target.OrgData.unique != UniqueID.none)
        {
            point *= 1.5f;
        }
        if (target.Health.Level == HealthLevel.pinch)
        {
            point *= 3;
        }
        var animToCh = target.Position - from;
        point /= Mathf.Max(1, animToCh.sqrMagnitude / sqrRange);
        return point;
    }
}

/// <summary>
/// A HoldBrain whose only change is using the Eating special attack.
/// </summary>
public class EaterBrain : HoldBrain
{
    protected override SpecialAttack sp => SpecialAttack.Eating;
}


/// <summary>
/// Fires an area attack at one third of the field at a time, cycling left, middle, right.
/// </summary>
public class OverheatBrain : Brain
{
    private float coolTime;
    private int count;

    private enum Area
    {
        Left = 0,
        Middle,
        Right,
    }
    /// <summary>
    /// Enum values come in declared order, so count modulo 3 walks Left, Middle, Right and then
    /// repeats.
    /// </summary>
    private Area[] areas = (Area[])(Enum.GetValues(typeof(Area)));

    protected override BattleCharaState[] AcceptableStates { get; } =
        new BattleCharaState[] { BattleCharaState.Search, BattleCharaState.Ready, BattleCharaState.Attack };

    protected override bool ThinkImpl(IMember self, BrainJudge judge)
    {
        if (coolTime > 0)
        {
            coolTime -= Time.fixedDeltaTime;
            return false;
        }
        if (!self.Weapon.IsAttackable || self.State == BattleCharaState.Attack)
            return false;

        // 攻撃対象範囲
        var limit = BattleEngine.ctrl.FieldInnerLimit;
        // The field is split into three equal strips by width. Example: a field 30 wide starting
        // at x 0 gives strips starting at 0, 10 and 20. Width is set after xMin is shifted, so
        // each strip ends up exactly a third wide.
        var width = limit.width / 3;
        switch (areas[count % areas.Length])
        {
            case Area.Middle:
                limit.xMin += width;
                break;
            case Area.Right:
                limit.xMin += width * 2;
                break;
            case Area.Left:
            default:
                break;
        }
        limit.width = width;

        Debug.Log(limit);

        judge.next = BattleCharaState.Attack;
        judge.data = new SpecialAttackParam(SpecialAttack.AreaFire, limit);
        // Five times the weapon cool time passes between strips, and count advances only when an
        // attack is issued.
        coolTime = self.Weapon.CoolTime * 5;
        ++count;
        return true;
    }
}

/// <summary>
/// Trigger brain that targets any character in its own team's AllCharas, with a 300 cool-down.
/// </summary>
public class RescueBrain : TriggerBrain
{
    public struct Param : BrainJudge.IData
    {
        public BattleChara target;
    }

    protected override int DefaultCooltime => 300;

    protected override bool? IsTargetAlive => false;

    protected override void UpdateStateImpl(IMember self, BrainJudge judge, BattleChara target)
    {
        // Only the data and the action direction are set here; judge.next is left alone, unlike in
        // TotemBrain.
        judge.data = new Param { target = target };
        judge.SetActionDir(target.Position - self.Position);
    }

    protected override IEnumerable<IMember> TargetCharas(IMember self, bool isAuto)
        => self.Team.AllCharas;
}

/// <summary>
/// Same as RescueBrain, but it picks from the other team's AllCharas with a 600 cool-down.
/// </summary>
public class ScoutBrain : TriggerBrain
{
    public struct Param : BrainJudge.IData
    {
        public BattleChara target;
    }

    protected override int DefaultCooltime => 600;

    protected override bool? IsTargetAlive => false;

    protected override void UpdateStateImpl(IMember self, BrainJudge judge, BattleChara target)
    {
        judge.data = new Param { target = target };
        judge.SetActionDir(target.Position - self.Position);
    }

    protected override IEnumerable<IMember> TargetCharas(IMember self, bool isAuto)
        => BattleEngine.ctrl.OtherTeam(self.Team.PartyColor).AllCharas;
}

/// <summary>
/// Like RescueBrain with a 120 cool-down; its target pool depends on isAuto.
/// </summary>
public class SoulingBrain : TriggerBrain
{
    public struct Param : BrainJudge.IData
    {
        public BattleChara target;
    }

    protected override int DefaultCooltime => 120;

    protected override bool? IsTargetAlive => false;

    protected override void UpdateStateImpl(IMember self, BrainJudge judge, BattleChara target)
    {
        judge.data = new Param { target = target };
        judge.SetActionDir(target.Position - self.Position);
    }

    /// <summary>
    /// Automatic use considers only enemies that can become undead and have no unique id. Manual
    /// use allows every character on the field, from either team.
    /// </summary>
    protected override IEnumerable<IMember> TargetCharas(IMember self, bool isAuto)
        => isAuto
            ? BattleEngine.ctrl.OtherTeam(self.Team.PartyColor).AllCharas
                .FindAll(m => m.IsUndeadable && m.OrgData.unique == UniqueID.none)
            : BattleEngine.ctrl.AllCharas;
}

/// <summary>
/// Payload for an Attack state. It is either a SpecialAttack with free-form arguments or a
/// BattleCommand with one isHead argument. The constructor used decides which of act and cmd is
/// set.
/// </summary>
public class SpecialAttackParam : BrainJudge.IData
{
    private readonly SpecialAttack? act;
    private readonly BattleCommand? cmd;
    public readonly object[] argv;

    /// <summary>
    /// False when no command is set, because comparing null with order gives false.
    /// </summary>
    public bool IsOrder => cmd?.Type() == BattleCommandType.order;

    /// <summary>
    /// Name shown for the action. A set SpecialAttack gives its own name. A command gives "Ordered"
    /// for orders, and otherwise its name with the first letter upper-cased, so megahawk becomes
    /// Megahawk. When neither is set, the name is an empty string.
    /// </summary>
    public string ActionName =>
        act?.ToString()
        ?? ((cmd != null)
            ? cmd.Value.Type() == BattleCommandType.order
                ? "Ordered"
                : ((Func<string, string>)(str => char.ToUpper(str[0]) + str.Substring(1)))(cmd.Value.ToString())
            : "");

    public SpecialAttackParam(SpecialAttack act, params object[] argv)
    {
        this.act = act;
        this.argv = argv;
    }

    public SpecialAttackParam(BattleCommand cmd, bool isHead)
    {
        this.cmd = cmd;
        // The head flag is the only argument, stored at argv[0].
        this.argv = new object[] { isHead };
    }
}

/// <summary>
/// Summons allies of the race given to Setup, capped by num and by free team places, after
/// destroying leftover inactive summons.
/// </summary>
public class SummonBrain : Brain, InputBrain.ITriggerBrain
{
    public struct SummonData
    {
        /// <summary>
        /// Race, rank and count to summon, handed to the Summon attack.
        /// </summary>
        internal readonly CharaRace race;
        internal readonly int rank, num;

        internal SummonData(CharaRace race, int rank, int num)
        {
            this.race = race;
            this.rank = rank;
            this.num = num;
        }
    }

    private float coolTime = 0;

    private CharaRace race;
    private int num;

    protected override BattleCharaState[] AcceptableStates { get; } =
        new BattleCharaState[] { BattleCharaState.Search, BattleCharaState.Ready };

    public void Setup(CharaRace race, int num)
    {
        this.race = race;
        this.num = num;
    }

    protected override bool ThinkImpl(IMember self, BrainJudge judge)
    {
        // This check comes before the cool-down, so the cool-down does not count down while the
        // weapon can't attack or num is zero or less.
        if (!self.Weapon.IsAttackable || num <= 0)
            return false;

        if (coolTime > 0)
        {
            coolTime -= Time.fixedDeltaTime;
            return false;
        }

        if (BattleEngine.ctrl.OtherTeam(self.Team.PartyColor).ActiveCharas.Count == 0)
            return false;

        // Caps the count at the free places in a team of twice MaxTeam. Example: num 5 with 3
        // places free summons 3. With no free place, the call declines.
        var sumLimit = Mathf.Min(num, FluffyApp.MaxTeam * 2 - self.Team.ActiveCharas.Count);
        if (sumLimit <= 0)
            return false;

        // Same-race leftovers are cleared before new summons are requested.
        TryClean(self);

        // 出現ランクを算出
        var level = Mathf.Max(new int[] { 1, self.OrgData.level - 4, (self.OrgData.level + 1) / 2 });
        // The rank above is the largest of 1, level minus 4, and half of level plus one with
        // integer division. Level 3 gives 2, and level 12 gives 8.
        judge.next = BattleCharaState.Attack;
        judge.data = new SpecialAttackParam(SpecialAttack.Summon, new SummonData(race, level, sumLimit));
        coolTime = self.Weapon.CoolTime * 2;
        return true;
    }

    /// <summary>
    /// Reused on each call to hold the game objects that own live attack objects.
    /// </summary>
    private HashSet<GameObject> attacking = new HashSet<GameObject>();

    /// <summary>
    /// Collects the owners of every AttackObject under the EffectFactory. It then walks the team's
    /// BattleCharas, inactive ones included, and destroys each inactive one of the summon race that
    /// owns no attack object. Returns how many same-race characters were kept because they are
    /// active or still own an attack.
    /// </summary>
    private int TryClean(IMember self)
    {
        attacking.Clear();
        foreach (var atk in SingletonMonoBehaviour<EffectFactory>.Instance.GetComponentsInChildren<AttackObject>())
        {
            var att = atk.AttackDamage.Owner;
            if (att == null)
                continue;
            try
            {
                attacking.Add(att.gameObject);
            }
            catch
            {
            }
        }

        var count = 0;
        foreach (var b in self.Team.GetComponentsInChildren<BattleChara>(true))
        {
            if (b.OrgData.Race != race)
                continue;
            var thisob = b.gameObject;
            if (thisob.activeSelf || attacking.Contains(thisob))
            {
                ++count;
                continue;
            }
            UnityEngine.Object.Destroy(thisob);
        }
        return count;
    }

    /// <summary>
    /// Input path: if the judge already has a move direction, the summon is put off by resetting
    /// the cool-down to twice the weapon's. Otherwise the usual ThinkImpl runs.
    /// </summary>
    public bool ThinkAction(IMember self, BrainJudge judge)
    {
        if (judge.moveDir != null)
        {
            coolTime = self.Weapon.CoolTime * 2; // クールタイム設定
            return false;
        }
        return ThinkImpl(self, judge);
    }
}

/// <summary>
/// HoldBrain for throwing, with no cool-down and a walk range of 80. By default it targets active
/// enemies.
/// </summary>
public class ThrowingBrain : HoldBrain
{
    protected override int DefaultCooltime => 0;

    protected override float? WalkRange => 80;

    protected override SpecialAttack sp => SpecialAttack.Throwing;

    private bool enemyTarget = true;

    /// <summary>
    /// Runs the base Setup first, then switches to active allies when enemyTarget is false.
    /// </summary>
    public void Setup(IMember owner, bool enemyTarget)
    {
        Setup(owner);
        this.enemyTarget = enemyTarget;
    }

    protected override IEnumerable<IMember> TargetCharas(IMember self, bool isAuto)
        => enemyTarget
            ? BattleEngine.ctrl.OtherTeam(self.Team.PartyColor).ActiveCharas
            : self.Team.ActiveCharas;
}

/// <summary>
/// Strikes near a random active enemy, keeping the offset length between 3 and 8.
/// </summary>
public class ThunderBrain : Brain
{
    private float coolTime;
    private readonly (float S, float E) range = (3f, 8f);

    protected override BattleCharaState[] AcceptableStates { get; } =
        new BattleCharaState[] { BattleCharaState.Search, BattleCharaState.Ready, BattleCharaState.Attack };

    protected override bool ThinkImpl(IMember self, BrainJudge judge)
    {
        if (coolTime > 0)
        {
            coolTime -= Time.fixedDeltaTime;
            return false;
        }
        if (!self.Weapon.IsAttackable || self.State == BattleCharaState.Attack)
            return false;
        var others = BattleEngine.ctrl.OtherTeam(self.Team.PartyColor).ActiveCharas;
        if (others.Count == 0)
            return false;

        var pos = others[Util.Rand(0, others.Count)].Position - self.Position;
        // Comparing squared lengths avoids a square root. An offset of length 10 becomes 8 along
        // the same direction, one of length 1 becomes 3, and lengths in between are kept.
        if (pos.sqrMagnitude > (range.E * range.E))
        {
            pos = pos.normalized * range.E;
        }
        else if (pos.sqrMagnitude < (range.S * range.S))
        {
            pos = pos.normalized * range.S;
        }

        judge.next = BattleCharaState.Attack;
        judge.data = new SpecialAttackParam(SpecialAttack.Thunder, pos);
        judge.SetMoveDir(pos, 0.9f);
        coolTime = self.Weapon.CoolTime * 2;
        return true;
    }
}

/// <summary>
/// Trigger brain that places a totem on an active ally carrying a TotemHolder, with a 120
/// cool-down. An empty target is allowed.
/// </summary>
public class TotemBrain : TriggerBrain
{
    public struct Param : BrainJudge.IData
    {
        public BattleChara target;
    }

    protected override int DefaultCooltime => 120;

    protected override bool IsCharaOnly => false;

    protected override bool? IsTargetAlive => true;

    protected override bool IsEmptyAllows => true;

    protected override IEnumerable<IMember> TargetCharas(IMember self, bool isAuto)
        => self.Team.ActiveCharas.FindAll(c => c.gameObject.GetComponent<TotemHolder>() != null);

    /// <summary>
    /// Null means not actable: no target, a target without a TotemHolder, or one already holding 4
    /// or more. Otherwise the base check decides.
    /// </summary>
    protected override float? IsActable(IMember target, Vector2 origin, float sqrRange)
        => (target == null || !target.gameObject.TryGetComponent<TotemHolder>(out var holder) || holder.Count >= 4)
            ? null
            : base.IsActable(target, origin, sqrRange);

    protected override void UpdateStateImpl(IMember self, BrainJudge judge, BattleChara target)
    {
        judge.next = BattleCharaState.Attack;
        judge.data = new SpecialAttackParam(SpecialAttack.Totem, new Param { target = target });
        // With no target, the action uses the owner's Dir2 instead of a direction toward the
        // target.
        judge.SetActionDir(target != null
            ? target.Position - self.Position
            : self.Dir2);
    }
}
