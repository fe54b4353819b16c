namespace DarkQuestSilverlight
{
    /// <summary>
    /// Which kind of map object a power or script may target.
    /// </summary>
    public enum TargetGroupId
    {
        Character,
        Hero,
        Monster,
        Object
    }
}
