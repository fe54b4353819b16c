namespace DarkQuestSilverlight
{
    /// <summary>
    /// Kind of special power.
    /// </summary>
    public enum SpecialPowerTypeId
    {
        None,
        Spell,
        Potion,
        DetectTraps
    }
}
