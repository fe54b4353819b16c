namespace DarkQuestSilverlight
{
    /// <summary>
    /// Which way a character's weapon sprite points.
    /// </summary>
    public enum DefaultWeaponDirection
    {
        Right,
        Left
    }
}
