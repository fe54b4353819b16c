namespace DarkQuestSilverlight
{
    /// <summary>
    /// How the camera moves when centring on something.
    /// </summary>
    public enum CenterAnimationId
    {
        None,
        Default,
        Slow,
        Fast,
        Instant
    }
}
