namespace DarkQuestSilverlight.Controls
{
    /// <summary>
    /// What follows a completed cutscene.
    /// </summary>
    public enum CutsceneCompletedNextStepId
    {
        None
    }
}
