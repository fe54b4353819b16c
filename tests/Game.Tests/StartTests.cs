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
        Assert.False(GameRun.IsShown("leaderboardsButton"));
        Assert.Contains(EngineLoop.LastFrameQuads, quad => quad.Texture == "menuBackground");
    }
}
