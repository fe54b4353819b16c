namespace DarkQuestSilverlight
{
    /// <summary>
    /// Kinds of trap.
    /// </summary>
    public enum TrapTypeId
    {
        None,
        Damage
    }
}
