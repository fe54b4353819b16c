using System.Collections.Generic;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// A projectile flying from StartPosition to EndPosition over TimeLength, with optional
    /// bouncing.
    /// </summary>
    public class Projectile
    {
        public MapobjectPresentator Presentator;
        public GridCell StartPosition;
        public Vector2 VisualPosition;
        public GridCell EndPosition;
        /// <summary>
        /// Set when first created
        /// </summary>
        public float TimeCreated;
        /// <summary>
        /// Complete length of animation
        /// </summary>
        public float TimeLength;

        public MapArea MapAreaRef;

        public MapObject Creator;
        public MapObject Target;

        // For Bounce Spells
        public bool AllowDiagonalBounce;
        /// <summary>
        /// 0 means no bounce
        /// -1 bounces forever :^)
        /// </summary>
        public int MaxBounces;
        /// <summary>
        /// How many times the Projectile has bounced.
        /// </summary>
        public int Bounces;
        /// <summary>
        /// List of Map Objects i've already bounced off of
        /// To prevent dependency loops
        /// </summary>
        public List<MapObject> BouncedTargets;
    }
}
