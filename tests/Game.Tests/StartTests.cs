/*
 * Checks the start-up screens: the main menu and its buttons, the credits panel and how its text
 * is drawn, and the studio and social links. The link clicks are captured from Console output and
 * also saved as visited in the settings. The last two tests start a separate player process with
 * RunPlayer and read its printed output. This is how they check that the game quits after the fade
 * and that the phone build shows a leaderboard button instead of Exit.
 */
using System;
using System.IO;
using System.Windows;
using DarkQuestSilverlight;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void TheSplashFadesIntoTheMainMenuWithItsButtons()
    {
        GameRun.ToMainMenu();

        Assert.Equal(AppState.MainMenu, AppData.State);
        Assert.True(GameRun.IsShown("MainMenuControl"));
        Assert.False(GameRun.IsShown("GameControl"));
        foreach (var button in new[] { "PlayDemoText", "optionsButtonText", "CreditsButtonText", "exitGameButton" })
        {
            Assert.True(GameRun.IsShown(button), button);
        }
        // On the default platform the leaderboard button stays hidden.
        Assert.False(GameRun.IsShown("leaderboardsButton"));
        Assert.Contains(EngineLoop.LastFrameQuads, quad => quad.Texture == "menuBackground");
    }

    [Fact]
    public void CreditsSlideInAndTheirCloseButtonSlidesThemOut()
    {
        GameRun.ToMainMenu();
        var credits = App.Singleton.MainPage.MainMenuControl.CreditsPanelHolder;

        GameRun.Run("click CreditsButtonText", "wait 2");
        // Once open, the credits panel rests at X 0, with a tolerance of 1.
        Assert.Equal(0, credits.ScreenCoordinates.X, 1);

        GameRun.Run("click CloseOptionsbutton", "wait 2");
        // Closing slides the panel until its right edge is at or beyond the left edge of the
        // screen.
        Assert.True(credits.ScreenCoordinates.X + credits.ActualWidth <= 0);
    }

    [Fact]
    public void ACreditsParagraphOfMoreThan250LettersWithATabAndASignTheFontLacksIsDrawnWhole()
    {
        GameRun.ToMainMenu();
        var paragraph = (System.Windows.Controls.TextBlock)((System.Windows.Controls.StackPanel)App.Singleton.MainPage.MainMenuControl.CreditsPanelHolder.Children[0]).Children[1];
        string text = paragraph.Text;
        // Each repeat is 33 characters, including one tab and one euro sign, so ten repeats give
        // 330 characters, more than 250.
        paragraph.Text = string.Concat(System.Linq.Enumerable.Repeat("Heroes\tfight for gold, 5\u20ac a day. ", 10));
        try
        {
            GameRun.Run("click CreditsButtonText", "wait 2");

            var box = paragraph.ScreenCoordinates;
            // The test expects two fewer quads than characters per repeat: 310 quads for 330
            // characters. Only quads of the credits font that fall within the paragraph's box are
            // counted, allowing 1 pixel at the top.
            Assert.Equal(paragraph.Text.Length - 20, System.Linq.Enumerable.Count(EngineLoop.LastFrameQuads,
                quad => quad.Texture == "RenderMyriadProBold30NoShadow" && quad.X < box.X + box.Width && quad.Y >= box.Y - 1 && quad.Y < box.Y + box.Height));
        }
        finally
        {
            // The original text is put back and the panel closed even if an assertion fails.
            paragraph.Text = text;
            GameRun.Run("click CloseOptionsbutton", "wait 2");
        }
    }

    [Fact]
    public void TheStudioAndSocialLinksOpenTheirPagesAndStayVisitedInTheSettings()
    {
        GameRun.ToMainMenu();
        var printed = new StringWriter();
        TextWriter console = Console.Out;
        // Link clicks are printed to Console with a "[url]" prefix, so output is captured here and
        // restored in finally.
        Console.SetOut(printed);
        try
        {
            GameRun.Run("click syriVioLogo", "click facebookButton", "click twitterButton", "wait 1");
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.Equal(new[] { "[url] http://www.studio.example", "[url] http://www.facebook.com/examplestudio", "[url] http://twitter.com/examplestudio" },
            System.Linq.Enumerable.Where(printed.ToString().Split(Environment.NewLine), line => line.StartsWith("[url]")));
        var saved = new GameSettings();
        saved.LoadFromDisk();
        // Each click also stores its visited flag in the saved settings.
        Assert.True(saved.IsEnabled(GameSettingsOptionId.VisitedSyrivio));
        Assert.True(saved.IsEnabled(GameSettingsOptionId.VisitedFacebook));
        Assert.True(saved.IsEnabled(GameSettingsOptionId.VisitedTwitter));
    }

    [Fact]
    public void ExitQuitsAfterTheFade()
    {
        // The first screen command runs before the exit fade ends and the second runs after it.
        string output = GameRun.RunPlayer("", "wait 7", "click exitGameButton", "wait 0.1", "screen", "wait 3", "screen");

        Assert.Contains("[quit]", output);
        Assert.True(output.IndexOf("screen 1280x720") < output.IndexOf("[quit]"));
        // No screen report comes after the quit marker, so the second screen command was never
        // run.
        Assert.Equal(-1, output.IndexOf("screen 1280x720", output.IndexOf("[quit]")));
    }

    [Fact]
    public void OnAPhoneTheMenuOffersTheLeaderboardInsteadOfExit()
    {
        // The platform and size flags make the player run as a phone at 960x640.
        string output = GameRun.RunPlayer("--platform IPhonePlayer --size 960x640", "wait 7", "screen", "click leaderboardsButton", "wait 1");

        Assert.Contains("\"Leaderboards\"", output);
        Assert.DoesNotContain("\"Exit\"", output);
        Assert.Contains("[social] leaderboard", output);
    }
}
