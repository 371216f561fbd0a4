/*
 * Shows modal message balloons and choice dialogs, each exposed both as a coroutine wrapper and as
 * an async Task. Every entry point raises refCount through Lock and lowers it through Unlock when
 * done, and IsShown reports whether any is still open. While a balloon or choice dialog is open,
 * the current EventSystem is disabled and kept in es, with its parent in targetParent. This lets
 * CloseAll destroy open dialogs and re-enable input. Prefabs load on first use and stay cached in
 * fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;

public class DialogFactory : MonoBehaviour
{
    Balloon balloonPrefab;
    ChoiceDialog choicePrefab;
    Transform targetParent;
    int refCount = 0;
    EventSystem es;

    /// <summary>
    /// Locks nest: a coroutine wrapper and the task it starts each add one, so a single popup
    /// counts twice while it runs.
    /// </summary>
    public bool IsShown => refCount > 0;

    public IEnumerator PopMessage(Transform parent, string title, params string[] messages)
    {
        Lock();
        var task = PopMessage_(parent, title, messages);
        // The wrapper polls the task every frame, so Unity coroutine callers can yield on it.
        yield return new WaitUntil(() => task.IsCompleted);
        Unlock();
    }

    async Task PopMessage_(Transform parent, string title, params string[] messages)
    {
        Lock();
        // A null parent places the dialog under this object.
        targetParent = parent ?? transform;
        es = EventSystem.current;
        if (es != null)
        {
            // Input stays disabled until the dialog finishes or CloseAll runs.
            es.enabled = false;
        }

        if (balloonPrefab == null)
        {
            balloonPrefab = await AddressablePrefabLoader.LoadAsync<Balloon>(null, null);
        }

        var panel = Instantiate(balloonPrefab, targetParent);
        panel.SetMessage(title, messages);
        await panel.ShowAsync(false);
        Destroy(panel.gameObject);

        if (es != null)
        {
            es.enabled = true;
            es = null;
        }
        targetParent = null;
        Unlock();
    }

    public IEnumerator ShowChoice(Transform parent, string title, ChoiceDialog.Item[] items, Action<int> action)
    {
        Lock();
        var task = ShowChoice(parent, title, items);
        yield return new WaitUntil(() => task.IsCompleted);
        // The callback runs only after the task completes, with the chosen index.
        action(task.Result);
        Unlock();
    }

    public async Task<int> ShowChoice(Transform parent, string title, params ChoiceDialog.Item[] items)
    {
        Lock();
        targetParent = parent ?? transform;
        es = EventSystem.current;
        if (es != null)
        {
            es.enabled = false;
        }

        if (choicePrefab == null)
        {
            choicePrefab = await AddressablePrefabLoader.LoadAsync<ChoiceDialog>(null, null);
        }

        var dialog = Instantiate(choicePrefab, targetParent);
        int ret = await dialog.Show(title, items);

        if (es != null)
        {
            es.enabled = true;
            es = null;
        }
        targetParent = null;
        Unlock();
        return ret;
    }

    public IEnumerator ShowItemChoice(Transform parent, Action<ItemID?> action)
    {
        Lock();
        var task = ShowItemChoice(parent);
        yield return new WaitUntil(() => task.IsCompleted);
        action(task.Result);
        Unlock();
    }

    public async Task<ItemID?> ShowItemChoice(Transform parent)
    {
        Lock();
        targetParent = parent ?? transform;
        // The item chooser leaves the EventSystem enabled; instead it restores the previously
        // selected object afterwards.
        var prevSelected = EventSystem.current.currentSelectedGameObject;

        var prefab = await AddressablePrefabLoader.LoadAsync<ItemChoiceDialog>(null, targetParent);

        ItemID? ret = await prefab.Show();
        if (prevSelected != null)
        {
            EventSystem.current.SetSelectedGameObject(prevSelected);
        }

        targetParent = null;
        Unlock();
        return ret;
    }

    public void CloseAll()
    {
        // A null targetParent means nothing is open. Otherwise, open dialogs are found as children
        // of that parent.
        if (targetParent == null) return;

        var balloon = targetParent.GetComponentInChildren<Balloon>();
        if (balloon != null)
        {
            Destroy(balloon.gameObject);
        }

        var choice = targetParent.GetComponentInChildren<ChoiceDialog>();
        if (choice != null)
        {
            Destroy(choice.gameObject);
        }

        if (es != null)
        {
            es.enabled = true;
            es = null;            
        }
        targetParent = null;
    }

    /// <summary>
    /// Public so callers can keep IsShown true across several dialogs; each Lock needs a matching
    /// Unlock or IsShown never returns false.
    /// </summary>
    public void Lock()
    {
        refCount++;
    }

    public void Unlock()
    {
        refCount--;
    }
}
