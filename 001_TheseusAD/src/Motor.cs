using System;
using EvdeFen;

namespace TheseusAD
{
	/// <summary>
	/// Analogous to the spider's legs in the model.
	/// </summary>
    public class Motor
    {
		/// <summary>
		/// World reference.
		/// </summary>
        private World World;

		/// <summary>
		/// Leg this motor refers to.
		/// </summary>
        public Leg ThLeg;

		/// <summary>
		/// Noise in the trajectories.
		/// </summary>
		private double Tolerance;

        private System.Random RN;

		/// <summary>
		/// Initializes a new instance of the <see cref="TheseusAD.Motor"/> class.
		/// </summary>
		/// <param name="world">World.</param>
		/// <param name="leg">leg.</param>
        public Motor(World world, Leg leg)
        {
            // A fixed seed makes the motor noise reproducible from run to run. Both motors use the
            // same seed and so produce identical sequences.
            RN = new Random(1492);
            World = world;
            ThLeg = leg;

            AdjustTolerance();
        }

		/// <summary>
		/// Adjusts the noise level (only at start of trials).
		/// </summary>
        public void AdjustTolerance()
        {
            // The tolerance is half of motorTolerance times the leg length, for example 120 *
            // 0.025 = 3. The next line then forces it to 0, so the noise has a standard deviation
            // of 0.
            Tolerance = ThLeg.Length * (RuleSystem.StartupFacts["motorTolerance"].dValue / 2.0);
            Tolerance = 0;
        }

		/// <summary>
		/// Gets the leg identifier.
		/// </summary>
		/// <returns>The leg identifier.</returns>
		public string GetLegId()
        {
            return ThLeg.LegId;
        }

		/// <summary>
		/// Cut a thread that crossed the thread on which the motiing leg currently stands.
		/// </summary>
		public void CutPassedCrossThread() 
        {
            // Cutting happens at a quarter turn toward the side of the leg, mirrored between the
            // left and right legs.
            double dAngle = ThLeg.LegId == "leftFront" ? 1.5708 : -1.5708;

            World.CutAuxSpiralThread(this, dAngle);
        }

		/// <summary>
		/// Attaches the outer cap node (only used for body tracking after passage of cross thread).
		/// </summary>
		/// <param name="distance">Distance.</param>
        public void AttachOuterCapNode(double distance) 
        {
            // The noise is added to the requested distance, with mean 0 and standard deviation
            // Tolerance.
            World.AttachOuterCapNode(this, distance + MathUtils.GetNormRand(ref RN, 0, Tolerance));
        }

		/// <summary>
		/// Attaches the inner capture spiral node (only used for body tracking after passage of cross thread).
		/// </summary>
		/// <param name="distance">Distance.</param>
        public void AttachInnerCapNode(double distance)
        {
            World.AttachInnerCapNode(this, distance + MathUtils.GetNormRand(ref RN, 0, Tolerance));
        }

		/// <summary>
		/// Move the leg backwards as well as the body, to realize full stretch length.
		/// </summary>
        public void MoveLegBackwards()
        {
            World.MoveLegToNode(this, Math.PI);
        }

		/// <summary>
		/// Tells in what direction the model is to move the leg, with respect to the current information
		/// about the leg's identity.
		/// </summary>
		/// <returns>The move angle.</returns>
		/// <param name="direction">Direction.</param>
        public double GetMoveAngle(string direction) // forward/distal/backwards/proximal
        {
			// This assertion is here to prevent headaches in the future, if the leg model should change:
            if (ThLeg.LegId != "leftFront" && ThLeg.LegId != "rightFront")
                throw new Exception("Unknown legId '" + ThLeg.LegId + "'");

            // Unknown direction strings fall through to 0, which is the same as "forward".
            double dDelta = 0.0;
            if (direction == "forward")
                dDelta = ThLeg.LegId == "leftFront" ? 0 : 0;
            if (direction == "backwards")
                dDelta = ThLeg.LegId == "leftFront" ? 3.14159 : 3.14159;
            // The distal and proximal directions are mirrored between the legs, so each turns the
            // same way relative to the body. The forward and backwards directions are the same for
            // both legs.
            if (direction == "distal")
                dDelta = ThLeg.LegId == "leftFront" ? -1.5708 : 1.5708;
            if (direction == "proximal")
                dDelta = ThLeg.LegId == "leftFront" ? 1.5708 : -1.5708;

            return dDelta;
        }

		/// <summary>
		/// Move both leg and body, depending on direction.
		/// </summary>
		/// <returns>The leg and body retrograde / forward.</returns>
		/// <param name="direction">Direction.</param>
		public string MoveLegAndBody(string direction) 
        {
            double dDelta = GetMoveAngle(direction);
            return World.MoveLegAndBodyToNode(this, dDelta);
        }

		/// <summary>
		/// For orientation lags behind the increasing distance between legs.
		/// </summary>
		/// <returns>The leg retrograde.</returns>
		/// <param name="direction">Direction.</param>
		public string MoveLeg(string direction) 
        {
            double dDelta = GetMoveAngle(direction);
            return World.MoveLegToNode(this, dDelta);
        }

		/// <summary>
		/// Refer to the leg opposite to the one the motor referrs to.
		/// </summary>
        public void ReferToOppositeLeg() 
        {
            World.ReferToOppositeLeg(this);
        }

		/// <summary>
		/// Perform any behavior that happen on the passage of a cross thread.
		/// </summary>
        public void TriggerOnCrossingThread() 
        {
            World.TriggerOnCoCluster(this);
        }

    }
}
