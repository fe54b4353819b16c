namespace DarkQuestSilverlight
{
    /// <summary>
    /// How the party gains gold.
    /// </summary>
    public enum PartyGoldAdvacementId
    {
        None
    }
}
