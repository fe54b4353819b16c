/*
 * Provides three animators that move a value between a minimum and a maximum over time. Each one
 * keeps an Angle that PlayToMax or PlayToMin sends toward 90 or 0, and the caller must call Update
 * each frame to move it. Update moves Angle only while a Running state is active, and clamps it at
 * the end it reaches. It then writes the result to the public LerpValue field, either as the sine
 * of the angle or as the linear fraction Angle/90. Only the first class can loop, reversing at
 * each end for a set number of arrivals.
 */
using System;

namespace CyroRix
{
    public class SmoothSinusAnimatorMinusToPlus
    {
        /// <summary>
        /// A new instance starts in WaitingAtMin, because that is the enum's first member and the
        /// default value of State.
        /// </summary>
        enum StateId { WaitingAtMin, RunningatMax, WaitingAtMax, RunningAtMin };
        StateId State;
        /// <summary>
        /// Stays between 0 and 90 because Update clamps it. It is not reset by PlayToMax or
        /// PlayToMin, so a reversal partway through resumes from the current position.
        /// </summary>
        float Angle;
        /// <summary>
        /// Reports true while moving toward 90 or resting there. It stays true after the maximum is
        /// reached, so it shows the last chosen direction and not whether the animator is still
        /// moving.
        /// </summary>
        public bool IsTowardsMax { get { return (State == StateId.RunningatMax || State == StateId.WaitingAtMax); } }
        /// <summary>
        /// Angle units per unit of elapsedTime. With the value 90, one unit of elapsed time covers
        /// the whole 0 to 90 range.
        /// </summary>
        float PlaybackSpeed = 90.0f;
        bool Loop;
        /// <summary>
        /// Counts arrivals at either end, not full round trips. A value of 0 means looping never
        /// stops on its own.
        /// </summary>
        int MaxLoopTimes;
        int LoopCounter;

        public SmoothSinusAnimatorMinusToPlus(float playbackSpeed)
        {
            PlaybackSpeed = playbackSpeed;
        }
        public SmoothSinusAnimatorMinusToPlus(float playbackSpeed, bool loop, int loopTimes)
        {
            PlaybackSpeed = playbackSpeed;
            Loop = loop;
            MaxLoopTimes = loopTimes;
        }
        public void PlayToMax()
        {
            // Only the state and the counter change here, so LerpValue keeps its old value until
            // the next Update.
            State = StateId.RunningatMax;
            LoopCounter = 0;
        }
        public void PlayToMin()
        {
            State = StateId.RunningAtMin;
            LoopCounter = 0;
        }
        public float LerpValue;
        public void Update(float elapsedTime, float elapsedTimeStart)
        {
            switch (State)
            {
                case StateId.RunningAtMin:
                    // Any overshoot below 0 is thrown away by the clamp that follows, not carried
                    // into the next leg.
                    Angle -= elapsedTime * PlaybackSpeed;
                    if (Angle <= 0.0f)
                    {
                        Angle = 0.0f;
                        if (Loop)
                        {
                            State = StateId.RunningatMax;
                        }
                        else
                        {
                            State = StateId.WaitingAtMin;
                        }
                        // With Loop set and MaxLoopTimes 2, PlayToMax reaches 90 (counter 1) and
                        // turns back, then reaches 0 (counter 2) and waits there. This check runs
                        // after the Loop branch and overrides its choice of state.
                        LoopCounter++;
                        if (MaxLoopTimes != 0 && MaxLoopTimes == LoopCounter)
                        {
                            State = StateId.WaitingAtMin;
                        }
                    }
                    // Also runs on the frame that clamps, so the exact end value is written before
                    // the state switches to waiting.
                    LerpValue = (float)Math.Sin(DarkQuestSilverlight.AppHelpers.ToRadians(Angle));
                    break;
                case StateId.RunningatMax:
                    Angle += elapsedTime * PlaybackSpeed;
                    if (Angle >= 90.0f)
                    {
                        Angle = 90.0f;
                        if (Loop)
                        {
                            State = StateId.RunningAtMin;
                        }
                        else
                        {
                            State = StateId.WaitingAtMax;
                        }
                        LoopCounter++;
                        if (MaxLoopTimes != 0 && MaxLoopTimes == LoopCounter)
                        {
                            State = StateId.WaitingAtMax;
                        }
                    }
                    LerpValue = (float)Math.Sin(DarkQuestSilverlight.AppHelpers.ToRadians(Angle));
                    break;
            }
        }
    }

