using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh host for each test: an empty save folder under the temp folder, booted as Unity boots the game, and no
/// objects left from another test.
/// </summary>
public abstract class TestGame : IDisposable
{
    protected readonly string saveDir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

    protected TestGame()
    {
        Engine.Clear();
        Host.Boot(saveDir);
    }

    public virtual void Dispose()
    {
        Engine.Clear();
        Directory.Delete(saveDir, true);
    }
}
