using System;
using System.Linq;

namespace TheseusAD
{
	/// <summary>
	/// Low cognition level of the spider's brain.
	/// </summary>
    public class LowCog
    {
		/// <summary>
		/// Reference to the spider instance.
		/// </summary>
        public Spider Spider;

		/// <summary>
		/// Reference to high cog object.
		/// </summary>
        public HighCog HighCog;

		/// <summary>
		/// The right front leg.
		/// </summary>
        public Leg RightFrontLeg;

		/// <summary>
		/// The left front leg.
		/// </summary>
        public Leg LeftFrontLeg;

        /// <summary>
        /// The orienting leg currently.
        /// </summary>
        public Leg OrientingLeg;

        /// <summary>
        /// The periferal leg currently.
        /// </summary>
        public Leg PeriperalLeg;

		/// <summary>
		/// Motor cortex reference.
		/// </summary>
        public Behavior Behavior;

		/// <summary>
		/// Initializes a new instance of the <see cref="TheseusAD.LowCog"/> class.
		/// </summary>
		/// <param name="spider">Spider.</param>
		/// <param name="rightFrontLeg">Right front leg.</param>
		/// <param name="leftFrontLeg">Left front leg.</param>
        public LowCog(Spider spider, Leg rightFrontLeg, Leg leftFrontLeg)
        {
            Spider = spider;
            RightFrontLeg = rightFrontLeg;
            LeftFrontLeg = leftFrontLeg;

            Behavior = new Behavior(this);
        }

		/// <summary>
		/// Gets a fact from the rule system of the high cognition.
		/// </summary>
		/// <param name="factId">Fact identifier.</param>
        public Fact GetFact(string factId)
        {
            return HighCog.RuleSystem.GetFact(factId);
        }

		/// <summary>
		/// Sets a fact in the rule system of the high cognition.
		/// </summary>
		/// <param name="factId">Fact identifier.</param>
		/// <param name="value">Value.</param>
        public void PutFact(string factId, string value)
        {
            HighCog.RuleSystem.PutFact(factId, value);
        }

		/// <summary>
		/// Swaps the roles of the orienting and the peripheral leg.
		/// </summary>
        public void ChangeLegFunctions()
        {
            // If no roles are assigned yet, OrientingLeg is null, and this falls through to make
            // the right leg orienting.
            if (OrientingLeg == RightFrontLeg)
            {
                OrientingLeg = LeftFrontLeg;
                PeriperalLeg = RightFrontLeg;
                return;
            }

            OrientingLeg = RightFrontLeg;
            PeriperalLeg = LeftFrontLeg;
        }

		/// <summary>
		/// Perform a behavior.
		/// </summary>
		/// <param name="behaviorId">Behavior identifier.</param>
		public void DoBehavior(string behaviorId)
        {
            Behavior.Activate(behaviorId);
        }
        
		/// <summary>
		/// Perform a behavior with the given leg as the executor.
		/// </summary>
		/// <param name="behaviorId">Behavior identifier.</param>
		/// <param name="legOrientationId">Leg orientation identifier ("orienting" or "peripheral")</param>
		public void DoBehavior(string behaviorId, string legOrientationId)
        {
            // Only these two role names are accepted. Any other value throws before any leg is
            // selected.
            if (legOrientationId != "peripheral" && legOrientationId != "orienting")
                throw new Exception("Illegal legOrientationId " + legOrientationId);

            if (legOrientationId == "peripheral")
                Behavior.SetActiveLeg(PeriperalLeg);
            else
                Behavior.SetActiveLeg(OrientingLeg);

            Behavior.Activate(behaviorId);
        }
    }
}
