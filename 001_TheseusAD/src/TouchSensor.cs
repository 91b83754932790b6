using System;

namespace TheseusAD
{
    /// <summary>
    /// Contains the functionalities of the tactile sense of the spider.
    /// </summary>
    public class TouchSensor
    {
		/// <summary>
		/// World reference.
		/// </summary>
        private World World;

		/// <summary>
		/// The leg the sensor belongs to.
		/// </summary>
        public Leg Leg;

		/// <summary>
		/// Initializes a new instance of the <see cref="TheseusAD.TouchSensor"/> class.
		/// </summary>
		/// <param name="world">World.</param>
		/// <param name="leg">Leg.</param>
        public TouchSensor(World world, Leg leg)
        {
            World = world;
            Leg = leg;
        }

		/// <summary>
		/// Gets the type of the thread crossing the one the leg touches.
		/// </summary>
		/// <returns>String value of the cross thread type.</returns>
        public string GetCrossThreadType()
        {
            // Classification is done by World, which receives this sensor so that it can find the
            // leg.
            return World.GetCrossThreadType(this);
        }

		/// <summary>
		/// Gets the type of the thread the leg touches.
		/// </summary>
		/// <returns>The thread type.</returns>
        public string GetThreadType()
        {
            return World.GetThreadType(this);
        }
    }
}
