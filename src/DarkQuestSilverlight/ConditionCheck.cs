/*
 * Parallel arrays of condition names, values and resolved references, plus the scripts that are
 * handed out through IScripts.
 */
namespace DarkQuestSilverlight
{
    public class ConditionCheck : IScripts
    {
        public string Name;
        public string[] ConditionNames;
        public string[] ConditionValues;
        public Condition[] ConditionRefs;



        public AdvancedScript[] Scripts;

        public AdvancedScript[] IScripts { get { return Scripts; } }
    }
}
