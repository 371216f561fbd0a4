// Stand-in of an engine asset (not the game's scene): the TitleScene's objects, built as the scene holds them.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>The title scene's objects as the scene asset holds them (the scene itself is an engine asset).</summary>
public static class TitleScene
{
    static readonly string[] ButtonNames = { "start", "resume", "option", "library", "quit" };

    /// <summary>
    /// Loads TitleScene by name as Unity does, then fills it: a canvas holding the TitleMenu (with its navigator), its
    /// buttons wired to the menu's handlers, the version and copyright texts and the tree image; and an EventSystem.
    /// The objects wake up together, as on a scene load; Start runs on the next Engine.Step.
    /// </summary>
    public static TitleMenu Build()
    {
        SceneManager.LoadSceneAsync("TitleScene");
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.SetActive(false);
        canvas.AddComponent<Canvas>();
        var tree = Host.Child(canvas, "backTree").AddComponent<Image>();
        var root = Host.Child(canvas, "TitleMenu");
        var menu = root.AddComponent<TitleMenu>();
        root.AddComponent<SelectableAutoNavigator>();
        UnityAction[] clicks = { menu.StartGame, menu.ResumeGame, menu.PopOption, menu.PopLibrary, menu.QuitGame };
        var buttons = new Button[ButtonNames.Length];
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i] = Host.Child(root, ButtonNames[i]).AddComponent<Button>();
            buttons[i].onClick.AddListener(clicks[i]);
        }
        menu.Set("startButton", buttons[0]).Set("resumeButton", buttons[1])
            .Set("versionText", Host.Child(canvas, "version").AddComponent<Text>())
            .Set("copyrightsText", Host.Child(canvas, "copyrights").AddComponent<Text>())
            .Set("backTree", tree);
        // clearTree is a sprite: art is an engine asset, so the field stays empty.
        var events = new GameObject("EventSystem");
        events.SetActive(false);
        events.AddComponent<EventSystem>();
        events.SetActive(true);
        canvas.SetActive(true);
        return menu;
    }}
