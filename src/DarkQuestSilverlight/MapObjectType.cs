/*
 * Numbers each kind of map object from 0 in declaration order, so a field of this type that has
 * not been set reads as Floor.
 */
namespace DarkQuestSilverlight
{
    /// <summary>
    /// Kinds of map object.
    /// </summary>
    public enum MapObjectType
    {
        Floor,
        Wall,
        Door,
        Character,
        Chest,
        Pickup,
        ActivatePickup,
        Searchable,
        Trap,
        Trigger,
        ItemTrigger,
        Teleporter,
        Stairs,
        StairsVillage,
        BreakableTreasure,
        Decor
    }
}
