/*
 * A value type whose static Automatic and Forever are settable and start as the default Duration.
 */
using System;

namespace System.Windows.Controls
{
    public struct Duration
    {
        public static Duration Automatic { get; set; }
        public static Duration Forever { get; set; }
        public bool HasTimeSpan { get; set; }
        public TimeSpan TimeSpan { get; set; }
    }
}
