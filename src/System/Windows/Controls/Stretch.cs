namespace System.Windows.Controls
{
    /// <summary>
    /// How content is resized to fill its space.
    /// </summary>
    public enum Stretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill
    }
}
