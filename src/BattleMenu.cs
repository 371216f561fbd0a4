/*
 * Runs the in-battle menu. Start loads a backup once and decides which buttons show, based on the
 * battle state and that backup. FixedUpdate maps the Menu button to closing this overlay and the
 * Pause button to opening the pause view. The public methods are button targets that either close
 * this overlay and pop another menu, or start a confirmation dialog. backupData is shared by Start
 * and GiveUpBattle, so the return-to-backup choice exists only when Start found a backup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleMenu : MonoBehaviour
{
    [SerializeField] GameObject     command = null;
    [SerializeField] GameObject     status  = null;
    [SerializeField] GameObject     retry   = null;
    [SerializeField] GameObject     giveup  = null;
    PlaySaveData    backupData  = null;

    void Start()
    {
        backupData = FluffySession.LoadBackup();
        // The give-up button shows when at least one exit is available: the session allows giving
        // up, or a backup was loaded. GiveUpBattle builds its choices from the same two
        // conditions.
        giveup.SetActive(FluffySession.CanGiveUp || backupData != null);
        // Outside a battle the command, status and retry buttons are all hidden. Inside a battle
        // only the command button depends on whether the player team accepts orders.
        if (!BattleEngine.ctrl.IsBattle)
        {
            command.SetActive(false);
            status.SetActive(false);
            retry.SetActive(false);
        }
        else if (!BattleEngine.ctrl.PlayerTeam.IsOrderable)
        {
            command.SetActive(false);
        }
        // Navigation is refreshed after the visibility changes above, so it is built from the
        // final set of active buttons.
        if (TryGetComponent(out SelectableAutoNavigator navi))
        {
            navi.UpdateNavi();
        }
    }

    void FixedUpdate()
    {
        if (FluffyInput.IsDown(CButton.Menu))
        {
            SoundPlayer.Ring(SE.cancel);
            CloseMenu();
        }
        else if (FluffyInput.IsDown(CButton.Pause))
        {
            SoundPlayer.Ring(SE.ok);
            OpenStatus();
        }
    }

    public void CloseMenu()
    {
        Overlay.CloseInvolvedOverlay(gameObject);
    }

    public void OpenOrder()
    {
        // The menu is closed before the order menu is popped, with the battle engine instance as
        // the pop argument.
        CloseMenu();
        FluffyNavi.Pop(FluffyMenu.BattleOrderMenu, BattleEngine.Instance);
    }

    public void OpenStatus()
    {
        CloseMenu();
        FluffyNavi.Pop(FluffyMenu.BattlePauseMenu, BattleEngine.Instance);
    }

    public void PopOptions()
    {
        FluffyNavi.Pop(FluffyMenu.OptionMenu, this);
    }

    public void RetryBattle()
    {
        FluffyNavi.RetryBattle();
    }

    public void GiveUpBattle()
    {
        // choices and actions are filled in step, so a choice's index is also its action's index.
        // Cancel is appended last with no action, so its index equals actions.Count and the range
        // check in the callback skips it. With only a backup, index 0 resumes it and index 1 is
        // Cancel.
        var choices = new List<ChoiceDialog.Item>();
        var actions = new List<Action>();
        if (backupData != null)
        {
            choices.Add("つかまる前までもどる");
            actions.Add(() => FluffyNavi.ResumeGame(backupData));
        }
        if (FluffySession.CanGiveUp)
        {
            choices.Add("たいきゃくする");
            actions.Add(() => FluffyNavi.GotoWorldMap(false));
        }
        choices.Add(ChoiceDialog.Item.Cancel);
        StartCoroutine(BattleEngine.msg.ShowChoice(GetComponentInParent<Canvas>().transform, "バトル開始前にもどります\nたいきゃくしますか？", choices.ToArray(), (int index) =>
        {
            if (index < actions.Count)
            {
                actions[index]();
            }
        }));
    }

    public void BackToTitle()
    {
        // Only index 0 returns to the title; the Cancel item at index 1 does nothing.
        StartCoroutine(BattleEngine.msg.ShowChoice(GetComponentInParent<Canvas>().transform, "タイトルへもどりますか？", new ChoiceDialog.Item[] { "タイトルへもどる", ChoiceDialog.Item.Cancel }, (int index) =>
        {
            if (index == 0)
            {
                FluffyNavi.BackToTitle();
            }
        }));
    }
}
