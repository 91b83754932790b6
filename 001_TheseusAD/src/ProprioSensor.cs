using System;

namespace TheseusAD
{
    /// <summary>
    /// Contains the functionalities of the proprioceptive sense of the spider.
	/// Limited to stretch sense.
    /// </summary>
    public class ProprioSensor
    {
		/// <summary>
		/// World reference.
		/// </summary>
        private World World;

		/// <summary>
		/// Reference to the spider instance.
		/// </summary>
        private Spider Spider;

		/// <summary>
		/// The leg to which the sensor belongs.
		/// </summary>
        private Leg Leg;

		/// <summary>
		/// Initializes a new instance of the <see cref="TheseusAD.ProprioSensor"/> class.
		/// </summary>
		/// <param name="world">World.</param>
		/// <param name="spider">Spider.</param>
		/// <param name="leg">Leg.</param>
        public ProprioSensor(World world, Spider spider, Leg leg)
        {
            World = world;
            Spider = spider;
            Leg = leg;
        }

		/// <summary>
		/// Gets the distance to the opposite leg to the one the sensor is on.
		/// </summary>
		/// <returns>The distt opposite leg.</returns>
		public double GetDistToOppLeg()
        {
            return World.GetDistBetweenLegs();
        }

		/// <summary>
		/// In the simulation, what is the last distance the leg travelled?
		/// </summary>
		/// <returns>The last move dist.</returns>
        public double GetLastMoveDist()
        {
            return World.GetLastMoveDist(Leg);
        }

		/// <summary>
		/// Tells if the leg is stretching in the perceiving leg is fully stretched (has reached maximum distance to the other leg)
		/// </summary>
		/// <returns><c>true</c> if this instance is leg fully stretched; otherwise, <c>false</c>.</returns>
        public bool IsLegFullyStretched()
        {
            // Both distances are rounded first, and the leg counts as stretched within one unit.
            // For example, a distance of 99.4 and a maximum of 100.2 round to 99 and 100, and 99 +
            // 1 > 100 is false.
            double nDistBetweenLegs = Math.Round(GetDistToOppLeg());
            double nMaxLegDist = Math.Round(World.GetMaxLegDist());

            return nDistBetweenLegs + 1 > nMaxLegDist;
        }

		/// <summary>
		/// Tells if the leg is acting as the orienting or peripheral leg in the current situation.
		/// </summary>
		/// <returns><c>true</c> if this instance is in orientation contraction; otherwise, <c>false</c>.</returns>
        public bool InOrientationContraction()
        {
            // Before the roles are assigned by orientation, no leg counts as orienting.
            if (Spider.CNS.LowCog.OrientingLeg == null)
                return false;

            return Leg.LegId == Spider.CNS.LowCog.OrientingLeg.LegId;
        }

		/// <summary>
		/// Tells if the leg stretch distance is at most aPercentage of the maximum.
		/// </summary>
		/// <returns><c>true</c> if this instance is stretched less than the specified aPercentage; otherwise, <c>false</c>.</returns>
		/// <param name="aPercentage">A percentage.</param>
        public bool IsStretchedLessThan(double aPercentage)
        {
            // aPercentage is a fraction, not a percentage. For example, 0.5 means at most half the
            // maximum leg distance.
            return GetDistToOppLeg() <= World.GetMaxLegDist() * aPercentage;
        }

		/// <summary>
		/// Tells if the leg stretch distance is at least aPercentage of the maximum.
		/// </summary>
		/// <returns><c>true</c> if this instance is stretched more than the specified aPercentage; otherwise, <c>false</c>.</returns>
		/// <param name="aPercentage">A percentage.</param>
        public bool IsStretchedMoreThan(double aPercentage)
        {
            return GetDistToOppLeg() >= World.GetMaxLegDist() * aPercentage;
        }

		/// <summary>
		/// Returns the angle the leg has turned since its last movement.
		/// </summary>
		/// <returns>The cut angle.</returns>
        public double GetCutAngle()
        {
            return World.GetCutAngle(Leg);
        }
    }
}
