namespace DarkQuestSilverlight
{
    /// <summary>
    /// Something that spends movement points.
    /// </summary>
    public interface IMovesRemaining
    {
        int MovesRemaining { get; set; }
    }
}
