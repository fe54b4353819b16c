namespace DarkQuestSilverlight
{
    /// <summary>
    /// Events a script reacts to; a script entry runs when its Id spells the event name.
    /// </summary>
    public enum AdvancedScriptEventId
    {
        OnStart,
        OnExplored,
        OnTrigger,
        OnRollCompleted,
        OnImpact,
        OnEndDialogue,
        OnCompareSuccess,
        OnCompareFailed,
        SkullRollCompleted,
        OnCast
    }
}
