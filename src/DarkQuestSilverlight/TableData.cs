using System;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// Named data table; Id is how scripts refer to it.
    /// </summary>
    public class TableData
    {
        public String Id;
        // Optional: Allow a table to actually have a script associated with it
        // for example a computer could be a table data object
        public ScriptComponent Script;
    }
}
