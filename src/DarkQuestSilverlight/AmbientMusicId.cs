namespace DarkQuestSilverlight
{
    /// <summary>
    /// Music tracks; the value indexes AppAudioShared.musicTableNames.
    /// </summary>
    public enum AmbientMusicId
    {
        None = 0,
        Theme = 1,
        Town = 2,
        DungeonAmbient1 = 3,
        DungeonAmbient2 = 4,
        DungeonAmbient3 = 5,
        RandomDungeonAmbient = 6
    }
}
