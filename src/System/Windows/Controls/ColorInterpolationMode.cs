namespace System.Windows.Controls
{
    /// <summary>
    /// Colour space of gradient interpolation.
    /// </summary>
    public enum ColorInterpolationMode
    {
        ScRgbLinearInterpolation,
        SRgbLinearInterpolation
    }
}
