namespace DarkQuestSilverlight
{
    /// <summary>
    /// Layer a map object is drawn on; the value indexes the 19 draw layers.
    /// </summary>
    public enum MapLayerId
    {
        Floor = 0,
        FloorAtlas = 1,
        GroundDebris = 2,
        Wall = 3,
        Special = 4,
        SpecialBeforeUnits = 5,
        LootGold = 6,
        Loot = 7,
        MovementOverlayCanvas = 8,
        SpellOverlayCanvas = 9,
        Units = 10,
        SpecialAfterUnits = 11,
        Edit = 12,
        Shields = 14,
        Weapons = 15,
        Effects = 16,
        Healthbars = 17
    }
}
