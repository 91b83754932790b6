using System;
using System.Linq;

namespace TheseusAD
{
    /// <summary>
    /// Model spider leg object.
    /// </summary>
    public class Leg
    {
		/// <summary>
		/// Spider reference.
		/// </summary>
        public Spider Spider;

		/// <summary>
		/// Leg identification (left/right).
		/// </summary>
        public string LegId;

		/// <summary>
		/// Motor reference.
		/// </summary>
        public Motor Motor;

		/// <summary>
		/// Touch sensor reference.
		/// </summary>
        public TouchSensor TouchSensor;

		/// <summary>
		/// Propriosensor reference.
		/// </summary>
        public ProprioSensor ProprioSensor;

		/// <summary>
		/// The length of the leg.
		/// </summary>
		public double Length;

		/// <summary>
		/// The length of the leg in orienting mode.
		/// </summary>
		public double OrientStretchLength;

		/// <summary>
		/// The base angle of the leg
		/// </summary>
		public double BaseAngle;

		/// <summary>
		/// The maximum angle for elongation of the leg.
		/// </summary>
		public double FullStretchAngle;
			
		/// <summary>
		/// Initializes a new instance of the <see cref="Leg"/> class.
		/// </summary>
		/// <param name="spider">Spider.</param>
		/// <param name="legId">Leg identifier.</param>
		/// <param name="length">Length.</param>
		/// <param name="orientStretchLength">Orient stretch length.</param>
		/// <param name="baseAngle">Base angle.</param>
		/// <param name="fullStretchAngle">Full stretch angle.</param>
        public Leg(Spider spider, string legId, 
					double length, double orientStretchLength,
					double baseAngle, double fullStretchAngle)
        {
            Spider = spider;
            LegId = legId;
            Length = length;
            OrientStretchLength = orientStretchLength;
            BaseAngle = baseAngle;
            FullStretchAngle = fullStretchAngle;

            // The sensors and the motor are created after the fields are set, because the Motor
            // constructor reads Length to compute its tolerance.
            TouchSensor = new TouchSensor(spider.World, this);
            ProprioSensor = new ProprioSensor(spider.World, spider, this);
            Motor = new Motor(spider.World, this);

			// AdjustTolerance is already called inside the Motor constructor, so this call repeats
			// it.
			Motor.AdjustTolerance();
        }

		/// <summary>
		/// Gets the current posture length of the leg, i.e. not its maximum stretch length.
		/// Returns OrientStretchLength if contracting as orienting leg, Length if contracting as peripheral leg.
		/// </summary>
		/// <returns>The current posture length.</returns>
        public double GetCurrentPostureLength()
        {
            // The orienting leg is limited to the shorter of its length and its orienting posture
            // length.
            if (!ProprioSensor.InOrientationContraction())
                return Length;

            return Math.Min(Length, OrientStretchLength);
        }
    }
}
