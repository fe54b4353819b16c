using System.Collections.Generic;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// A unit and the path it is to walk.
    /// </summary>
    public class PathMovementData
    {
        public MapObject Unit;
        public List<GridCell> Path;
    }
}
