using System;
using System.Linq;
using EvdeFen;

namespace TheseusAD
{
    /// <summary>
    /// Contains the sensory functionalities to try to determine if the spider's body has crossed to the other side
    /// (angle of 90 degrees from the center).
    /// </summary>
    public class GravitySensor
    {
		/// <summary>
		/// World reference.
		/// </summary>
		private World World { get; set; }

        /// <summary>
        /// The last body angle.
        /// </summary>
        private double? LastBodyAngle { get; set; }

		/// <summary>
		/// Simulates myotic properties of muscles: a value around 90.
		/// Below or above this value, the distal or the proximal muscles respectively require more effort.
		/// </summary>
		private double Threshold { get; set; }

		/// <summary>
		/// Was the angle increasing?
		/// </summary>
        private bool HasAngleIncreased { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="TheseusAD.GravitySensor"/> class.
		/// </summary>
		/// <param name="world">World reference.</param>
        public GravitySensor(World world)
        {
            World = world;
            Threshold = 90;
            HasAngleIncreased = true;
            LastBodyAngle = null;
        }

        /// <summary>
        /// Determines whether the spider's angle is increasing.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance is angle increasing; otherwise, <c>false</c>.
        /// </returns>
        public bool IsAngleIncreasing()
        {
            double angle = World.SpiderAngle;

            // On the first call there is no previous angle, so it is treated as equal to the
            // current one and the result counts as not increasing.
            LastBodyAngle = LastBodyAngle == null ? angle : LastBodyAngle;

            // True when the angle grew since the last frame.
            bool newIncreasingFrame = angle > LastBodyAngle;

            // compute a continuous "is the body rotating" function:
            if (MathUtils.GetRelativeAngle(angle, (double)LastBodyAngle) > 1.5708)
				HasAngleIncreased = !HasAngleIncreased;
            else
				HasAngleIncreased = newIncreasingFrame; 
            LastBodyAngle = angle;
            
            return HasAngleIncreased;
        }

        /// <summary>
        /// Determines how much work is required to rotate the spider.
        /// </summary>
        /// <returns></returns>
        public string GetMovementEffort()
        {
            // The vertical component is scaled to the range -100..100. With the threshold of 90,
            // "heavy" or "light" holds only within about 26 degrees of straight down or straight
            // up.
            double val = 100.0 * Math.Sin(World.SpiderAngle);

            if (val < -Threshold)
				return ("heavy");

			else if (val > Threshold)
				return ("light");

			return ("neutral");
        }

		/// <summary>
		/// Relative rate of gain/loss of movement strength (wrt IsAngleIncreasing()).
		/// Tells if movement is currently getting heavier or lighter.
		/// </summary>
		/// <returns></returns>
        public string GetMovementEffortTrend()
        {
            // The angle is shifted by a quarter turn and wrapped into [0, 2π), so that each half
            // circle can be tested separately.
            double alpha = World.SpiderAngle + 1.5708;
            if (alpha >= 6.28319)
                alpha -= 6.28319;

            // This call has a side effect: it updates the stored last angle, so calling it again
            // in the same frame gives a different answer.
            bool angleIncreasing = IsAngleIncreasing();
            if ((alpha >= 0 && alpha < Math.PI && !angleIncreasing) || (alpha >= Math.PI && alpha < 2 * Math.PI && angleIncreasing))
                return ("becomesHeavy");
            else
				return ("becomesLight");
        }


    }
}
