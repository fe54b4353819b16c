namespace DarkQuestSilverlight
{
    /// <summary>
    /// Attribute a roll is tested against; indexes MapObject.GeneralModifiers.
    /// </summary>
    public enum AttributeTestId
    {
        None,
        SaveVsTraps
    }
}
