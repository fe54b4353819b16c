/*
 * None is 0 and is the value PresentationData.State starts with; the other transitions count up to
 * LoadMissionBrief at 8.
 */
namespace DarkQuestSilverlight
{
    /// <summary>
    /// Screen transitions run by PresentatorFunctions.UpdatePresentationState.
    /// </summary>
    public enum PresentationStateId
    {
        None,
        FadeoutBlack,
        FadeoutLoadMenu,
        FadeoutLoadIntro,
        FadeoutLoadGame,
        FadeoutLoadGameMultiplayer,
        FadeOutExit,
        BeginFadeToLoadMissionBrief,
        LoadMissionBrief
    }
}
