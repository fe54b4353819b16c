/*
 * Declares the abstract Timeline and a Storyboard. Timeline holds timing settings and a Completed
 * event. Storyboard's control methods all have empty bodies. GetCurrentTime always returns zero
 * and GetTargetName always returns an empty string, so calling any of these changes no state. No
 * member here raises Completed.
 */
using System.Windows.Controls;

namespace System.Windows.Media.Animation 
{
    public abstract class Timeline 
    {
        protected Timeline()
        {
        }
    
        public event EventHandler Completed;

        public bool AutoReverse{ get; set; }
        public Nullable<TimeSpan> BeginTime { get; set; }
        public Duration Duration { get; set; }
        public FillBehavior FillBehavior { get; set; }
        public RepeatBehavior RepeatBehavior { get; set; }
        public float SpeedRatio { get; set; }
    }

    public sealed class Storyboard : Timeline 
    {
        public Storyboard ()
        {
        }

        public void Begin ()
        {
        }

        public TimeSpan GetCurrentTime()
        {
            return TimeSpan.Zero;
        }

        public static string GetTargetName(Timeline element)
        {
            return string.Empty;
        }

        public void Pause ()
        {
        }

        public void Resume ()
        {
        }

        public void Seek (TimeSpan offset)
        {
        }

        public void SkipToFill ()
        {
        }

        public void Stop ()
        {
        }
    }
}
