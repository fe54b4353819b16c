using System.IO;
using System.Windows;
using System.Windows.Controls;
using Player;
using UnityEngine;

/// <summary>
/// The game started once per test run through the Player, as `dotnet run --project stubs/Player`
/// starts it (AppAudio.Initialize may run only once per process). Saves go to a fresh folder.
/// </summary>
public static class GameRun
{
    static bool started;
    public static string SaveFolder;

    public static void Start()
    {
        if (started)
        {
            return;
        }
        started = true;
        EngineLoop.Reset();
        SaveFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(SaveFolder);
        EngineLoop.PersistentDataPath = SaveFolder;
        GameView.Start();
        Run("wait 7");
    }

    /// <summary>Runs Player script lines.</summary>
    public static void Run(params string[] lines)
    {
        foreach (var line in lines)
        {
            Program.Execute(line);
        }
    }

    /// <summary>The element of that x:Name, if it and every ancestor are shown.</summary>
    public static bool IsShown(string name)
    {
        return GameView.FindElementCentre(name, out _, out _, out _);
    }
}
