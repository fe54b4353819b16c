/*
 * Holds a map object with a float Scale that starts at 1.0 and IsScalingUp, which starts true.
 */
using System.Windows;
using System.Windows.Controls;

namespace DarkQuestSilverlight.Controls
{
    public class ScaleSignalData
    {
        public MapObject MapObject;
        public float Scale = 1.0f;
        public bool IsScalingUp = true;
    }
}
