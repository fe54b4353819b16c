/*
 * Bundles the context a script runs with: who triggered it, its target, the last attacker, up to
 * three cells of interest, the map area, the spell, the region, an angle and a selection index.
 * Because this is a struct, each Create call returns a new value and every assignment or argument
 * copies all of its fields. Each Create overload fills only the fields it takes. Every other field
 * keeps its default, so references are null and numbers are zero.
 */
namespace DarkQuestSilverlight
{
    public struct AdvancedScriptParams
    {
        public MapObject Activator;
        public MapObject LastAttacker;
        public MapObject Target;
        public GridCell PointofInterest0;
        public GridCell PointofInterest1;
        public GridCell PointofInterest2;
        public MapArea MapArea;
        public int SkillLevel;
        public Spell Spell;
        public MapRegion Region;// has a random generated location, used for things that need to be dynamic using the same adventure pack
        public int Angle;//used by animations and for testing LOS
        public int SelectionIndex;

        /// <summary>
        /// Nothing in this type assigns it, so it holds the default value: every reference is null
        /// and every number is zero.
        /// </summary>
        public static AdvancedScriptParams Zero;
        
        public static AdvancedScriptParams Create(MapArea mapArea, MapObject activator, MapObject target)
        {
            AdvancedScriptParams p = new AdvancedScriptParams();
            p.Activator = activator;
            p.Target = target;
            p.MapArea = mapArea;
            return p;
        }

        public static AdvancedScriptParams Create(MapArea mapArea, MapObject activator, GridCell poi)
        {
            AdvancedScriptParams p = new AdvancedScriptParams();
            p.Activator = activator;
            p.PointofInterest0 = poi;
            p.MapArea = mapArea;
            return p;
        }

        public static AdvancedScriptParams Create(MapArea mapArea, MapObject activator, MapObject target, GridCell poi)
        {
            AdvancedScriptParams p = new AdvancedScriptParams();
            p.Activator = activator;
            p.Target = target;
            p.PointofInterest0 = poi;
            p.MapArea = mapArea;
            return p;
        }

         /// <summary>
         /// Fills the same fields as the target-only overload and also sets LastAttacker;
         /// PointofInterest0 keeps its default.
         /// </summary>
         public static AdvancedScriptParams Create(MapArea mapArea, MapObject activator, MapObject target, MapObject lastAttacker)
         {
             AdvancedScriptParams p = new AdvancedScriptParams();
             p.Activator = activator;
             p.Target = target;
             p.LastAttacker = lastAttacker;
             p.MapArea = mapArea;
             return p;
         }
    }
}
