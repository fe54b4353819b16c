namespace DarkQuestSilverlight
{
    /// <summary>
    /// Two values with one modifier kind, read from data as "10%,5"; like ValueModifier with two
    /// values.
    /// </summary>
    public struct DoubleValueModifier
    {
        public int First;
        public int Second;
        public ValueModifierId Id;

        public DoubleValueModifier(int first, int second, ValueModifierId id)
        {
            First = first;
            Second = second;
            Id = id;
        }
    }
}
