/*
 * Runs one battle character: it keeps the character's source data and a computed parameter set,
 * and each frame lets its brain fill a shared BrainJudge (move direction, action direction, next
 * state, extra data) that Action then applies as walking, resting, footprints, facing, rescue
 * results and state changes. Timed behaviour runs as a single lock action coroutine; starting a
 * new one stops the old one, and the wrapper clears the field when its inner coroutine finishes.
 * Incoming damage first goes to registered receivers such as armor or shields, then its HP part
 * and status part are applied, which can knock the character back or down. Special attacks are
 * found by reflection from a name ending in "SpecialAttack" and run inside the lock action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// バトルキャラコントローラ
/// キャラロジックはデッキ構成に直結するので他から分離する
/// </summary>
public class BattleChara : SpriteChara, IMember, IThinkable, IMovable, IDamageReceiver, IUpdateSync, IScaleResponder, ComputedCharaData.IListener, CharaStatusNode.IListener, IEventChara, Balloon.IOwner, ObjectHolder.IHoldable
{
    /// <summary>
    /// Current battle state. It is assigned only inside SetState, which also passes it to the
    /// collision component, so every other change must go through SetState.
    /// </summary>
    [SerializeField, Header("Chara")]
    BattleCharaState state;
    public BattleCharaState State => state;
    public MemberRole Role { get; set; }
    public FormationPos FormPos { get; private set; }

    [SerializeField]
    CharaRace race;
    /// <summary>
    /// Computed parameters built from org. SetData replaces this with a new instance each time it
    /// runs, and the listener and realtime node are attached to that new instance.
    /// </summary>
    [SerializeField]
    ComputedCharaData p;
    /// <summary>
    /// Source data. RecordHistory, item drops, EquipItem and UpdateFormPos write into this object,
    /// and OrgData hands out the same reference.
    /// </summary>
    CharaData org;
    public bool IsUndeadable => p.IsUndeadable;
    EscapeRester rester;
    /// <summary>
    /// Frames left until the next footprint. Zero turns footprints off, because Action only counts
    /// down while the value is above zero; the water place effect starts it.
    /// </summary>
    int footprintSpan;
    TeamObject team;

    public void AddFix() => collision.AddFix();
    public void ReleaseFix() => collision.ReleaseFix();

    /// <summary>
    /// Stores the formation index in the source data and turns the formation's hate effect into a
    /// squared stealth factor. Then it refreshes the eye effect and re-reads the eye radius.
    /// </summary>
    public void UpdateFormPos(int index, FormationPos pos)
    {
        org.formIdx = index;
        FormPos = pos;
        if (FormPos == null)
        {
            // 初期化ミス検査用値
            SqrStealth = 1;
        }
        else
        {
            // Worked example: hateEffect 1 gives tmp 0.75 and SqrStealth 0.5625; hateEffect 2
            // gives tmp 0.5 and SqrStealth 0.25.
            var tmp = 1 - 0.25f * FormPos.hateEffect;
            SqrStealth = tmp * tmp;
        }
        if (OrgData.item == ItemID.rags)
        {
            // Multiplying the squared value by 4 doubles the unsquared one. For example, 0.5625
            // becomes 2.25, which corresponds to 1.5 before squaring.
            SqrStealth *= 4;
        }
        // The eye radius is read after UpdateEyeEffect so that it reflects the current formation,
        // or no formation when FormPos is null.
        p.UpdateEyeEffect(FormPos?.eyeEffect);
        Eye.SetRadius(p.Physical.EyeRange);
    }

    public IHealthNode.Parameter Health => p.Health;
    public IBattleNode.Parameter Battle => p.Battle;
    public IWeaponNode.Parameter Weapon => p.Weapon;
    public IPhysicalNode.Parameter Physical => p.Physical;

    /// <summary>
    /// Receivers registered here see every Receive call before this character does. When
    /// DispatchFirst reports true, Receive returns without applying any HP or status change itself.
    /// </summary>
    ListenerDispatcher<IDamageReceiver> damageDispatcher = new();

    public CharaData OrgData => org;

    [SerializeField, Header("Brain")]
    CircleRange eyeRange;
    public WatchEye Eye { get; } = new WatchEye();

    Brain brain;
    /// <summary>
    /// The wrapper coroutine built by _StartLockAction. While it is non-null, UpdateEnd leaves the
    /// animation alone, and Action returns early if the state is not movable.
    /// </summary>
    IEnumerator lockAction;
    public HealthBrain.Trigger HealthTrigger { get; private set; }

    /// <summary>
    /// Setting a team re-parents the object, switches its layer and colours, and applies the
    /// current place and environment effects. The field is written first because ApplyEnvEffect
    /// reads Team. Setting null only clears the field.
    /// </summary>
    public TeamObject Team {
        get => team;
        set {
            team = value;
            if (team == null)
            {
                return;
            }// TeamFactoryが用いる暫定入力用中間処理
            gameObject.layer = team.PartyColor.CharaLayer();
            transform.SetParent(team.transform, false);
            weaponArea.UpdateMaterial();
            SetPartyColor(team.PartyColor);
            ApplyPlaceEffect(BattleEngine.env.CurrentType);
            ApplyEnvEffect(BattleEngine.env.CurrentEnv, true);
        }
    }
    /// <summary>
    /// Chooses between the Pinch/Totter animations and the Stop/Walk animations in UpdateEnd and
    /// ResetAction. Escape state or a tired status effect always counts as tired.
    /// </summary>
    bool IsTired
    {
        get
        {
            if (state == BattleCharaState.Escape)
            {
                return true;
            }
            if (p.HasTiredStatusEffects)
            {
                return true;
            }
            if (race.IsChara() == false)
            {
                // キャラ系以外はHPだけではピンチ状態にしない
                // ただし、疲労状態異常が付与されている場合は当然ピンチにする
                if (p.Health.Level == HealthLevel.pinch)
                {
                    return true;
                }
            }
            return false;
        }
    }
    /// <summary>
    /// Decision record shared by Think and Action. The brain writes it in Think, Action consumes
    /// it, and StartLockAction clears it when it forces a state.
    /// </summary>
    readonly BrainJudge judge = new();
    /// <summary>
    /// The getter reports enabled. The setter pauses the running lock action with StopCoroutine, or
    /// restarts the same IEnumerator, which continues from its last yield. Unity cannot start a
    /// coroutine on an inactive object, hence the activeSelf check.
    /// </summary>
    public bool UpdateEnabled {
        get => enabled;
        set
        {
            if (value)
            {
                if (lockAction != null && gameObject.activeSelf)
                {
                    StartCoroutine(lockAction);// コルーチン中断を解除したとき、行動中なら再開
                }
            }
            else
            {
                if (lockAction != null)
                {
                    StopCoroutine(lockAction);// コルーチンを一時中断する 戦闘メニュー生成時に行動生成が中断することを防ぐ
                }
            }
        }
    }
    /// <summary> コマンド実行等の理由で思考行動を停止する場合はtrue </summary>
    bool IsStopped => brain == null || isFreezeDown != null;
    /// <summary>
    /// Three-valued freeze flag kept by UpdateFreezeStatus: null means no freeze effect, false
    /// means frozen but not counted as down, and true means frozen and counted as down.
    /// </summary>
    bool? isFreezeDown;
    public float SqrStealth { get; private set; } = 1;
    public bool IsEffectiveDown => !state.IsAlive() || isFreezeDown == true;

    /// <summary>
    /// OnHold and the tornado attack check this before capturing. Locked, down or frozen-down
    /// characters, fixed movers, heavyWeight holders and already captured characters cannot be
    /// grabbed.
    /// </summary>
    public bool IsCapturable
    {
        get
        {
            return state != BattleCharaState.Locked
                && !IsEffectiveDown
                && Physical.MoveType != MoveType.fix
                && !HasSkill(SkillID.heavyWeight)
                && !HasStatusEffects(StatusEffects.captured);
        }
    }
    #region 初期化

    [SerializeField, Header("Component")]
    WeaponArea weaponArea;
    CollisionChara collision;
    ActionCircle rescueCircle;
    StatusEffectSprite effects;

    /// <summary>
    /// Order matters here: the collision component gets its damage receiver, the brain is created,
    /// and only then does SetData run, because SetData adds special brains to a MultiBrain.
    /// RefreshShape comes last, once race is known.
    /// </summary>
    public void Initialize(in CharaData data)
    {
        weaponArea.Setup(this);
        collision = GetComponent<CollisionChara>();
        collision.damageReceiver = this;

        if (data.unique == UniqueID.fluffy)
        {
            // The fluffy unique character is player-driven through InputBrain and also gets an
            // ItemPicker child for picking up items.
            SetBrain<InputBrain>();

            // 拾う機能
            AddressablePrefabLoader.Load<ItemPicker>(null, transform).Setup(this);
        }
        else
        {
            SetBrain<AutoBrain>();
        }
        SetData(data);
        RefreshShape();
    }

    /// <summary>
    /// Builds everything derived from the data. EquipItem and Burst call this again at runtime, so
    /// each step must tolerate a second run on the same object.
    /// </summary>
    void SetData(in CharaData data)
    {
        org = data;
        race = data.Race;
        p = new ComputedCharaData(data);
        // The computed data reports weight and status changes back to this object through the
        // ComputedCharaData.IListener methods PhycalWeightChanged and StatusChanged.
        p.SetListener(this);
        p.InsertRealtimeNode(this);

        collision = GetComponent<CollisionChara>();
        // Collision gets the race, the weight, and whether the character is fixed in place
        // (MoveType.fix).
        collision.Setup(race, p.Physical.Weight, p.Physical.MoveType == MoveType.fix);

        Eye.SetRadius(this, p.Physical.EyeRange, eyeRange);
        rester = GetComponent<EscapeRester>();

        // Only MultiBrain brains get a special brain. HasSkill compares one active skill, so apart
        // from the sword3 shortcuts at most one branch can match; summon and breath data come from
        // the same active skill and are tried last.
        if (brain is MultiBrain multi)
        {
            if (HasSkill(SkillID.cureMagic))
            {
                multi.AddSpecialBrain<CureBrain>();
            }
            else if (HasSkill(SkillID.thunderMagic))
            {
                multi.AddSpecialBrain<ThunderBrain>();
            }
            else if (HasSkill(SkillID.throwChara))
            {
                multi.AddSpecialBrain<ThrowingBrain>().Setup(this, enemyTarget: true);
            }
            else if (HasSkill(SkillID.throwFriend))
            {
                multi.AddSpecialBrain<ThrowingBrain>().Setup(this, enemyTarget: false);
            }
            else if (HasSkill(SkillID.eater))
            {
                multi.AddSpecialBrain<EaterBrain>().Setup(this);
            }
            else if (HasSkill(SkillID.rescue))
            {
                multi.AddSpecialBrain<RescueBrain>();
            }
            else if (HasSkill(SkillID.scout))
            {
                multi.AddSpecialBrain<ScoutBrain>();
            }
            else if (HasSkill(SkillID.souling))
            {
                multi.AddSpecialBrain<SoulingBrain>();
            }
            else if (HasSkill(SkillID.totemBuilder))
            {
                multi.AddSpecialBrain<TotemBrain>();
            }
            else if (HasSkill(SkillID.virusBreath))
            {
                multi.AddSpecialBrain<VirusBrain>();
            }
            else if (HasSkill(SkillID.overheat))
            {
                multi.AddSpecialBrain<OverheatBrain>();
            }
            else if (p.ActiveSkill?.SummonData() is var (summonRace, rank))
            {
                multi.AddSpecialBrain<SummonBrain>().Setup(summonRace, rank);
            }
            else if (p.ActiveSkill?.BreathEffect() is StatusEffects effect)
            {
                multi.AddSpecialBrain<BreathBrain>().Effect = effect;
            }
        }

        // Components added here are not removed again, so when SetData runs a second time, as
        // EquipItem and Burst do, one that is already present is not added again.
        if (race == CharaRace.totem && !TryGetComponent<TotemHolder>(out _))
        {
            gameObject.AddComponent<TotemHolder>();
        }
        if (HasSkill(SkillID.popClone) && !TryGetComponent<ClonePopper>(out _))
        {
            // ゴーレムはクローンの原料になる
            gameObject.AddComponent<ClonePopper>().Setup(this);
        }
        if (HasSkill(SkillID.healZone) && !TryGetComponent<AutoHealZone>(out _))
        {
            gameObject.AddComponent<AutoHealZone>().Setup(this);
        }
        if (data.item == ItemID.golemArmor)
        {
            // 以下条件を満たしていないとアイテムが入らない
            // ・ゴーレム
            gameObject.AddComponent<ArmorBody>().Setup(this);
        }
    }
    /// <summary>
    /// Registers an HP threshold command, for example rate 0.5 with MaxHP 75 gives CeilToInt(37.5)
    /// = 38. The first call creates the trigger list and adds one HealthBrain; brains that are not
    /// MultiBrain ignore the request.
    /// </summary>
    public void AddHealthTrigger(float rate, BattleCommand cmd)
    {
        if (brain is MultiBrain multi)
        {
            if (HealthTrigger == null)
            {
                // リストの作成と監視キャラの登録
                HealthTrigger = new HealthBrain.Trigger();
                multi.AddSpecialBrain<HealthBrain>();
            }
            // HPの減算が一回でも満たせるかは最大HPしかわからないので、とりあえずこのタイミングで登録しておく
            HealthTrigger.AddTrigger(Mathf.CeilToInt(rate * p.Health.MaxHP), cmd);
        }
    }
    /// <summary>
    /// Rebuilds the sprites for the race and re-applies the current scale to every scale responder.
    /// Burst and Initialize call it after SetData changes the data.
    /// </summary>
    public void RefreshShape()
    {
        SetupSprites(race);
        UpdateScale(Scale);
    }
    /// <summary> 地形効果の付与 </summary>
    public void ApplyPlaceEffect(PlaceType placeType)
    {
        if (placeType == PlaceType.water || placeType == PlaceType.library)
        {
            SetMirror();
        }

        if (placeType == PlaceType.water)
        {
            footprintSpan = Util.Rand(15, 20);
            Receive(new Damage(this, AttackAttribute.phycis, false, status: StatusEffects.water), null);
        }
    }
    /// <summary> 環境効果の付与 </summary>
    public void ApplyEnvEffect(BattleEnv env, bool isOn)
    {
        // Environments whose StatusEffect() returns nothing have no effect on characters.
        if (env.StatusEffect() is not StatusEffects effect) { return; }
        // The gas environment affects only the player's characters.
        if (Team.PartyColor != PartyColor.player && env == BattleEnv.gas) { return; }
        Receive(new Damage(this, AttackAttribute.phycis, false, status: effect, clearStatus: !isOn), null);
    }
    #endregion
    #region 更新
    /// <summary>
    /// Creates the brain on a new child GameObject named "brain". A previous brain is only
    /// deactivated, not destroyed.
    /// </summary>
    void SetBrain<T>() where T : Brain
    {
        if (brain != null)
        {
            brain.gameObject.SetActive(false);
        }
        var obj = new GameObject("brain");
        obj.transform.SetParent(transform, false);
        brain = obj.AddComponent<T>();
    }

    /// <summary>
    /// Per-frame start: cool-downs tick on both this object and the computed data. The rescue
    /// circle is hidden here, and UpdateEnd shows it again only while rescue progress is above
    /// zero.
    /// </summary>
    public void UpdateBegin()
    {
        CoolDown();
        p.CoolDown();
        if (rescueCircle != null)
        {
            rescueCircle.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Lets the brain fill judge, then applies confusion by reversing each chosen direction and
    /// turning it by Util.RandRotate(-30, 30). A move to the right therefore becomes roughly a move
    /// to the left.
    /// </summary>
    public void Think()
    {
        if (IsStopped) { return; }
        brain.Think(this, judge);
        if (HasStatusEffects(StatusEffects.confuse))
        {
            // 混乱中は移動と攻撃の方向がランダムにブレる
            if (judge.moveDir != null) { judge.moveDir = Util.RandRotate(-judge.moveDir.Value, -30, 30); }
            if (judge.actionDir != null) { judge.actionDir = Util.RandRotate(-judge.actionDir.Value, -30, 30); }
        }
    }
    /// <summary>
    /// Applies the brain's decision. It walks or rests, counts footprints, turns to face, resolves
    /// a finished rescue, or otherwise switches to judge.next. After the switch, a Trigger state
    /// with rescue-type data registers this character as the target's rescuer.
    /// </summary>
    public void Action()
    {
        // A running lock action blocks everything here unless the current state still allows
        // movement.
        if (lockAction != null && !state.IsMovable()) { return; }
        if (IsStopped) { return; }

        if (judge.moveDir != null)
        {
            Walk(judge.moveDir.Value * p.Physical.WalkSpeed);
        }
        else if (rester.Rest(p) is int damage)
        {
            Receive(new Damage(this, AttackAttribute.phycis, false, hp: -damage), null);
        }
        // Footprint countdown for walkers and swimmers. Example: at 1 it drops to 0, a footprint
        // is made, and it restarts at Util.Rand(15, 20); if the character stood still this frame
        // it is multiplied by 4, giving 60 to 80.
        if (p.Physical.MoveType == MoveType.walk || p.Physical.MoveType == MoveType.swim)
        {
            if (footprintSpan > 0)
            {
                footprintSpan--;
                if (footprintSpan == 0)
                {
                    BattleEngine.env.Footprint(this);
                    footprintSpan = Util.Rand(15, 20);
                    if (judge.moveDir == null)
                    {
                        footprintSpan *= 4;
                    }
                }
            }
        }
        // Only chara races turn. The action direction takes priority over the move direction.
        if (race.IsChara())
        {
            if ((judge.actionDir ?? judge.moveDir) is Vector2 dir)
            {
                Dir2 = dir;
            }
        }

        // A rescue in progress is resolved once its progress reaches 1. The rescue type, set by
        // AddRescue, decides between standing up, a scout attempt and souling.
        if ((!State.IsAlive()) && p.RescuePercent >= 1)
        {
            switch (p.Health.RescueType)
            {
                case RescueType.rescue:
                    flipState = null;
                    SetState(BattleCharaState.Comeback);
                    break;
                case RescueType.scout:
                    // A successful scout marks the flip as done. A failure marks it as failed,
                    // makes the rescuer speak, and sends it a BackReaction status that
                    // ReceiveStatusDamage turns into a short knock-back away from this character.
                    // Both cases then play Comeback.
                    if (BattleMath.TryScout(this, p.Rescuer))
                    {
                        flipState = FlipState.done;
                        // 起き上がったらその場待機
                    }
                    else
                    {
                        // 失敗時便乗タゲ＆フィードバックダメージ
                        flipState = FlipState.fail;
                        BattleEngine.ctrl.Say(p.Rescuer, TalkType.scoutFailed);
                        p.Rescuer.Receive(new Damage(p.Rescuer, AttackAttribute.phycis, false, status: StatusEffects.BackReaction), p.Rescuer.Position - Position);
                    }
                    SetState(BattleCharaState.Comeback);
                    break;
                case RescueType.souling:
                    // Souling ends with SetDown(1) and no Comeback.
                    p.SetDown(1);
                    // 死ぬので闇払い師は中断
                    break;
                default:
                    Debug.LogError($"unknown rescue type {p.Health.RescueType}");
                    break;
            }
        }
        else if (judge.next != null)
        {
            SetState(judge.next.Value, judge.actionDir);
        }

        // アクション後の通知系
        if (State == BattleCharaState.Trigger && judge.data != null)
        {
            if (judge.data is RescueBrain.Param rescue)
            {
                rescue.target.AddRescue(RescueType.rescue, this);
            }
            else if (judge.data is ScoutBrain.Param scout)
            {
                scout.target.AddRescue(RescueType.scout, this);
            }
            else if (judge.data is SoulingBrain.Param souling)
            {
                souling.target.AddRescue(RescueType.souling, this);
            }
        }
    }
    /// <summary>
    /// Picks the idle animation when nothing is locked and the character is alive: Walk or Totter
    /// if something moved it this frame, otherwise Stop or Pinch, depending on IsTired.
    /// </summary>
    public void UpdateEnd()
    {
        // ロックしていない場合、SP消費していれば攻撃態勢(移動行動中の場合は移動態勢)
        // HP基準の状態異常であれば窮地状態
        // それ以外の場合は準備状態に戻す
        if (!state.IsLockState() && lockAction == null && state.IsAlive())
        {// ロック中やコルーチン再生中は何もしない
            if (Move.sqrMagnitude > 0 && IsMoved)
            {
                // 外部で移動発生している場合は必ず動く
                SetAction(IsTired ? CharaAction.Totter : CharaAction.Walk, 0, false);
            }
            else
            {
                SetAction(IsTired ? CharaAction.Pinch : CharaAction.Stop, 0, false);
            }
        }
        // While not alive, the rescue progress is drawn and the near-dead glow is updated. This
        // runs after Action so the brain has already seen the rescue state.
        if (!state.IsAlive())
        {
            float percent = p.RescuePercent;
            if (percent > 0 && rescueCircle != null)
            {
                rescueCircle.gameObject.SetActive(true);
                rescueCircle.SetProgress(percent);
            }                  // 蘇生をAIに伝えるため、ゲージ描画はアクション見定め完了後に行う
            SetNearDead(BattleMath.NearDead(this));
        }
    }
    /// <summary>
    /// Outcome of a rescue or infection, handed out once through PopFlip. Possible values: done
    /// after a successful scout, fail after a failed scout or virus removal, back when virus is
    /// added.
    /// </summary>
    FlipState? flipState;
    bool isSkillPassived;
    /// <summary>
    /// 行動状態の変更 アニメーションの変更を担う関数
    /// </summary>
    void SetState(BattleCharaState newState, Vector3? actionDir = null, bool skipAction = false)
    {
        if (state == newState)
        {// 重複変更は無視
            return;
        }
        if (!state.CanTransition(newState))
        {// 遷移できない状態同士の変更は無効化
            return;
        }
        // 個別処理
        if (newState == BattleCharaState.Union)
        {// アーマーを砕いてキャラになる
            p.AddStatusEffects(StatusEffects.HyperArmor);
        }
        else if (state == BattleCharaState.Union)
        {// キャラからアーマーになる
            p.RemoveStatusEffects(StatusEffects.HyperArmor);
        }
        state = newState;
        collision.SetState(newState);
        if (skipAction == false)
        {
            if (newState == BattleCharaState.Attack)
            {
                StartLockAction(Attack());
            }
            else if (newState == BattleCharaState.Bound)
            {
                // Without an explicit direction, Bound and Down push the character backwards from
                // the way it faces.
                StartLockAction(KnockBack(actionDir ?? -Dir2));
            }
            else if (newState == BattleCharaState.Down)
            {
                StartLockAction(BounceDown(actionDir ?? -Dir2));
            }
            else if (newState == BattleCharaState.Comeback)
            {
                StartLockAction(Comeback());
            }
        }
        else
        {// 前提として既にロックしており、かつそれを維持したい場合に
            // With skipAction, Down plays its final pose and runs OnDown right away, because no
            // BounceDown coroutine will do it.
            if (newState == BattleCharaState.Down)
            {
                SetAction(CharaAction.Down, -1);
                OnDown(); // ダウン時にはアイテムドロップを起動
            }
        }

        if (newState == BattleCharaState.Down)
        {
            BattleEngine.ctrl.OnTeamCharaChanged(this, TeamStatusNotice.down);
        }
    }

    /// <summary>
    /// Replaces the running lock action. When a state is given, the judge is cleared and the state
    /// is set without its own action, so the passed coroutine is the one that runs. With a null
    /// action the wrapper runs to its end during StartCoroutine, so lockAction is null again when
    /// this returns.
    /// </summary>
    public void StartLockAction(IEnumerator action, BattleCharaState? state = null)
    {
        if (state != null)
        {
            judge.Clear();
            SetState(state.Value, null, true);
        }
        if (lockAction != null)
        {
            StopCoroutine(lockAction);
        }
        lockAction = _StartLockAction(action);
        if (lockAction != null)
        {
            StartCoroutine(lockAction);
        }
    }
    /// <summary>
    /// Wrapper that forwards every yield of the inner coroutine and then clears lockAction. A
    /// stopped wrapper never reaches that line; the replacement that stopped it takes over the
    /// field.
    /// </summary>
    public IEnumerator _StartLockAction(IEnumerator action)
    {
        if (action != null)
        {
            while (action.MoveNext())
            {
                yield return action.Current;
            }
        }
        lockAction = null; // 終了時は常に解除
    }
    #endregion
    #region 行動

    /// <summary>
    /// The step is scaled by the environment speed, stored as Move (which UpdateEnd reads to choose
    /// the walk animation), and any rest in progress is broken.
    /// </summary>
    void Walk(Vector2 move)
    {
        move *= BattleEngine.env.Speed;
        Position += move;
        Move = move;
        rester.BreakRest();
    }

    /// <summary>
    /// Runs one attack chosen by judge.data. A special attack parameter goes through AttackSpecial.
    /// Flash, commander and health data fire commands. Anything else plays the attack animation and
    /// fires the weapon from a pose callback. Every path ends back in Ready.
    /// </summary>
    IEnumerator Attack(bool heat = true)
    {
        if (judge.data is SpecialAttackParam param)
        {// 特殊攻撃パラメータはスキルを超越
            // AttackSpecial returns null when the character is stopped. In that case nothing is
            // yielded and the attack ends at once.
            var spAction = AttackSpecial(param);
            if (spAction != null)
            {
                while (spAction.MoveNext())
                {
                    yield return spAction.Current;
                }
            }
        }
        else if (judge.data is FlashBrain.Data flash)
        {
            BattleEngine.ctrl.FlashCommand(this, flash.cmd);
        }
        else if (judge.data is CommanderBrain.Data cmdr)
        {
            Team.FireCommand(cmdr.cmd);
        }
        else if (judge.data is HealthBrain.Data health)
        {
            Team.FireCommand(health.cmd, this, true);
        }
        else
        {
            var isChara = race.IsChara();
            SetAction(CharaAction.Attack, 0, false, pose =>
            {// アクションポイント設定
                if (IsStopped)
                {
                    return;
                }
                // The shot goes off on the Attack3 pose for chara races and on the Damage pose for
                // others, and only once per animation.
                if (isChara && pose != Pose.Attack3)
                {
                    return;
                }
                if (!isChara && pose != Pose.Damage)
                {
                    return;
                }
                Fire(judge.actionDir ?? Dir2, heat);
                BattleEngine.env.Footprint(this);
                // Two extra shots rotated by plus and minus 30 degrees (PI / 6). Facing (1, 0)
                // gives (0.866, 0.5) and (0.866, -0.5). They pass heat false, so they skip the
                // IsAttackable check and do not count as an auto attack.
                if (HasSkill(SkillID.threeWay))
                {
                    // 三方向
                    var shift = Mathf.PI / 6;
                    var cos = Mathf.Cos(shift);
                    var sin = Mathf.Sin(shift);

                    var dir = judge.actionDir ?? Dir2;
                    Fire(new Vector2(dir.x * cos - dir.y * sin, dir.x * sin + dir.y * cos), false);
                    Fire(new Vector2(dir.x * cos + dir.y * sin, -dir.x * sin + dir.y * cos), false);
                }
            });
            while (IsActionEnded() == false)
            {
                yield return new WaitForFixedUpdate();
            }
        }
        SetState(BattleCharaState.Ready);
    }

    /// <summary>
    /// Looks up a public method named ActionName + "SpecialAttack", for example "Dive" finds
    /// DiveSpecialAttack, and invokes it with argv, which must match that method's parameters.
    /// Automatic uses are counted through FiredAutoAttack. The state is forced to Locked first, and
    /// an unknown name logs a warning and plays OrderedSpecialAttack instead.
    /// </summary>
    public IEnumerator AttackSpecial(SpecialAttackParam param)
    {
        if (IsStopped) { return null; }// フリーズアクションに中断されうる

        if (param.IsOrder == false)
        {
            p.FiredAutoAttack();
        }
        SetState(BattleCharaState.Locked, skipAction: true);
        var name = $"{param.ActionName}SpecialAttack";
        var funcInfo = GetType().GetMethod(name);
        if (funcInfo != null)
        {
            var args = param.argv;
            return (IEnumerator)funcInfo.Invoke(this, args);
        }
        Debug.LogWarning($"unknown SpecialAttack {name}");
        return OrderedSpecialAttack(false);
    }

    /// <summary>
    /// Chara races slide and halve the step every frame until its length drops below 2. A push of
    /// length 140 moves 140, 70, 35, 17.5, 8.75, 4.38 and 2.19, which is about 278 in total over 7
    /// frames. Other races nudge 2 units, squash and return to where they were.
    /// </summary>
    IEnumerator KnockBack(Vector2 direction)
    {
        if (race.IsChara() == false)
        {// キャラ以外はブルンって揺れるだけ
            var pos = Position;
            Position += direction.normalized * 2f;
            yield return ScaleShape(6, -.1f);
            Position = pos;
        }
        else
        {
            SetAction(CharaAction.Bound);
            while (direction.sqrMagnitude >= 4)
            {
                Position += direction;
                yield return null;
                direction /= 2;
            }
        }
        SetState(BattleCharaState.Ready);
    }
    /// <summary>
    /// Clears all status effects, then either squashes and drops items for non-chara races, or for
    /// chara races falls along the push with an upward speed of 400 unless fixed in place. Both
    /// paths end in OnDown.
    /// </summary>
    IEnumerator BounceDown(Vector2 direction)
    {
        p.ResetStatusEffects();
        if (race.IsChara() == false)
        {// キャラ以外はブルンって揺れて消えるだけ
            yield return ScaleShape(6, -.1f);
            DropItem(DropTrigger.down);
            SetAction(CharaAction.Down);
            OnDown();
            yield break;
        }
        SetAction(CharaAction.Down);
        BattleEngine.ctrl.Say(this, TalkType.down);
        if (direction.sqrMagnitude > 0 && p.Physical.MoveType != MoveType.fix)
        {
            var ie = Fall(direction, 400, true);
            while (ie.MoveNext())
            {
                yield return ie.Current;
            }
        }
        DropItem(DropTrigger.down);
        SetAction(CharaAction.Down, 1);
        OnDown();
    }
    /// <summary>
    /// Runs once the down animation is settled. deadHeal releases a heal zone worth a fifth of
    /// MaxHP, so MaxHP 100 gives 20. Non-chara races stop colliding, and the rescue state is set
    /// for body-less roles and necro family members. The final StartLockAction(null) ends any lock
    /// action, including the one that called this.
    /// </summary>
    void OnDown()
    {
        if (HasSkill(SkillID.deadHeal))
        {
            var dmg = new Damage(this, AttackAttribute.constant, false, hp: -p.Health.MaxHP / 5);
            EffectFactory.Instance.FirePrayZone(this, dmg, 500);
        }
        if (race.IsChara() == false)
        {
            collision.IsCollidable = false;
        }
        if (Role.HasBody() == false)
        {
            // 体を持たない客は復活状態をビン付け防止の状態変数としても利用
            p.SetDown(1);
        }
        else if (race.Family() == CharaFamily.necro)
        {// ネクロマンサーは一定確率で復活可能
            p.SetDown(0.66f);
        }
        p.DamageMotiv();
        StartLockAction(null);
    }
    /// <summary>
    /// Stand-up sequence. With HP at 0, HP is restored to the motivation rate clamped to 0.1 to 1,
    /// so motivation 0.05 gives 10 percent. A done flip survives until the animation ends so the
    /// brain can pop it; any other flip is cleared at once.
    /// </summary>
    IEnumerator Comeback()
    {
        if (Health.HP == 0)
        {// ノーガード中でもやられの間に回復すれば復活を取り消せる
            ResetHpRate(Mathf.Clamp(p.Health.Motiv, 0.1f, 1f));
        }
        BattleEngine.ctrl.OnTeamCharaChanged(this, TeamStatusNotice.comeback);
        BattleEngine.ctrl.Say(this, TalkType.comeback);
        SoundPlayer.Ring(flipState == FlipState.fail ? SE.fail : SE.comeback);
        if (flipState != FlipState.done)
        {// レスキューパラメータを除去せずにフリップ状態にしたものはスカウトが失敗した状態
            flipState = null;
        }
        SetRotateAndZ(0, 0);
        SetAction(CharaAction.Comeback);
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
        flipState = null;
        SetState(BattleCharaState.Search);
    }

    /// <summary>
    /// Simple ballistic fall at xyps per second with gravity -800. A start speed of 400 climbs for
    /// 0.5 seconds to a height of 100 and lands after about 1 second. Rotation spins four turns per
    /// second toward the facing side. Collision comes back once falling below twice the body size.
    /// </summary>
    public IEnumerator Fall(Vector2 xyps, float zps, bool rotate = true, BattleCharaState? endState = null, Action onFallen = null)
    {
        collision.IsCollidable = false;
        const float gravity = -800; // 重力は小人の物理量
        var dAng = rotate ? 360f * 4 / 180 * Mathf.PI * Mathf.Sign(Dir2.x) : 0f;
        // With zps 0 and Z already 0 the loop never runs and the character lands at once. With Z
        // raised beforehand, as in Tornades, it falls from that height.
        while (zps > 0 || Z > 0)
        {
            var delta = Time.fixedDeltaTime;
            Position += xyps * delta;
            SetRotateAndZ(RotateRad + dAng * delta, Mathf.Max(0, Z + zps * delta));
            zps += gravity * delta;
            if (zps < 0 && Z < BodySize * 2)
            {
                collision.IsCollidable = true;
            }
            yield return new WaitForFixedUpdate();
        }
        collision.IsCollidable = true;
        SetRotateAndZ(0, 0);
        BattleEngine.env.LandingEffect(this);
        if (endState != null)
        {
            SetState(endState.Value);
        }
        onFallen?.Invoke();
        yield return ScaleShape(6, 0.5f);
    }

    /// <summary>
    /// Returns true in every case. The HP part runs first, so if it takes the character out of an
    /// alive state, the status part of the same hit is skipped.
    /// </summary>
    public bool Receive(Damage damage, Vector2? direction = null)
    {
        if (damageDispatcher.DispatchFirst(r => r.Receive(damage, direction)))
        {
            return true;// 先にHPが減るので、楯持ちに流すタイミングは変えられない
        }
        if (damage.Hp != null)
        {
            ReceiveHpDamage(damage, direction);
        }
        if (damage.Status != null && state.IsAlive())
        {
            ReceiveStatusDamage(damage, direction);
        }

        return true;
    }
    /// <summary>
    /// Computes the damage through BattleMath.CalcDamage. Invincibility turns positive damage into
    /// 0. A pending health trigger stops the HP exactly at its limit on the hit that would cross
    /// it: limit 38, HP 50 and damage 20 give nextHp 38 instead of 30.
    /// </summary>
    void ReceiveHpDamage(Damage damage, Vector2? direction)
    {
        var value = BattleMath.CalcDamage(damage, this);
        if (value != 0)
        {
            if (value > 0 && p.HasStatusEffects(StatusEffects.Invincible))
            {// 無敵
                value = 0;
            }
            else
            {
                var nextHp = Health.HP - value;
                if (value > 0 && HealthTrigger != null && !IsStopped)
                {
                    // 発動条件を走査して、ちょうど体力がその値だったら発動する
                    // 単純に体力減算時に発動条件を消費しつつ発動させようとすると、初期値で体力を更新するパターンだと発動しきれない
                    // 超過分が常にpopされる手法は一瞬ダメージを確認して戻すことができない
                    if (HealthTrigger.NextLimit is int limit && nextHp < limit && p.Health.HP >= limit)
                    {// 体力が発動条件を下回った直後に体力確定させるような処理の直前の体力確認段階で、計算後の体力が発動条件を下回っているなら
                        nextHp = limit;
                    }
                }
                p.SetHp(nextHp);
            }
        }

        // Positive damage records the attacker's best hit, shows the reaction and may start a
        // counter. It then either downs the character, or adds gauges and knocks it back.
        if (value > 0)
        {
            Vector2 pow = direction ?? Vector2.zero;
            damage.Owner?.RecordHistory(HistoryKey.damage, value);
            // Fine or pinch count as alive; down and dead do not.
            var isAlive = p.Health.Level == HealthLevel.fine || p.Health.Level == HealthLevel.pinch;
            ReactOnDamage(value, isAlive, damage.IsCritical);
            TryCounter(damage, value, pow);

            // The tentacle item cancels one defeat: HP goes back to MaxHP, rounded up, and the
            // item is used up.
            if (!isAlive && OrgData.item == ItemID.tentacle)
            {
                // 触手の呪い
                SoundPlayerExt.Ring(SE.cure);
                p.SetHp(Mathf.CeilToInt(p.Health.MaxHP));
                org.item = ItemID.none;
                isAlive = true;
            }
            if (!isAlive)
            {
                // ダメージを与える側は気絶の観測に用いる
                RecordHistory(HistoryKey.downs, 1);
                // ゲージような加算処理は手間が増えるだけなのでc#でやる
                damage.Owner?.RecordHistory(HistoryKey.defeats, 1);

                Team.AddDefeatGauge();
                damage.Owner?.Team.AddDefeatGauge();
                // Down push length is 140, doubled to 280 if the attacker has hardback. It is
                // applied along the hit direction, and a missing direction gives a zero push.
                var range = 140f;
                if (damage.Owner?.HasSkill(SkillID.hardback) == true)
                {// みねうち
                    range *= 2;
                }
                SetState(BattleCharaState.Down, pow.normalized * range);
                DropItem(DropTrigger.impact, pow);
            }
            else
            {
                Team.AddAttackGauge();
                damage.Owner?.Team.AddAttackGauge();
                // Locked states and non-chara races take no knock-back. EvalKnockBack returning
                // null also cancels it.
                if (state.IsLockState() || !race.IsChara())
                {
                    return;// ノックバック無し
                }
                var pow2 = BattleMath.EvalKnockBack(value, damage, this); // ノックバック無効等
                if (pow2 == null)
                {
                    return;
                }
                SetState(BattleCharaState.Bound, pow.normalized * pow2.Value);
                if (damage.IsCritical)
                {
                    DropItem(DropTrigger.impact, pow);
                }
            }
        }
        else if (damage.Hp.Value > 0 || value < 0)
        {
            ReactOnDamage(value, true, damage.IsCritical);
        }
    }
    /// <summary>
    /// Popup size: critical 4, magnitude 100 or more 3, magnitude 10 or more 2, otherwise 1. Cures
    /// are capped at 2, so a 150 point cure shows at size 2.
    /// </summary>
    public void ReactOnDamage(int value, bool isAlive, bool isCritical)
    {
        var scale = 1;
        if (isCritical)
        {
            scale = 4;
        }
        else if (Mathf.Abs(value) >= 100)
        {
            scale = 3;
        }
        else if (Mathf.Abs(value) >= 10)
        {
            scale = 2;
        }
        if (value > 0)
        {
            BattleEngine.env.FireHitEffect(isAlive, isCritical);
            DamageTextFactory.Instance.Pop(value.ToString(), this.CenterPos(), DamageText.Type.damage, team.PartyColor, scale);
            Highlight(8);
        }
        else if (value < 0)
        {
            SoundPlayer.Ring(SE.cure);
            DamageTextFactory.Instance.Pop((-value).ToString(), this.CenterPos(), DamageText.Type.cure, team.PartyColor, Mathf.Min(2, scale));
        }
        else
        {
            SoundPlayer.Ring(SE.kass);
            DamageTextFactory.Instance.Pop("0", this.CenterPos(), DamageText.Type.damage, team.PartyColor, 1);
        }
    }
    /// <summary>
    /// Adds or removes a status. Clearing removes the single status, or every non-buff effect for a
    /// critical virus. Otherwise races and movers that are immune are filtered out, BackReaction
    /// becomes a knock-back of 16, harmful effects from the other side or IsBoth damage must pass
    /// JudgeBadStatusEffect, and death downs the character at once.
    /// </summary>
    void ReceiveStatusDamage(Damage damage, Vector2? direction)
    {
        var status = damage.Status.Value;
        if (damage.ClearStatus == true)
        {
            if (damage.IsCritical && status == StatusEffects.virus)
            {// クリティカルウィルス感染で全般悪化
                var badStatus = p.FindStatusEffects(e => !e.IsBuff());
                foreach (var e in badStatus)
                {
                    p.RemoveStatusEffects(e);
                }
            }
            else
            {
                p.RemoveStatusEffects(status);
            }
            return;// 処理せず完了する
        }
        switch (status)
        {
            case StatusEffects.water:
                if (p.Physical.MoveType == MoveType.floating)
                {
                    return; // 飛行キャラには水濡れしない
                }
                break;
            case StatusEffects.snow:
                if (race.Family() != CharaFamily.beast)
                {
                    return;// サイボーグマンには凍結無効
                }
                break;
            case StatusEffects.bigger:
                if (Scale >= 3)
                {
                    return; // 巨大化状態のビッグスライムには無効にする
                }
                break;
            case StatusEffects.virus:
                if (this.IsScoutable() == false)
                {
                    return; // テストプレイで便乗状態異常すると二回攻撃に見えるので無効にする
                }
                break;
        }
        if (status == StatusEffects.BackReaction)
        {// 便乗状態異常は状態異常を受けたように見えないので個別で発動処理をする
            Vector2 pow = direction ?? Vector2.zero;
            SetState(BattleCharaState.Bound, pow.normalized * 16);
            return;
        }
        // Harmful effects whose PartyColor matches this team and that are not IsBoth skip the
        // resistance check.
        if (status.IsBuff() == false)
        {
            if (damage.IsBoth || damage.PartyColor != Team.PartyColor)
            {
                // 味方への負の状態異常はパーティ未指定(ペット召喚用、味方撃ちなし)
                if (BattleMath.JudgeBadStatusEffect(damage, this) == false)
                {
                    return;
                }
            }
        }
        if (status == StatusEffects.death)
        {// 死神は通知状態系のコード系列が入らないので特例入力
            SetState(BattleCharaState.Down, null, skipAction: true);
            p.SetDown(1);
        }
        else
        {
            p.AddStatusEffects(status);
        }
    }

    /// <summary> 反撃スキルの実行 </summary>
    void TryCounter(Damage damage, int value, Vector2 direction)
    {
        var attacker = damage.Owner;
        if (attacker == null || value <= 0)
        {
            return;
        }

        var isAlive = p.Health.Level == HealthLevel.fine || p.Health.Level == HealthLevel.pinch;
        if (HasSkill(SkillID.counter))
        {
            if (isAlive == false)
            {
                return;
            }
            if (damage.Attr != AttackAttribute.phycis)
            {
                return;
            }
            var vec = attacker.Position - Position;
            if (vec.sqrMagnitude > BodySize * BodySize)
            {
                return;
            }
            var counter = new Damage(this, AttackAttribute.magic, false, hp: value / 2);
            attacker?.Receive(counter, -direction);
        }
        else if (HasSkill(SkillID.downCurse))
        {
            if (isAlive)
            {
                return;
            }
            attacker?.Receive(new Damage(this, AttackAttribute.phycis, false, status: StatusEffects.curse), -direction);
        }
    }

    /// <summary>
    /// Maps animation sound cues to sound effects. Cues without a mapping play nothing.
    /// </summary>
    protected override void OnPlaySound(ActionSe se)
    {
        SE? name = se switch
        {
            ActionSe.broken => race.Sound(se),
            ActionSe.attack => p.Weapon.Type.AttackSound(),
            ActionSe.magic => SE.magic,
            ActionSe.thunder => SE.thunder,
            _ => null,
        };
        if (name != null)
        {
            SoundPlayer.Ring(name.Value);
        }
    }

    #endregion
    #region アニメーション

    /// <summary>
    /// Dropping the brain makes IsStopped true for good, so Think, Action and the pose callbacks
    /// that check the brain stop. Anything held by an ObjectHolder is cleaned up.
    /// </summary>
    public void StopThink()
    {
        brain = null;
        if (TryGetComponent<ObjectHolder>(out var holder))
        {
            holder.OnClean();
        }
        ResetAction();
    }

    /// <summary>
    /// Non-chara races only lose their highlight. Chara races also lose all status effects and play
    /// Happy with a random step.
    /// </summary>
    public void PoseWin()
    {
        ResetHighlight();
        if (race.IsChara() == false)
        {
            return;
        }
        p.ResetStatusEffects();
        SetAction(CharaAction.Happy, Util.Rand(0, 10));
    }

    /// <summary>
    /// Sets HP to MaxHP times rate, rounded up, so MaxHP 75 and rate 0.1 give 8. The standing
    /// animation is re-chosen only if the health level changed.
    /// </summary>
    public void ResetHpRate(float rate)
    {
        HealthLevel beforeLevel = p.Health.Level;
        p.SetHp(Mathf.CeilToInt(p.Health.MaxHP * rate));

        if (p.Health.Level != beforeLevel)
        {// 状態に応じて立ち絵の向きを変更
            ResetAction();
        }
    }

    /// <summary>
    /// Re-aligns the animation with the health level while not locked. Fine and pinch pick Pinch or
    /// Stop. Down or dead HP while the state is not Down forces the Down state without an
    /// animation.
    /// </summary>
    void ResetAction()
    {
        if (state.IsLockState())
        {
            return;
        }
        switch (p.Health.Level)
        {
            case HealthLevel.fine:
            case HealthLevel.pinch:
                {
                    if (IsTired)
                    {
                        SetAction(CharaAction.Pinch, -1);
                    }
                    else
                    {
                        SetAction(CharaAction.Stop, -1);
                    }
                }
                break;
            case HealthLevel.dead:
            case HealthLevel.down:
                {
                    // Down or dead HP while the state is not Down forces the Down state without
                    // an animation.
                    if (state != BattleCharaState.Down)
                    {// 汎用的な不審状態が発生した時用の対策掲示 本来あってはならない
                        SetState(BattleCharaState.Down, skipAction: true);
                    }
                }
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// The rescue circle is created on the first rescue and reused afterwards. UpdateBegin and
    /// UpdateEnd hide and show it.
    /// </summary>
    public void AddRescue(RescueType type, IMember rescuer)
    {
        if (rescueCircle == null)
        {
            rescueCircle = EffectFactory.Instance.MakeCircle(this);
        }
        p.AddRescue(type, rescuer);
    }
    #endregion
    #region シーン固有

    /// <summary>
    /// The player's master gets a collision scale of 2. The enemy master grows by one scale step
    /// and is fixed in place.
    /// </summary>
    public void AddMasterRole()
    {
        if (Team == null) { return; }
        // The player's master gets a collision scale of 2; the enemy master grows by one scale step
        // and is fixed in place.
        if (Team.PartyColor == PartyColor.player)
        {
            collision.Scale = 2;// 客のボームはリズムの魔王のサイズに合わせる
        }
        else
        {
            UpdateScale(Scale + 1);
            AddFix();// コマンドが置けない場所でも立つので固定
        }
        Role = MemberRole.master;
    }

    /// <summary>
    /// Needs a team whose command deck has commands, and a brain that is an AutoBrain.
    /// </summary>
    public void AddCommanderRole()
    {
        if (Team == null || team.CmdDeck.HasCommand == false) { return; }
        if (brain is AutoBrain auto)
        {
            auto.AddSpecialBrain<CommanderBrain>();
        }
    }
    #endregion
    #region 汎用

    /// <summary>
    /// 全身スケール変更
    /// </summary>
    void UpdateScale(int scale)
    {
        foreach (var r in new IScaleResponder[] { this, p, collision })
        {
            if (r != null)
            {
                r.Scale = scale;
            }
        }
        // ロックつけ忘れ防止目的で、スケールすべき機能にスケールも拡張させていく
        foreach (var type in new Type[] { typeof(ItemPicker) })
        {
            if (TryGetComponent(type, out var comp))
            {
                if (comp is IScaleResponder res)
                {
                    res.Scale = scale;
                }
            }
        }
    }
    /// <param name="target">着弾点</param>
    void Fire(Vector2 target, bool heat = true)
    {
        if (heat && !p.Weapon.IsAttackable) { return; }
        switch (p.Weapon.Type)
        {
            case WeaponType.spear:
            case WeaponType.rod:
            case WeaponType.punch:
            case WeaponType.rodC:
            case WeaponType.spearL:
                EffectFactory.Instance.FireSpear(this, target, p.Weapon.Range);
                break;
            case WeaponType.stone:
                EffectFactory.Instance.FireStone(this, target, p.Weapon.Range);
                break;
            case WeaponType.bow:
                EffectFactory.Instance.FireArrow(this, target, p.Weapon.Range);
                break;
            case WeaponType.sword:
            case WeaponType.axe:
            case WeaponType.katana:
            case WeaponType.sword3:
                EffectFactory.Instance.FireSword(this, target, p.Weapon.Range);
                break;
            case WeaponType.gas:
                EffectFactory.Instance.FireGas(this, target, p.Weapon.Range, 8);
                break;
            case WeaponType.bubble:
                EffectFactory.Instance.FireBubble(this, target, p.Weapon.Range);
                break;
            case WeaponType.fire:
                EffectFactory.Instance.FireFire(this, target, p.Weapon.Range);
                break;
            case WeaponType.meteo:
                EffectFactory.Instance.FireMeteo(this, target, p.Weapon.Range);
                break;
            case WeaponType.wind:
                EffectFactory.Instance.FireWind(this, target, p.Weapon.Range);
                break;
            case WeaponType.bomb:
                EffectFactory.Instance.FireBomb(this, target, p.Weapon.Range);
                break;
            case WeaponType.explode:
                EffectFactory.Instance.FireExplode(this, Vector2.zero);
                SetState(BattleCharaState.Down, skipAction: true);
                break;
            case WeaponType.seed:
                EffectFactory.Instance.FireSeed(this, target, p.Weapon.Range);
                break;
            case WeaponType.none:
                break;
            default:
                break;
        }
        if (heat)
        {
            p.FiredAutoAttack();
        }
    }

    /// <summary>
    /// Applies or removes the active skill's team-wide passive effect when the alive state changes.
    /// isSkillPassived keeps the last applied value, so repeated calls never add the same buff
    /// twice. Stackable buffs go to the target team's Passive; other effects go to every character
    /// of that team.
    /// </summary>
    public void UpdatePassiveSkill()
    {
        if (p.ActiveSkill?.GetPassiveTeamEffect() is not var (effect, myTeam))
        {
            return;
        }
        bool allowed = state.IsAlive();
        if (isSkillPassived == allowed)
        {
            return;// 変更なければ処理しない
        }
        isSkillPassived = allowed;
        var target = myTeam ? Team : BattleEngine.ctrl.OtherTeam(Team.PartyColor);
        if (effect.StackableBuff() is var (keys, amount))
        {// スキルに起因する状態異常
            foreach (var key in keys)
            {
                if (isSkillPassived)
                {
                    target.Passive.AddBuff(key, amount);
                }
                else
                {
                    target.Passive.RemoveBuff(key, amount);
                }
            }
            return;
        }
        // その他一般状態異常
        foreach (var chara in target.AllCharas)
        {
            if (isSkillPassived)
            {
                ((BattleChara)chara).p.AddStatusEffects(effect);
            }
            else
            {
                ((BattleChara)chara).p.RemoveStatusEffects(effect);
            }
        }
    }

    /// <summary>
    /// Battles, defeats and downs accumulate. Damage keeps only the largest single value seen.
    /// </summary>
    public void RecordHistory(HistoryKey key, int value = 1)
    {
        switch (key)
        {
            case HistoryKey.battles:
                org.history.battles += value;
                break;
            case HistoryKey.defeats:
                org.history.defeats += value;
                break;
            case HistoryKey.downs:
                org.history.downs += value;
                break;
            case HistoryKey.damage:
                if (value > org.history.maxDamage)
                {
                    org.history.maxDamage = value;
                }
                break;
        }
    }

    public void TryUnlockSkill()
    {
        org._skill.TryUnlockSkill(org);
    }

    /// <summary>
    /// A sword3 weapon counts as having threeWay and penetrate. Otherwise only the one active skill
    /// matches.
    /// </summary>
    public bool HasSkill(SkillID skillId)
    {
        if (skillId == SkillID.threeWay && p.Weapon.Type == WeaponType.sword3)
        {// 巨剣は常に三方向
            return true;
        }
        if (skillId == SkillID.penetrate && p.Weapon.Type == WeaponType.sword3)
        {// 巨剣は常に貫通
            return true;
        }
        return p.ActiveSkill == skillId;
    }

    public bool HasStatusEffects(StatusEffects effect)
    {
        return p.HasStatusEffects(effect);
    }

    public void UpdateBattleScale(float scale)
    {
        p.UpdateBattleScale(scale);
    }

    /// <summary>
    /// Uses the numeric order of DropTrigger. Impact-level triggers shake loose held objects and,
    /// for the enemy master, award its item to FluffySession and clear it. Down-level triggers
    /// spawn an item pickup for enemies and untamed roles.
    /// </summary>
    public void DropItem(DropTrigger trigger, Vector2? direction = null)
    {
        if (trigger >= DropTrigger.impact)
        {
            if (TryGetComponent<ObjectHolder>(out var holder))
            {
                holder.Drop(trigger, direction);
            }
            if (Team.PartyColor == PartyColor.enemy && Role == MemberRole.master)
            {
                if (ResolveMasterDrop() is ItemID item)
                {
                    FluffySession.BattlePickItem(item);
                }
                org.item = ItemID.none;
            }
        }
        if (trigger >= DropTrigger.down && org.item != ItemID.none)
        {
            if (Team.PartyColor == PartyColor.enemy || Role.IsTeamed() == false)
            {
                var item = ItemCharaFactory.Instance.Make(new EquipItemEffect(org.item), Position);
                item.MovePop(direction ?? Vector2.zero);
                org.item = ItemID.none;
            }
        }
    }

    public void RegisterDamagerReceiver(IDamageReceiver receiver)
    {
        damageDispatcher.RegisterListener(receiver);
    }

    public void UnregisterDamagerReceiver(IDamageReceiver receiver)
    {
        damageDispatcher.UnregisterListener(receiver);
    }
    #endregion

    /// <summary>
    /// Rate limiter for the floating soul effect in SetNearDead.
    /// </summary>
    RepeatGuard soulGuard = new();
    /// <summary>
    /// Turns a near-dead rate into a glow and soul effects. Souling lerps the rate toward 2 by
    /// rescue progress: rate 0.4 at progress 0.5 becomes 1.2, which glows at 0.2. undead comes back
    /// by itself at 2 and otherwise halves. downCurse never glows and shows a purple soul every 2
    /// heat.
    /// </summary>
    public void SetNearDead(float rate, bool deadOnly = false)
    {
        if (deadOnly == false)
        {
            if (race.IsChara() == false)
            {// ビンに入れて管理したいものは気絶しても復活不可能にする
                return;
            }
            // デバフで常時発光は鬱陶しいので、蘇生可能な場合のみ発光する
            if (p.Health.RescueType == RescueType.souling)
            {// ソウルレスキュー状態ではより眩しく点滅する
                rate = Mathf.Lerp(rate, 2, p.RescuePercent);
            }
            else if (HasSkill(SkillID.undead))
            {
                if (rate >= 2)
                {// 感染完了したゾンビは何かのきっかけで復活できる
                    p.ComebackSelf();
                }
                rate /= 2;
            }
            else if (HasSkill(SkillID.downCurse))
            {// ゾンビではない便乗ゾンビはダウン中起き上がれない & 遊離魂は出る
                rate = 0;
                if (soulGuard.IsHot == false)
                {
                    EffectFactory.Instance.MakeFluffSoul(this, 1, new Color(.75f, .2f, .5f));
                    soulGuard.Heat(2);
                }
            }
            // 遊離魂
            if (rate > 0 && soulGuard.IsHot == false)
            {
                EffectFactory.Instance.MakeFluffSoul(this);
                // The cool-down shrinks as the rate grows: rate 1 heats for 0.5, and rate 0.2
                // heats for 0.9.
                soulGuard.Heat(1 - rate / 2);
            }
        }
        if (rate > 1)
        {
            DeadHighlight(rate - 1);
        }
    }

    /// <summary>
    /// Ignored during a lock action or when already out of battle. Otherwise the controller is
    /// asked to check whether the battle is over.
    /// </summary>
    public void OutOfBattle()
    {
        if (lockAction != null || state == BattleCharaState.OutOfBattle) { return; }
        SetState(BattleCharaState.OutOfBattle);
        BattleEngine.ctrl.CheckEndBattle(this);
    }
    /// <summary>
    /// Returns the flip state and clears it, so each outcome is read only once.
    /// </summary>
    public FlipState? PopFlip()
    {
        var result = flipState;
        flipState = null;
        return result;
    }

    /// <summary>
    /// Pillars drop the item whose skill guards against exactly the one effect tied to their skill.
    /// Other races drop the item they carry. Returns null when nothing is found.
    /// </summary>
    ItemID? ResolveMasterDrop()
    {
        if (race == CharaRace.pillar || race == CharaRace.pillarmini)
        {// 目に見えている持ち物ではなく、効果に依存するアイテムを持つ
            foreach (var (skill, effect) in CharaSkillExt.EffectSkills)
            {
                if (HasSkill(skill))
                {
                    var item = Array.Find((ItemID[])Enum.GetValues(typeof(ItemID)), i =>
                    {
                        var args = i.Skill()?.GuardStatusList();
                        return args != null && args.Length == 1 && args[0] == effect;
                    });
                    if (item != ItemID.none)
                    {// パターンが足りず見つからない場合は釣れない
                        return item;
                    }
                }
            }
            Debug.LogError("unknown pillar");
        }
        else if (org.item != ItemID.none)
        {// 持ち物を釣る
            return org.item;
        }
        return null;
    }

    public void PhycalWeightChanged(float value)
    {
        collision.BaseMass = value;
    }

    /// <summary>
    /// One status sprite at a time: any non-silent change removes the current sprite, and adding
    /// creates one for the new effect. bigger changes scale by one step, virus sets the flip state,
    /// and captured turns collision off while held.
    /// </summary>
    public void StatusChanged(StatusEffects effect, bool isAdd)
    {
        if (effect.IsSilent() == false)
        {
            if (effects != null)
            {
                Destroy(effects.gameObject);
                effects = null;
            }
            if (isAdd)
            {
                effects = EffectFactory.Instance.MakeStatusEffect(this, effect);
            }
        }
        if (effect.IsFreeze())
        {
            UpdateFreezeStatus();
        }
        if (effect == StatusEffects.bigger)
        {
            UpdateScale(Scale + (isAdd ? 1 : -1));
        }
        if (effect == StatusEffects.virus)
        {
            flipState = isAdd ? FlipState.back : FlipState.fail;
        }
        if (effect == StatusEffects.captured)
        {
            collision.IsCollidable = !isAdd;
        }
    }

    /// <summary>
    /// Rebuilds isFreezeDown from the active freeze effects. Going from not down to down reports a
    /// down and checks for the battle's end; going from down to only frozen reports a comeback.
    /// </summary>
    void UpdateFreezeStatus()
    {
        var before = isFreezeDown;
        var freezes = p.FindStatusEffects(e => e.IsFreeze());
        if (freezes.Count == 0)
        {
            FixAction(null);
            isFreezeDown = null;
        }
        else
        {
            FixAction(CharaAction.Freeze);
            isFreezeDown = freezes.Exists(e => e.IsDown());
        }
        if (before != true && isFreezeDown == true)
        {// 行動不能になったらダウン扱い
            Team.UpdateMember(this, TeamStatusNotice.down);
            BattleEngine.ctrl.CheckEndBattle(this);
            return;
        }
        if (before == true && isFreezeDown == false)
        {
            Team.UpdateMember(this, TeamStatusNotice.comeback);
        }
    }

    /// <summary> マスターロール用に、自身の表情を作る見た目以外に依存するパラメータ </summary>
    public bool NameMasked { get; set; }
    /// <summary> イベント用名前解決 キャラが名前を持つことに疑問があるが、演出用に便宜上持っている 実名はパーティに依存しない </summary>
    public string Name { get => NameMasked ? "????" : gameObject.name; }

    /// <summary> イベント用吹き出し解決 ボームが表情を作りたいときに必要 </summary>
    Vector2? Balloon.IOwner.BalloonAnchor => this.CenterPos();

    /// <summary> 視線方向 INSPECT.Charaとの相性を合わせる </summary>
    public int LR => Dir2.x < 0 ? -1 : 1;
    /// <summary> イベント用アクション タイムラインからキャラクタを操作するために必要 </summary>
    public void SetEventAction(CharaAction action, int step = 0)
    {
        if (action == CharaAction.Down)
        {
            ResetHpRate(0);
        }
        SetAction(action, step, false);
    }

    public IEnumerator SetEventActionAsync(CharaAction action, int step = 0, Action<Pose> poseChangedAction = null)
    {
        SetAction(action, step, false, poseChangedAction);
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// A null layer name restores "Object" on every child SpriteRenderer.
    /// </summary>
    public void SetEventLayer(string layerName)
    {
        var list = gameObject.GetComponentsInChildren<SpriteRenderer>();
        foreach (var sr in list)
        {
            sr.sortingLayerName = layerName ?? "Object";
        }
    }

    /// <summary>
    /// Swaps the item in the source data and returns the previous one. SetData then rebuilds the
    /// computed parameters and components for the new item, and the item is marked as known.
    /// </summary>
    public ItemID EquipItem(ItemID item)
    {
        var charaData = OrgData;
        var result = charaData.item;
        charaData.item = item;
        SetData(charaData);
        SystemSaveData.SetItemKnown(item);
        return result;
    }

    public void SetDown(float rate)
    {
        p.SetDown(rate);
    }

    /// <summary>
    /// Aims the event attack. With skip, only the aim is stored and null is returned instead of the
    /// attack coroutine.
    /// </summary>
    public IEnumerator EventAttack(Vector2 target, bool skip)
    {
        judge.actionDir = target;
        Dir2 = target;
        if (skip) { return null; }
        return Attack();
    }
    /// <summary>
    /// Only the head shows the lights. After 0.2 seconds it revives the team members that are still
    /// in the Down state with down-level HP and an active object. Every participant then waits 0.5
    /// seconds and returns to Ready.
    /// </summary>
    public IEnumerator AllRaiseSpecialAttack(bool isHead)
    {// 画面内のキャラを回復
        SetAction(CharaAction.Happy);
        if (isHead)
        {// 演出担当だけ実行
            var time = 0.2f;
            var downs = Team.AllCharas.FindAll(c => c.State == BattleCharaState.Down);
            foreach (var c in downs)
            {// 天から光が降りてくる
                EffectFactory.Instance.MakeRaise(c.Position, Team.PartyColor, time);
            }
            yield return new WaitForSeconds(time);
            // 演出直後に蘇生
            foreach (var c in downs)
            {
                if (c.State == BattleCharaState.Down && c.Health.Level == HealthLevel.down && c.gameObject.activeSelf)
                {// 倒れたキャラを起こす
                    ((BattleChara)c).SetState(BattleCharaState.Comeback);
                }
            }
        }

        yield return new WaitForSeconds(0.5f);
        SetAction(CharaAction.Stop);
        SetState(BattleCharaState.Ready);
    }
    /// <summary>
    /// Plays the order pose, then applies bigger to itself, which raises the scale through
    /// StatusChanged, and plays the pose again at the new size.
    /// </summary>
    public IEnumerator BiggerSpecialAttack(bool isHead)
    {
        SetAction(CharaAction.Ordered);// オーダー指示
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
        Receive(new Damage(this, AttackAttribute.magic, false, status: StatusEffects.bigger), null);
        yield return new WaitForSeconds(0.5f);
        SetAction(CharaAction.Ordered);// オーダー指示(巨大化)
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
        SetState(BattleCharaState.Ready);
    }
    /// <summary>
    /// Fallback and shared special attack: an order pose with a random step from Util.Rand(0, 4),
    /// then Ready.
    /// </summary>
    public IEnumerator OrderedSpecialAttack(bool isHead)
    {
        SetAction(CharaAction.Ordered, Util.Rand(0, 4));// オーダー指示
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
        SetState(BattleCharaState.Ready);
    }
    /// <summary>
    /// Fires a large spear at Attack3 with the weapon's far range doubled.
    /// </summary>
    public IEnumerator FullChargeSpecialAttack(bool isHead)
    {
        SetAction(CharaAction.Attack, 0, true, pose =>
        {
            if (pose == Pose.Attack3 && brain != null)
            {
                EffectFactory.Instance.FireSuperSpear(this, judge.actionDir ?? Dir2, new TileRange(Weapon.Range.s, Weapon.Range.e * 2));
            }
        });
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
        SetState(BattleCharaState.Ready);
    }

    /// <summary>
    /// Throws three rocks. Throws after the first start the animation at step 21. Each throw aims
    /// at a random active enemy, picked when its pose comes, with reach up to 8 times the far
    /// range.
    /// </summary>
    public IEnumerator ThrowRockSpecialAttack(bool isHead)
    {
        var min = Weapon.Range.s;
        var max = Weapon.Range.e * 8f;
        var targetTeam = BattleEngine.ctrl.OtherTeam(Team.PartyColor);
        for (int fireCount = 0; fireCount < 3; fireCount++)
        {
            SetAction(CharaAction.Attack, fireCount == 0 ? 0 : 21, true, pose =>
            {
                if (pose == Pose.Attack3 && brain != null)
                {
                    var dir = Util.RandItem(targetTeam.ActiveCharas).Position - Position;// 狙う
                    EffectFactory.Instance.FireRock(this, dir, new TileRange(min, max));
                }
            });
            while (IsActionEnded() == false)
            {
                yield return new WaitForFixedUpdate();
            }
        }
        SetState(BattleCharaState.Ready);
    }
    public IEnumerator SleepPunchSpecialAttack(bool isHead)
    {
        _ = Weapon.Range;
        SetAction(CharaAction.Attack, 0, true, pose =>
        {
            if (pose == Pose.Attack3 && brain != null)
            {
                EffectFactory.Instance.FireSleepPunch(this, judge.actionDir ?? Dir2, new TileRange(Weapon.Range.s, Weapon.Range.e * 2));
            }
        });
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
        SetState(BattleCharaState.Ready);
    }

    /// <summary>
    /// The target is chosen before the animation. At the Attack3 pose it becomes an offset from the
    /// current position. Without enemies it shoots straight ahead with min equal to max.
    /// </summary>
    public IEnumerator MegahawkSpecialAttack(bool isHead)
    {
        Vector2? target = null;   // ターゲットの座標
        List<IMember> candidates = BattleEngine.ctrl.OtherTeam(Team.PartyColor).ActiveCharas;// 対角の座標をランダムに一つ選ぶ
        if (candidates.Count > 0)
        {
            IMember selected = candidates[Util.Rand(0, candidates.Count)];    // 最初のターゲット
            target = selected.Position;                               // 座標を記録する
        }
        SetAction(CharaAction.Attack, 0, true, pose =>
        {
            if (pose == Pose.Attack3 && brain != null)
            {
                float min = Weapon.Range.s;
                float max = Weapon.Range.e * 6f;
                if (target != null)
                {
                    target -= Position;
                }
                else
                {
                    min = max;
                    target = judge.actionDir ?? Dir2;   // ターゲットがいないとき前方を狙う
                }
                EffectFactory.Instance.FireMegahawk(this, target.Value, new TileRange(min, max));
            }
        });
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
        SetState(BattleCharaState.Ready);
    }
    /// <summary>
    /// Both participants play the animation, but only the head fires one anti-bubble at every
    /// active ally.
    /// </summary>
    public IEnumerator AntiBubbleSpecialAttack(bool isHead)
    {
        SetAction(CharaAction.Attack, 0, true, pose =>
        {
            if (isHead == false)
            {// タイミングを合わせる都合上エフェクト自体は二人とも起動しているが、攻撃は攻撃役が行うことにして発動ロジックを隠す
                return;
            }
            if (pose == Pose.Attack3 && brain != null)
            {
                foreach (var target in Team.ActiveCharas)
                {
                    EffectFactory.Instance.FireAntiBubble(this, target.Position);
                }
            }
        });
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
        SetState(BattleCharaState.Ready);
    }
    /// <summary>
    /// Aims at the nearest character within twice the weapon range, or else at a random active
    /// enemy. No target means no shot.
    /// </summary>
    public IEnumerator CrackShotSpecialAttack(bool isHead)
    {
        var range = new TileRange(Weapon.Range.s, Weapon.Range.e * 2);
        // 最も近い敵
        var target = Eye.NearestInRange(range).member;
        target ??= Util.RandItem(BattleEngine.ctrl.OtherTeam(Team.PartyColor).ActiveCharas);

        SetAction(CharaAction.Attack, 0, true, pose =>
        {
            if (pose == Pose.Attack3 && brain != null && target != null)
            {
                EffectFactory.Instance.FireCrackShot(this, target.Position);
            }
        });
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
        SetState(BattleCharaState.Ready);
    }
    public IEnumerator CallRainSpecialAttack(bool isHead)
    {
        if (isHead)
        {
            BattleEngine.env.SetEnvironment(BattleEnv.rain, 3); // 雨を降らせる
        }
        return OrderedSpecialAttack(isHead);
    }
    /// <summary>
    /// Dives toward a random active enemy. Travel runs at triple walk speed for a whole number of
    /// frames: a distance of 300 at speed 15 takes 20 frames, with a footprint every 16th frame.
    /// Collision is off underground, and the character stays fixed in place throughout.
    /// </summary>
    public IEnumerator DiveSpecialAttack(bool isHead)
    {
        var targetList = BattleEngine.ctrl.OtherTeam(Team.PartyColor).ActiveCharas;
        if (targetList.Count == 0)
        {// 対角がいない場合は何も起こらない
            yield break;
        }
        var target = targetList[Util.Rand(0, targetList.Count)].Position;

        AddFix();
        SetAction(CharaAction.DiveIn, 0, false, p =>
        {
            if (IsStopped)
            {
                return;
            }
            if (p == Pose.Special1)
            {// 潜るとき
                EffectFactory.Instance.FireDive(this);
            }
        });
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
        collision.IsCollidable = false;

        var walkSpeed = this.p.Physical.WalkSpeed * 3;
        var count = Mathf.FloorToInt(Vector2.Distance(Position, target) / walkSpeed);
        var wait = new WaitForFixedUpdate();
        int frame = 0;
        for (int i = 0; i < count; i++)
        {
            var pos = Vector2.MoveTowards(Position, target, walkSpeed);
            Walk(pos - Position);
            frame++;
            if ((frame & 0xF) == 0)
            {// 浮いているはずだけど周辺の地形効果を発動
                BattleEngine.env.Footprint(this);
            }
            yield return wait;
        }
        collision.IsCollidable = true;

        SetAction(CharaAction.DiveOut, 0, false, p =>
        {
            if (IsStopped)
            {// 行動阻害後は大雨が外部処理に任せる
                return;
            }
            if (p == Pose.Happy2)
            {// 飛び出すとき
                EffectFactory.Instance.FireDive(this);
            }
        });
        while (IsActionEnded() == false)
        {
            yield return wait;
        }
        ReleaseFix();
    }
    /// <summary>
    /// Hides and summons tentacles: 2 at half HP or more, 6 below. They rise evenly around the
    /// facing angle, 6 being 60 degrees apart, at a radius of count times body size, clamped 64
    /// inside the field. It resurfaces only after every tentacle is effectively down.
    /// </summary>
    public IEnumerator TentaclesSpecialAttack(bool isHead)
    {
        var speed = p.Health.HP >= p.Health.MaxHP / 2 ? 2 : 6; // 死にかけると速くなる必死性能
        AddFix();
        SetAction(CharaAction.DiveIn);
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
        collision.IsCollidable = false;
        Alpha = 0; // 見えなくする
        var list = new List<BattleChara>();

        var pos = Position; // 発生開始地点
        var dir = Dir2;
        var r = BodySize * speed;
        var level = Mathf.FloorToInt(OrgData.level - 1);// 触手が弱体化
        var walkSpeed = p.Physical.WalkSpeed * 2;

        var scale = Scale;

        var defLeft = Mathf.Atan2(dir.y, dir.x); // 左の基準となるラジアン
        var shiftRad = Mathf.PI * 2 / speed;
        var area = new RectOffset(64, 64, 64, 64).Remove(BattleEngine.ctrl.FieldInnerLimit);
        for (int i = 0; i < speed; i++)
        {
            var data = CharaLoader.D.MakeCharaData(CharaRace.tentacle, level, charaName: "しょくしゅ");

            var chara = CharaLoader.Instance.Create(data);
            chara.Position = pos;
            chara.Dir2 = dir;
            chara.SetAction(CharaAction.DiveIn, -1);
            chara.Scale = scale;

            var rad = defLeft + i * shiftRad; // 発生基準のラジアン
            var move = new Vector2(
                Mathf.Clamp(pos.x + r * Mathf.Cos(rad), area.xMin, area.xMax) - pos.x,
                Mathf.Clamp(pos.y + r * Mathf.Sin(rad), area.yMin, area.yMax) - pos.y);

            chara.StartLockAction(chara.DivePop(move, walkSpeed), BattleCharaState.Locked);

            list.Add(chara);
            BattleEngine.ctrl.OnTeamCharaChanged(chara, TeamStatusNotice.joinSummon, Team);
        }
        while (list.TrueForAll(t => t.IsEffectiveDown) == false)
        {
            yield return new WaitForFixedUpdate();
        }
        Alpha = 1;
        collision.IsCollidable = true;
        SetAction(CharaAction.DiveOut);
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
        ReleaseFix();
    }

    /// <summary>
    /// Tentacle's own lock action: it moves along the offset for a whole number of frames without
    /// colliding, then surfaces and starts searching.
    /// </summary>
    IEnumerator DivePop(Vector2 move, float walkSpeed)
    {
        collision.IsCollidable = false;

        var count = Mathf.FloorToInt(move.magnitude / walkSpeed);
        var target = Position + move;
        var wait = new WaitForFixedUpdate();
        for (int i = 0; i < count; i++)
        {
            var pos = Vector2.MoveTowards(Position, target, walkSpeed);
            Walk(pos - Position);
            yield return wait;
        }
        collision.IsCollidable = true;
        SetAction(CharaAction.DiveOut);
        while (IsActionEnded() == false)
        {
            yield return wait;
        }
        SetState(BattleCharaState.Search);
        SetAction(CharaAction.Idling);
    }

    /// <summary>
    /// Attaches a HeatNovaTank with 10, shows the pinch pose, and after 0.25 seconds stays Locked.
    /// </summary>
    public IEnumerator HeatNovaSpecialAttack(bool isHead)
    {
        SetAction(CharaAction.Pinch);
        gameObject.AddComponent<HeatNovaTank>().Setup(this, 10);
        yield return new WaitForSeconds(0.25f);
        SetState(BattleCharaState.Locked);
    }
    /// <summary>
    /// Holds position until the animation has ended and the laser spawned at Special3 is gone.
    /// </summary>
    public IEnumerator LazerLSpecialAttack(bool isHead)
    {
        AttackLazer lazer = null;
        AddFix();
        SetAction(CharaAction.Magic, 0, true, pose =>
        {
            if (pose == Pose.Special3 && brain != null)
            {
                lazer = EffectFactory.Instance.FireLazerL(this, judge.actionDir ?? Dir2);
            }
        });
        var wait = new WaitForFixedUpdate();
        while (IsActionEnded() == false || (lazer != null && lazer.IsAlive))
        {
            yield return wait;
        }
        ReleaseFix();
        SetState(BattleCharaState.Ready);
    }
    public IEnumerator MeteoLSpecialAttack(bool isHead)
    {
        if (isHead)
        {
            EffectFactory.Instance.FireMeteoL(this);
        }
        yield return new WaitForSeconds(0.5f);
        SetState(BattleCharaState.Ready);
    }
    /// <summary>
    /// Drains every downed character on both teams. Each one sends a soul that arcs upward and then
    /// homes on this character, and is set down with rate 1. After half a second this character
    /// gains atkUp once per drained target.
    /// </summary>
    public IEnumerator NecroDrainSpecialAttack(bool isHead)
    {
        SetAction(CharaAction.Happy);
        yield return new WaitForSeconds(0.5f);

        var targets = Team.AllCharas.FindAll(c => c.State == BattleCharaState.Down);
        targets.AddRange(BattleEngine.ctrl.OtherTeam(Team.PartyColor).AllCharas.FindAll(c => c.State == BattleCharaState.Down));
        if (targets.Count > 0)
        {
            var count = 0;
            var speed = new Vector2(0, 80);
            // Local copy used by the animation lambda. Once this object is destroyed, the null
            // check leaves goal at its last value.
            var receiver = this; // ラムダでthisを使わせない
            var goal = receiver.CenterPos(); // 確定値を追尾するためだけの値、すっ飛んだときにlerpの終点としてとぶ
            foreach (var item in targets)
            {
                if (item is IEventChara chara)
                {// ドレインのSE&魔法陣演出
                    var soul = EffectFactory.Instance.MakeFluffSoul((IMember)chara, 3);
                    var start = (Vector2)soul.transform.localPosition;
                    soul.SetCustomAnimation(5, (t) =>
                    {
                        if (receiver != null)
                        {
                            goal = receiver.CenterPos();
                        }
                        return Vector2.Lerp(start + speed * t, goal, t * t);
                    });
                    chara.SetDown(1); // 天罰的
                    count++;
                }
            }

            yield return new WaitForSeconds(0.5f);

            for (int i = 0; i < count; i++)
            {
                Receive(new Damage(this, AttackAttribute.phycis, false, status: StatusEffects.atkUp), null);
            }
        }
        SetAction(CharaAction.Stop);
        SetState(BattleCharaState.Ready);
    }
    /// <summary>
    /// Weighted pick with total weight 160: virus 50 percent, poison and confuse 18.75 percent
    /// each, stone 12.5 percent. After the fog, a shuffled random number of enemies from
    /// Util.Rand(n / 2, n) is hit, for example 2 to 5 out of 5.
    /// </summary>
    public IEnumerator PandemicSpecialAttack(bool isHead)
    {
        var effects = new RateTable<StatusEffects>();
        // 割合で付与
        effects.Add(30, StatusEffects.poison);
        effects.Add(30, StatusEffects.confuse);
        effects.Add(20, StatusEffects.stone);
        effects.Add(80, StatusEffects.virus);

        SetAction(CharaAction.Attack);
        var wait = new WaitForFixedUpdate();
        while (IsActionEnded() == false)
        {
            yield return wait;
        }
        EffectFactory.Instance.EnvFog.Burst(20);

        yield return new WaitForSeconds(0.5f);

        var targets = new List<IMember>(BattleEngine.ctrl.OtherTeam(Team.PartyColor).ActiveCharas);

        targets.Shuffle();
        var count = Util.Rand(targets.Count / 2, targets.Count);
        for (int i = 0; i < count; i++)
        {
            if (effects.Random() is StatusEffects effect)
            {
                targets[i].Receive(new Damage(this, AttackAttribute.magic, true, status: effect), null);
            }
        }

        yield return new WaitForSeconds(0.5f);

        SetState(BattleCharaState.Ready);
    }
    public IEnumerator ReinforceSpecialAttack(bool isHead)
    {// 加勢
        SoundPlayerExt.Ring(SE.alert);
        BattleEngine.env.GetMainCamera().Vibrate(2f, 2f);
        yield return SetEventActionAsync(CharaAction.Angry, 0, null);
        if (isHead)
        {
            var instruct = new ReinforceOperator();
            yield return instruct.Pop(this);
        }
        SetState(BattleCharaState.Ready);
    }
    /// <summary>
    /// The head first captures every capturable, unlocked character except itself, keeping those
    /// that really got captured. It then starts each one's Tornades inside the rounded field
    /// bounds, in random order.
    /// </summary>
    public IEnumerator TornadeSpecialAttack(bool isHead)
    {
        if (isHead)
        {
            yield return new WaitForFixedUpdate();
            var targets = new List<BattleChara>();
            foreach (var res in BattleEngine.ctrl.AllCharas)
            {// 拘束判定を先に走らせる
                if (res is BattleChara target && target != this && !target.state.IsLockState() && target.IsCapturable)
                {
                    target.Receive(new Damage(this, AttackAttribute.phycis, false, status: StatusEffects.captured), null);
                    if (target.HasStatusEffects(StatusEffects.captured))
                    {
                        targets.Add(target);
                    }
                }
            }
            var area = BattleEngine.ctrl.FieldInnerLimit;
            var rect = new RectInt(Vector2Int.RoundToInt(area.position), Vector2Int.RoundToInt(area.size));
            targets.Shuffle();
            foreach (var target in targets)
            {
                target.StartLockAction(target.Tornades(this, rect), BattleCharaState.Locked);
            }
        }
        yield return new WaitForSeconds(0.5f);
        SetState(BattleCharaState.Ready);
    }
    /// <summary>
    /// Lifts the captive over half a second (a time step of twice fixedDeltaTime) to Z = t² × 400,
    /// teleports it to a random field point and drops it. Capture is released on landing and fall
    /// damage is applied.
    /// </summary>
    IEnumerator Tornades(IMember attacker, RectInt rect)
    {
        Receive(new Damage(attacker, AttackAttribute.phycis, false, status: StatusEffects.captured), null);
        if (HasStatusEffects(StatusEffects.captured))
        {// 下準備
            var height = 400;
            var wait = new WaitForFixedUpdate();
            var time = 0f;
            // 宙に打ち上げる
            while (time < 1f)
            {
                time = Mathf.MoveTowards(time, 1, Time.fixedDeltaTime * 2);
                var z = time * time * height;
                SetRotateAndZ(time * .1f, z);
                yield return wait;
            }
            var x = Util.Rand(rect.xMin, rect.xMax);
            var y = Util.Rand(rect.yMin, rect.yMax);
            Position = new Vector2Int(x, y);
            yield return Fall(Vector2.zero, 0);
            p.RemoveStatusEffects(StatusEffects.captured);
            var damage = BattleMath.CalcFallDamage(this);
            if (damage != 0)
            {
                Receive(new Damage(attacker, AttackAttribute.phycis, false, hp: damage), null);
            }
            yield return new WaitForSeconds(0.15f);
        }
        SetState(BattleCharaState.Search);
    }

    public IEnumerator BreathSpecialAttack(Vector2 target, StatusEffects effect)
    {
        SetAction(CharaAction.Attack, 0, false, pose =>
        {
            if (pose == Pose.Attack3 && brain != null)
            {
                EffectFactory.Instance.FireGas(this, target, p.Weapon.Range, 1, effect);
            }
        });
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
    }

    public IEnumerator CureSpecialAttack(Vector2 target)
    {
        SetAction(CharaAction.Magic, 0, false, pose =>
        {
            if (pose == Pose.Special3 && brain != null)
            {
                EffectFactory.Instance.FireCure(this, target, p.Weapon.Range);
            }
        });
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Grabs the target at Attack3. If the grab holds, it digests for 4.5 seconds and then sends a
    /// death status. A target still alive afterwards is spat out in a random direction with
    /// strength 200; otherwise the holder is cleaned up.
    /// </summary>
    public IEnumerator EatingSpecialAttack(BattleChara target)
    {
        var holder = GetComponent<ObjectHolder>();
        bool held = false;
        SetAction(CharaAction.Attack, 0, false, pose =>
        {
            if (IsStopped)
            {
                return;
            }
            if (pose == Pose.Attack3)
            {
                held = holder.Hold(target, BodyHeight / 4, 0.5f);
                if (held)
                {
                    SoundPlayerExt.Ring(SE.pick);
                    BattleEngine.env.GetMainCamera().Vibrate(0.1f, 1f);
                }
            }
        });
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
        SetAction(CharaAction.Idling);
        if (held == false) { yield break; }
        var time = 0f;
        var limit = 4.5f;
        var wait = new WaitForFixedUpdate();
        while (time < limit)
        {// 吐き出すまで消化
            time += Time.fixedDeltaTime;
            yield return wait;
        }
        target.Receive(new Damage(this, AttackAttribute.phycis, true, status: StatusEffects.death), null);
        if (target.state.IsAlive())
        {// みねうち状態でない場合は通常の吐き出しフローに入る
            var time2 = 2 * Mathf.PI * Util.RandRatio();
            var vec = new Vector2(Mathf.Cos(time2), Mathf.Sin(time2));
            Dir2 = vec;
            SetAction(CharaAction.Attack, 0, false, pose =>
            {
                if (IsStopped)
                {
                    return;
                }
                if (pose == Pose.Attack3)
                {// 投げ飛ばす
                    holder.Throw(vec, 200);
                }
            });
            while (IsActionEnded() == false)
            {
                yield return new WaitForFixedUpdate();
            }
        }
        else
        {
            holder.OnClean();
        }
    }

    public IEnumerator AreaFireSpecialAttack(Rect area)
    {
        SetAction(CharaAction.Attack, 0, false, pose =>
        {
            if (pose == Pose.Attack3 && brain != null)
            {
                EffectFactory.Instance.FireAreaFire(this, area);
            }
        });
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
    }
    /// <summary>
    /// After the summoning pose, each summon is created with a rank of data.rank plus Util.Rand(0,
    /// 2). It is placed on a random point of a ring just outside both bodies, given a scale clamped
    /// to 1 to 2, and locked into its entrance animation.
    /// </summary>
    public IEnumerator SummonSpecialAttack(SummonBrain.SummonData data)
    {
        SetAction(CharaAction.Summoning);
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }

        for (int i = 0; i < data.num; i++)
        {
            // 親子の誤差を加えて召喚者と自分の間にする
            var sumRank = Util.Rand(0, 2);

            var summon = CharaLoader.Instance.Create(data.race, data.rank + sumRank, charaName: SingletonBehaviour<InfoTable<CharaRace>>.Instance.GetInfo(data.race).name);
            var offset = BodySize / 2 + summon.BodySize;
            // 召喚者から離れた位置で召喚する
            var rad = Util.RandRatio() * Mathf.PI * 2;
            var move = new Vector2(offset * Mathf.Cos(rad), offset * Mathf.Sin(rad));
            summon.Position = Position + move;
            summon.Dir2 = Dir2;
            summon.Scale = Mathf.Clamp(Scale, 1, 2);
            BattleEngine.ctrl.OnTeamCharaChanged(summon, TeamStatusNotice.joinSummon, Team);
            summon.StartLockAction(summon.Summoned(), BattleCharaState.Locked);
        }
    }

    IEnumerator Summoned()
    {
        SoundPlayer.Ring(SE.summoned);

        Highlight(30);// 視線を集める効果を込める
        SetAction(CharaAction.Summoned);
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
        SetState(BattleCharaState.Search);
    }

    /// <summary>
    /// Holds the target at Attack3 and pauses for a second. An ally is thrown at a random active
    /// enemy with a vector of length 2, or in a random direction when there is none. An enemy is
    /// always thrown in a random unit direction.
    /// </summary>
    public IEnumerator ThrowingSpecialAttack(BattleChara target)
    {
        var holder = GetComponent<ObjectHolder>();
        if (holder == null)
        {
            yield break;
        }
        var enemyTarget = Team.PartyColor != target.Team.PartyColor;// 敵狙い
        bool held = false;
        SetAction(CharaAction.Attack, 0, false, pose =>
        {
            if (IsStopped)
            {
                return;
            }
            if (pose == Pose.Attack3)
            {
                held = holder.Hold(target, BodyHeight, 1f);
                if (held)
                {
                    SoundPlayerExt.Ring(SE.pick);
                }
            }
        });
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
        SetAction(CharaAction.Idling);
        yield return new WaitForSeconds(1);// ポーズを取って考える
        if (held == false) { yield break; }
        Vector2 vec;
        if (enemyTarget == false)
        {
            var target2 = Util.RandItem(BattleEngine.ctrl.OtherTeam(Team.PartyColor).ActiveCharas);
            if (target2 != null)
            {// 味方を投げる場合は敵陣の兵隊を狙う
                vec = (target2.Position - Position).normalized * 2;
            }
            else
            {
                var time = 2 * Mathf.PI * Util.RandRatio();
                vec = new Vector2(Mathf.Cos(time), Mathf.Sin(time));
            }
        }
        else
        {
            var time = 2 * Mathf.PI * Util.RandRatio();
            vec = new Vector2(Mathf.Cos(time), Mathf.Sin(time));// 敵は狙う必要がない
        }
        Dir2 = vec;
        SetAction(CharaAction.Attack, 0, false, pose =>
        {
            if (IsStopped)
            {
                return;
            }
            if (pose == Pose.Attack3)
            {
                holder.Throw(vec, 200);
            }
        });
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
    }
    public IEnumerator ThunderSpecialAttack(Vector2 target)
    {
        SetAction(CharaAction.Thunder, 0, false, pose =>
        {
            if (pose == Pose.Special3 && brain != null)
            {
                EffectFactory.Instance.FireThunder(this, target);
            }
        });
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
    }
    /// <summary>
    /// Adds a random totem, never palette or pole, to the target's TotemHolder. If there is no
    /// target or it has no holder, a new totem character of level minus 2 is summoned 32 units
    /// ahead and its holder is used.
    /// </summary>
    public IEnumerator TotemSpecialAttack(TotemBrain.Param totem)
    {
        SetAction(CharaAction.Summoning);
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
        if (totem.target == null || totem.target.TryGetComponent<TotemHolder>(out var holder) == false)
        {
            var data = CharaLoader.D.MakeCharaData(CharaRace.totem, org.level - 2, charaName: "トーテム");

            var summon = CharaLoader.Instance.Create(data);
            BattleEngine.ctrl.OnTeamCharaChanged(summon, TeamStatusNotice.joinGuest, Team);
            summon.Position = Position + Dir2 * 32;
            holder = summon.GetComponent<TotemHolder>();
        }
        holder.AddTotem(Util.RandEnum<TotemID>(t => t != TotemID.palette && t != TotemID.pole));
    }

    public IEnumerator VirusSpecialAttack(Vector2 target)
    {
        SetAction(CharaAction.Attack, 0, false, pose =>
        {
            if (pose == Pose.Attack3 && brain != null)
            {
                EffectFactory.Instance.FireVirusBall(this, target, new TileRange(0, 100));
            }
        });
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Breaks the armor: the armor receiver is removed, the item is cleared, SetData and
    /// RefreshShape rebuild the character without it, and an angry pose ends in Ready.
    /// </summary>
    public IEnumerator Burst(ArmorBody armor)
    {
        UnregisterDamagerReceiver(armor);
        SoundPlayer.Ring(SE.burst);
        var charaData = OrgData;
        charaData.item = ItemID.none;
        SetData(charaData);
        RefreshShape();
        SetAction(CharaAction.Angry);
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
        SetState(BattleCharaState.Ready);
    }

    /// <summary>
    /// A fresh clone is thrown up at 300 without spin and starts searching on landing.
    /// </summary>
    public IEnumerator Cloned(Vector2 xyps)
    {
        SoundPlayer.Ring(SE.magic);
        Highlight(30);
        yield return Fall(xyps, 300, false, BattleCharaState.Search);
    }

    public IEnumerator StopNova(HeatNovaTank tank, int damage)
    {
        Receive(new Damage(this, AttackAttribute.phycis, true, hp: damage), null);

        SetAction(CharaAction.Bound);
        SoundPlayer.Ring(SE.shout);
        BattleEngine.env.GetMainCamera().Vibrate(.1f, 2f);

        yield return new WaitForSeconds(1);
        SetState(BattleCharaState.Ready);
    }
    public IEnumerator FireNova(HeatNovaTank tank)
    {
        SetAction(CharaAction.Attack, 0, true, pose =>
        {
            if (pose == Pose.Attack3 && brain != null)
            {
                EffectFactory.Instance.FireNova(this);
            }
        });
        while (IsActionEnded() == false)
        {
            yield return new WaitForFixedUpdate();
        }
        yield return new WaitForSeconds(1);
        SetState(BattleCharaState.Ready);

    }
    #region IHoldable

    public IDamageShield Shield => damageDispatcher.FindFirst<IDamageShield>();
    public MemberData MemberData
    {
        get
        {
            var d = new MemberData(OrgData, p);
            if (NameMasked)
            {
                d.MaskName();
            }
            return d;
        }
    }

    /// <summary>
    /// Captures only if the character is capturable and the captured status actually sticks. It is
    /// then turned upside down at the holder's height, locked with no action, and faded to the
    /// given alpha.
    /// </summary>
    public bool OnHold(IMember holder, float z, float alpha)
    {
        if (IsCapturable == false)
        {
            return false;
        }
        Receive(new Damage(holder, AttackAttribute.phycis, false, status: StatusEffects.captured), null);
        if (HasStatusEffects(StatusEffects.captured))
        {
            SetRotateAndZ(Mathf.PI, z);
            UpdatePosition(holder.Position);
            StartLockAction(null, BattleCharaState.Locked);
            Alpha = alpha;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Capture is removed before the flight. Landing from an enemy's throw deals fall damage, while
    /// an ally's throw plays the dive effect. Both end in Search.
    /// </summary>
    public IEnumerator OnThrow(IMember holder, Vector2 direction)
    {
        Z = 0;
        Alpha = 1;
        p.RemoveStatusEffects(StatusEffects.captured);// 拘束終了時ではないと、酷い挙動になる
        yield return Fall(direction, 300, endState: null, onFallen: () =>
        {
            if (holder.Team.PartyColor != team.PartyColor)
            {// 敵の投げ飛ばしはダメージを食らう
                var value = BattleMath.CalcFallDamage(this);
                if (value != 0)
                {
                    Receive(new Damage(holder, AttackAttribute.phycis, false, hp: value), null);
                }
            }
            else
            {// 味方の投げ飛ばしは指定座標にテレポート
                EffectFactory.Instance.FireDive(this);
            }
        });
        yield return new WaitForSeconds(0.15f);
        SetState(BattleCharaState.Search);
    }

    /// <summary>
    /// A drop on an inactive object is skipped, since a coroutine cannot start there.
    /// </summary>
    public void OnDrop(IMember holder, Vector2 direction)
    {
        if (gameObject.activeSelf)
        {
            StartCoroutine(OnDropImpl(holder, direction));
        }
    }

    IEnumerator OnDropImpl(IMember holder, Vector2 direction)
    {
        Alpha = 1;
        p.RemoveStatusEffects(StatusEffects.captured);
        yield return Fall(direction, 0, false, endState: null);
        yield return new WaitForSeconds(0.15f);
        SetState(BattleCharaState.Search);
    }

    /// <summary>
    /// Writes Position only when it differs from the current value.
    /// </summary>
    public void UpdatePosition(Vector2 position)
    {
        if (Position == position)
        {
            return;
        }
        Position = position;
    }
    #endregion

}