    /// <summary>
    /// The same state machine without looping. LerpValue moves linearly instead of along a sine
    /// curve.
    /// </summary>
    public class SmoothLerpAnimatorMinusToPlus
    {
        enum StateId { WaitingAtMin, RunningatMax, WaitingAtMax, RunningAtMin };
        StateId State;
        float Angle;
        public bool IsTowardsMax { get { return (State == StateId.RunningatMax || State == StateId.WaitingAtMax); } }
        float PlaybackSpeed = 90.0f;

        public SmoothLerpAnimatorMinusToPlus(float playbackSpeed)
        {
            PlaybackSpeed = playbackSpeed;
        }
        public void PlayToMax()
        {
            State = StateId.RunningatMax;
        }
        public void PlayToMin()
        {
            State = StateId.RunningAtMin;
        }
        public float LerpValue;
        public void Update(float elapsedTime, float elapsedTimeStart)
        {
            switch (State)
            {
                case StateId.RunningAtMin:
                    Angle -= elapsedTime * PlaybackSpeed;
                    if (Angle <= 0.0f)
                    {
                        Angle = 0.0f;
                        State = StateId.WaitingAtMin;
                    }
                    // With speed 90, Angle 30 and elapsedTime 0.5, Angle becomes 75 and LerpValue
                    // becomes 75/90, about 0.833.
                    LerpValue = (Angle / 90.0f);
                    break;
                case StateId.RunningatMax:
                    Angle += elapsedTime * PlaybackSpeed;
                    if (Angle >= 90.0f)
                    {
                        Angle = 90.0f;
                        State = StateId.WaitingAtMax;
                    }
                    LerpValue = (Angle / 90.0f);
                    break;
            }
        }
    }

    /// <summary>
    /// Uses the same stepping and sine output as the non-looping path of the first class, with no
    /// loop fields.
    /// </summary>
    public class SmoothSinusAnimatorHalfToFull
    {
        enum StateId { WaitingAtMin, RunningatMax, WaitingAtMax, RunningAtMin };
        StateId State;
        float Angle;
        public bool IsTowardsMax { get { return (State == StateId.RunningatMax || State == StateId.WaitingAtMax); } }
        float PlaybackSpeed = 90.0f;

        public SmoothSinusAnimatorHalfToFull(float playbackSpeed)
        {
            PlaybackSpeed = playbackSpeed;
        }
        public void PlayToMax()
        {
            State = StateId.RunningatMax;
        }
        public void PlayToMin()
        {
            State = StateId.RunningAtMin;
        }
        public float LerpValue;
        public void Update(float elapsedTime, float elapsedTimeStart)
        {
            switch (State)
            {
                case StateId.RunningAtMin:
                    Angle -= elapsedTime * PlaybackSpeed;
                    if (Angle <= 0.0f)
                    {
                        Angle = 0.0f;
                        State = StateId.WaitingAtMin;
                    }
                    LerpValue = (float)Math.Sin(DarkQuestSilverlight.AppHelpers.ToRadians(Angle));
                    break;
                case StateId.RunningatMax:
                    Angle += elapsedTime * PlaybackSpeed;
                    if (Angle >= 90.0f)
                    {
                        Angle = 90.0f;
                        State = StateId.WaitingAtMax;
                    }
                    LerpValue = (float)Math.Sin(DarkQuestSilverlight.AppHelpers.ToRadians(Angle));
                    break;
            }
        }
    }
}
