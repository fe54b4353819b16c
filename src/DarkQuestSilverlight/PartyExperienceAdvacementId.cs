namespace DarkQuestSilverlight
{
    /// <summary>
    /// How the party gains experience.
    /// </summary>
    public enum PartyExperienceAdvacementId
    {
        None
    }
}
