namespace DarkQuestSilverlight
{
    /// <summary>
    /// What a spell multiplier scales.
    /// </summary>
    public enum SpellMultiplierId
    {
        None
    }
}
