/*
 * One temporary attribute change. MapObject.UseTemporaryAttribute decrements UsesRemaining and
 * removes the effect at zero.
 */
namespace DarkQuestSilverlight
{
    public class TemporaryStatEffectData
    {
        public int Amount;
        public AttributeId AttributeId;
        public int UsesRemaining;
        public GameObject ScriptOwner;
        public TemporaryStatEffectUsageId UsageId;
    }
}
