namespace DarkQuestSilverlight
{
    /// <summary>
    /// Kind of a legacy AdvancedScript entry, parsed from its Id.
    /// </summary>
    public enum AdvancedScriptId
    {
        Event
    }
}
