namespace DarkQuestSilverlight
{
    /// <summary>
    /// A pair of ints read from data as "3,5".
    /// </summary>
    public struct DoubleValue
    {
        public int First;
        public int Second;

        public DoubleValue(int first, int second)
        {
            First = first;
            Second = second;
        }
    }
}
