namespace DarkQuestSilverlight
{
    /// <summary>
    /// Ways to interact with a non-player character; passed through Variables.Byte1.
    /// </summary>
    public enum NpcInteractionId
    {
        None,
        Talk
    }
}
