namespace DarkQuestSilverlight
{
    /// <summary>
    /// Result codes of the custom functions.
    /// </summary>
    public enum FunctionResultId
    {
        Unknown,
        Succesfull,
        NotEnoughGold,
        YouCantEquipInThisSlot
    }
}
