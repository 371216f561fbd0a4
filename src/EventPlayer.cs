/*
 * Plays the begin or end event script for the set script name as a coroutine over parsed commands.
 * StartEvent loads e_<script>_begin or e_<script>_end, prepares the battle, then runs each command
 * in order and waits on timed ones. A SystemReadyCmd marked skippable stores the remaining
 * commands, and Skip then replays them in skip mode within one call. EndEvent restores the battle
 * screen only while the playback still counts as a begin event, and it always clears the running
 * state and character tags.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// イベント再生
/// </summary>
public class EventPlayer : MonoBehaviour
{
    [SerializeField, Disabled]
    private string script;
    private bool isBeginEvent = true;
    private Coroutine eventRoutine;
    private List<EventCmd> skipCmds;
    
    public bool IsPlaying { get; set; }
    
    public void Setup(string script)
    {
        this.script = script;
    }

    public bool StartBeginEvent()
    {
        return StartEvent(true);
    }
    public bool StartEndEvent()
    {
        return StartEvent(false);
    }

    private bool StartEvent(bool isBeginEvent)
    {
        // An empty script name means there is no event, and so does a missing asset.
        if (script == "")
            return false;

        // Tags from an earlier event are cleared before loading, so the new script can set the
        // same tags again.
        EventParser.ClearCharaTags();
        
        string name = "e_" + script + (isBeginEvent ? "_begin" : "_end");
        Debug.Log("event " + name);
        var cmds = EventParser.Load(name);
        if (cmds == null)
            return false;
        
        this.isBeginEvent = isBeginEvent;
        eventRoutine = StartCoroutine(StartEvent(cmds));
        return true;
    }

    private IEnumerator StartEvent(List<EventCmd> cmds, bool skip = false)
    {
        if (!skip)
        {
            IsPlaying = true;
            skipCmds = null;

            if (!isBeginEvent)
            {
                // 終了イベントでキャラがアクションしないように
                foreach (var chara in BattleEngine.ctrl.PlayerTeam.AllCharas)
                {
                    if (chara is IEventChara eventChara)
                        eventChara.SetEventAction(CharaAction.Stop);
                }
            }
            else if (cmds.Exists(cmd => cmd is ICloseEvent))
            {
                // A begin event that contains a close event is treated as an end event from the
                // start, so EndEvent won't restore the battle screen.
                isBeginEvent = false;
            }

            // 戦闘中にメニューイベントがある場合、戦闘を閉じていったん戦闘前の状態に戻す。
            if (cmds.Exists(cmd => cmd is IMenuEvent))
            {
                FluffySession.CloseBattle();
            }
            
            var bgmCmd = cmds.Find(cmd => cmd is SystemBgmCmd) as SystemBgmCmd;
            if (bgmCmd != null)
            {
                // BGMロード中にイベントが始まることがあるのでロードして待つ
                SoundPlayer.Load(bgmCmd.Source);
            }
        }

        // When skipping an end event, only IDontSkipEvent and nested commands run; all other
        // commands are passed over.
        bool endSkip = !isBeginEvent && skip;
        for (int i = 0; i < cmds.Count; i++)
        {
            var cmd = cmds[i];

            // exit コマンドが出てきたら終了 (スキップ対象にしない)
            if (cmd is SystemExitCmd)
                break;

            // 開始イベントで最初に処理されるメニュー以外の画面
            if (isBeginEvent && cmd is ICloseEvent) isBeginEvent = false;

            if (endSkip)
            {
                if (cmd is not IDontSkipEvent && cmd is not INestCmd)
                    continue;
            }

            // 同期的なコマンドはスキップ時でも常に実行
            if (cmd is ISyncableEvent syncable)
            {
                // Syncable commands run immediately in both modes. When skipping, other commands
                // get one MoveNext, which runs them up to their first yield; otherwise the
                // coroutine waits for them.
                syncable.ExecuteSync(skip);
            }
            else if (skip)
            {
                cmd.Execute(true)?.MoveNext();
            }
            else
            {
                yield return cmd.Execute(skip);
            }

            // ネストするコマンドを挿入
            if (cmd is INestCmd nested && nested.Cmds != null)
            {
                // Nested commands are inserted right after the current one, so they run next and
                // are also copied into skipCmds by a later ready command.
                cmds.InsertRange(i + 1, nested.Cmds);
            }

            // プレイヤーが操作できるようになったタイミングでスキップ残りを登録
            if (!skip && cmd is SystemReadyCmd ready && ready.Skippable)
            {
                // Only the commands after the ready command are saved, and saving them makes
                // IsSkippable true.
                skipCmds = cmds.Skip(i + 1).ToList();
            }
        }

        EndEvent();
    }
    
    private void EndEvent()
    {
        if (eventRoutine is not null)
            StopCoroutine(eventRoutine);
        
        if (isBeginEvent)
        {
            // うめきばちを終了すると環境音が止まらないので強制停止
            SoundPlayer.StopAllSe();
        
            // 戦闘画面に戻す
            var camera = BattleEngine.env.GetMainCamera();
            camera.SetZoom(1);
            camera.StopVibration();
            camera.SetTarget(BattleEngine.ctrl.PlayerTeam.Master);
            camera.UpdateCamera();
            
            // 吹き出しを消す
            BalloonFactory.Instance.CloseAll();
            BattleEngine.msg.CloseAll();
        
            // Tint
            BattleEngine.ui.SetCurtain(null);

            // 植物の削除
            TreeCmd.DestroyTree();

            // エフェクトを消す
            EffectFactory.Instance.ClearAll();
            
            // キャラを元に戻す
            foreach (IMember member in BattleEngine.ctrl.AllCharas)
            {
                // Characters left faded are made fully visible again.
                if (member.Alpha < 1)
                    member.Alpha = 1;

                if (member is IEventChara eventChara)
                {
                    if (!eventChara.State.IsLockState() && eventChara.State.IsAlive())
                    {
                        eventChara.SetEventAction(CharaAction.Idling, Util.Rand(0, 100)); // 瞬きが一斉にならないように開始をずらす
                    }
                }
                    
                member.gameObject.SetActive(true);
            }
        }

        eventRoutine = null;
        skipCmds = null;
        IsPlaying = false;
        EventParser.ClearCharaTags();
    }

    public bool IsSkippable => skipCmds != null;

    public bool Skip()
    {
        if (!IsSkippable || eventRoutine is null)
            return false;
        StopCoroutine(eventRoutine);
        eventRoutine = null;
        // In skip mode the loop never yields, so this single MoveNext runs every remaining command
        // and EndEvent before it returns.
        StartEvent(skipCmds, true)?.MoveNext(); // スキップ中に同期処理
        return true;
    }
}
