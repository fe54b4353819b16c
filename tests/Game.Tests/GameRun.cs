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
        SaveFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(SaveFolder);
        EngineLoop.PersistentDataPath = SaveFolder;
        GameView.Start();
        Run("wait 7");
    }

    /// <summary>
    /// Back to the main menu the way Quit to menu goes there: fade out, then LoadMainMenu.
    /// </summary>
    public static void ToMainMenu()
    {
        Start();
        DarkQuestSilverlight.PresentationData.State = DarkQuestSilverlight.PresentationStateId.FadeoutLoadMenu;
        App.Singleton.MainPage.TurntoBlack(4);
        Run("wait 3");
    }

    /// <summary>The path of save slot 1 to 3.</summary>
    public static string SlotFile(int slot)
    {
        return Path.Combine(SaveFolder, "checkpoint" + slot + ".bin");
    }

    /// <summary>From the main menu: Play, then the slot (0 to 2).</summary>
    public static void OpenSlot(int slot)
    {
        ToMainMenu();
        Run("click PlayDemoText", "wait 2", "click ContinueGameText" + slot, "wait 3");
    }

    /// <summary>A new game in an empty slot, through the hero intro, until the first map shows.</summary>
    public static void NewGame(int slot)
    {
        if (File.Exists(SlotFile(slot + 1)))
        {
            File.Delete(SlotFile(slot + 1));
        }
        OpenSlot(slot);
        Run("click HeroIntroAccepText", "wait 5");
    }

    /// <summary>The hero of the party with that template id.</summary>
    public static DarkQuestSilverlight.MapObject Hero(string id)
    {
        return System.Linq.Enumerable.First(DarkQuestSilverlight.AppData.Session.HeroRefs, h => h.Id == id);
    }

    /// <summary>The first goblin in the Barbarian's area.</summary>
    public static DarkQuestSilverlight.MapObject Goblin => System.Linq.Enumerable.First(Hero("Barbarian").MapAreaRef.MapObjects, o => o.Id == "Goblin");

    /// <summary>Once nothing runs, puts the hero on the cell with its turn, an action and full moves.</summary>
    public static void Ready(DarkQuestSilverlight.MapObject hero, int x, int y)
    {
        WaitIdle();
        DarkQuestSilverlight.AppSupportFunctions.AlterPosition(hero, new DarkQuestSilverlight.GridCell(x, y), hero.MapAreaRef);
        hero.SetVisualPositionFromGridPosition();
        hero.ActionsRemaining = 1;
        hero.MovesRemaining = 5;
        DarkQuestSilverlight.AppData.Session.HeroTurnRef = hero;
        DarkQuestSilverlight.AppData.Session.Data.ActiveMapObject = hero;
        DarkQuestSilverlight.AppFunctionsManager.ComputeHeroVisibility(hero.MapAreaRef);
        App.Singleton.MainPage.GameControl.MapControl.CenterToObject(hero, DarkQuestSilverlight.CenterAnimationId.Instant);
        Run("wait 1");
    }

    /// <summary>Continues slot 3, saved with the Barbarian alone on the second adventure's map.</summary>
    public static void ContinueSecondAdventure(int score)
    {
        Start();
        var checkpoint = new DarkQuestSilverlight.CheckpointData { SaveFileName = SlotFile(3), AdventureId = "SecondAdventure.xml", MapId = "dungeon2", Score = score };
        checkpoint.Heroes.Add(new DarkQuestSilverlight.CheckpointHeroData { Id = "Barbarian", Health = 8 });
        checkpoint.SaveToDisk();
        OpenSlot(2);
        Run("wait 4");
    }

    /// <summary>A click on a map cell, at the screen point the map shows it.</summary>
    public static void ClickCell(int x, int y)
    {
        var map = App.Singleton.MainPage.GameControl.MapControl;
        float scale = DarkQuestSilverlight.AppConstants.GridWidth * map.LayerContainer.Scale;
        float reverse = System.Windows.Application.Current.ScaleFactorReverse;
        float screenX = ((x + 0.5f) * scale + map.MapScrolling.X) / reverse;
        float screenY = ((y + 0.5f) * scale + map.MapScrolling.Y) / reverse;
        // The map reads the cell under the pointer when the pointer moves, so a click at the very
        // point of the last one is nudged by a pixel.
        if (screenX == lastClickX && screenY == lastClickY)
        {
            screenX++;
        }
        lastClickX = screenX;
        lastClickY = screenY;
        Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "click {0} {1}", screenX, screenY));
    }

    static float lastClickX, lastClickY;

    /// <summary>Runs frames until nothing is running in the dungeon, then a second more.</summary>
    public static void WaitIdle()
    {
        for (int i = 0; i < 900 && DarkQuestSilverlight.AppData.Session.State != DarkQuestSilverlight.InGameStateId.None; i++)
        {
            Run("wait 0.034");
        }
        Run("wait 1");
    }

    /// <summary>A click at the centre of a shown element that has no name.</summary>
    public static void ClickElement(System.Windows.Controls.UIElement element)
    {
        var box = element.ScreenCoordinates;
        Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "click {0} {1}", box.X + box.Width / 2, box.Y + box.Height / 2));
    }

    /// <summary>
    /// Runs the Player in a process of its own, with those options and the script lines on its
    /// standard input, in a fresh working folder; what it printed.
    /// </summary>
    public static string RunPlayer(string options, params string[] lines)
    {
        string folder = Path.Combine(Path.GetTempPath(), "game-player-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var start = new System.Diagnostics.ProcessStartInfo("dotnet", "\"" + Path.Combine(System.AppContext.BaseDirectory, "Player.dll") + "\" " + options)
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = folder,
        };
        using (var player = System.Diagnostics.Process.Start(start))
        {
            player.StandardInput.Write(string.Join("\n", lines) + "\n");
            player.StandardInput.Close();
            string output = player.StandardOutput.ReadToEnd();
            player.WaitForExit();
            Directory.Delete(folder, true);
            return output;
        }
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
