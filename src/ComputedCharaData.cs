/*
 * Builds the whole stat stack for one character and is the root of its four chains. Leaf nodes for
 * health, battle, weapon and physical values feed a skill node, then the status node, then an
 * optional realtime node for health and battle, and finally this object, which keeps its own
 * adjusted copy of each. A leaf's update climbs through every node above it to here. CoolDown
 * advances time each step, and setters such as SetHp, Scale and UpdateEyeEffect refresh only the
 * caches their values affect.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class ComputedCharaData : IHealthNode, IBattleNode, IWeaponNode, IPhysicalNode, IScaleResponder {
  public interface IListener : CharaStatusNode.IListener {
    void PhycalWeightChanged(float weight);
  }

  // 各種状態によるステータス付き
  [SerializeField, Disabled] private CharaStatusNode statusNode;
  // 特性
  [SerializeField, Disabled] private SkillNode skillNode;
  // Hp周辺
  [SerializeField, Disabled] private HealthNode healthNode;
  // 戦歴周辺
  [SerializeField, Disabled] private BattleNode battleNode;
  // 武器ステータス
  [SerializeField, Disabled] private WeaponNode weaponNode;
  // 物理面のステータス周辺
  [SerializeField, Disabled] private PhysicalNode physicalNode;
  // 特殊な実装
  [SerializeField, Disabled] private RealtimeNode realtimeNode;

  private CharaFamily family;
  private TileFloat? eyeEffect;
  private WeakReference<IListener> listener;

  private float autoAttackCoolTime = 0f;

  [Header("Cache")]
  [SerializeField]
  private IHealthNode.Parameter health;
  [SerializeField]
  private IBattleNode.Parameter @battle;
  [SerializeField]
  private IWeaponNode.Parameter weapon;
  [SerializeField]
  private IPhysicalNode.Parameter physical;

  /// <summary>
  /// The realtime node when one was inserted, otherwise the status node: whichever sits just below
  /// this object on the health and battle chains.
  /// </summary>
  IHealthNode TopHealth => (IHealthNode)realtimeNode ?? statusNode;
  IBattleNode TopBattle => (IBattleNode)realtimeNode ?? statusNode;
  IWeaponNode TopWeapon => statusNode;
  IPhysicalNode TopPyhical => statusNode;

  public SkillID? ActiveSkill => skillNode.ActiveSkill;
  public bool HasTiredStatusEffects => statusNode.HasTiredStatusEffects;
  /// <summary>死なない設定</summary>
  /// <remarks>特性判定が要るのでキャッシュしておく</remarks>
  public bool IsUndeadable { get; private set; }

  readonly float tileScale = 1f;
  readonly bool isChara = true;
  float battleScale = 1f;

  public ComputedCharaData(in CharaData data) {
    CharaRace race = data.Race;
    this.family = race.Family();
    healthNode = new HealthNode(data);
    battleNode = new BattleNode(data);
    weaponNode = new WeaponNode(race);
    physicalNode = new PhysicalNode(data);
    skillNode = new SkillNode(data.ActiveSkill(), healthNode, battleNode, weaponNode, physicalNode);
    statusNode = new CharaStatusNode(skillNode);
    tileScale = race.BodySize() / 32f;
    isChara = race.IsChara();
    TopHealth.HealthParent = this;
    TopBattle.BattleParent = this;
    TopWeapon.WeaponParent = this;
    TopPyhical.PhysicalParent = this;
    var skill = ActiveSkill;
    IsUndeadable = (skill.HasValue && skill.Value.IsUndead()) || data.item == ItemID.phenix;
    ((IHealthNode)healthNode).UpdateHealth();
    ((IBattleNode)battleNode).UpdateBattle();
    ((IWeaponNode)weaponNode).UpdateWeapon();
    ((IPhysicalNode)physicalNode).UpdatePhysical();
  }

  public void InsertRealtimeNode(IMember owner) {
    // The arguments are read before the assignment, so a new node wraps the previous top; a null
    // result makes TopHealth and TopBattle fall back to the status node.
    realtimeNode = RealtimeNode.Create(owner, TopHealth, TopBattle);
    if (realtimeNode == null) { return; }
    realtimeNode.BattleParent = this;
    realtimeNode.HealthParent = this;
    realtimeNode.CoolDown();
  }

  public void SetListener(IListener listener) {
    this.listener = new WeakReference<IListener>(listener);
    statusNode.SetListener(listener);
  }

  public void CoolDown() {
    if (autoAttackCoolTime > 0f) {
      // Counts down by the fixed time step on each call; reaching zero re-enables attacking
      // through UpdateAttackable.
      autoAttackCoolTime -= Time.fixedDeltaTime;
      if (autoAttackCoolTime <= 0f) {
        UpdateAttackable();
      }
    }
    // ステータス効果のクールダウン
    statusNode.CoolDown();
    // Hpのクールダウン
    healthNode.CoolDown();
    realtimeNode?.CoolDown();
  }

  public void FiredAutoAttack() {
    autoAttackCoolTime = weapon.CoolTime;
    UpdateAttackable();
  }

  public int Scale {
    set {
      physicalNode.UpdateScale(value);
      ((IWeaponNode)this).UpdateWeapon();
    }
  }

  public void SetHp(int hp) {
    var oldLevel = TopHealth.Health.Level;
    healthNode.SetHp(hp);
    // Walk speed depends on the health level and the damageBoost cool time on HP, so each cache is
    // refreshed only when it can have changed.
    if (TopHealth.Health.Level != oldLevel) {
      ((IPhysicalNode)this).UpdatePhysical();
    }
    if (ActiveSkill == SkillID.damageBoost) {
      ((IWeaponNode)this).UpdateWeapon();
    }
  }

  public float RescuePercent => healthNode.RescuePercent;
  public IMember Rescuer => healthNode.Rescuer;

  public void AddRescue(RescueType type, IMember rescuer) {
    healthNode.AddRescue(type, rescuer);
  }

  public void ComebackSelf() {
    healthNode.ComebackSelf();
  }

  public void SetDown(float rate)
    => healthNode.SetDown(rate);

  public void DamageMotiv() {
    healthNode.DamageMotiv();
  }

  // ステータス効果
  public void AddStatusEffects(StatusEffects effect)
    => statusNode.AddStatusEffects(effect);

  public bool RemoveStatusEffects(StatusEffects effect)
    => statusNode.RemoveStatusEffects(effect);

  public bool HasStatusEffects(StatusEffects effect)
    => statusNode.HasStatusEffects(effect);

  public List<StatusEffects> FindStatusEffects(Predicate<StatusEffects> func = null)
    => statusNode.FindStatusEffects(func);

  public void ResetStatusEffects() {
    statusNode.ResetStatusEffects();
  }

  public void UpdateBattleScale(float scale) {
    if (battleScale == scale) { return; }
    battleScale = scale;
    ((IWeaponNode)this).UpdateWeapon();
  }

  public void UpdateEyeEffect(int? eyeEffect) {
    if (eyeEffect == null || eyeEffect.Value == 0) {
      this.eyeEffect = null;
    } else {
      // Magnitude n maps to 2n - 1 with the sign kept: 1 gives 1, 3 gives 5, -2 gives -3.
      var buff = (2f * Math.Abs(eyeEffect.Value) - 1f) * Mathf.Sign(eyeEffect.Value);
      this.eyeEffect = new TileFloat(buff);
    }
    ((IPhysicalNode)this).UpdatePhysical();
  }

  public IHealthNode.Parameter Health => health;
  public IHealthNode HealthParent { get; set; }
  void IHealthNode.UpdateHealthImpl() {
    health = TopHealth.Health;
    // Only non-characters get a pinch line here: fine becomes pinch at half HP or less, e.g. 50 of
    // 100.
    if (!isChara && health.Level == HealthLevel.fine) {
      // 瀕死ラインを定義
      if (health.HP * 2 <= health.MaxHP) {
        health.Level = HealthLevel.pinch;
      }
    }
    // 死ぬ設定 && 死んでる
    if (health.Level == HealthLevel.dead
        && health.AutoDead && IsUndeadable) {
      // An undeadable unit that would auto-die is held at down instead.
      health.Level = HealthLevel.down;
    }
  }

  public IBattleNode.Parameter Battle => @battle;

  public IBattleNode BattleParent { get; set; }
  void IBattleNode.UpdateBattleImpl() {
    @battle = TopBattle.Battle;
  }

  public IWeaponNode.Parameter Weapon => weapon;

  public IWeaponNode WeaponParent { get; set; }
  void IWeaponNode.UpdateWeaponImpl() {
    weapon = TopWeapon.Weapon;
    // 攻撃方向の技対応
    var radian = Mathf.Atan2(weapon.Radius.v, (weapon.Range.s + weapon.Range.e) / 2f);
    weapon.Degree = Mathf.Clamp(radian * 2f * Mathf.Rad2Deg, 20f, 90f);

    // タイル基準に合わせる
    // 本体の大きさは攻撃直径に影響するのでここで調整する
    weapon.Range.s *= tileScale;
    // The near end scales by tileScale only, the far end by tileScale times Physical.Scale:
    // BodySize 64 and Scale 1.5 give factors of 2 and 3.
    var scale = TopPyhical.Physical.Scale * tileScale;
    weapon.Range.e *= scale;
    // 大きさが身体より小さくならないチェック
    if (scale > 1f) {
      // Radius only grows, so a small body never shrinks the attack below its base radius.
      weapon.Radius.v *= scale;
    }
    // 身長でクールタイム調整
    weapon.CoolTime *= Mathf.Clamp(Mathf.Sqrt(TopPyhical.Physical.Scale), 0.8f, 1.2f) * battleScale;

    // ピンチ判定
    if (ActiveSkill == SkillID.damageBoost) {
      // Cool time was already scaled by sqrt(Scale) clamped to 0.8–1.2 (Scale 4 gives 1.2) and by
      // battleScale; damageBoost then cuts it as HP falls: 25 of 100 HP gives 1 - 0.5 * 0.75 =
      // 0.625.
      var rate = 0.5f;
      weapon.CoolTime *= (1 - rate * (1 - (float)health.HP / health.MaxHP));
    }
    // Re-applied last because copying TopWeapon.Weapon above overwrote IsAttackable.
    UpdateAttackable();
  }

  private void UpdateAttackable() {
    weapon.IsAttackable = TopWeapon.Weapon.IsAttackable && (autoAttackCoolTime <= 0f);
  }

  public IPhysicalNode.Parameter Physical => physical;

  public IPhysicalNode PhysicalParent { get; set; }

  void IPhysicalNode.UpdatePhysicalImpl() {
    // The old weight is kept so the listener hears only real changes; the method ends by
    // refreshing the weapon, whose range and cool time read Physical.Scale.
    var oldWeight = physical.Weight;
    this.physical = TopPyhical.Physical;
    // 瀕死・以下
    if (TopHealth.Health.Level != HealthLevel.fine) {
      physical.WalkSpeed *= 0.9f;
    }
    // 体力に比例した休憩間隔
    if (health.MaxHP < EscapeRester.HpPerRest && health.MaxHP > 0) {
      // RestSpan grows by HpPerRest / MaxHP: MaxHP at half of HpPerRest doubles it; MaxHP of zero
      // is skipped.
      physical.RestSpan = physical.RestSpan * EscapeRester.HpPerRest / health.MaxHP;
    }
    if (oldWeight != physical.Weight) {
      if (listener?.TryGetTarget(out var target) ?? false) {
        target.PhycalWeightChanged(physical.Weight);
      }
    }
    // 目の正確さがあるなら
    if (eyeEffect.HasValue && (physical.EyeRange > 0f)) {
      // Applies only to a positive eye range and never lowers it below 32.
      physical.EyeRange = Mathf.Max(32f, physical.EyeRange + eyeEffect.Value.V);
    }
    ((IWeaponNode)this).UpdateWeapon();
  }
}
