/*
 * Numbers each map draw layer; the same number names the matching layer in MapLayerId.
 */
namespace DarkQuestSilverlight
{
    /// <summary>
    /// Map draw layers; shares its numbering with MapLayerId.
    /// </summary>
    public enum DrawLayerId
    {
        FloorTiles = 0,
        FloorAtlas = 1,
        Debris = 2,
        Walls = 3,
        SpecialEnvironment = 4,
        SpecialBeforeUnits = 5,
        GoldPile = 6,
        DropItemSignal = 7,
        MovementOverlay = 8,
        SpellOverlay = 9,
        Units = 10,
        SpecialAfterUnits = 11,
        EditSelection = 12,
        /// <summary>
        /// Fog is 13, then the numbering jumps to 16, leaving 14 and 15 to MapLayerId's Shields and
        /// Weapons.
        /// </summary>
        Fog = 13,
        Effects = 16,
        Editor = 17
    }
}
