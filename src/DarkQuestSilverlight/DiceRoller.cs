/*
 * State of a pending dice roll: the hero, the roll kind, the selection and the target cell.
 */
namespace DarkQuestSilverlight
{
    public class DiceRoller
    {
        public MapObject Hero;
        public bool IsRolling;
        public int SelectedIndex;
        public DiceRollId RollId;
        public GridCell PointOfInterest;
    }
}
