/*
 * Sits above the skill node on the health, battle, weapon and physical chains and reshapes each
 * value by the character's status effects. Timed and permanent effects are kept with an expiry
 * time, while stackable effects are counted and fed into the buff calculator. When adding,
 * removing, resetting or expiring an effect changes something, the weak listener is told and
 * SetUpdate recomputes all four caches and pushes them upward.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

[Serializable]
public class CharaStatusNode : IHealthNode, IBattleNode, IWeaponNode, IPhysicalNode {
  public interface IListener {
    void StatusChanged(StatusEffects effect, bool isAdd);
  }
  private readonly IHealthNode healthNode;
  private readonly IBattleNode battleNode;
  private readonly IWeaponNode weaponNode;
  private readonly IPhysicalNode physicalNode;
  private WeakReference<IListener> listener;

  private IHealthNode.Parameter health;
  private IBattleNode.Parameter @battle;
  private IWeaponNode.Parameter weapon;
  private IPhysicalNode.Parameter physical;

  public bool HasTiredStatusEffects
      => HasStatusEffects(StatusEffects.poison, StatusEffects.sleep);
  /// <summary>
  /// Absolute expiry in battle seconds; -1 marks an effect with no duration, which CoolDown never
  /// expires.
  /// </summary>
  private readonly Dictionary<StatusEffects, double> statusEffects = new Dictionary<StatusEffects, double>();
  private readonly Dictionary<StatusEffects, int> stackedStatus = new Dictionary<StatusEffects, int>();
  private BuffCalculator buff = new BuffCalculator();

  public CharaStatusNode(SkillNode skillsNode) {
    healthNode = skillsNode;
    battleNode = skillsNode;
    weaponNode = skillsNode;
    physicalNode = skillsNode;

    skillsNode.HealthParent = this;
    skillsNode.BattleParent = this;
    skillsNode.WeaponParent = this;
    skillsNode.PhysicalParent = this;
  }

  public void SetListener(IListener listener)
    => this.listener = new WeakReference<IListener>(listener);

  public void AddStatusEffects(StatusEffects effect) {
    var isChange = false;
    // 状態異常の優先度に基づいて状態異常を置換する
    var priority = effect.Priority();
    // Only the first prioritised effect found is compared: the new one is dropped if that one
    // ranks equal or higher, otherwise the old one is force-removed first.
    if (priority.HasValue) {
      try {
        // First throws InvalidOperationException when no prioritised effect exists; the catch then
        // lets the new effect be added without replacement.
        var removeTarget = statusEffects.Keys.First(s => s.Priority().HasValue);
        var tp = removeTarget.Priority();
        if (tp >= priority) {
          return;
        }
        isChange |= _RemoveStatusEffects(removeTarget, true);
      } catch (System.InvalidOperationException) { }
    }

    // 付与前にフラグ有無
    isChange |= !HasStatusEffects(effect);

    // ステータス効果を付与
    var sb = effect.StackableBuff();
    // Stackable effects always count as a change, because every add raises the count and applies
    // add once more to each key.
    if (sb is var (keys, add)) {
      stackedStatus[effect] = stackedStatus.GetValueOrDefault(effect, 0) + 1;
      foreach (var k in keys) {
        buff.AddBuff(k, add);
      }
      isChange = true;
    } else if (effect.EffectSec() is float t) {
      // Re-adding a timed effect that is already present restarts its timer but raises no
      // notification.
      statusEffects[effect] = BattleEngine.env.BattleSec + t;
    } else {
      statusEffects[effect] = -1f;
    }
    if (isChange) {
      InvokeChanged(effect, true);
      SetUpdate();
    }
  }

  public bool RemoveStatusEffects(StatusEffects effect) {
    var isChange = _RemoveStatusEffects(effect);
    if (isChange) {
      SetUpdate();
    }
    return isChange;
  }
  // ステータス効果を削除
  bool _RemoveStatusEffects(StatusEffects effect, bool force = false) {
    // Non-removable effects stay and report no change, so CoolDown and ResetStatusEffects leave
    // them in place.
    if (!effect.IsRemovable()) { return false; }
    if (effect.StackableBuff() is var (keys, add)) {
      // A forced removal takes the whole stack, so the buff drops by every stacked step.
      var steps = force ? stackedStatus.GetValueOrDefault(effect, 1) : 1;
      // With a stack of 3, a normal removal leaves 2 and subtracts add once; a forced one clears
      // the entry and subtracts add times 3.
      if (!force
          && stackedStatus.TryGetValue(effect, out var v) && v > 1) {
        stackedStatus[effect] = v - 1;
      } else {
        stackedStatus.Remove(effect);
      }
      foreach (var k in keys) {
        buff.RemoveBuff(k, add * steps);
      }
    } else {
      statusEffects.Remove(effect);
    }
    InvokeChanged(effect, false);
    return true;
  }
  public bool HasStatusEffects(params StatusEffects[] effects) {
    foreach (var effect in effects) {
      if (statusEffects.ContainsKey(effect) || stackedStatus.ContainsKey(effect))
        return true;
    }
    return false;
  }
  public List<StatusEffects> FindStatusEffects(Predicate<StatusEffects> func) {
    var set = statusEffects.Keys.ToList();
    set.AddRange(stackedStatus.Keys);
    if (func == null) return set;
    return set.FindAll(func);
  }
  public void ResetStatusEffects() {
    var isChange = false;
    // ステータス効果を削除
    foreach (var effect in statusEffects.Keys.ToArray()) {
      isChange |= _RemoveStatusEffects(effect, true);
    }
    foreach (var effect in stackedStatus.Keys.ToArray()) {
      isChange |= _RemoveStatusEffects(effect, true);
    }
    if (isChange) SetUpdate();
  }
  public void CoolDown() {
    if (statusEffects.Count <= 0) return;
    var changed = false;
    var now = BattleEngine.env.BattleSec;
    // Listed first so removal doesn't edit the dictionary during enumeration; entries at -1 never
    // match.
    var removeList = statusEffects.Where(s => s.Value >= 0 && s.Value <= now).ToList();
    foreach (var s in removeList) {
      changed |= _RemoveStatusEffects(s.Key);
    }
    if (changed) SetUpdate();
  }
  // ステータス効果を状態変更リスナーに知らせる
  void InvokeChanged(StatusEffects effect, bool isAdd) {
    if (listener?.TryGetTarget(out var target) ?? false) {
      target.StatusChanged(effect, isAdd);
    }
  }
  /// <summary>
  /// Recomputes this node's four caches and pushes each to its parent; battle runs before physical,
  /// so UpdateBattleImpl reads the MoveType left by the last physical update.
  /// </summary>
  void SetUpdate() {
    ((IHealthNode)this).UpdateHealth();
    ((IBattleNode)this).UpdateBattle();
    ((IWeaponNode)this).UpdateWeapon();
    ((IPhysicalNode)this).UpdatePhysical();
  }

  public IHealthNode.Parameter Health => health;
  public IHealthNode HealthParent { get; set; }
  void IHealthNode.UpdateHealthImpl() {
    health = healthNode.Health;
    buff.Apply(ref health);
  }

  public IBattleNode.Parameter Battle => @battle;

  public IBattleNode BattleParent { get; set; }

  void IBattleNode.UpdateBattleImpl() {
    battle = battleNode.Battle;
    // Buffs apply before the effect multipliers: a buffed ATK of 100 becomes 110 in water when
    // swimming and 90 when walking.
    buff.Apply(ref @battle);
    if (HasStatusEffects(StatusEffects.water)) {
      if (physical.MoveType == MoveType.swim) {
        @battle.ATK = Mathf.RoundToInt(@battle.ATK * 1.1f);
      } else if (physical.MoveType == MoveType.walk) {
        @battle.ATK = Mathf.RoundToInt(@battle.ATK * 0.9f);
      }
    }
    // Rain halves MEN unless swimming, and snow multiplies it by 1.5, each rounded in turn: MEN 20
    // with both gives 10, then 15.
    if (physical.MoveType != MoveType.swim && HasStatusEffects(StatusEffects.rain)) {
      @battle.MEN = Mathf.RoundToInt(@battle.MEN * 0.5f);
    }
    if (HasStatusEffects(StatusEffects.snow)) {
      @battle.MEN = Mathf.RoundToInt(@battle.MEN * 1.5f);
    }
    if (HasStatusEffects(StatusEffects.stone)) {
      // Stone and defBreak combine: DEF 15 becomes 120, then 60; the integer division drops
      // remainders, so 7 halves to 3.
      @battle.DEF = @battle.DEF * 8;
    }
    if (HasStatusEffects(StatusEffects.defBreak)) {
      @battle.DEF = @battle.DEF / 2;
    }
  }

  public IWeaponNode.Parameter Weapon => weapon;
  public IWeaponNode WeaponParent { get; set; }

  void IWeaponNode.UpdateWeaponImpl() {
    weapon = weaponNode.Weapon;
  }

  public IPhysicalNode.Parameter Physical => physical;
  public IPhysicalNode PhysicalParent { get; set; }

  void IPhysicalNode.UpdatePhysicalImpl() {
    physical = physicalNode.Physical;
    // Effects multiply together: confuse plus water while walking gives WalkSpeed times 0.8 and
    // 0.9, 0.72 overall.
    if (HasStatusEffects(StatusEffects.confuse)) {
      physical.WalkSpeed *= 0.8f;
    }
    if (HasStatusEffects(StatusEffects.gas)) {
      physical.RestSpan = physical.RestSpan * 3 / 2;
    }
    if (HasStatusEffects(StatusEffects.water)) {
      if (physical.MoveType == MoveType.swim) {
        physical.WalkSpeed *= 1.1f;
      } else if (physical.MoveType == MoveType.walk) {
        physical.WalkSpeed *= 0.9f;
      }
    }
    if (HasStatusEffects(StatusEffects.rain)) {
      physical.Weight *= 1.2f;
    }
    if (HasStatusEffects(StatusEffects.stone)) {
      physical.Weight *= 100f;
    }
  }
}
