/*
 * Names the story, town map and dungeon maps of one adventure.
 */
using System;

namespace DarkQuestSilverlight
{
    public class Adventure
    {
        public String Id;
        public String Story;
        public String TownMap;
        public String DungeonMaps;
    }
}
