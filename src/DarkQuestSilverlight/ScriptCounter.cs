using System;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// This is a very simple alternative to using RandomOrdered conditions
    /// Because the counter is shared by all scripts that use this scriptable object
    /// the ordering is sequential and ordering in Scrip matters when there is more than 2 ClickBack
    /// Mostly used on clickbacks
    /// </summary>
    public class ScriptCounter 
    {
        /// <summary>
        /// Shared counter: every script using this object advances the same Value, so call order
        /// decides results.
        /// </summary>
        public String Id;
        public int Value;
        public ScriptComponent Script;
    }
}
