namespace DarkQuestSilverlight
{
    /// <summary>
    /// Something that holds child scripts.
    /// </summary>
    public interface IScripts
    {
        AdvancedScript[] IScripts { get; }
    }
}
