using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace TheseusAD
{
    /// <summary>
    /// Core of the simulation program. Holds a set of rule sequences and a set of facts, applies the rules
    /// and updates the values of the sensor facts.
    /// </summary>
    public class RuleSystem
    {
        /// <summary>
        /// The fact base used when the program starts a trial. Changes to this fact base will therefore apply to
        /// all simulations.
        /// </summary>
        public static Dictionary<string, Fact> StartupFacts = null;

        /// <summary>
        /// Initializes the startup fact base.
        /// </summary>
        public static void InitStartupFacts()
        {
            // Facts are collected in a list first and then copied into the dictionary keyed by
            // name, so a later entry with the same name would replace an earlier one.
            List<Fact> Facts = new List<Fact>();
                      

            if (Verbose)
                TheseusAD.LogLine("Initializing startup facts...");


			// Facts marked "p" are tunable parameters with a permitted range given by the last two
			// arguments. Facts marked "d" are dynamic state that the rules and sensors overwrite.
			Facts.Add(new Fact("legLengthLeft", "120.0", "p", "Length of the left front leg", 10, 250));
			Facts.Add(new Fact("legLengthRight", "120.0", "p", "Length of the right front leg", 10, 250));
			Facts.Add(new Fact("legsProsomaDistance", "46.0", "p", "Distance between the joints of the front legs and the spider's prosoma", 5, 150));
			Facts.Add(new Fact("legOriPostLengthRatio", "1.0", "p", "Posture length of the orienting leg (percentage, 1.0 = full length/no effect)", 0, 1.0));
			Facts.Add(new Fact("motorTolerance", "0.05", "p", "Tolerance percentage in relation to the leg length.", 0, 0.5));
            Facts.Add(new Fact("targetMeshSize", "20.0", "p", "Target mesh size of the capture spiral", 2, 100));
            Facts.Add(new Fact("meshSizePrecision", "0.7", "p", "Mesh size Lerp weight. 1.0 = Keep mesh sizes constant between capSpiral turns, 0.0 = Keep distance between auxSpiral and new capSpiral thread constant.", 0, 1));
            Facts.Add(new Fact("meshSizeDeviationTop", "0.0", "p", "Deviation from MeshSizePrecision in the upper half of the web. This value should be larger than the value for the bottom.", 0, 1));
            Facts.Add(new Fact("meshSizeDeviationBottom", "0.0", "p", "Deviation from MeshSizePrecision in the lower half of the web. This value should be smaller than the value for the top.", 0, 1));
			Facts.Add(new Fact("lostSpaceThreshold", "30.0", "p", "Activation threshold for reverses. Triggers a reverse if the distance between the auxSpiral and the next outer capSpiral shrinks more than this value.", 0, 150));
            Facts.Add(new Fact("minSpiralDist", "40.0", "p", "Minimum distance between auxiliary spiral thread and next outer capture spiral thread before moving to the next inner auxiliary spiral thread.", 0, 200));
			// The empty values below are filled in later, either by AdjustDynamicFacts or by the
			// sensor update, before the rules read them.
			Facts.Add(new Fact("actionStatus", "spiralTracking", "d"));
			Facts.Add(new Fact("perLegFullyStretched", "false", "d"));
			Facts.Add(new Fact("oriTouchSense", "auxSpiral", "d"));	
			Facts.Add(new Fact("oriTouchSenseCross", "radius", "d"));
			Facts.Add(new Fact("perTouchSenseCross", "", "d"));
			Facts.Add(new Fact("movementStrength", "", "d"));
			// This default of 150 is replaced by AdjustDynamicFacts from the leg and prosoma
			// lengths.
			Facts.Add(new Fact("capPropDist", "150.0", "d"));
			Facts.Add(new Fact("curMeshSizeDeviation", "0.0", "d"));
			Facts.Add(new Fact("legOriPostLength", "", "d"));
			Facts.Add(new Fact("auxCrossPassed", "false", "d"));
			Facts.Add(new Fact("auxThreadChange", "noChange", "d"));
			Facts.Add(new Fact("lastCapPropDist", "150.0", "d"));
			Facts.Add(new Fact("movementStrengthTrend", "", "d"));
		

            StartupFacts = new Dictionary<string, Fact>();
            foreach (Fact fact in Facts)
            {
                StartupFacts[fact.Name] = fact;
            }

            // This must run after the dictionary is filled, because it looks up facts by name.
            // With the defaults, capPropDist = 120 + 120 + 46 = 286, and legOriPostLength =
            // max(120, 120) * 1.0 = 120.
            AdjustDynamicFacts();

            if (Verbose)
                TheseusAD.LogLine("Done.\n");
        }
	

		/// <summary>
		/// Describes the different possible cycles in the rule system, in order of execution.
		/// </summary>
        public class RuleSeq
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="RuleSeq"/> class.
            /// </summary>
            /// <param name="ruleSystem">Rule system.</param>
            /// <param name="ruleNames">Rule names.</param>
            public RuleSeq(RuleSystem ruleSystem, string[] ruleNames)
            {
                // Each rule is built from its name and a reference to this rule system, in the
                // order given. That order is the order in which the rules are tried.
                Rules = new List<Rule>();

                foreach (string RuleName in ruleNames)
                    Rules.Add(new Rule(ruleSystem, RuleName));
            }

			/// <summary>
			/// All the rules of the cycle in order of execution.
			/// </summary>
            public List<Rule> Rules;
        }

		/// <summary>
		/// The different execution modes of the <see cref="RuleSystem"/>
		/// </summary>
        public enum ExecutionModeType
        {
            /// <summary>
            /// The numeric values are fixed explicitly, so reordering the members does not change
            /// them.
            /// </summary>
            Continuous = 0,
            NextFiringRule = 1,
            NextRule = 2
        }

		/// <summary>
		/// The current execution mode, means will execute rule sequences in full until one of them results in a system state change (next step is executed).
		/// Recommended for end-to-end simulations.
		/// </summary>
		public static ExecutionModeType ExecutionMode = ExecutionModeType.NextFiringRule;

		/// <summary>
		/// Toggle to activate/deactivate verbose logging.
		/// </summary>
        public static bool Verbose = true;
        
		/// <summary>
		/// Initializes a new instance of the <see cref="RuleSystem"/> class.
		/// </summary>
		/// <param name="highCog">High cog.</param>
        public RuleSystem(HighCog highCog)
        {
            this.HighCog = highCog;
            Actions = new List<string>();

            TheseusAD.LogLine("Setting simulation facts...");
                 
            Facts = new Dictionary<string, Fact>();

            // Each simulation gets its own copy of every startup fact, so values changed during a
            // run do not leak back into StartupFacts. StartupFacts must have been initialised
            // before this constructor runs.
            foreach (Fact startupFact in StartupFacts.Values)
            {
                Facts[startupFact.Name] = new Fact(startupFact.Name, startupFact.Value, startupFact.Status, startupFact.Comment, startupFact.dMin, startupFact.dMax);
            }
            TheseusAD.LogLine("Done.\n");

            // Sequences are tried in this list order. The reverse-related rules share one
            // sequence, so they are tried one after another within a single pass.
            RuleSet = new List<RuleSeq>();
            RuleSet.Add(new RuleSeq(this, new string[] { "TrackAuxSpiral" }));
            RuleSet.Add(new RuleSeq(this, new string[] { "FinishConstruction" }));
            RuleSet.Add(new RuleSeq(this, new string[] { "MoveIn" }));
            RuleSet.Add(new RuleSeq(this, new string[] { "TrackRadiusPeripheral", "RegAuxCross", "MoveOut", 
                                                        "CutAuxThread", "AttachOuterCapNode", 
                                                        "AttachInnerCapNode", "BeginReverse" }));
        }


        /// <summary>
        /// The set of rule sequences.
        /// </summary>
	    private List<RuleSeq> RuleSet;

		/// <summary>
		/// The set of facts.
		/// </summary>
        private Dictionary<string, Fact> Facts;

		/// <summary>
		/// Reference to the HighCog component.
		/// </summary>
		private HighCog HighCog;

		/// <summary>
		/// The performed actions.
		/// </summary>
        private List<string> Actions;

		/// <summary>
		/// Index of the current rule sequence.
		/// </summary>
        public int RuleSequenceId;

		/// <summary>
		/// Index of the current rule within the current rule sequence.
		/// </summary>
        public int RuleId;


        // ===============================

		/// <summary>
		/// Updates the values of the sensory facts (e.g. touch sense) from the low cognition (LowCog)
		/// </summary>
        public void UpdateSensorFacts(LowCog lowCog)
        {
			// The peripheral and orienting legs must already be assigned, for example by
			// Spider.Orientate, or these calls will dereference null.
			Facts["perLegFullyStretched"].SetValue(lowCog.PeriperalLeg.ProprioSensor.IsLegFullyStretched().ToString());
			Facts["oriTouchSense"].SetValue(lowCog.OrientingLeg.TouchSensor.GetThreadType());
			Facts["oriTouchSenseCross"].SetValue(lowCog.OrientingLeg.TouchSensor.GetCrossThreadType());
			Facts["perTouchSenseCross"].SetValue(lowCog.PeriperalLeg.TouchSensor.GetCrossThreadType());
        }

		/// <summary>
		/// Gets the fact model object by Id
		/// </summary>
		public Fact GetFact(string factId)
        {
            // An unknown id throws KeyNotFoundException instead of returning null.
            return Facts[factId];
        }

		/// <summary>
		/// Sets the value of a fact.
		/// </summary>
        public void PutFact(string factId, string value)
        {
            Facts[factId].SetValue(value);
			TheseusAD.LogLine("Rule:       " + factId + " := " + value);
        }

        /// <summary>
        /// Resets the cursor so that the next HandleNextFiringRule starts at the first rule of the
        /// first sequence.
        /// </summary>
        public void InitRuleHandling()
        {
            RuleSequenceId = 0;
            RuleId = 0;
        }

        /// <summary>
        /// Handles the next rule to fire.
        /// Will repeat all rule sequences until, in one of them, a rule fires. 
        /// Recommended for end-to-end simulations.
        /// </summary>
        public void HandleNextFiringRule()
        {
            // Cycled records that this call passed the start position. The loop then stops after
            // one full pass even when no rule fires, so it cannot spin forever.
            bool Fired = false;
            bool Cycled = false;
 
            while (!Fired)
            {
                if (RuleSequenceId == 0 && RuleId == 0)
                    Cycled = true;

                bool isFiring = RuleSet[RuleSequenceId].Rules[RuleId].Activate();

                // This advances the cursor across rules and then sequences, wrapping to 0/0 after
                // the last rule. The cursor persists between calls, so the next call resumes after
                // the rule that fired.
                if (RuleId < RuleSet[RuleSequenceId].Rules.Count() - 1)
                    RuleId++;
                else
                {
                    RuleId = 0;
                    if (RuleSequenceId < RuleSet.Count() - 1)
                        RuleSequenceId++;
                    else
                        RuleSequenceId = 0;
                }

                // The loop ends when a rule fires, or when the cursor returns to 0/0 after having
                // started from 0/0. If the call starts mid-list, it first runs to the end of the
                // list, and the pass counted from 0/0 then follows.
                bool isCycleComplete = RuleSequenceId == 0 && RuleId == 0 && Cycled;

                Fired = isFiring || isCycleComplete;
            }
        }

        /// <summary>
        /// Handles the rules.
        /// </summary>
        public void HandleRules()
        {
            HandleNextFiringRule();
        }   

        /// <summary>
        /// Dos the behavior by Id.
        /// </summary>
		/// <param name="action">Action.</param>
        public void DoBehavior(String action)
        {
            // Sensor facts are refreshed right after every action, so rules evaluated later in the
            // same pass see the new leg state.
            HighCog.DoBehavior(action);
            Actions.Add("performing");
            UpdateSensorFacts(HighCog.LowCog);
        }

		/// <summary>
		/// Dos the behavior by the behavior name and the leg that executes it.
		/// </summary>
		/// <param name="action">Action.</param>
		/// <param name="legId">Leg identifier.</param>
        public void DoBehavior(String action, String legId)
        {
            HighCog.DoBehavior(action, legId);
            Actions.Add("performing");          
            UpdateSensorFacts(HighCog.LowCog);
        }

		/// <summary>
		/// Computes the fact values that depend on the length of the spider's legs.
		/// </summary>
        public static void AdjustDynamicFacts()
        {
            // The value is stored as a string, so parsing of doubles depends on the round-trip
            // through ToString in the current culture.
            RuleSystem.StartupFacts["capPropDist"].SetValue((RuleSystem.StartupFacts["legLengthLeft"].dValue +
                                                             RuleSystem.StartupFacts["legLengthRight"].dValue +
                                                             RuleSystem.StartupFacts["legsProsomaDistance"].dValue).ToString());

			// Both distances start out equal, so the first comparison between them sees no change.
			RuleSystem.StartupFacts["lastCapPropDist"].SetValue(RuleSystem.StartupFacts["capPropDist"].Value);
            // The longer front leg sets the orienting posture length, and the ratio scales it
            // down. For example, with legs of 120 and 130 and a ratio of 0.8, the result is 104.
            double maxLeg = Math.Max(RuleSystem.StartupFacts["legLengthLeft"].dValue, RuleSystem.StartupFacts["legLengthRight"].dValue);
            RuleSystem.StartupFacts["legOriPostLength"].SetValue( (maxLeg * RuleSystem.StartupFacts["legOriPostLengthRatio"].dValue).ToString());
        }
    }
}
