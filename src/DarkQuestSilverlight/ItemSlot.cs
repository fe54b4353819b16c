namespace DarkQuestSilverlight
{
    /// <summary>
    /// Body slot an item is worn in.
    /// </summary>
    public enum ItemSlot
    {
        None,
        OneHand,
        Head,
        Neck,
        Torso,
        Legs,
        Feet,
        Finger,
        TwoHands,
        Belt
    }
}
