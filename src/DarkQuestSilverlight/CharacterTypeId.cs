namespace DarkQuestSilverlight
{
    /// <summary>
    /// Side a character belongs to.
    /// </summary>
    public enum CharacterTypeId
    {
        None,
        Hero,
        Monster
    }
}
