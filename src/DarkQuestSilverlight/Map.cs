using System.Collections.Generic;
using System.Windows;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// A loaded dungeon map: its areas, the map script with its counters and conditions.
    /// </summary>
    public class Map
    {
        public string Id;
        public XmlData XmlHeader;
        public bool FogofWarDisabled;
        public List<MapArea> Areas = new List<MapArea>();
        public List<Condition> Conditions = new List<Condition>();
        public List<ScriptCounter> Counters = new List<ScriptCounter>();
        public ScriptComponent Script;
    }
}
