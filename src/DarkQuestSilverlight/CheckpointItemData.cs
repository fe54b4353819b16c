namespace DarkQuestSilverlight
{
    /// <summary>
    /// An item held by a saved hero: its template id, slot, index in the slot and stack count.
    /// </summary>
    public class CheckpointItemData
    {
        public string Id;
        public EquipedSlot Slot;
        public int SlotIndex;
        public int Count;
    }
}
