namespace DarkQuestSilverlight
{
    /// <summary>
    /// Character attributes; 0..8 match ItemComponent.Attributes and Count means no attribute.
    /// </summary>
    public enum AttributeId
    {
        Attack,
        Defense,
        Life,
        Movement,
        Mind,
        MinimumAttack,
        MinimumDefense,
        SaveVsDeath,
        SaveVsTraps,
        Count
    }
}
