namespace DarkQuestSilverlight
{
    /// <summary>
    /// Which page of the application is active.
    /// </summary>
    public enum AppState
    {
        None,
        Splash,
        MainMenu,
        Game,
        Editor,
        Cutscene
    }
}
