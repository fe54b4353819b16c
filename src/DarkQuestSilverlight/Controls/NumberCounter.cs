namespace DarkQuestSilverlight.Controls
{
    /// <summary>
    /// A number shown on the HUD that counts towards NumberNext instead of jumping to it.
    /// </summary>
    public class NumberCounter
    {
        public float Number;
        public int NumberNext;

        /// <summary>
        /// Closes the gap at a speed of at least 20 per second, or the whole gap in half a second
        /// when it is larger.
        /// </summary>
        public void Update(float elapsedTime, float elapsedTimeStart)
        {
            float gap = NumberNext - Number;
            float step = System.Math.Max(20.0f, System.Math.Abs(gap) * 2.0f) * elapsedTime;
            if (System.Math.Abs(gap) <= step)
                Number = NumberNext;
            else
                Number += gap > 0 ? step : -step;
        }
    }
}
