namespace DarkQuestSilverlight
{
    /// <summary>
    /// Layout settings per device class.
    /// </summary>
    public enum HardwareSettings
    {
        PC,
        IPad,
        IPhone
    }
}
