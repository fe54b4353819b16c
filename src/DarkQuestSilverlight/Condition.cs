/*
 * A named flag with a string value, plus the ConditionCheck entries that watch it.
 */
using System;
using System.Collections.Generic;

namespace DarkQuestSilverlight
{
    public class Condition
    {
        public ConditionId Id;
        public String Name;
        public bool IsSet;
        public String Value;
        public List<ConditionCheck> Watchers;
    }
}
