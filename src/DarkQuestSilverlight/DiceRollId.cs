namespace DarkQuestSilverlight
{
    /// <summary>
    /// Kinds of dice roll.
    /// </summary>
    public enum DiceRollId
    {
        None,
        Jumb
    }
}
