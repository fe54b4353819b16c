using System;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// LocalVariable is what was used in early dungeon viper releases
    /// </summary>
    public class ScriptVariable
    {
        /// <summary>
        /// Named string value used by a script.
        /// </summary>
        public String Id;
        public String Name;
        public String Value;
    }
}
