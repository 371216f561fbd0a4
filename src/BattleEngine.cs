/*
 * Runs one battle scene as a singleton MonoBehaviour. Start loads the field, teams and environment
 * from the session's current battle and hands control to an event player. FixedUpdate then steps a
 * phase machine from the opening event, through the start call and the per-tick battle loop, to
 * the finish. Four nested sub-engines (controller, environment, navigation, UI) are built in Start
 * and published through static fields; each clears its field when the engine is destroyed. When a
 * team loses its master and is no longer alive, StartEndBattle runs a coroutine that updates the
 * party, shows results or a loss curtain, and navigates on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// バトルのゲームエンジン
/// </summary>
public class BattleEngine : SingletonMonoBehaviour<BattleEngine>
{
    #region バトルエンジン理解用のグルーピング

    /// <summary>
    /// These static handles stay null until Start runs SetupSubEngines and are set back to null in
    /// OnDestroy, so any code that runs before Start or after destruction sees null here.
    /// </summary>
    public static BattleEngineController ctrl;
    public static BattleEngineEnvironment env;
    public static BattleEngineNavi navi;
    public static BattleEngineUI ui;

    /// <summary>
    /// サブエンジンの共通インターフェース
    /// </summary>
    private interface ISubEngine : IDisposable
    {
        /// <summary>
        /// MakeSubEngine calls this right after construction. Each implementation stores the parent
        /// and assigns itself to its matching static handle.
        /// </summary>
        void Setup(BattleEngine parent);
    }

    /// <summary>
    /// 禁術効果にアクセスする
    /// </summary>
    /// 主に禁術効果と連動して動作する
    public class BattleEngineController : ISubEngine
    {
        BattleEngine parent;
        /// <summary>
        /// Stays non-null while a cut-in is running, which makes FlashCommand ignore further
        /// requests. _FlashCommand resets it as its very last step.
        /// </summary>
        Coroutine flashCorountine;
        public void Setup(BattleEngine parent)
        {
            ctrl = this; this.parent = parent;
        }
        public void Dispose() { ctrl = null; }

        /// <summary>
        /// 現在が戦闘中かどうか
        /// </summary>
        /// 敵が居る状況での出撃なら戦闘中とみなす
        public bool IsBattle => parent.isBattle;

        /// <summary>
        /// フィールドで動くすべてのキャラクターを返す列挙子
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IMember> AllCharas
        {
            get
            {
                // Player members are yielded before enemy members, so every per-tick loop in
                // UpdateBattle handles the player side first; npcTeam is not part of this
                // sequence.
                foreach (var m in parent.playerTeam.AllCharas) yield return m;
                foreach (var m in parent.enemyTeam.AllCharas) yield return m;
            }
        }

        /// <summary>
        /// プレイヤーチームへのアクセス
        /// </summary>
        /// <remarks>
        /// 特定の禁術からプレイヤーチームを参照するため
        /// </remarks>
        public TeamObject PlayerTeam => parent.playerTeam;

        /// <summary>
        /// 所属しているチーム
        /// </summary>
        /// <param name="myColor"></param>
        /// <returns></returns>
        public TeamObject Team(PartyColor myColor) => myColor == PartyColor.player ? parent.playerTeam : parent.enemyTeam;

        /// <summary>
        /// 敵対しているチーム
        /// </summary>
        /// <param name="myColor"></param>
        /// <returns></returns>
        public TeamObject OtherTeam(PartyColor myColor) => Team(myColor == PartyColor.player ? PartyColor.enemy : PartyColor.player);

        /// <summary>
        /// NPCチーム
        /// </summary>
        public TeamObject NpcTeam => parent.npcTeam;

        /// <summary>
        /// チームのキャラの状態が変化した
        /// </summary>
        public void OnTeamCharaChanged(IMember target, TeamStatusNotice notice, TeamObject team = null)
        {
            team ??= target.Team;
            // The team is updated before the HUD notice and before the scale recompute, which
            // reads both teams' ActiveCharas counts.
            team.UpdateMember(target, notice);
            NotifyHUD(target, team.PartyColor, notice);
            UpdateBattleScale();
            switch (notice)
            {
                case TeamStatusNotice.down:
                    // A down is the only change here that can end the fight. The check passes no
                    // team, so it uses the member's own team.
                    CheckEndBattle(target, null);
                    break;
            }
        }

        /// <summary>
        /// The end check runs only when the changed member is the master, or when the team has no
        /// master at all. If the team then reports not alive, the other side wins: an enemy wipe
        /// passes win true, and any other team colour passes false.
        /// </summary>
        public void CheckEndBattle(IMember target, TeamObject team = null)
        {
            team ??= target.Team;
            // マスターが居ないチームが敗北
            if (target.Role == MemberRole.master || team.Master == null)
            {
                if (!team.IsAlive()) parent.StartEndBattle(target, team.PartyColor == PartyColor.enemy);
            }
        }

        /// <summary>
        /// バトル情報を更新する
        /// </summary>
        /// <param name="target"></param>
        /// <param name="partyColor"></param>
        /// <param name="notice"></param>
        private void NotifyHUD(IMember target, PartyColor partyColor, TeamStatusNotice notice)
        {
            // Any colour other than player, not just enemy, is routed to the enemy HUD.
            if (partyColor == PartyColor.player)
            {
                parent.playerTeamHud.Notify(target, notice);
            }
            else
            {
                parent.enemyTeamHud.Notify(target, notice);
            }
        }

        /// <summary>
        /// 両軍の距離感を調整する
        /// </summary>
        public void UpdateBattleScale()
        {
            // The rate is the number of active members on both sides divided by FluffyApp.MaxTeam;
            // it is doubled and then clamped. When the active count is half of MaxTeam the scale
            // is 1. At a quarter, 0.5 is raised to 0.85. The cap of 4 is reached at twice MaxTeam.
            var rate = (float)(parent.playerTeam.ActiveCharas.Count + parent.enemyTeam.ActiveCharas.Count) / FluffyApp.MaxTeam;
            var scale = Mathf.Clamp(2 * rate, 0.85f, 4f);
            // The as-cast skips members that are not BattleChara, and NPC team members are never
            // rescaled.
            foreach (var member in parent.playerTeam.AllCharas) (member as BattleChara)?.UpdateBattleScale(scale);
            foreach (var member in parent.enemyTeam.AllCharas) (member as BattleChara)?.UpdateBattleScale(scale);
        }

        /// <summary>
        /// フィールドの範囲
        /// </summary>
        public RectInt FieldLimit => parent.battleField.Limit;

        /// <summary>
        /// LateUpdate clamps live members into this inner rect. UpdateBattle instead checks the
        /// integer FieldLimit to decide when a member has left the field.
        /// </summary>
        public Rect FieldInnerLimit => parent.battleField.InnerLimit;

        /// <summary>
        /// カットインして禁術を発動する
        /// </summary>
        /// <param name="owner">禁術使用者</param>
        /// <param name="command">発動する禁術</param>
        public void FlashCommand(IMember owner, BattleCommand command)
        {
            // A second request while a cut-in runs is dropped, not queued, so its command never
            // fires.
            if (flashCorountine != null) return;

            flashCorountine = parent.StartCoroutine(_FlashCommand(owner, command));
        }

        private IEnumerator _FlashCommand(IMember owner, BattleCommand command)
        {
            ui.ShowHud(false, false);
            owner.ResetHighlight();

            parent.battleCamera.SetTarget(owner, 0.2f);
            parent.battleCamera.SetZoom(2, 0.1f);
            // This stops UpdateBattle ticking, disables every IUpdateSync child and switches
            // physics to script mode, which holds the field still while the camera moves in.
            parent.SyncEnabled(false);
            yield return parent.battleCamera.WaitPanZoom();     // ズーム中にフリーズすると効果が強すぎるので
            var emote = EffectFactory.Instance.MakeFlashEmote(owner);
            SoundPlayer.Ring(SE.pikon);
            // Realtime waiting keeps the emote on screen for half a real second even when SetSpeed
            // has changed Time.timeScale.
            yield return new WaitForSecondsRealtime(.5f);
            Destroy(emote.gameObject);
            parent.SyncEnabled(true);
            parent.battleCamera.SetZoom(1, 0.2f);
            // The camera goes back to the player master whichever team the owner is on.
            parent.battleCamera.SetTarget(parent.playerTeam.Master, 0.2f);

            ui.ShowHud(true, false);
            // The command fires before flashCorountine is cleared, so a FlashCommand call made
            // from inside FireCommand is still dropped.
            owner.Team.FireCommand(command, owner);
            flashCorountine = null;
        }


        /// <summary>
        /// チームポジションに応じた相手対象へのメッセージ
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="type"></param>
        /// <param name="message"></param>
        public void Say(IMember owner, TalkType type, string message = null)
        {
            // Members of the enemy team produce no message at all; other teams speak only when
            // their role has a body.
            if (owner.Team.PartyColor == PartyColor.enemy) return;

            if (owner.Role.HasBody())
            {
                // A message passed in by the caller skips the TalkTable lookup keyed by owner and
                // talk type.
                message ??= TalkTable.Instance.Resolve(owner, type);
                parent.danmakuContainer.PushDanmaku(owner, message, type);
            }
        }
    }

    /// <summary>
    /// フィールドの状態へのアクセス
    /// </summary>
    /// 主にカメラへアクセスするために使う
    public class BattleEngineEnvironment : ISubEngine
    {
        BattleEngine parent;
        public void Setup(BattleEngine parent)
        {
            env = this; this.parent = parent;
        }
        public void Dispose() { env = null; }


        /// <summary>
        /// 現在のカメラへアクセスする
        /// </summary>
        /// <returns></returns>
        public BattleCamera GetMainCamera() => parent.battleCamera;

        /// <summary>
        /// バトルの条件を書き換え可能にする（FluffySession.RogueModeへの通知用）
        /// </summary>
        public void OverwriteRequire(string battleRequire) => parent.battleRequire = battleRequire;

        /// <summary>
        /// 現在の戦闘時間
        /// </summary>
        /// 戦闘していない状態でゼロのまま、戦闘が進行中であればゲーム内秒での時間
        public double BattleSec => parent.battleSec;

        /// <summary>
        /// Mirrors the last rate given to SetSpeed and starts at 1.
        /// </summary>
        public float Speed { get; private set; } = 1f;

        /// <summary>
        /// フィールド全体の減速
        /// </summary>
        public void SetSpeed(float rate)
        {
            Speed = rate;
            Time.timeScale = rate;
            // baseFixedDeltaTime is the step read once in Start, so repeated calls scale from the
            // original value instead of compounding. With base 0.02 and rate 0.1, timeScale is 0.1
            // and the step is 0.002, so physics still runs every 0.02 real seconds.
            Time.fixedDeltaTime = parent.baseFixedDeltaTime * rate; 
            CharaAnimator.AutoScale = rate;
        }

        /// <summary>
        /// The field light is baseLight times goundLight. SetEnclose drives baseLight and
        /// SetGroundLight drives goundLight; for example, 0.75 and 0.8 give 0.6.
        /// </summary>
        float baseLight = 1f;
        float goundLight = 1f;

        /// <summary>
        /// 地面の色を変更
        /// </summary>
        /// <param name="light"></param>
        public void SetGroundLight(float light)
        {
            // SetEnclose calls this with the current goundLight only to push a fresh product after
            // it has changed baseLight.
            goundLight = light;
            parent.battleField.SetEnvLight(baseLight * goundLight);
        }

        /// <summary>
        /// フィールドの属性
        /// </summary>
        public PlaceType CurrentType { get; private set; } = PlaceType.forest;

        /// <summary>
        /// 場所の属性設定、特定の歩行効果を受け取る
        /// </summary>
        /// 開幕演出による属性変換用
        /// <param name="placeType"></param>
        public void SetPlaceType(PlaceType placeType)
        {
            CurrentType = placeType;
        }

        /// <summary>
        /// 環境効果
        /// </summary>
        public BattleEnv CurrentEnv { get; private set; }

        /// <summary>
        /// 環境効果
        /// </summary>
        public void SetEnvironment(BattleEnv env, float duration = 0f)
        {
            // The old environment's status effect is removed from every character before the new
            // one is applied, so effects never stack. Setting the same environment again removes
            // it and then re-adds it.
            RefreshEnvEffect(CurrentEnv, false);
            CurrentEnv = env; RefreshEnvEffect(env, true);
            // Each environment maps to an effect, a strength, an overlay colour and a light level.
            // Rain, for example, runs the rain effect at full strength under a half-transparent
            // white overlay with light 0.75. A value with no case still becomes CurrentEnv and
            // gets its status effect, but the overlay is left unchanged.
            switch (env)
            {
                case BattleEnv.normal: SetEnvironment(null, 1f, null, 1f, duration); break;
                // Gas takes its overlay colour from the fog effect's own Color.
                case BattleEnv.gas: SetEnvironment(EffectFactory.Instance.EnvFog, 1f, EffectFactory.Instance.EnvFog.Color, 0.75f, duration); break;
                case BattleEnv.sakura: SetEnvironment(EffectFactory.Instance.EnvSakura, 1f, null, 1f, duration); break;
                case BattleEnv.rain: SetEnvironment(EffectFactory.Instance.EnvRain, 1f, new Color(1f, 1f, 1f, 0.5f), 0.75f, duration); break;
                case BattleEnv.leaf: SetEnvironment(EffectFactory.Instance.EnvLeaf, 1f, null, 0.95f, duration); break;
                case BattleEnv.snow: SetEnvironment(EffectFactory.Instance.EnvSnow, 1f, new Color(1f, 1f, 1f, 0.5f), 0.85f, duration); break;
                case BattleEnv.dark: SetEnvironment(null, 1f, new Color(0f, 0f, 0f, 0.5f), 0.75f, duration); break;
                // soul and soulL share one effect and differ only in strength, 0.3 versus 1.
                // Switching between them keeps the effect running and just restarts it at the new
                // strength.
                case BattleEnv.soul: SetEnvironment(EffectFactory.Instance.EnvSoul, 0.3f, null, 1, duration); break;
                case BattleEnv.soulL: SetEnvironment(EffectFactory.Instance.EnvSoul, 1, null, 1, duration); break;
            }
        }

        /// <summary>
        /// Environments whose StatusEffect is null are skipped. The loop reads ctrl.AllCharas, so
        /// the controller sub-engine must already be set up.
        /// </summary>
        private void RefreshEnvEffect(BattleEnv env, bool on)
        {
            if (env.StatusEffect() == null) return;
            foreach (var c in BattleEngine.ctrl.AllCharas)
            {
                (c as BattleChara)?.ApplyEnvEffect(env, on);
            }
        }

        EnvBase workingEnv;
        Coroutine encloseCoroutine;
        /// <summary>
        /// Any running overlay fade is stopped first. The previous effect is stopped only when it
        /// is a different instance; the same instance is kept and StartEnv is called on it again.
        /// </summary>
        void SetEnvironment(EnvBase env, float strength = 1f, Color? color = null, float light = 1f, float duration = 0f)
        {
            if (encloseCoroutine != null) parent.StopCoroutine(encloseCoroutine);
            if (workingEnv != null && workingEnv != env)
                workingEnv.StopEnv(duration);
            // The overlay fade takes half the duration. With duration 2, the colour and light
            // settle after 1 second while the effect transition gets the full 2.
            encloseCoroutine = parent.StartCoroutine(SetEnclose(color, light, duration/2));

            if (env != null)
            {
                env.StartEnv(parent.battleField.Limit, strength, duration);
            }
            workingEnv = env;
        }

        /// <summary>
        /// With a positive duration, the overlay colour and baseLight are interpolated over that
        /// time. If the overlay is showing, it fades to the new colour or to a transparent copy of
        /// its current colour. If it is hidden and a colour is given, it fades in from a
        /// transparent version of that colour. If it is hidden and no colour is given, only the
        /// light changes. The final state is then set exactly.
        /// </summary>
        IEnumerator SetEnclose(Color? color, float light, float duration)
        {
            if (duration > 0)
            {
                var light0 = baseLight;
                Color? before = null, after = null;
                if (parent.encloseImage.gameObject.activeSelf)
                {
                    before = parent.encloseImage.color;
                    // With a grey overlay at alpha 0.5 and no new colour, the target is the same
                    // grey at alpha 0; the hide at the end then removes it.
                    after = color ?? new Color(before.Value.r, before.Value.g, before.Value.b, 0);
                }
                else if (color != null)
                {
                    before = new Color(color.Value.r, color.Value.g, color.Value.b, 0);
                    after = color;
                    parent.encloseImage.gameObject.SetActive(true);
                    parent.encloseImage.color = before.Value;
                }
                var t = 0f;
                while (t< duration)
                {
                    // Time advances only while syncEnabled is set, so a pause or cut-in freezes
                    // the fade. Time.deltaTime follows timeScale, so SetSpeed(0.1) makes the fade
                    // take ten times longer.
                    if (parent.syncEnabled)
                    {
                        t += Time.deltaTime;
                        if (before != null) parent.encloseImage.color = Color.Lerp(before.Value, after.Value, t/duration);
                        baseLight = Mathf.Lerp(light0, light, t/duration);
                        SetGroundLight(goundLight);
                    }
                    yield return null;
                }
            }

            // A duration of zero, as Start uses, comes straight here and snaps to the final
            // overlay and light.
            if (color != null)
            {
                parent.encloseImage.gameObject.SetActive(true);
                parent.encloseImage.color = color.Value;
            }
            else
            {
                parent.encloseImage.gameObject.SetActive(false);
            }
            baseLight = light;
            SetGroundLight(goundLight);
        }


        /// <summary>
        /// 打撃エフェクト
        /// </summary>
        public void FireHitEffect(bool isAlive, bool isCritical = false)
        {
            // Camera shake depends on SystemSaveData.Vibration and differs only in its first
            // argument, 0.2 for a defeat and 0.1 for a critical. All three branches play the same
            // hit sound.
            if (!isAlive)
            {
                if (SystemSaveData.Vibration) parent.battleCamera.Vibrate(.2f, 2f);
                SoundPlayer.Ring(SE.hit);
            }
            else if (isCritical)
            {
                if (SystemSaveData.Vibration) parent.battleCamera.Vibrate(.1f, 2f);
                SoundPlayer.Ring(SE.hit);
            }
            else
            {
                SoundPlayer.Ring(SE.hit);
            }
        }

        public void LandingEffect(IMovable owner)
        {
            // A BodySize of 32 or more counts as powerful: the camera shakes without checking the
            // vibration setting, and the landing fog gets strength 2 instead of 1.
            var powerfull = owner.BodySize >= 32;
            if (powerfull) parent.battleCamera.Vibrate(.1f, 2f);
            SoundPlayer.Ring(SE.landing);
            EffectFactory.Instance.MakeLandingFog(CurrentType, owner.Position, owner.BodySize, powerfull ? 2 : 1);
            Footprint(owner);
        }

        public void Footprint(IMovable owner)
        {
            Footprint(owner.Position, owner.BodySize);
        }

        public void Footprint(Vector2 pos, int size)
        {
            // Only water places get a wave; on any other place type a footprint does nothing.
            if (CurrentType == PlaceType.water)
            {
                EffectFactory.Instance.MakeWave(pos, size);
            }
        }
    }

    /// <summary>
    /// シーンへのアクセス
    /// </summary>
    /// 主にシーン遷移で使う
    public class BattleEngineNavi : ISubEngine 
    {
        BattleEngine parent;
        public void Setup(BattleEngine parent)
        {
            navi = this; this.parent = parent;
        }

        public void Dispose() { navi = null; }

        /// <summary>
        /// 戦闘終了後に次の戦闘シーンへ進む
        /// </summary>
        public void GoNext()
        {
            // Every navigation sets phase to Finish first. FixedUpdate then runs only UpdateEvent,
            // and StartEndBattle ignores any further end.
            parent.phase = Phase.Finish;
            FluffyNavi.NextBattle(parent.battle, Transition.Default);
        }

        /// <summary>
        /// 戦闘終了後に次の戦闘シーンへ進む
        /// </summary>
        public void GoNextLast()
        {
            parent.phase = Phase.Finish;
            // Same as GoNext except for the black transition.
            FluffyNavi.NextBattle(parent.battle, Transition.Black);
        }

        /// <summary>
        /// 戦闘終了後にフィールドへ戻る
        /// </summary>
        public void ClearState()
        {
            parent.phase = Phase.Finish;
            FluffyNavi.ClearState(parent.battle.Parent);
        }

        /// <summary>
        /// ワールドマップへ戻る
        /// </summary>
        public void GoBack()
        {
            parent.phase = Phase.Finish;
            FluffyNavi.GotoWorldMap(false);
        }

        /// <summary>
        /// 指定の場所へワープする
        /// </summary>
        public void Warp(PlaceID place, Transition? transition)
        {
            parent.phase = Phase.Finish;
            FluffyNavi.Warp(place, transition);
        }

        /// <summary>
        /// 勝利報酬画面スキップ
        /// </summary>
        public void SkipResult() => parent.isSkipResult = true;

        /// <summary>
        /// 最後の戦闘かを設定する
        /// </summary>
        public void SetLastBattle(bool isLast)
        {
            // isLastBattle has three states. Null means a normal GoNext. True sets the clear flag
            // and warps to the opening. False stops the BGM and moves to the next battle with a
            // black transition.
            parent.isLastBattle = isLast;
        }

        /// <summary>
        /// 捕獲戦の敗北
        /// </summary>
        internal void GoToPrison()
        {
            // lonelyParty is one of the flags EndBattle checks before a capture, so once this has
            // run, a later capture loss takes the plain loss path instead.
            parent.phase = Phase.Finish;
            FluffySession.SaveBackup();
            FluffySession.SetEventFlag(EventFlag.lonelyParty);
            SoundPlayer.StopBGM(2f);
            BattleEngine.navi.Warp(PlaceID.prison, Transition.Warp);
        }
    }

    /// <summary>
    /// UI演出の操作
    /// </summary>
    /// HUDの非表示操作、カットイン演出、暗幕演出、メッセージボックス演出など
    public class BattleEngineUI : ISubEngine
    {
        BattleEngine parent;
        public void Setup(BattleEngine parent)
        {
            ui = this; this.parent = parent;
        }
        public void Dispose() { ui = null; }

        /// <summary>
        /// 暗幕の設定
        /// </summary>
        /// <param name="color">色</param>
        public void SetCurtain(Color? color)
        {
            // テクスチャは解除
            if (color is Color c)
            {
                // The solid-colour path clears any texture so that only the colour shows.
                parent.eventCurtain.GetComponent<RawImage>().texture = null;
                parent.eventCurtain.color = c;
                parent.eventCurtain.gameObject.SetActive(true);
            }
            else
            {
                parent.eventCurtain.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// トランジション
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="texture"></param>
        public void SetCurtain(Transform transform, Texture texture)
        {
            // With a texture, the curtain is set to white so the texture shows untinted, and the
            // transform is moved under the curtain. With no texture, the curtain is hidden and
            // made transparent, and the transform is not moved.
            if (texture != null)
            {
                SetCurtain(Color.white);
                transform.SetParent(parent.eventCurtain.transform);
            }
            else
            {
                parent.eventCurtain.color = new Color(0, 0, 0, 0);
                parent.eventCurtain.gameObject.SetActive(false);
            }
            var image = parent.eventCurtain.GetComponent<RawImage>();
            image.texture = texture;
        }

        /// <summary>
        /// 色の変化演出
        /// </summary>
        /// <param name="color"></param>
        /// <param name="sec"></param>
        /// <returns></returns>
        public IEnumerator SetCurtainFade(Color? color, float sec)
        {
            // t moves by fixedDeltaTime / sec on each fixed update, so the fade lasts sec seconds
            // of game time. For example, sec 1 with a 0.02 step takes 50 updates, and sec 0
            // finishes after one update. A null colour fades the current colour out, then hides
            // the curtain and clears its texture.
            if (color != null) parent.eventCurtain.gameObject.SetActive(true);
            var org = parent.eventCurtain.color;
            var t = 0f;
            while (t < 1f)
            {
                t = Mathf.MoveTowards(t, 1, Time.fixedDeltaTime / sec);
                if (color != null) parent.eventCurtain.color = Color.Lerp(org, color.Value, t);
                else
                {
                    var n = org;
                    // Squaring t keeps the fade-out slow at first: at t 0.5, 75 percent of the
                    // starting alpha remains.
                    n.a = Mathf.Lerp(org.a, 0, t * t);
                    parent.eventCurtain.color = n;
                }
                yield return new WaitForFixedUpdate();
            }
            if (color == null)
            {
                parent.eventCurtain.GetComponent<RawImage>().texture = null;
                parent.eventCurtain.gameObject.SetActive(false);
            }
        }

        public void AddCurtainObj(Transform obj)
        {
            obj.SetParent(parent.eventCurtain.transform, false);
        }

        /// <summary>
        /// HUD表示
        /// </summary>
        /// <param name="show">表示</param>
        /// <param name="animation"></param>
        public void ShowHud(bool show, bool animation)
        {
            // With an enemy team level of zero, the team bars are never shown, but hiding them
            // always works. The message HUD follows every call.
            if (parent.enemyTeam.Level > 0 || !show)
            {
                parent.playerTeamHud.Show(show, animation);
                parent.enemyTeamHud.Show(show, animation);
            }
            ShowMessageHud(show, animation);
        }

        /// <summary>
        /// フキダシ演出
        /// </summary>
        /// <param name="show">表示</param>
        /// <param name="animation"></param>
        public void ShowMessageHud(bool show, bool animation)
        {
            parent.danmakuContainer.Show(show, animation);
        }

        public void SyncHud(bool enabled)
        {
            parent.danmakuContainer.UpdateEnabled = enabled;
        }

        /// <summary>
        /// カットイン演出
        /// </summary>
        /// <param name="chara"></param>
        /// <param name="name"></param>
        /// <param name="pose"></param>
        /// <returns></returns>
        public IEnumerator ShowCutInEffect(IMember chara, string name, Pose pose)
        {
            // Disabling the component runs OnDisable, which calls SyncEnabled(false), and stops
            // FixedUpdate, so the field is frozen for the whole cut-in. Enabling it again runs
            // OnEnable, which resumes everything.
            parent.enabled = false;
            yield return parent.cutInEffect.Show(chara, name, pose);
            parent.enabled = true;
        }

        public IEnumerator PopFlowerMenu(List<FlowerSeed> seeds, List<FlowerBubObject> bubs = null)
        {
            // The menu prefab is loaded under msgContainer and polled each frame until the task
            // completes. The menu's Show coroutine is then run to its end.
            var task = AddressablePrefabLoader.LoadAsync<FlowerMenu>(null, parent.msgContainer.transform);
            yield return new WaitUntil(() => task.IsCompleted);
            var menu = task.Result;
            yield return menu.Show(seeds, bubs);
        }

        public IEnumerator PopForgeMenu()
        {
            return PopMenuAsync(FluffyMenu.ForgeMenu);
        }

        public IEnumerator PopWarpMenu(List<EffectWarp> warps)
        {
            var task = AddressablePrefabLoader.LoadAsync<WarpMenu>(null, parent.msgContainer.transform);
            yield return new WaitUntil(() => task.IsCompleted);
            var menu = task.Result;
            yield return menu.Show(warps);
        }

        public IEnumerator PopLayoffMenu()
        {
            return PopMenuAsync(FluffyMenu.LayoffMenu);
        }

        public IEnumerator PopGameResultMenu()
        {
            return PopMenuAsync(FluffyMenu.GameResultMenu);
        }

        /// <summary>
        /// Neither this method nor its callers contain yield, so FluffyNavi.Pop opens the menu as
        /// soon as the method is called, not when the caller first iterates. The MenuWaiter is
        /// created before the pop, and its Wait enumerator is returned.
        /// </summary>
        private IEnumerator PopMenuAsync(FluffyMenu menu)
        {
            var msg = new MenuWaiter(menu);
            FluffyNavi.Pop(menu, parent);
            return msg.Wait();
        }

        public DialogFactory msg => parent.msgContainer;
    }
    #endregion

    #region インスペクタで管理する

    [SerializeField] BattleCamera battleCamera;
    [SerializeField] BattleField battleField;
    [SerializeField] TeamObject playerTeam;
    [SerializeField] TeamObject enemyTeam;
    [SerializeField] TeamObject npcTeam;
    [SerializeField] StartCaller startCaller;
    [SerializeField] LoseCurtain closeCurtain;
    [SerializeField] Graphic eventCurtain;
    [SerializeField] EventSkipIndicator skipIndicator;
    [SerializeField] ResultWindow resultWindow;
    [SerializeField] TeamStatusBar playerTeamHud;
    [SerializeField] TeamStatusBar enemyTeamHud;
    [SerializeField] DanmakuContainer danmakuContainer;
    [SerializeField] CutInEffect cutInEffect;
    [SerializeField] Graphic encloseImage;
    [SerializeField] DialogFactory msgContainer;

    /// <summary>
    /// The normal order is BeginEvent, then StartCall, then Battle, then Finish. EndBattle or any
    /// navigation call sets Finish.
    /// </summary>
    enum Phase
    {
        BeginEvent, StartCall, Battle, Finish
    }
    [SerializeField] Phase phase;
    Coroutine endCoroutine;
    /// <summary>
    /// Bit flags for ends already started: 1 for a win and 2 for a loss. Each result can start only
    /// once, but a loss can still replace a running win and the other way round.
    /// </summary>
    int startedEnd;

    #endregion

    #region バトルロジック
    public static DialogFactory msg => ui.msg;

    /// <summary>
    /// A static, so it carries over between scenes. It skips only the opening event and is cleared
    /// when that event ends.
    /// </summary>
    public static bool needsSkipEvents;

    /// <summary>
    /// False while the engine is paused or disabled. UpdateBattle, SetEnclose's fade and the
    /// IUpdateSync children all follow it.
    /// </summary>
    bool syncEnabled = true;
    float baseFixedDeltaTime;
    float battleSec;
    StoryData.Battle battle;
    string battleRequire;
    EventPlayer eventPlayer;
    /// <summary>
    /// Start sets this to false when the enemy team is empty. That case skips history, item pickup
    /// and the result window.
    /// </summary>
    bool isBattle = true;

    void MakeSubEngine<T>() where T : ISubEngine, new()
    {
        var e = new T();
        e.Setup(this);
        subEngines.Add(e);
    }

    readonly List<ISubEngine> subEngines = new();

    /// <summary>
    /// 子サブエンジンをそろえる
    /// </summary>
    void SetupSubEngines()
    {
        // The controller is created before Start calls env.SetEnvironment, which goes through
        // ctrl.AllCharas. Every handle exists before Start uses any of them.
        MakeSubEngine<BattleEngineNavi>();
        MakeSubEngine<BattleEngineController>();
        MakeSubEngine<BattleEngineUI>();
        MakeSubEngine<BattleEngineEnvironment>();
    }

    private void OnDestroy()
    {
        // Each Dispose clears its static handle, so no stale sub-engine stays reachable after the
        // scene ends.
        subEngines.ForEach(sub => sub.Dispose());
    }

    BalloonFactory balloons => SingletonMonoBehaviour<BalloonFactory>.Instance;

    private void Start()
    {
        // Event mode switches physics to script simulation, which lets InitPositions step physics
        // by hand further down.
        SetEventMode(true);     // イベントの待機

        SetupSubEngines();

        // 戦闘開始前にアクセスしないオブジェクト
        startCaller.gameObject.SetActive(false);
        closeCurtain.gameObject.SetActive(false);
        eventCurtain.gameObject.SetActive(false);
        skipIndicator.gameObject.SetActive(false);
        resultWindow.gameObject.SetActive(false);
        cutInEffect.gameObject.SetActive(false);

        // debug
        DebugHud.Instance.StartDebug();
        // 戦闘用意
        battle = FluffySession.BeganBattle;

        // フィールド設置
        var placeType = battle.PlaceType;
        // The field is loaded before the environment is set, because the effect's StartEnv takes
        // battleField.Limit.
        battleField.Load(battle.FieldName);
        env.SetPlaceType(placeType);
        env.SetEnvironment(battle.env, 0f);

        // 出撃設置
        playerTeam.Setup(FluffySession.ActiveTeam);

        // 敵設置
        if (battle.enemy.members.Count == 0)
        {
            // 敵チームをまっさら化
            enemyTeam.Setup(null);
        }
        else
        {
            // 敵ランクと、敵ランクと味方レベルの平均との高い方で敵勢力を配置する
            var estRank = Mathf.Max(battle.enemy.rank,
                Mathf.FloorToInt((battle.enemy.rank + playerTeam.Master.OrgData.level - 1) / 2));
            Debug.Log(string.Format("battle rank {0} = ({1} + {2}) / 2",
                estRank, battle.enemy.rank, playerTeam.Master.OrgData.level));
            enemyTeam.Setup(battle.enemy, estRank);
        }

        playerTeam.Master.AddMasterRole();
        // An empty enemy team has no master, hence the null check; the player master is used
        // without one.
        enemyTeam.Master?.AddMasterRole();

        playerTeam.ArrangeFormation(battleField.DefaultPlayerPos);
        enemyTeam.ArrangeFormation(battleField.DefaultEnemyPos);

        // Both masters get AddFix, two physics steps run by hand, and then ReleaseFix is called. A
        // null master, such as on an empty enemy team, is skipped.
        InitPositions(playerTeam.Master as BattleChara, enemyTeam.Master as BattleChara);

        battleCamera.SetLimit(battleField.Limit);
        battleCamera.SetTarget(playerTeam.Master);

        phase = Phase.BeginEvent;

        // イベントモードを開始する
        eventPlayer = GetComponent<EventPlayer>();
        eventPlayer.Setup(battle.script);
        eventPlayer.StartBeginEvent();

        // This is the step that SetSpeed later scales from.
        baseFixedDeltaTime = Time.fixedDeltaTime;
        ctrl.UpdateBattleScale();

        // The enemy team is counted after setup. With no enemies, the player team is put into
        // event mode and RefreshKnowns is skipped.
        isBattle = enemyTeam.AllCharas.Count > 0;

        if (!isBattle)
        {
            // プレイヤーチームをイベントチーム扱い
            playerTeam.SetEventMode();
        }
        else
        {
            playerTeam.RefreshKnowns();
            enemyTeam.RefreshKnowns();
        }

        SystemSaveData.Save();
        // The start caller is only prepared here. UpdateEvent starts it once the opening event has
        // finished.
        startCaller.Setup(battleField, battle, battleRequire, playerTeam, enemyTeam);

    }

    private void InitPositions(BattleChara player, BattleChara enemy)
    {
        if (player != null) player.AddFix();
        if (enemy != null) enemy.AddFix();

        for (var i = 0; i < 2; i++) Physics2D.Simulate(Time.fixedDeltaTime);

        if (player != null) player.ReleaseFix();
        if (enemy != null) enemy.ReleaseFix();
    }

    /// <summary>
    /// 戦闘シーンの主要ゲームループ
    /// </summary>
    void FixedUpdate()
    {
        // BeginEvent and Finish both run UpdateEvent, so end events and skipping work after the
        // battle as well. The camera updates in every phase.
        switch (phase)
        {
            case Phase.BeginEvent: UpdateEvent(); break;
            case Phase.StartCall: UpdateStart(); break;
            case Phase.Battle: UpdateBattle(); break;
            case Phase.Finish: UpdateEvent(); break;
        }

        battleCamera.UpdateCamera();
    }

    private void LateUpdate()
    {
        // Clamping is off in event mode. Any live member outside InnerLimit is moved to the
        // nearest edge; for example, x 12 against an xMax of 10 becomes 10.
        if (isEventMode) return;
        var limit = battleField.InnerLimit;
        foreach (var m in ctrl.AllCharas)
        {
            if (m.State.IsAlive())
            {
                var p = m.Position;
                if (!limit.Contains(p))
                {
                    p.x = Mathf.Clamp(p.x, limit.xMin, limit.xMax);
                    p.y = Mathf.Clamp(p.y, limit.yMin, limit.yMax);
                    m.Position = p;
                }
            }
        }
    }

    /// <summary>
    /// イベントモード
    /// </summary>
    void UpdateEvent()
    {
        if (eventPlayer.IsPlaying)
        {
            skipIndicator.IsSkippable = eventPlayer.IsSkippable;
            // A fired skip ends the event and returns early, so this tick does not also apply the
            // needsSkipEvents check.
            if (skipIndicator.IsSkipFired)
            {
                eventPlayer.Skip();
                return;
            }
            if (phase == Phase.BeginEvent && needsSkipEvents)
            {
                // スキップ指定があれば開始イベントをスキップ
                eventPlayer.Skip();
            }
        }
        else
        {
            skipIndicator.Close();
            if (phase == Phase.BeginEvent)
            {
                needsSkipEvents = false;
                phase = Phase.StartCall;
                // Phase has already moved to StartCall before this check, so the opening event is
                // not handled again.
                if (enemyTeam.ActiveCharas.Count == 0) return;  // 敵が自爆した場合
                startCaller.StartCall();
            }
        }
    }

    /// <summary>
    /// 開始演出
    /// </summary>
    void UpdateStart()
    {
        // Waits until the start caller has deactivated itself.
        if (startCaller.gameObject.activeSelf) return;
        phase = Phase.Battle;
        // Battle music starts only if nothing is playing, so a track started by the opening event
        // keeps playing.
        if (!SoundPlayer.IsPlayingBGM) SoundPlayer.Play(BGM.battle1);

        playerTeamHud.Setup(playerTeam);
        enemyTeamHud.Setup(enemyTeam);
        ui.ShowHud(true, true);
        foreach (var chara in ctrl.AllCharas) chara.UpdatePassiveSkill();

        // Leaving event mode hands physics back to automatic updates, turns on LateUpdate clamping
        // and sets CharaAnimator.InDelayAction.
        SetEventMode(false);
    }

    bool isEventMode;

    /// <summary>
    /// 戦闘シーンのゲームループ
    /// </summary>
    void UpdateBattle()
    {
        // While sync is off the whole tick is skipped, and battleSec does not advance.
        if (!syncEnabled) return;

        // 禁術ポーズ
        if (!playerTeam.IsCommandRunning && !enemyTeam.IsCommandRunning)
        {
            if (FluffyInput.IsDown(CButton.Pause))
            {
                SoundPlayer.Ring(SE.ok);
                FluffyNavi.Pop(FluffyMenu.BattlePauseMenu, this);
                return;
            }

            // 禁術表示
            if (FluffyInput.IsDown(CButton.ShiftR) && playerTeam.IsOrderable)
            {
                SoundPlayer.Ring(SE.ok);
                FluffyNavi.Pop(FluffyMenu.BattleOrderMenu, this);
                return;
            }

            // 戦闘ポーズ
            if (FluffyInput.IsDown(CButton.Menu) || FluffyInput.IsDown(CButton.Cancel))
            {
                SoundPlayer.Ring(SE.pause);
                FluffyNavi.Pop(FluffyMenu.BattleMenu, this);
                return;
            }
        }

        // fixedDeltaTime is scaled along with speed, so this adds up game seconds. At speed 0.1
        // each step adds 0.002.
        battleSec += Time.fixedDeltaTime;

        // Each stage runs over every character before the next stage starts, so every Think sees
        // the results of all UpdateBegin calls and both team actions.
        foreach (var c in ctrl.AllCharas) c.UpdateBegin();     // 更新開始判定
        foreach (var c in ctrl.AllCharas)
        {
            // The position is rounded to the nearest integer cell. RectInt.Contains excludes the
            // max edge, so with an xMax of 20, x 19.6 rounds to 20 and counts as out.
            if (!battleField.Limit.Contains(UnityEngine.Vector2Int.RoundToInt(c.Position)))
            {
                c.OutOfBattle();    // 戦場離脱
            }
        }
        playerTeam.Action();    // 禁術発動
        enemyTeam.Action();
        foreach (var c in ctrl.AllCharas) c.Think();   // AI判定
        foreach (var c in ctrl.AllCharas) c.Action();  // 行動
        foreach (var c in ctrl.AllCharas) c.UpdateEnd();  // 更新終了判定
    }

    private void OnEnable() => SyncEnabled(true);

    private void OnDisable() => SyncEnabled(false);

    /// <summary>
    /// OnEnable runs before Start, which is why ui may still be null here. The true argument also
    /// reaches inactive children. The physics mode is also written by SetEventMode, and whichever
    /// runs last decides it.
    /// </summary>
    private void SyncEnabled(bool enabled)
    {
        syncEnabled = enabled;
        foreach (var sync in GetComponentsInChildren<IUpdateSync>(true))
        {
            sync.UpdateEnabled = enabled;
        }
        if (ui != null) ui.SyncHud(enabled);
        Physics2D.simulationMode = enabled ? SimulationMode2D.Update : SimulationMode2D.Script;
    }

    void SetEventMode(bool on)
    {
        isEventMode = on;
        Physics2D.simulationMode = on ? SimulationMode2D.Script : SimulationMode2D.Update;
        CharaAnimator.InDelayAction = !on;
    }

    /// <summary>
    /// バトル終了
    /// </summary>
    /// <param name="target"></param>
    /// <param name="win"></param>
    void StartEndBattle(IMember target, bool win)
    {
        // Ends are ignored during the opening event and after Finish. For example, after a win has
        // started (startedEnd 1), a player wipe still passes the check with flag 2: it stops the
        // win coroutine and starts the loss. A second win request is ignored.
        var stateFlag = (win ? 1 : 2);
        if (phase == Phase.Finish || phase == Phase.BeginEvent || ((startedEnd & stateFlag) > 0)) return;
        startedEnd |= stateFlag;
        
        if (endCoroutine != null)
        {
            // EndBattle locks input when it begins, so the lock is released before that coroutine
            // is stopped.
            FluffyInput.Release();
            StopCoroutine(endCoroutine);
        }
        endCoroutine = StartCoroutine(EndBattle(target, win));
    }

    bool? isLastBattle;

    bool isSkipResult;

    IEnumerator EndBattle(IMember target, bool win)
    {
        FluffyInput.Lock();

        // Any earlier slowdown is reset first. Slow motion at 0.1 then lasts two real seconds,
        // because realtime waits ignore timeScale, before normal speed and zoom return.
        env.SetSpeed(1f);
        SoundPlayer.StopBGM(0.1f);
        battleCamera.SetTarget(target, 0.2f);
        battleCamera.SetZoom(2, 0.1f);
        foreach (var c in ctrl.AllCharas) c.StopThink();
        ui.ShowHud(false, false);

        env.SetSpeed(0.1f);
        yield return new WaitForSecondsRealtime(2f);
        env.SetSpeed(1f);
        battleCamera.SetZoom(1, 0.5f);
        yield return new WaitForSecondsRealtime(2f);


        // From here on StartEndBattle ignores every call, so a result can only be reversed during
        // the first four real seconds.
        phase = Phase.Finish;
        env.SetGroundLight(1f);

        // イベントモードを開始する
        SetEventMode(true);
        SystemSaveData.Save();
        FluffyInput.Release();

        if (win)
        {
            yield return enemyTeam.CleanAll(.9f);
            battleCamera.SetTarget(playerTeam.Master, 0.2f);
            yield return battleCamera.WaitPan();

            SoundPlayer.Play(BGM.win_jingle);
            var result = UpdateParty(true);
            foreach (var m in playerTeam.AllCharas) m.PoseWin();

            // The result window appears only in a real battle that is neither skipped nor the last
            // battle. Otherwise a three-second pause takes its place.
            var showResult = isBattle && !isSkipResult && isLastBattle != true;
            if (isLastBattle == true)
            {
                FluffySession.SetClearFlag();
            }
            if (showResult)
            {
                yield return new WaitForSecondsRealtime(1f);
                yield return resultWindow.ShowResult(result);
                resultWindow.gameObject.SetActive(false);
            }
            else
            {
                yield return new WaitForSecondsRealtime(3f);
            }

            // ローグモード
            if (FluffySession.IsRogueMode)
            {
                yield return RogueEngine.ShowFlowers();
            }

            if (eventPlayer.StartEndEvent())
            {
                yield return new WaitUntil(() => !eventPlayer.IsPlaying);
                // If the end event moved the session to another place, the coroutine waits forever
                // here, so none of the navigation below runs.
                if (battle.Parent.Parent.id != FluffySession.CurrentPlaceId)
                {
                    // イベントで別の場所に転送された時はここで止める
                    yield return new WaitUntil(() => false);
                }
            }

            // 体験版の締め
            if (FluffyApp.IsDemo && FluffySession.CurrentPlaceId == PlaceID.pillar0 && FluffySession.HasEventFlag(EventFlag.pillar0))
            {
                yield return ui.SetCurtainFade(Color.black, 1);
                yield return new WaitForSeconds(1);
                SoundPlayer.Play(BGM.ending);
                yield return msgContainer.PopMessage(null, "体験ばん", FluffyApp.Title+"体験ばんは\nここまでです！", "続きはせいひんばんで\nお楽しみください！", "遊んでくれてありがとう！");
                FluffyNavi.BackToTitle();
                yield break;
            }

            // This follows the three states that SetLastBattle sets.
            if (isLastBattle != null)
            {
                if (isLastBattle == true)
                {
                    navi.Warp(PlaceID.opening, Transition.Black);
                }
                else
                {
                    SoundPlayer.StopBGM(2f);
                    navi.GoNextLast();
                }
            }
            else
            {
                SoundPlayer.StopBGM(2f);
                navi.GoNext();
            }
        }
        else
        {
            yield return new WaitForSecondsRealtime(1);
            SoundPlayer.Play(BGM.lose);
            // A capture needs tryCapture set, lonelyParty and zomber unset, the prison not yet
            // opened, and an owl on the enemy team to speak. Otherwise the plain loss curtain
            // runs, and UpdateParty is not called on that path.
            if (FluffySession.HasEventFlag(EventFlag.tryCapture)
                && !FluffySession.HasEventFlag(EventFlag.lonelyParty)
                && !FluffySession.HasEventFlag(EventFlag.zomber)
                && !FluffySession.IsOpenedPlace(PlaceID.prison))
            {
                // 捕獲された場合は牢屋へ連行される
                var owl = enemyTeam.PickSpeaker(CharaRace.owl) as BattleChara;
                if (owl != null)
                {
                    UpdateParty(false);
                    yield return closeCurtain.ShowLose(true);
                    yield return balloons.PopVoice(owl, "よーし\nつれてけー");
                    navi.GoToPrison();
                    yield break;
                }
            }
            yield return closeCurtain.ShowLose();
        }
    }

    /// <summary>
    /// Builds the result record (history, picked-up items, growth, newcomers, one random recruit,
    /// the dead and used commands) and hands the surviving team and the dead to
    /// FluffySession.BattleUpdateResult, which returns the new party power.
    /// </summary>
    private ResultRawData UpdateParty(bool win)
    {
        var result = new ResultRawData();

        var outTeam = new List<CharaData>();    // 戦闘帰還者

        if (isBattle)
        {
            // 出撃者のバトル経験値を更新する
            foreach (var m in playerTeam.AllCharas)
            {
                m.RecordHistory(HistoryKey.battles);
                m.TryUnlockSkill();
            }

            // フィールドに残ったアイテムは自動で回収される
            foreach (var c in ItemCharaFactory.Instance.GetComponentsInChildren<ItemChara>(true))
            {
                if (c.Item != null) FluffySession.BattlePickItem(c.Item.Value, false);
            }
        }

        // The enemy level is rounded up; for example, 3.2 gives growth rank 4.
        var battleRank = Mathf.CeilToInt(enemyTeam.Level);
        Debug.Log(string.Format("Battle grow level: {0}", battleRank));

        foreach (var m in playerTeam.AllCharas)
        {
            // Members whose role is not teamed are left out of the returning team. Only the newer
            // role is listed in result.newer.
            if (!m.Role.IsTeamed())
            {
                if (m.Role == MemberRole.newer)
                {
                    result.newer.Add(m.OrgData);
                }
                continue;
            }
            CharaData grow;
            var orgData = m.OrgData;
            // On growth, the grown data replaces the original in the returning team and the before
            // and after pair is recorded.
            if (BattleMath.TryGrow(orgData, battleRank, out grow))
            {
                result.grows.Add((m.OrgData, grow));
                outTeam.Add(grow);
            }
            else
            {
                outTeam.Add(m.OrgData);
            }
        }
        // Members who left the field do not grow. Every one of them who is not teamed, whatever
        // their role, goes to result.newer.
        foreach (var m in playerTeam.OutCharas)
        {
            if (m.Role.IsTeamed()) outTeam.Add(m.OrgData);
            else result.newer.Add(m.OrgData);
        }

        // 勝利後の加入チェック（パーティ加入枠が空いてる場合）
        if (win && FluffySession.IsBattlePartyJoinable())
        {
            var flags = new HashSet<CharaFamily>();
            foreach (var family in (CharaFamily[])Enum.GetValues(typeof(CharaFamily)))
            {
                EventFlag? flag = CharaRaceExt.AuthKey(family);
                if (flag != null && FluffySession.HasEventFlag(flag.Value)) flags.Add(family);
            }
            if (flags.Count > 0)
            {
                var joins = new List<CharaData>();
                var list = enemyTeam.AllCharas;
                foreach (var c in list)
                {
                    // TryJoin is given the size of the whole enemy team. Of all the candidates, at
                    // most one joins, picked at random.
                    if (c.IsScoutable() && flags.Contains(c.OrgData.Race.Family()) && BattleMath.TryJoin(c.OrgData, list.Count))
                    {
                        joins.Add(c.OrgData);
                    }
                }
                if (joins.Count > 0) result.joins.Add(Util.RandItem(joins));
            }
        }

        // Only dead player members that have a body are recorded, each paired with its role.
        result.deads.AddRange(playerTeam.DeadCharas.FindAll(m => m.Role.HasBody()).ConvertAll(m => (m.OrgData, m.Role)));

        {
            var dead = new List<CharaData>();
            dead.AddRange(result.deads.ConvertAll(d => d.Item1));
            // The dead list passed on holds both the recorded player deaths and every dead enemy.
            dead.AddRange(enemyTeam.DeadCharas.ConvertAll(m => m.OrgData));
            result.formation = enemyTeam.Formation;
            result.flashed.AddRange(playerTeam.CmdDeck.Flashed);
            result.newPartyPower = FluffySession.BattleUpdateResult(outTeam, dead, result);
        }
        return result;
    }
    #endregion
}
