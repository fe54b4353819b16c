namespace DarkQuestSilverlight
{
    /// <summary>
    /// Message boxes the game can show.
    /// </summary>
    public enum MessageBoxId
    {
        None,
        ConfirmExitWindows
    }
}
