namespace DarkQuestSilverlight.Controls
{
    /// <summary>
    /// A cell of a found path, relative to its map area.
    /// </summary>
    public class PathFinderNode
    {
        public int X;
        public int Y;
    }
}
