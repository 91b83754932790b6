namespace TheseusAD
{
    /// <summary>
    /// High cognition level of the spider's brain.
    /// </summary>
    public class HighCog
    {
        /// <summary>
        /// Reference to the <see cref="LowCog"/> instance.
        /// </summary>
        public LowCog LowCog;

		/// <summary>
		/// The rule system.
		/// </summary>
        public RuleSystem RuleSystem;

		/// <summary>
		/// Initializes a new instance of the <see cref="TheseusAD.HighCog"/> class.
		/// Has its own rule system.
		/// </summary>
        public HighCog()
        {
            // Each HighCog owns its own rule system. The rule system copies StartupFacts at this
            // point, so StartupFacts must already be initialised.
            RuleSystem = new RuleSystem(this);
        }

		/// <summary>
		/// Perform a behavior unrelated to any leg.
		/// </summary>
		public void DoBehavior(string behaviorId)
        {
            LowCog.DoBehavior(behaviorId);
        }
        
		/// <summary>
		/// Perform a behavior with a leg as the actor.
		/// </summary>
		public void DoBehavior(string behaviorId, string legId)
        {
            LowCog.DoBehavior(behaviorId, legId);
        }

        /// <summary>
        /// Allow the HiCog to evaluate the rules (makes decisions based on sensations, mostly)
        /// and thereby change behavior, if necessary.
        /// </summary>
        public void Think()
        {
			
            TheseusAD.LogLine("HiCog thinking...");
            
			// Bring rule system up to date on current sensations gathered by the low cognition component:
            RuleSystem.UpdateSensorFacts(LowCog);

			// Adjust behavior based on facts:
            RuleSystem.HandleRules();
        }
    }
}
