namespace DarkQuestSilverlight
{
    /// <summary>
    /// How a power picks its target.
    /// </summary>
    public enum SpellCastMethod
    {
        OnSelf,
        AcquireTarget
    }
}
