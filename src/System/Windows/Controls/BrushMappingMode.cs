namespace System.Windows.Controls
{
    /// <summary>
    /// Coordinate system of a gradient brush.
    /// </summary>
    public enum BrushMappingMode
    {
        Absolute,
        RelativeToBoundingBox
    }
}
