namespace DarkQuestSilverlight
{
    /// <summary>
    /// State of the screen transition run by PresentatorFunctions.UpdatePresentationState.
    /// </summary>
    public static class PresentationData
    {
        public static PresentationStateId State = PresentationStateId.None;
    }
}
