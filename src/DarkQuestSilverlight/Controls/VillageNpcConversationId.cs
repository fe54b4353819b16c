namespace DarkQuestSilverlight.Controls
{
    /// <summary>
    /// Who the player talks to in the village.
    /// </summary>
    public enum VillageNpcConversationId
    {
        None,
        Oldman,
        OldmanNextMission,
        Tavern,
        Blacksmith,
        Alchemist,
        Magician
    }
}
