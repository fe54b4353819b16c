namespace DarkQuestSilverlight.Controls
{
    /// <summary>
    /// Panels of the game screen that can be toggled.
    /// </summary>
    public enum GameInterfaceId
    {
        None,
        CharacterSheet
    }
}
