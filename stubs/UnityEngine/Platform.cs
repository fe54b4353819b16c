// Stand-in for the Unity engine's platform side: the Android display metrics
// class the game asks for on Android (global namespace, as on the device).
using System;
using UnityEngine;

public class DisplayMetricsAndroid
{
    /// <summary>Screen diagonal in inches: pixel diagonal over Screen.dpi.</summary>
    public float Inches { get; }

    public DisplayMetricsAndroid()
    {
        float dpi = Screen.dpi > 0 ? Screen.dpi : 96f;
        Inches = (float)(Math.Sqrt((double)Screen.width * Screen.width + (double)Screen.height * Screen.height) / dpi);
    }
}
