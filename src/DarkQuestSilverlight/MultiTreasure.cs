/*
 * Parses a drop list written as id:chance% entries separated by semicolons, and ToString turns it
 * back into the same text. For example, "3:50%;7:25%" gives TreasureId [3,7] and DropChance
 * [50,25].
 */
using System;

namespace DarkQuestSilverlight
{
    public class MultiTreasure
    {
        public int[] TreasureId;
        public int[] DropChance;
        public MultiTreasure(string text)
        {
            // Empty entries are dropped, so a trailing semicolon causes no error. Each entry needs
            // both an id and a chance, or reading args[1] throws.
            string[] items = text.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
            TreasureId = new int[items.Length];
            DropChance = new int[items.Length];
            for(int i = 0; i < items.Length; i++)
            {
                string[] args = items[i].Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                TreasureId[i] = int.Parse(args[0]);
                // Removes the last character, which is expected to be the percent sign, before
                // parsing the number.
                DropChance[i] = int.Parse(args[1].Substring(0, args[1].Length - 1));
            }
        }

        // This is mostly used to convert back into it's original string to save game state
        // doesn't need to be fast
        public override string ToString()
        {
            // Rebuilds the entries in the same layout, putting a semicolon only between entries.
            string finalOutput = string.Empty;
            for(int i = 0; i < TreasureId.Length; i++)
            {
                finalOutput += TreasureId[i].ToString() + ":" + DropChance[i].ToString() + "%";
                if (i < TreasureId.Length - 1)
                    finalOutput += ";";
            }
            return finalOutput;
        }
    }
}
