namespace DarkQuestSilverlight
{
    /// <summary>
    /// Option flags; stored as bytes in settings.bin.
    /// </summary>
    public enum GameSettingsOptionId
    {
        MusicEnabled,
        SoundFxEnabled,
        AutofollowEnabled,
        SkipAnimations,
        Autosave,
        SkipRollAnimations,
        ComputerCheat,
        ModernInterface,
        VisitedFacebook,
        VisitedTwitter,
        VisitedSyrivio
    }
}
