namespace DarkQuestSilverlight
{
    /// <summary>
    /// Outcomes of the wizard's intervention.
    /// </summary>
    public enum AzkallorInterventionId
    {
        None,
        NothingHappens,
        Gain1HealthPoint,
        Lose1Health,
        Lose2Health,
        LoseGold,
        LoseTurn,
        Custom
    }
}
