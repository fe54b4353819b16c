namespace System.Windows.Controls
{
    /// <summary>
    /// Font setting carried by text elements; the engine fonts do not read it.
    /// </summary>
    public struct FontStretch
    {
    }
}
