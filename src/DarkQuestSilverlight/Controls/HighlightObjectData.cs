using System.Windows.Controls;

namespace DarkQuestSilverlight.Controls
{
    /// <summary>
    /// A map object to draw with a glow of the given colour this frame, with or without its name.
    /// </summary>
    public class HighlightObjectData
    {
        public MapObject MapObject;
        public Color Color;
        public bool ShowName;
    }
}
