using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh host for each test: an empty save folder under the temp folder, booted as Unity boots the game, no objects
/// left from another test, and none of the static state that another test's cut-short battle or scene change left
/// (input locks, slowed time, held keys, a destroyed scene curtain or overlay, settings listeners of destroyed sound players).
/// </summary>
public abstract class TestGame : IDisposable
{
    protected readonly string saveDir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

    protected TestGame()
    {
        Engine.Clear();
        while (FluffyInput.IsLocked) FluffyInput.Release();
        Time.timeScale = 1;
        Time.fixedDeltaTime = 0.02f;
        (Keyboard.current, Gamepad.current) = (new Keyboard(), new Gamepad());
        const BindingFlags statics = BindingFlags.NonPublic | BindingFlags.Static;
        typeof(FluffyNavi).GetField("curtain", statics).SetValue(null, null);
        typeof(Overlay).GetProperty("IsLoading").SetValue(null, false);
        ((Stack<Overlay>)typeof(Overlay).GetField("overlays", statics).GetValue(null)).Clear();
        var dispatcher = typeof(SystemSaveData).Assembly.GetType("SystemSaveEventDispatcher");
        var instance = dispatcher.BaseType.GetProperty("Instance").GetValue(null);
        ((IList)dispatcher.GetField("listeners", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(instance)).Clear();
        Host.Boot(saveDir);
    }

    // Runs frames until the scene change is over, so that the next one is not dropped.
    protected static void Settle()
    {
        for (int i = 0; i < 100 && FluffyNavi.IsTransitioning; i++) Engine.Step(0.05f);
    }

    public virtual void Dispose()
    {
        Engine.Clear();
        Directory.Delete(saveDir, true);
    }
}
