using System;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// A quest with a step counter; Counter must be 0 when the quest is not in use.
    /// </summary>
    public class Quest
    {
        public String Id;
        public String Description;
        /// <summary>
        /// Absolutely must be set to 0 when not used, highly important
        /// </summary>
        public int Counter;
        /// <summary>
        /// Default is a single step.
        /// </summary>
        public int Steps = 1;
    }
}
