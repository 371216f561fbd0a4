/*
 * Runs one side of a battle. It builds members from team data, keeps all/active/out/dead rosters
 * with total power and level, and steps through Action each fixed frame to move flipped, dead and
 * withdrawn members, drain stamina and fill the command gauge. Membership changes go through
 * UpdateMember, which keeps ActiveCharas, AllCharas, TotalPower and cached morale in step.
 * Spending gauge starts a command coroutine, and while it or the heat gauge is active the gauge
 * stops filling and no other command fires. Formation slots, center/alignment, morale and the
 * orderable/flashable flags are computed lazily and cached until cleared.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TeamObject : MonoBehaviour {
    [SerializeField]
    PartyColor partyColor = PartyColor.player;
    public PartyColor PartyColor => partyColor;

    // Refreshed
    public IMember Master { get; private set; }
    /// <summary>
    /// Set by Refresh: the master's level when there is one, else the highest level among active
    /// members, else 0.
    /// </summary>
    public int Level { get; private set; }
    /// <summary>
    /// Sum of CalcPower over alive members that pass NeedsAddPower, kept current by Refresh and
    /// ApplyTotalPower.
    /// </summary>
    public int TotalPower { get; private set; }

    // Team Setup
    Formation formation;
    /// <summary>
    /// Slot positions rotated for this side. Null means stale: ArrangeFormation rebuilds it,
    /// SetFormation clears it, and PopFormationPos hands out nothing while it is null.
    /// </summary>
    List<FormationPos> formPosCache;
    public Formation Formation => formation;
    CommandDeck cmdDeck;
    public CommandDeck CmdDeck => cmdDeck;

    public BattleCommand OrderCmd { get; set; }

    // TeamObject.Setup(TeamMeta, int)
    public void Setup(TeamMeta meta, int rank) {
        // Members with an explicit formIdx keep it. The rest take the lowest index not used by
        // earlier members, so formIdxs [2] with three members gives 2, 0, 1.
        var list = new List<CharaData>(meta.members.Count);
        var idx = 0; var set = new HashSet<int> ();
        for (var n = 0; n < meta.members.Count; n++) {
            var chara = CharaLoader.D.MakeCharaData(meta.members[n], rank);
            if (meta.formIdxs is {} f && f.Count > n) { chara.formIdx = f[n]; }
            else {
                while (set.Contains(idx)) { idx++; }
                chara.formIdx = idx; idx++;
            }
            list.Add(chara);
            set.Add(chara.formIdx);
        }
        // Negative-percent commands go into the deck. The others become health triggers on the
        // master after Setup, so they are added only when a master exists and is a BattleChara.
        var commands = new List<PartyData.CommandData>();
        if (meta.commands is {} cmds) {
            commands.AddRange(
                cmds.FindAll(c => c.percent < 0).ConvertAll(
                    c => new PartyData.CommandData(c.cmd)
                )
            );
        }
        var data = new TeamData { members = list, formation = meta.formation, commands = commands, hasMaster = meta.hasMaster };
        Setup(data);
        if (Master is BattleChara master && meta.commands is {} cmds2) {
            foreach (var cmd in cmds2) {
                if (cmd.percent >= 0) {
                    // Threshold is percent over 100, so 30 becomes 0.3 of health.
                    master.AddHealthTrigger(cmd.percent / 100f, cmd.cmd);
                }
            }
        }
    }

    // TeamObject.Setup(TeamData)
    public void Setup(TeamData? data) {
        // Wipes earlier characters, inactive children included. Destroy only takes effect at frame
        // end, so the lists are cleared by hand.
        foreach (var chara in GetComponentsInChildren<BattleChara>(true)) {
            Destroy(chara.gameObject);
        }
        AllCharas.Clear();
        Master = null;
        
        // Member
        if (data is TeamData param) {
            // メンバー作成
            param.members.ForEach(d => {
                // Characters are created in list order, so the first entry becomes master and
                // commander.
                var chara = SingletonMonoBehaviour<CharaLoader>.Instance.Create(d);
                chara.Team = this;
                AllCharas.Add(chara);
            });
            // 陣形
            formation = param.formation;
            // 状態
            cmdDeck = new CommandDeck(param.commands, new HashSet<BattleCommand>(param.offcmds ?? new List<BattleCommand>()));
            // 代表者
            if (param.hasMaster) {
                Master = AllCharas.First();
            }
        } else {
            // Without data the team has no members, a random formation and an empty deck.
            formation = Formation.random;
            cmdDeck = new CommandDeck(null, null);
        }

        // ゲージ
        MaxGauge = FluffySession.MaxGauge;
        // Gauge gains are multiplied by the square root of the maximum, so a max of 4 doubles each
        // gain.
        GaugeRate = Mathf.Sqrt(MaxGauge);

        // 指揮官
        if (cmdDeck.HasCommand && AllCharas.Count > 0) {
            // Only the first member gets the commander role, and only when the deck has a command.
            AllCharas.First().AddCommanderRole();
        }

        // リフレッシュ
        Refresh();
    }

    /// <summary>
    /// Rebuilds ActiveCharas and TotalPower from AllCharas. Only alive members count, and only
    /// those passing NeedsAddPower add power.
    /// </summary>
    void Refresh() {
        TotalPower = 0;
        ActiveCharas.Clear();
        foreach (var m in AllCharas) {
            if (m.State.IsAlive()) {
                if (NeedsAddPower(m)) {
                    TotalPower += BattleMath.CalcPower(m.OrgData);
                }
                ActiveCharas.Add(m);
            }
        }
        if (Master != null) { 
            Level = Master.OrgData.level;
        }
        else if (ActiveCharas.Count > 0) {
            Level = ActiveCharas.Max(m => m.OrgData.level);
        } else {
            Level = 0;
        }
    }

    /// <summary>
    /// Incremental counterpart to Refresh: sign +1 adds one member's power and -1 removes it,
    /// skipping the same members Refresh skips.
    /// </summary>
    void ApplyTotalPower(IMember member, int sign) {
        if (!NeedsAddPower(member)) { return; }
        TotalPower += BattleMath.CalcPower(member.OrgData) * sign;
    }
    /// <summary>
    /// Only character races in regular roles count for power, and PickSpeaker reuses this filter.
    /// </summary>
    bool NeedsAddPower(IMember m) => m.OrgData.Race.IsChara() && m.Role.IsRegular();

    // ACTION:FIXEDUPDATE ------------------------------------------------

    List<IMember> tmpFlips = new List<IMember>();
    /// <summary>
    /// Scratch lists reused each step. Members are collected first and moved afterwards, because
    /// UpdateMember edits AllCharas and that loop would otherwise change the list it iterates.
    /// </summary>
    List<IMember> tmpBacks = new List<IMember>();
    List<IMember> tmpDeads = new List<IMember>();
    List<IMember> tmpOuts  = new List<IMember>();
    List<IMember> tmpUnions = new List<IMember>();

    public void Action() {
        // Clearing the cached center and alignment forces one recompute per step, on first read.
        alignmentVec = null;
        centerPosition = null;
        // Flash turns advance only while no command coroutine runs and someone is active, which
        // also keeps the modulo in UpdateFlashTurn off zero.
        if (commandCoroutine == null && ActiveCharas.Count > 0) {
            UpdateFlashTurn();
        }

        // ダウン -> 行動不能
        tmpFlips.Clear();
        tmpBacks.Clear();
        tmpDeads.Clear();
        tmpOuts.Clear();
        foreach (var m in AllCharas) {
            // A popped flip takes priority, so that member is not checked for death or withdrawal
            // in the same step.
            if (m.PopFlip() is FlipState flip) {
                switch (flip) {
                    case FlipState.done:
                        tmpFlips.Add(m);
                        break;
                    case FlipState.back:
                        tmpBacks.Add(m);
                        break;
                }
            } else if (m.Health.Level == HealthLevel.dead) {
                tmpDeads.Add(m);
            } else if (m.State == BattleCharaState.OutOfBattle) {
                tmpOuts.Add(m);
            }
        }
        // Flipped and returning members leave through the controller and join the opposite team,
        // flips as newer and backs as regular members. Only flips speak.
        foreach (var m in tmpFlips) {
            BattleEngine.ctrl.OnTeamCharaChanged(m, TeamStatusNotice.removeLeave);
            BattleEngine.ctrl.OnTeamCharaChanged(m, TeamStatusNotice.joinNewer, BattleEngine.ctrl.OtherTeam(partyColor));
            BattleEngine.ctrl.Say(m, TalkType.flip);
        }
        foreach (var m in tmpBacks) {
            BattleEngine.ctrl.OnTeamCharaChanged(m, TeamStatusNotice.removeLeave);
            BattleEngine.ctrl.OnTeamCharaChanged(m, TeamStatusNotice.joinMember, BattleEngine.ctrl.OtherTeam(partyColor));
        }
        foreach (var m in tmpDeads) {
            // Dead members drop items before removal, then stop thinking and are hidden rather
            // than destroyed, so DeadCharas can still hold them.
            m.DropItem(DropTrigger.dead);
            UpdateMember(m, TeamStatusNotice.removeDead);
            m.StopThink();
            m.gameObject.SetActive(false);
        }
        foreach (var m in tmpOuts) {
            UpdateMember(m, TeamStatusNotice.removeOut);
            m.StopThink();
            m.gameObject.SetActive(false);
        }

        // スタミナ
        UpdateStamina();

        // 闘気
        UpdateFrameGauge();
    }

    public void UpdateMember(IMember member, TeamStatusNotice notice) {
        switch (notice) {
            
            // Down and comeback only toggle active membership and power, and AllCharas keeps the
            // member. Enemy characters are marked known when downed.
            case TeamStatusNotice.down:
                ApplyTotalPower(member, -1);
                member.UpdatePassiveSkill();
                ActiveCharas.Remove(member);
                if (partyColor == PartyColor.enemy) { SystemSaveData.SetCharaKnown(member.OrgData); }
                break;
            case TeamStatusNotice.comeback:
                ActiveCharas.Add(member);
                ApplyTotalPower(member, 1);
                member.UpdatePassiveSkill();
                break;
            
            // 陣形 INSERT
            case TeamStatusNotice.joinMember:
            case TeamStatusNotice.joinNewer:
            case TeamStatusNotice.joinGuest:
            case TeamStatusNotice.joinSummon:
                // Team & Role
                member.Team = this;
                // The role comes from the notice: newer, guest or summon, and member for
                // joinMember.
                member.Role = notice.Role();
                
                // Position

                var pos = member.Role.IsRegular()? PopFormationPos(): null;
                member.UpdateFormPos(pos?.number ?? -1, pos?.pos);

                AllCharas.Add(member);
                // A member who joins while not alive is listed but adds no power until a comeback
                // notice.
                if (member.State.IsAlive()) {
                    ActiveCharas.Add(member);
                    ApplyTotalPower(member, 1);
                    member.UpdatePassiveSkill();
                }
                // Player-side joins mark the character known, while enemy characters are marked on
                // being downed.
                if (partyColor == PartyColor.player) { SystemSaveData.SetCharaKnown(member.OrgData); }
                break;
            case TeamStatusNotice.removeOut:
            case TeamStatusNotice.removeLeave:
            case TeamStatusNotice.removeDead:
                // Power is subtracted only when alive, since a down notice has already subtracted
                // it.
                if (member.State.IsAlive()) {
                    ApplyTotalPower(member, -1);
                    member.UpdatePassiveSkill();
                }
                ActiveCharas.Remove(member);
                AllCharas.Remove(member);
                // Dead bodied members feed dead-target command checks through DeadCharas.
                // Withdrawn regular members go to OutCharas.
                if (notice == TeamStatusNotice.removeDead && member.Role.HasBody()) {
                    DeadCharas.Add(member);
                } else if (notice == TeamStatusNotice.removeOut && member.Role.IsRegular()) {
                    OutCharas.Add(member);
                }
                break;
        }
        // Morale depends on list counts, so any change makes it recompute on next read.
        motivRate = null;
    }

    // BattleResult -----------------------------------------

    public bool IsAlive() {
        // With a master, the team lives exactly as long as the master is not effectively down.
        // Without one, any bodied member not effectively down keeps it alive.
        if (Master != null) {
            return !Master.IsEffectiveDown;
        }
        return AllCharas.Exists(c => c.Role.HasBody() && !c.IsEffectiveDown);
    }

    // BattleEvent ------------------------------------------

    public IEnumerator CleanAll(float rate) {
        // Virus-affected members switch to the other team first, so they are not faded with this
        // team.
        tmpBacks.Clear();
        foreach (var m in AllCharas) {
            if (m.HasStatusEffects(StatusEffects.virus)) { tmpBacks.Add(m); }
        }
        foreach (var m in tmpBacks) {
            BattleEngine.ctrl.OnTeamCharaChanged(m, TeamStatusNotice.removeLeave);
            BattleEngine.ctrl.OnTeamCharaChanged(m, TeamStatusNotice.joinMember, BattleEngine.ctrl.OtherTeam(partyColor));
        }

        var alpha = 1f;
        var wait = new WaitForFixedUpdate();
        // Alpha is multiplied by rate each fixed step until it is 0.1 or less. Rate 0.5 gives 0.5,
        // 0.25, 0.125 and 0.0625, which is four steps, and then every remaining member is
        // deactivated.
        while (alpha > 0.1f) {
            alpha *= rate;
            foreach (var m in AllCharas) {
                m.Alpha = alpha;
            }
            yield return wait;
        }
        foreach (var m in AllCharas) {
            m.gameObject.SetActive(false);
        }
        yield break;
    }

    /// <summary>
    /// Keeps only master-role members, destroying the others' objects, then recomputes lists, power
    /// and level.
    /// </summary>
    public void SetEventMode() {
        foreach (var m in AllCharas) {
            if (m.Role != MemberRole.master) { Destroy(m.gameObject); }
        }
        AllCharas.RemoveAll(c => c.Role != MemberRole.master);
        Refresh();
    }

    public IMember PickSpeaker(CharaRace? race) => ActiveCharas.Find(
        m => NeedsAddPower(m) && m.OrgData.Race.IsTalkable() && (race == null || m.OrgData.Race == race.Value)
    );

    /// <summary>
    /// Places each regular member at anchor plus its slot offset with a small random jitter.
    /// Players face right and enemies face left. Members without a slot sit on the anchor.
    /// </summary>
    public void ArrangeFormation(Vector2 anchor) {
        if (formPosCache == null) {
            UpdateFormationPos();
        }
        var dir = (PartyColor == PartyColor.player)? Vector2Int.right : Vector2Int.left;
        foreach (var m in AllCharas) {
            if (!m.Role.IsRegular()) { continue; }
            var offset = (Vector2Int?)m.FormPos?.offset ?? Vector2Int.zero;
            m.Position = anchor + offset + new Vector2(Util.RandRatio(), Util.RandRatio()) * 0.01f;
            m.Dir2     = dir;
        }
    }

    void UpdateFormationPos() {
        if (formPosCache == null) {
            // Player slots are rotated with 1 and enemy slots with -1, mirroring the formation.
            var rev = (PartyColor == PartyColor.player) ? 1 : -1;
            var pos = formation.Positions();
            formPosCache = new List<FormationPos>(pos.Count);
            foreach (var p in pos) {
                formPosCache.Add(p.Rotate(rev));
            }
        }
        foreach (var m in AllCharas) {
            if (!m.Role.IsRegular()) { continue; }
            var idx = m.OrgData.formIdx;
            // A formIdx outside the slot list leaves the member slotless at -1.
            if (0 <= idx && idx < formPosCache.Count) {
                m.UpdateFormPos(idx, formPosCache[idx]);
            } else {
                m.UpdateFormPos(-1, null);
            }
        }
    }

    (int number, FormationPos pos)? PopFormationPos() {
        // Returns the first slot from index 1 upward that no member's OrgData.formIdx occupies, so
        // slot 0 is never handed out. Indices {0,1,3} with five slots give 2.
        if (formPosCache == null) { return null; }
        var set = new HashSet<int>(AllCharas.ConvertAll(m => m.OrgData.formIdx));
        for (int i = 1; i < formPosCache.Count; i++) {
            if (!set.Contains(i)) { return (i, formPosCache[i]); }
        }
        return null;
    }

    /// <summary>
    /// Cached per step: Action clears them and RefreshTeamMove fills them on first read.
    /// </summary>
    Vector2? alignmentVec = null;
    Vector2? centerPosition = null;

    public Vector2 AlignmentVector {
        get {
            if (alignmentVec == null) { RefreshTeamMove(); }
            return alignmentVec.Value;
        }
    }
    public Vector2 CenterPosition {
        get {
            if (centerPosition == null) { RefreshTeamMove(); }
            return centerPosition.Value;
        }
    }

    public void SetFormation(Formation formation) {
        // Setting the same formation while the cache is built does nothing. Otherwise the cache is
        // dropped, but members keep their old slots until UpdateFormationPos runs.
        if (this.formation == formation && formPosCache != null) { return; }
        this.formation = formation;
        formPosCache = null;
    }

    float? motivRate;
    public float MotivRate {
        get {
            if (motivRate is not float value) {
                // dif is 2*(all-active)/(all+MaxTeam) and rate is 1-dif² clamped to 0..1. Six
                // members with two inactive and a MaxTeam of 6 give dif 4/12 and a rate of about
                // 0.89.
                var dif = (2f * (AllCharas.Count - ActiveCharas.Count)) / (AllCharas.Count + FluffyApp.MaxTeam);
                motivRate = Mathf.Clamp(1f - dif * dif, 0, 1);
            }
            return motivRate.Value;
        }
    }

    /// <summary>
    /// AllCharas includes downed members and ActiveCharas is its alive subset. OutCharas and
    /// DeadCharas keep removed members.
    /// </summary>
    public List<IMember> ActiveCharas { get; private set; } = new List<IMember>();
    public List<IMember> AllCharas    { get; private set; } = new List<IMember>();
    public List<IMember> OutCharas    { get; private set; } = new List<IMember>();
    public List<IMember> DeadCharas   { get; private set; } = new List<IMember>();

    public BuffCalculator Passive = new BuffCalculator();

    float stamina = 1;
    /// <summary>
    /// Drains 0.1/30 per second of fixed time while anyone is active, so a full bar empties in 300
    /// seconds. AddStamina clamps to 0..1.
    /// </summary>
    const float staminaDecayPerSec = 0.1f / 30;
    public float Stamina => stamina;
    void UpdateStamina() {
        if (ActiveCharas.Count == 0) { return; }
        AddStamina(-staminaDecayPerSec * Time.fixedDeltaTime);
    }
    public void AddStamina(float value) {
        stamina = Mathf.Clamp01(stamina + value);
    }

    // TeamCommmand -----------------------------------

    public float Gauge { get; private set; }
    public float? HeatGauge { get; private set; }
    public int MaxGauge { get; private set; }
    float GaugeRate = 1;

    /// <summary>
    /// False when every command is used, and also for an empty deck, because All is true on an
    /// empty list.
    /// </summary>
    public bool HasCommandsLeft => !cmdDeck.Commands.All(c => c.used);
    /// <summary>
    /// Counts as running from gauge spend until the heat gauge settles back onto Gauge, or while
    /// the command coroutine lives.
    /// </summary>
    public bool IsCommandRunning => HeatGauge is not null || commandCoroutine != null;
    Coroutine commandCoroutine = null;
    bool? isOrderable = null;
    public bool IsOrderable {
        get {
            // Evaluated once and cached for the team's lifetime.
            isOrderable ??= cmdDeck.HasCommand && FluffySession.IsCommandsEnable;
            return isOrderable.Value;
        }
    }
    bool? isFlashable = null;
    public bool IsFlashable {
        get {
            isFlashable ??= FluffySession.IsFlashEnable;
            return isFlashable.Value;
        }
    }

    void UpdateFrameGauge() {
        // Passive gain each step. After a command ends, HeatGauge moves toward Gauge by 0.01 per
        // step and clears on reaching it, so heat 3 over gauge 1 clears after 200 steps.
        AddGauge(0.005f);
        if (HeatGauge is float heat && commandCoroutine == null) {
            var value = Mathf.MoveTowards(heat, Gauge, 0.01f);
            HeatGauge = value <= Gauge? null: value;
        }
    }

    /// <summary>
    /// Fixed base amounts that AddGauge scales.
    /// </summary>
    public void AddAttackGauge()  { AddGauge(0.05f); }
    public void AddDefeatGauge()  { AddGauge(0.25f); }

    void AddGauge(float value) {
        if (!cmdDeck.HasCommand || IsCommandRunning) { return; }
        // Scaled by GaugeRate and split among active members. Base 0.05 with max 4 and five active
        // members gives 0.05*2/5 = 0.02.
        value *= GaugeRate / ActiveCharas.Count;
        Gauge = Mathf.Clamp(Gauge + value, 0, MaxGauge);
    }

    bool UseGauge(int value) {
        // Needs enough gauge and no leftover heat. The pre-spend value stays in HeatGauge until
        // UpdateFrameGauge brings it down to Gauge.
        float rest = Gauge - value;
        if (rest < 0 || HeatGauge != null) { return false; }
        HeatGauge = Gauge;
        Gauge = Mathf.Clamp(rest, 0, MaxGauge);
        return true;
    }

    /// <summary>
    /// Counts down one per step. On reaching zero the turn passes to the next active member, and
    /// the next step resets the counter to Util.Rand(30, 90).
    /// </summary>
    int flashGuardFrame = 60;
#pragma warning disable 0414
    int flashNumber;
#pragma warning restore 0414
    void UpdateFlashTurn() {
        if (IsCommandRunning) { return; }
        if (flashGuardFrame > 0) {
            flashGuardFrame--;
        } else {
            flashGuardFrame = Util.Rand(30, 90);
        }
        if (flashGuardFrame <= 0) {
            flashNumber = (flashNumber + 1) % ActiveCharas.Count;
            SingletonMonoBehaviour<DebugHud>.Instance.OutputFlashTurn(ActiveCharas[flashNumber]);
        }
    }
    public bool IsFlashTurn(IMember member) {
        // The flash window is open while the counter is below 10, and only for a teamed member at
        // a valid flashNumber.
        return (!IsCommandRunning) && member.Role.IsTeamed() && 10 > flashGuardFrame &&  0 <= flashNumber && flashNumber < ActiveCharas.Count && ActiveCharas[flashNumber] == member;
    }

    public bool HasCommandTarget(BattleCommand command) {
        // Cure, buff and order commands look at this team; attack and debuff look at the opposite
        // team; other types have no target. The health target then needs active members, a member
        // at that exact health level, or a dead member.
        TeamObject team = null;
        // 対象に人がいるか
        switch (command.Type()) {
            case BattleCommandType.order:
            case BattleCommandType.cure:
            case BattleCommandType.buff:
                team = this;
                break;
            case BattleCommandType.attack:
            case BattleCommandType.debuff:
                team = BattleEngine.ctrl.OtherTeam(partyColor);
                break;
        }
        if (team == null) { return false; }
        switch (command.HealthTarget()) {
            case HealthLevel.fine:
                if (team.ActiveCharas.Count == 0) { return false; }
                break;
            case HealthLevel.pinch:
            case HealthLevel.down:
                if (!team.AllCharas.Exists(m => m.Health.Level == command.HealthTarget())) { return false; }
                break;
            case HealthLevel.dead:
                if (team.DeadCharas.Count == 0) { return false; }
                break;
        }
        return true;
    }
    public bool TryFlashCommand(BattleCommand command, IMember owner) {
        // Enemies never flash. The command must fit the max gauge, have a target and be unknown in
        // the deck, and BattleMath then decides using the count of commands already flashed.
        if (partyColor == PartyColor.enemy) { return false; }
        if (command.Cost() > MaxGauge || !HasCommandTarget(command) || cmdDeck.State(command) != CommandDeck.CommandState.unknown) { return false; }
        return BattleMath.TryFlashCommand(owner, command, cmdDeck.Flashed.Count);
    }

    //----------------------------------------

    public void FireCommand(BattleCommand cmd, IMember attacker = null, bool isEvent = false) {
        // Command 0, or any call while a command runs, is ignored. A supplied attacker marks a
        // system command, which like events skips the gauge cost. Otherwise the first able active
        // member fires it and the gauge must cover the cost.
        if (cmd == 0 || commandCoroutine != null) { return; }
        var sys = attacker != null;
        if (attacker == null) {
            attacker = ActiveCharas.Find(c => c.CanJoinCommand(cmd));
        }
        if (attacker == null || (!isEvent && !sys && !UseGauge(cmd.Cost()))) {
            // On failure, the master (if any) says a fixed line, and nothing is spent.
            if (Master != null) {
                BattleEngine.ctrl.Say(Master, TalkType.talk, "しかし何も起きなかった！");
            }
            return;
        }
        attacker.ResetHighlight(); // 指揮宣言の直前に手動アクションを解除する
        if (cmd.StaminaCost() is float stm) { AddStamina(-stm); } // スタミナ消費
        cmdDeck.UseCommand(cmd);
        SystemSaveData.SetCommandKnown(cmd);
        // A player command fired while flashing is disabled raises the system flash event flag.
        if (attacker.Team.partyColor == PartyColor.player && !IsFlashable) {
            FluffySession.SetEventFlag(EventFlag.sysFlash);
        }
        // Stays set until Run ends, blocking further commands and gauge gains.
        commandCoroutine = StartCoroutine(Run(cmd, attacker));
    }

    IEnumerator Run(BattleCommand cmd, IMember attacker) {
        // 準備
        BattleEngine.env.SetGroundLight(0.5f);
        BattleEngine.ui.ShowMessageHud(false, false);

        // カットイン演出：種類別
        var cmdName = SingletonBehaviour<InfoTable<BattleCommand>>.Instance.GetInfo(cmd).name;
        Pose cmdPose;
        switch (cmd.Type()) {
            case BattleCommandType.order:  cmdPose = Pose.Happy2; break;
            case BattleCommandType.attack: cmdPose = Pose.Attack3; break;
            case BattleCommandType.cure:   cmdPose = Pose.Attack3; break;
            case BattleCommandType.buff:   cmdPose = Pose.Happy2; break;
            case BattleCommandType.debuff: cmdPose = Pose.Attack3; break;
            default:                       cmdPose = Pose.Attack3; break;
        }
        yield return BattleEngine.ui.ShowCutInEffect(attacker, cmdName, cmdPose);

        // Union：種類別
        var cmdState = BattleCharaState.Ordered;
        List<IMember> members;
        if (cmd.Type() == BattleCommandType.order) {
            OrderCmd = cmd;
            members = attacker.Team.ActiveCharas.FindAll(c => c.CanJoinCommand(cmd) && c.Role != MemberRole.master);
        } else {
            cmdState = BattleCharaState.Union;
            members = attacker.Team.ActiveCharas.FindAll(c => c.CanJoinCommand(cmd));
        }
        if (members is {Count: > 0}) {
            BattleEngine.env.SetSpeed(0.5f);
            var param1 = new SpecialAttackParam(cmd, true);
            var param2 = new SpecialAttackParam(cmd, false);
            tmpUnions.Clear();
            // The attacker gets the param built with true and the others get false. Only members
            // whose special attack returned a coroutine are tracked and waited on.
            foreach (var m in members) {
                var chara = m as BattleChara;
                var coroutine = (attacker == m)? chara.AttackSpecial(param1): chara.AttackSpecial(param2);
                if (coroutine is null) { continue; }
                tmpUnions.Add(m);
                chara.StartLockAction(coroutine, cmdState);
            }
            // Waits, at half speed, until every participant has left the command state.
            yield return new WaitUntil(() => tmpUnions.TrueForAll(c => c.State != cmdState));
            BattleEngine.env.SetSpeed(1);
        }

        // 後始末
        BattleEngine.env.SetGroundLight(1f);
        BattleEngine.ui.ShowMessageHud(true, true);
        // Clearing this lets UpdateFrameGauge start draining the heat gauge.
        commandCoroutine = null;

    }

    // MONO --------------------------------

    void RefreshTeamMove() {
        // Averages position and sums facing over active members not escaping. With a master,
        // alignment becomes the master's facing times the square root of that count, so four
        // members double it.
        Vector2 center = Vector2.zero;
        Vector2 dir = Vector2.zero;
        int count = 0;
        foreach (var member in ActiveCharas) {
            if (member.State != BattleCharaState.Escape) {
                center += member.Position;
                dir += member.Dir2;
                count++;
            }
        }
        if (Master != null) {
            dir = Master.Dir2 * Mathf.Sqrt(count);
        }
        centerPosition = center / count;
        alignmentVec = dir;
    }

    public void RefreshKnowns() {
        // Each distinct skill ID across all members is marked known once.
        foreach (var id in AllCharas.ConvertAll(m => m.OrgData.Skill.id).Distinct()) {
            SystemSaveData.SetSkillKnown(id);
        }
    }
}

public static class TeamStatusNoticeExt {
    /// <summary>
    /// joinNewer, joinGuest and joinSummon map to their roles; every other notice gives member.
    /// </summary>
    public static MemberRole Role(this TeamStatusNotice notice) => notice switch {
        TeamStatusNotice.joinNewer => MemberRole.newer,
        TeamStatusNotice.joinGuest => MemberRole.guest,
        TeamStatusNotice.joinSummon => MemberRole.summon,
        _ => MemberRole.member
    };
}
