/*
 * A value type describing repetition by count or duration. Its static Forever is settable and
 * starts as the default value.
 */
using System;

namespace System.Windows.Media.Animation
{
    public struct RepeatBehavior 
    {
        public float Count { get; set; }
        public TimeSpan Duration { get; set; }
        public static RepeatBehavior Forever { get; set; }
        public bool HasCount { get; set; }
        public bool HasDuration { get; set; }
    }
}
