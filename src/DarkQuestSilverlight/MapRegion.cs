using System.Linq;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// Region to enclose map object coordinates
    /// </summary>
    public class MapRegion
    {
        /// <summary>
        /// Rectangle of cells given by corner Position and Size.
        /// </summary>
        public GridCell Position;
        public GridCell Size;
        public string Name;
        public bool HasBeenGeneratedBefore;
        /// <summary>
        /// Used to etxerpolate Enter and Exit coordinates in Dungeon Viper making the Battle End or Battle
        /// Start at unpredicted location.
        /// This means the same Encouter can happen in different locations and set up differently no less, which
        /// is much different from the old Dungeon Viper games.
        /// </summary>
        public int Angle;
    }
}
