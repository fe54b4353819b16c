using System.Collections.Generic;

namespace DarkQuestSilverlight
{
    public enum ValueModifierId
    {
        /// <summary>
        /// for example BluntStrength + 10 = BluntStrength has a 10 positive modifier added to its value
        /// </summary>
        Additive,
        /// <summary>
        /// For example BluntStrength 50% means BluntStength has half the strength of what it normal be
        /// </summary>
        Percentage,
    }

    /// <summary>
    /// An int modifier that is either added or a percentage.
    /// </summary>
    public struct ValueModifier
    {
        public int Value;
        public ValueModifierId Id;

        public ValueModifier(int value, ValueModifierId id)
        {
            Value = value;
            Id = id;
        }

        /// <summary>
        /// A trailing '%' means percentage: "50%" gives 50 as Percentage, "10" gives 10 as
        /// Additive. An empty string throws on the index.
        /// </summary>
        public ValueModifier(string value)
        {
            if (value[value.Length - 1] == '%')
            {
                this.Value = int.Parse(value.Remove(value.Length - 1));
                Id = ValueModifierId.Percentage;
            }
            else
            {
                Value = int.Parse(value);
                Id = ValueModifierId.Additive;
            }
        }

        public ValueModifier(int value)
        {
            Value = value;
            Id = ValueModifierId.Additive;
        }

        /// <summary>
        /// Writes the same format the string constructor reads.
        /// </summary>
        public override string ToString()
        {
            if (Id == ValueModifierId.Percentage)
                return Value.ToString() + "%";
            else
                return Value.ToString();
        }
    }
}
