namespace DarkQuestSilverlight
{
    /// <summary>
    /// How a character attacks.
    /// </summary>
    public enum AttackType
    {
        Melee,
        Ranged
    }
}
