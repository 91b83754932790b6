namespace TheseusAD
{
	/// <summary>
	/// Overall class enclosing both high and low level cognitive controllers.
	/// </summary>
    public class CNS
    {
		/// <summary>
		/// Instance references
		/// </summary>
        public Spider Spider;

		/// <summary>
		/// Instance references
		/// </summary>
        public LowCog LowCog;

		/// <summary>
		/// Instance references
		/// </summary>
        public HighCog HighCog;

		/// <summary>
		/// Initializes a new instance of the <see cref="CNS"/> class.
		/// </summary>
		/// <param name="spider">Spider.</param>
		/// <param name="rightFrontLeg">Right front leg.</param>
		/// <param name="leftFrontLeg">Left front leg.</param>
		public CNS(Spider spider, Leg rightFrontLeg, Leg leftFrontLeg)
        {
            Spider = spider;

            HighCog = new HighCog();
            LowCog = new LowCog(spider, rightFrontLeg, leftFrontLeg);

            HighCog.LowCog = LowCog;
            LowCog.HighCog = HighCog;
        }

		/// <summary>
		/// Ordered the spider to think.
		/// </summary>
        public void Think()
        {

            TheseusAD.LogLine("CNS thinking...");
           
            HighCog.Think();
         
            // The string comparison uses ==, which compares string values in C#. Once a rule sets
            // webFinished, the spider stops acting.
            if (HighCog.RuleSystem.GetFact("actionStatus").Value == "webFinished")
                Spider.IsActive = false;

        }
    }
}
