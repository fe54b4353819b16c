/*
 * Names each cutscene by number, counting up from None at 0 to GameCompleted at 12, so every value
 * fits in a byte.
 */
namespace DarkQuestSilverlight
{
    /// <summary>
    /// Cutscenes; passed through Variables.Byte1.
    /// </summary>
    public enum CutsceneId
    {
        /// <summary>
        /// A zero Byte1 reads as None.
        /// </summary>
        None,
        GameIntro,
        HeroIntro,
        ChooseWhoToBe,
        StartTutorial,
        AfterTutorial,
        MissionBriefing,
        Village,
        ScoreScreen,
        DeathScreen,
        AfterLongDayInDungeons,
        AzkallorDead,
        GameCompleted
    }
}
