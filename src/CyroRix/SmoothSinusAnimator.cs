/*
 * Drives one value along a sine curve over time. Begin arms the animator, the first Update after
 * it records the start time, and later Update calls compute LerpValue from the time elapsed since
 * then. Once LerpValue reaches 1 the state becomes Idle and LerpValue stops changing. Resume
 * replaces only the duration and cycle count; it leaves the state and start time as they are.
 */
using System;

namespace CyroRix
{
    public class SmoothSinusAnimator
    {
        enum StateId
        {
            Idle,
            WaitingToRun,
            Running,
        }

        float TimeStarted;
        float TimeLength;
        StateId State;
        int Cycles;
        
        public float LerpValue;

        public SmoothSinusAnimator()
        {
        }

        public void Begin(
            float timeLength,
            int cycles)
        {
            State = StateId.WaitingToRun;
            LerpValue = 0.0f;
            TimeLength = timeLength;
            Cycles = cycles;
        }

        public void Resume(
            float timeLength,
            int cycles)
        {
            TimeLength = timeLength;
            Cycles = cycles;
        }

        public void Update(float elapsedTime, float elapsedTimeStart)
        {
            switch (State)
            {
                // The first Update after Begin only records the start time, so LerpValue stays at
                // the 0 that Begin set until the next call.
                case StateId.WaitingToRun:
                     TimeStarted = elapsedTimeStart;
                     State = StateId.Running;
                    break;

                case StateId.Running:
                    // interval equals TimeLength. For example, TimeLength 2 and 1 second since the
                    // start give t = 0.5; with Cycles 1 that maps to 45 degrees and a sine of
                    // about 0.707.
                    float interval = TimeStarted + TimeLength - TimeStarted;
                    float t = (elapsedTimeStart - TimeStarted) / interval;
                    DarkQuestSilverlight.AppHelpers.Clamp(ref t, 0.0f, 1.0f);
                    float totalCycleDegrees = DarkQuestSilverlight.AppHelpers.Lerp(0, Cycles * 90, t);
                    LerpValue = (float)Math.Sin(DarkQuestSilverlight.AppHelpers.ToRadians(totalCycleDegrees));
                    if (LerpValue >= 1.0f)
                    {
                        State = StateId.Idle;
                    }
                    break;
            }
        }
    }
}
