namespace DarkQuestSilverlight
{
    /// <summary>
    /// Where a held item sits on a character.
    /// </summary>
    public enum EquipedSlot
    {
        None,
        Belt,
        Inventory,
        Equipment,
        Head,
        Neck,
        Torso,
        Legs,
        Feet,
        LeftHand,
        RightHand,
        LeftFinger,
        RightFinger,
        Willpower,
        Determination,
        Blacksmith
    }
}
