/*
 * Treasure entry with an id, a gold range and a trap type.
 */
namespace DarkQuestSilverlight
{
    public class Treasure
    {
        public int Id;
        public int MinGold;
        public int MaxGold;
        public TrapTypeId Trap;
    }
}
