/*
 * Team name, index, and the names of enemy and allied teams.
 */
using System;

namespace DarkQuestSilverlight
{
    public class Team
    {
        public String Name;
        public int TeamIndex;
        public String[] Enemies;
        public String[] Allies;
    }
}
