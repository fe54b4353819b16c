namespace DarkQuestSilverlight
{
    /// <summary>
    /// Kind of item.
    /// </summary>
    public enum ItemType
    {
        None,
        Equipment,
        Willpower,
        Determination
    }
}
