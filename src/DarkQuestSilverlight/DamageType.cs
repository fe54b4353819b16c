namespace DarkQuestSilverlight
{
    /// <summary>
    /// Kinds of damage.
    /// </summary>
    public enum DamageType
    {
        Physical,
        Magical,
        Chaotic,
        Lethal
    }
}
