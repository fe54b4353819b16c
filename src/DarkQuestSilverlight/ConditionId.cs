namespace DarkQuestSilverlight
{
    /// <summary>
    /// Kind of a map condition.
    /// </summary>
    public enum ConditionId
    {
        None
    }
}
