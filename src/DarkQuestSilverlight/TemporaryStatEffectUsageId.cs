namespace DarkQuestSilverlight
{
    /// <summary>
    /// When a temporary stat effect is used up.
    /// </summary>
    public enum TemporaryStatEffectUsageId
    {
        None,
        OnAttributeUsage
    }
}
