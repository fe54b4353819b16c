namespace CyroRix
{
    /// <summary>
    /// Pulses Scale between 1 and 1.2 along the sine of SmoothSinusAnimatorMinusToPlus. Given a
    /// number of pulses it rests at 1 after them until Reset; without one it pulses for ever.
    /// </summary>
    public class ScaleAnimator
    {
        SmoothSinusAnimatorMinusToPlus Animator;
        int Pulses;
        public float Scale = 1.0f;

        public ScaleAnimator() : this(0)
        {
        }

        public ScaleAnimator(int pulses)
        {
            Pulses = pulses;
            Reset();
        }

        public void Reset()
        {
            // A pulse is one run up and one run down.
            Animator = new SmoothSinusAnimatorMinusToPlus(180.0f, true, Pulses * 2);
            Animator.PlayToMax();
        }

        public void Update(float elapsedTime, float elapsedTimeStart)
        {
            Animator.Update(elapsedTime, elapsedTimeStart);
            Scale = 1.0f + 0.2f * Animator.LerpValue;
        }
    }
}
