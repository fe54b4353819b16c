namespace DarkQuestSilverlight
{
    /// <summary>
    /// Which side a power or script may target.
    /// </summary>
    public enum TargetAlignmentId
    {
        Any,
        Friend,
        Enemy,
        Self
    }
}
