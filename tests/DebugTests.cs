using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 20: the flags named in tmp/debug.bin switch on the DebugHud's panels (BattleEngine.Start calls StartDebug).
public class DebugTests : TestGame
{
    static readonly Type Flag = typeof(DebugHud).Assembly.GetType("DebugFlag");

    /// <summary>A DebugHud with the info and fps panels only (none for unlocks), two lines high.</summary>
    static DebugHud Hud()
    {
        var go = new GameObject("DebugHud");
        go.SetActive(false);
        var hud = go.AddComponent<DebugHud>();
        foreach (var kind in new[] { typeof(DebugInfo), typeof(DebugInfoFps) })
        {
            var flag = kind == typeof(DebugInfo) ? "info" : kind.Name.Substring(9).ToLower();
            var panel = new GameObject(flag, typeof(RectTransform), typeof(Text));
            panel.transform.SetParent(go.transform, false);
            ((RectTransform)panel.transform).sizeDelta = new Vector2(200, 12);
            ((DebugInfo)panel.AddComponent(kind)).Set("flag", Enum.Parse(Flag, flag)).Set("text", panel.GetComponent<Text>());
        }
        go.SetActive(true);
        return hud;
    }

    [Theory]
    [InlineData("unlocks\nFPS\nnothing\ninfo\n", "info fps", true)]   // a flag without a panel is skipped
    [InlineData(null, "", false)]
    public void FlagsInTheDebugFileSwitchOnTheirPanels(string file, string panels, bool shown)
    {
        if (file != null)
        {
            Directory.CreateDirectory(Path.Combine(saveDir, "tmp"));
            File.WriteAllText(Path.Combine(saveDir, "tmp", "debug.bin"), file);
        }
        var hud = Hud();
        Engine.Step();
        DebugHud.Instance.StartDebug();
        Engine.Step();
        Assert.Equal(panels, string.Join(" ", hud.GetComponentsInChildren<DebugInfo>(true).Select(p => p.name)));
        Assert.Equal(shown, hud.gameObject.activeSelf);

        foreach (var line in new[] { "a", "b", "c" }) DebugHud.Instance.OutputInfo(line);
        if (shown) Assert.Equal("b\nc\n", hud.GetComponentInChildren<Text>().text); // the newest lines the panel holds
    }
}
