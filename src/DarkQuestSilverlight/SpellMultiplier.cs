/*
 * Pairs a spell multiplier kind with its integer value.
 */
namespace DarkQuestSilverlight
{
    public struct SpellMultiplier
    {
        public SpellMultiplierId Id;
        public int Value;
        public SpellMultiplier(SpellMultiplierId id, int value)
        {
            Id = id;
            Value = value;
        }
    }
}
