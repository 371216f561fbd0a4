using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

// dotnet run --project example -- [save folder] [--press start]
public static class Program
{
    public static void Main(string[] args)
    {
        // The first argument is the save folder unless it is a flag; with none, saves go to a
        // fixed folder under the system temp path.
        var folder = args.Length > 0 && !args[0].StartsWith("--") ? args[0] : Path.Combine(Path.GetTempPath(), "game-example");
        // "--press" needs a button name after it; otherwise press stays null and the run ends
        // after the title report.
        var press = Array.IndexOf(args, "--press") is var p && p >= 0 && p + 1 < args.Length ? args[p + 1] : null;
        var problems = new List<string>();
        Application.logMessageReceived += (message, _, type) =>
        {
            if (type == LogType.Log) return;
            var lines = message.Split('\n');
            // Skips engine frames so each warning or error points at the first frame outside
            // UnityEngine; the " in file:line" tail is cut off.
            var at = lines.Skip(1).Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith("at ") && !l.StartsWith("at UnityEngine."));
            problems.Add($"{type}: {lines[0].Trim()}{(at == null ? "" : $" ({at.Split(" in ")[0]})")}");
        };

        Host.Boot(folder);
        Console.WriteLine($"booted; saves in {folder}");
        var menu = TitleScene.Build();
        // Three frames so Start and the first updates have run before the menu is read.
        for (int i = 0; i < 3; i++) Engine.Step();
        Console.WriteLine($"scene:     {SceneManager.GetActiveScene().name}");
        Console.WriteLine($"version:   {Text(menu, "versionText")}");
        Console.WriteLine($"copyright: {Text(menu, "copyrightsText")}");
        Console.WriteLine($"resume:    {(menu.transform.Find("resume").gameObject.activeSelf ? "shown" : "hidden")}");
        var selected = EventSystem.current.currentSelectedGameObject;
        Console.WriteLine($"selected:  {(selected == null ? "none" : selected.name)}");
        if (press == null) return;
        // The key press carries no target of its own, so only the selected button's name is
        // accepted.
        if (press != selected?.name) { Console.WriteLine($"'{press}' is not the selected button"); return; }

        // Unity's part: the prefabs `prefabs/Sound Player` and `prefabs/Curtain Canvas` (plain: the game's own components) as the assets hold them.
        Prefabs.AddSoundPlayer();
        Prefabs.AddCurtain();
        var key = FluffyInput.config.GetKeyboard(CButton.OK);
        // Drops boot-time logs so only what the press and the frames after it produce is reported.
        problems.Clear();
        Keyboard.current.Press(key);
        Engine.Step();
        Keyboard.current.Release(key);
        // At the default 0.02 s per frame, 60 frames are 1.2 s of game time for what the press
        // starts.
        for (int i = 0; i < 60; i++) Engine.Step();
        Console.WriteLine($"pressed {key} (OK) on {press}");

        // Data is a private static field; null means no session was begun.
        var data = (PlaySaveData)typeof(FluffySession).GetField("Data", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        if (data == null) Console.WriteLine("session:   none began");
        else
        {
            Console.WriteLine($"session:   story {data.story}, place {data.place}, open {string.Join(" ", data.openPlaces)}");
            foreach (var c in data.party.members)
                Console.WriteLine($"party:     {c.name} ({c.unique}, {c.Race}) level {c.level}, hp {c.param.hp} atk {c.param.atk} def {c.param.def} men {c.param.men}");
            var b = data.Tmp?.CurrentBattle;
            if (b != null)
                Console.WriteLine($"battle:    {b.Parent?.name} #{b.index} at {data.place}: {b.FieldName}, env {b.env}, enemy {string.Join(" ", b.enemy.members.Select(m => m.race))} (rank {b.enemy.rank})");
        }
        var asked = SceneManager.GetActiveScene().name;
        Console.WriteLine($"scene:     {(asked == "TitleScene" ? "none asked for (still TitleScene)" : asked)}");
        foreach (var line in problems) Console.WriteLine($"log:       {line}");
    }

    /// <summary>
    /// Reads a private Text field by name; a renamed field makes GetField return null and this line
    /// throw.
    /// </summary>
    static string Text(TitleMenu menu, string field)
        => ((UnityEngine.UI.Text)typeof(TitleMenu).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu)).text;
}
