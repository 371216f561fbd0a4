/*
 * Drives scene changes and overlay menus for the game flow, keeping FluffySession in step with the
 * transition curtain. Every scene change goes through StartScene, which refuses to start while a
 * transition or overlay load is running, then disables the current EventSystem and records the
 * target scene. Battle entry points update the session first and then start the battle scene.
 * NextBattle, ClearState and a warp without a transition also write an autosave.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using static StoryData;

public class FluffyNavi
{
    public static FluffyScene CurrentSceneName { get; private set; }
    /// <summary>
    /// The scene is looked up by the enum's name, so scene names must match the FluffyScene values.
    /// </summary>
    public static Scene CurrentScene => SceneManager.GetSceneByName(CurrentSceneName.ToString());
    public static bool IsTransitioning => (curtain?.IsRunning ?? false) || Overlay.IsLoading;

    private static TransitionCurtain curtain;

    private static void StartScene(FluffyScene scene, Transition transition = Transition.Default)
    {
        if (IsTransitioning)
        {
            Debug.LogWarning($"画面遷移が立て込んでいます！ {(FluffyScene)scene}");
            return;
        }

        if (EventSystem.current != null)
        {
            EventSystem.current.enabled = false;
        }

        // The curtain is created on first use and reused after that.
        if (curtain == null)
        {
            TransitionCurtain.NewSingleton();
            curtain = TransitionCurtain.Instance;
        }

        // The name is recorded before the transition starts, so CurrentSceneName already names the
        // target while the transition runs.
        CurrentSceneName = scene;
        curtain.StartTransition(scene.ToString(), transition);
    }

    public static void StartGame()
    {
        SoundPlayer.StopBGM(1);
        FluffySession.Initialize(FluffySession.GameMode.story);
        StartBattle(FluffySession.GetActiveState(FluffySession.CurrentPlace).battles[0]);
    }

    public static void StartRogue()
    {
        SoundPlayer.StopBGM(1);
        FluffySession.Initialize(FluffySession.GameMode.rogue);
        StartBattle(FluffySession.GetActiveState(FluffySession.CurrentPlace).battles[0]);
    }

    public static void ResumeGame(PlaySaveData data)
    {
        SoundPlayer.StopBGM(1);
        FluffySession.Initialize(data);
        // If the restored session is in battle, that battle resumes at its stored index; otherwise
        // the world map is shown.
        if (FluffySession.IsBattle)
            StartBattle(FluffySession.GetActiveState(FluffySession.CurrentPlace).battles[data.battling.battleIndex]);
        else
            StartScene(FluffyScene.WorldScene);
    }

    public static void StartBattle(Battle battle, Transition transition = Transition.Default)
    {
        BattleEngine.needsSkipEvents = false;
        FluffySession.WillBeginBattle(battle);
        StartScene(FluffyScene.BattleScene, transition);
    }

    public static void RetryBattle()
    {
        SoundPlayer.StopBGM(1);
        // A retry sets the skip-events flag, unlike StartBattle, which clears it.
        BattleEngine.needsSkipEvents = true;
        FluffySession.WillRetryBattle();
        StartScene(FluffyScene.BattleScene);
    }

    public static void BackToTitle()
    {
        SoundPlayer.StopBGM(1);
        FluffySession.Clear();
        StartScene(FluffyScene.TitleScene);
    }

    public static void GotoWorldMap(bool win)
    {
        SoundPlayer.StopBGM(1);
        FluffySession.DidEndBattle(win);
        StartScene(FluffyScene.WorldScene);
    }

    public static void Pop(FluffyMenu menu, MonoBehaviour from)
    {
        if (IsTransitioning)
        {
            Debug.LogWarning($"画面遷移が立て込んでいます！ {(FluffyMenu)menu}");
            return;
        }

        // The overlay coroutine runs on the caller's MonoBehaviour, so it stops if that object is
        // destroyed or deactivated.
        from.StartCoroutine(Overlay.Pop(menu.ToString(), from));
    }

    public static void PopSlotMenu(SaveLoadMenu.Mode mode, MonoBehaviour from)
    {
        SaveLoadMenu.sMode = mode;
        Pop(FluffyMenu.SaveLoadMenu, from);
    }

    public static void NextBattle(Battle clearBattle, Transition transition = Transition.Default)
    {
        var nextIndex = clearBattle.index + 1;
        var battles = clearBattle.Parent.battles;

        // For example, with three battles, clearing index 2 gives nextIndex 3, so the whole state
        // is cleared and the world map follows.
        if (nextIndex >= battles.Count)
        {
            ClearState(clearBattle.Parent);
            return;
        }

        StartBattle(battles[nextIndex], transition);
        // The autosave runs after StartBattle has called WillBeginBattle for the next battle.
        FluffySession.Save(Slot.auto);
    }

    public static void ClearState(State clearState)
    {
        FluffySession.SetClear(clearState);
        GotoWorldMap(true);
        FluffySession.Save(Slot.auto);
    }

    public static void Warp(PlaceID placeId, Transition? transition)
    {
        FluffySession.DidEndBattle(true);
        FluffySession.AddOpenPlace(placeId);
        FluffySession.CurrentPlaceId = placeId;

        if (transition.HasValue)
        {
            // With a transition, the first battle of the target place's active state starts at
            // once. Without one, the world map is shown, and GotoWorldMap calls DidEndBattle again
            // with false.
            StartBattle(FluffySession.GetActiveState(FluffySession.ResolvePlace(placeId)).battles[0], transition.Value);
        }
        else
        {
            GotoWorldMap(false);
            FluffySession.Save(Slot.auto);
        }
    }
}
