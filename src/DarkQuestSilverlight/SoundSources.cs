namespace DarkQuestSilverlight
{
    /// <summary>
    /// The three audio sources of AppAudio; the value indexes them.
    /// </summary>
    public enum SoundSources
    {
        Music,
        Sfx1,
        Sfx2
    }
}
