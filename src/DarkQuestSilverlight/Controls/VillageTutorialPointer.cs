namespace DarkQuestSilverlight.Controls
{
    /// <summary>
    /// Where the village tutorial arrow points.
    /// </summary>
    public enum VillageTutorialPointer
    {
        None,
        Oldman,
        ActionButton,
        AdviceButton,
        HeroDwarf,
        Magician,
        SpellDisarmTraps,
        BuyItem
    }
}
