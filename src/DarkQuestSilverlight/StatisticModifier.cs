/*
 * Ties a ValueModifier to one attribute of an owner, which is identified by its uint id rather
 * than by a reference.
 */
namespace DarkQuestSilverlight
{
    public struct StatisticModifier
    {
        public uint Owner;// MapObject
        public AttributeId AttributeId;
        public ValueModifier Value;

        public StatisticModifier(uint owner, AttributeId id, ValueModifier value)
        {
            Owner = owner;
            AttributeId = id;
            Value = value;
        }
    }
}
