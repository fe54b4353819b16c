namespace DarkQuestSilverlight.Controls
{
    /// <summary>
    /// Phase of a cutscene.
    /// </summary>
    public enum CutscenePhaseId
    {
        None
    }
}
