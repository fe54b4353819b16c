namespace System.Windows.Media.Animation
{
    /// <summary>
    /// What a timeline does after its active period.
    /// </summary>
    public enum FillBehavior
    {
        HoldEnd,
        Stop
    }
}
