/*
 * Checks the settings menu, the encyclopedia list, the pause-panel navigation and the F5 and F6
 * keys. Settings changes are checked both in memory and by reading the saved file into a new
 * GameSettings. The encyclopedia tests find list entries by the TutorialEncyclopediaId stored in
 * each Grid's Tag, then check that the NEW! marker goes once a card has been opened and that the
 * layout around an open card holds. The screenshot test compares the Screenshots folder before and
 * after the key press to find the file it made.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DarkQuestSilverlight;
using DarkQuestSilverlight.Controls;
using Xunit;

public class OptionsTests
{
    /// <summary>The encyclopedia list's closed entry for that id.</summary>
    static Grid Entry(TutorialEncyclopediaId id) =>
        App.Singleton.MainPage.GameControl.StackedEncylcopediaCanvas.Children.OfType<Grid>().Single(panel => (TutorialEncyclopediaId)panel.Tag == id);

    [Fact]
    public void AToggleInTheMenuOptionsIsSavedAndReadBackAndGameOnlyButtonsDoNothing()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        // The options are opened from the main menu after a game has been played, so a session
        // already exists when Skip level is clicked.
        GameRun.ToMainMenu();
        bool musicBefore = AppData.Settings.IsEnabled(GameSettingsOptionId.MusicEnabled);
        GameRun.Run("click optionsButtonText", "wait 2", "click musicOnButton", "wait 1");
        Assert.NotEqual(musicBefore, AppData.Settings.IsEnabled(GameSettingsOptionId.MusicEnabled));

        var readBack = new GameSettings();
        // Reading the file into a new instance shows that the toggle was written to disk, not only
        // changed in memory.
        readBack.LoadFromDisk();
        Assert.NotEqual(musicBefore, readBack.IsEnabled(GameSettingsOptionId.MusicEnabled));

        // Skip level needs a running game; in the menu the click leaves the last session as it was.
        GameRun.Run("click skipLevelButton", "wait 1");
        // In the menu, Skip level must not mark the last session's game as ended.
        Assert.False(AppData.Session.Data.GameEnded);

        GameRun.Run("click musicOnButton", "wait 1", "click resumeGameButton", "wait 2");
        // The same readBack object is loaded again, so it now reflects the second toggle that was
        // saved.
        readBack.LoadFromDisk();
        Assert.Equal(musicBefore, readBack.IsEnabled(GameSettingsOptionId.MusicEnabled));
    }

    [Fact]
    public void TheEncyclopediaListsDiscoveriesAsNewUntilTheirCardIsOpened()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        GameControl game = App.Singleton.MainPage.GameControl;
        Assert.Contains(TutorialEncyclopediaId.CharactersWizard, AppData.Checkpoint.EncyclopediaDiscovered);
        // The skeleton's entry is already among the panels in use when a new game starts.
        Assert.Contains(game.UsedEncyclopediaPanels, panel => (TutorialEncyclopediaId)panel.Tag == TutorialEncyclopediaId.CharactersSkeleton);

        GameRun.Run("click OpenEncyclopediaIcon", "wait 2");
        Grid wizard = Entry(TutorialEncyclopediaId.CharactersWizard);
        // An entry that has been discovered but not yet read carries the "(NEW!)" suffix.
        Assert.Equal("Wizard (NEW!)", ((TextBlock)wizard.Children[0]).Text);

        GameRun.ClickElement(wizard.Children[0]);
        GameRun.Run("wait 1");
        // Clicking the entry's title opens the character card inside the stacked canvas and
        // records the id as read.
        Assert.Contains(game.StackedEncyCharacterInfo, game.StackedEncylcopediaCanvas.Children);
        Assert.Contains(TutorialEncyclopediaId.CharactersWizard, AppData.Checkpoint.EncyclopediaRead);

        GameRun.Run("click CloseEncyclopediaButton", "wait 1", "click OpenEncyclopediaIcon", "wait 2");
        // The same Grid is still in use after the list is closed and reopened, and its title no
        // longer shows the suffix.
        Assert.Equal("Wizard", ((TextBlock)wizard.Children[0]).Text);
        GameRun.Run("click CloseEncyclopediaButton", "wait 1");
    }

    [Fact]
    public void AnOpenCardKeepsTheEntryBelowItInPlaceAcrossAScrollThereAndBack()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        GameControl game = App.Singleton.MainPage.GameControl;
        GameRun.Run("click OpenEncyclopediaIcon", "wait 2");
        GameRun.ClickElement(Entry(TutorialEncyclopediaId.CharactersWizard).Children[0]);
        GameRun.Run("wait 1");
        Grid leadership = Entry(TutorialEncyclopediaId.AdviceLeadership);
        float below = leadership.ScreenCoordinates.Y;
        // The entry below the open card starts 10 pixels under the card's bottom edge, with a
        // tolerance of 1.
        Assert.Equal(game.StackedEncyCharacterInfo.ScreenCoordinates.Y + game.StackedEncyCharacterInfo.ActualHeight + 10, below, 1);

        // The list is dragged up 100 pixels and then down 100 pixels, which should return it to
        // where it was.
        GameRun.Run("drag 250 400 250 300", "wait 1", "drag 250 300 250 400", "wait 1");

        Assert.Equal(below, leadership.ScreenCoordinates.Y, 1);
        GameRun.Run("click CloseEncyclopediaButton", "wait 1");
    }

    [Fact]
    public void LastCheckpointReloadsTheMapAndQuitToMenuLeavesItFromThePausePanel()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        GameRun.ClickCell(5, 2);
        GameRun.WaitIdle();
        Assert.Equal(new GridCell(5, 2), GameRun.Hero("Barbarian").Position);

        GameRun.Run("click MainMenuButton", "wait 2", "click lastCheckpointButton", "wait 5");
        // Only the walk was made after the new game, so reloading the checkpoint puts the
        // barbarian back on his starting cell (1,1).
        Assert.Equal(new GridCell(1, 1), GameRun.Hero("Barbarian").Position);
        Assert.True(GameRun.IsShown("GameControl"));

        GameRun.Run("click MainMenuButton", "wait 2", "click quitToMenuButton", "wait 3");
        Assert.Equal(AppState.MainMenu, AppData.State);
        Assert.True(GameRun.IsShown("PlayDemoText"));
    }

    [Fact]
    public void F5SavesAScreenshotOfTheScreenSize()
    {
        GameRun.Start();
        // Creating the folder first keeps Directory.GetFiles from throwing. The listing made
        // before the key press lets Except find exactly the one new file.
        Directory.CreateDirectory("E:/Screenshots");
        string[] before = Directory.GetFiles("E:/Screenshots");

        GameRun.Run("key F5");

        string shot = Directory.GetFiles("E:/Screenshots").Except(before).Single();
        byte[] png = File.ReadAllBytes(shot);
        // The file is deleted before the assertions run, so a failed assertion does not leave the
        // screenshot behind.
        File.Delete(shot);
        Assert.EndsWith("_1280_720.png", shot);
        // In a PNG, the IHDR width sits big-endian in bytes 16–19 and the height in bytes 20–23.
        // The low two bytes are enough here: 1280 is 0x0500, so byte 18 is 5 and byte 19 is 0.
        Assert.Equal((1280, 720), (png[18] << 8 | png[19], png[22] << 8 | png[23]));
    }

    [Fact]
    public void F6InTheDungeonCyclesTheResolutions()
    {
        GameRun.Start();
        GameRun.NewGame(0);
        // Each F6 press moves to the next size in this order. The fourth press comes back to
        // 1280x720, the size the F5 test expects.
        foreach (var (width, height) in new[] { (1024, 768), (960, 640), (1136, 640), (1280, 720) })
        {
            GameRun.Run("key F6", "wait 0.5");
            Assert.Equal((width, height), (UnityEngine.Screen.width, UnityEngine.Screen.height));
        }
    }
}
