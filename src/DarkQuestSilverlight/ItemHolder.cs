using System;
using System.Collections.Generic;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// One slot of a hero's items, with a stack count for stackable items.
    /// </summary>
    public class ItemHolder
    {
        /// <summary>
        /// Item object type
        /// </summary>
        public GameObject Object;
        /// <summary>
        /// Where does item item got equiped
        /// </summary>
        public EquipedSlot Slot;
        /// <summary>
        /// Used for equiping only, trying to equip in a full belt sonya is a belt item
        /// not equiped
        /// </summary>
        public int Index;// when inventory is stacked reflects the Inventory index
        /// <summary>
        /// How many items do we have? Used for HealingPotions mostly
        /// </summary>
        public int Stack;
        public ItemHolder() { }
        /// <summary>
        /// A new holder always starts with a stack of one.
        /// </summary>
        public ItemHolder(GameObject item, EquipedSlot slot, int index)
        {
            Object = item;
            Slot = slot;
            Index = index;
            Stack = 1;
        }

        /// <summary>
        /// Index defaults to 0 when no slot position is given.
        /// </summary>
        public ItemHolder(GameObject item, EquipedSlot slot)
        {
            Object = item;
            Slot = slot;
            Index = 0;
            Stack = 1;
        }
    }
}
