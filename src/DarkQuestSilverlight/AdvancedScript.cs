/*
 * Scripted node loaded from data: an id, name/value pairs read through GetValue, nested subscripts
 * handed to IScripts callers, local variables and its XmlData.
 */
using System.Windows;

namespace DarkQuestSilverlight
{
    public class AdvancedScript : IScripts
    {
        public AdvancedScriptId Id;
        public NameValuePair[] NameValues;
        public AdvancedScript[] Subscripts;
        public ScriptVariable[] Variables;

        public XmlData InnerData;

        public AdvancedScript[] IScripts { get { return Subscripts; } }

        /// <summary>
        /// Scans the pairs in order and returns the first one whose Name matches exactly, with case
        /// counting; returns null when none match. NameValues must not be null, or this throws.
        /// </summary>
        public string GetValue(string name)
        {
            for (int i = 0; i < NameValues.Length; i++)
            {
                if (NameValues[i].Name == name)
                    return NameValues[i].Value;
            }
            return null;
        }
    }
}
