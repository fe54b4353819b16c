namespace DarkQuestSilverlight
{
    /// <summary>
    /// Start-up sequence drawn by GameScript; DrawOnce is the first state.
    /// </summary>
    public enum SplashStateId
    {
        DrawOnce,
        Loading,
        FirstUpdateAfterLoading,
        FadingOut,
        FadingInMenu,
        Game
    }
}
