namespace DarkQuestSilverlight
{
    /// <summary>
    /// What a character does with a tile it is sent to.
    /// </summary>
    public enum TileInteractionId
    {
        DoNothing,
        ChangeCharacter,
        Attack,
        CastSpell,
        OpenDoor,
        OpenChest,
        Search,
        Pickup,
        ActivatePickup,
        BreakTreasure,
        DisarmTrap,
        ActivateTeleporter,
        EnterStairs,
        ReturnVillage,
        InteractWithInventory
    }
}
