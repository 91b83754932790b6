using System;

namespace TheseusAD
{
    /// <summary>
    /// A Rule checks the facts of the rule system (a largely flat store of
    /// Web variables) and, when it fires, updates them and triggers the
    /// behaviors that move the Spider.
    /// </summary>
    public class Rule
    {
        #region Properties

        private RuleSystem RuleSystem;
        private String Name;

        #endregion Properties

        #region Rules that are fired

        /// <summary>
        /// When the peripheral leg is fully stretched while tracking the radius,
        /// the outer cap node is attached at the target mesh size.
        /// </summary>
        public bool AttachOuterCapNode()	// --> F&F
        {
            RegisterHandling();

            if (IsFactValue("perLegFullyStretched", "true") &&
                  IsFactValue("actionStatus", "trackRadiusPeripheral"))
            {
                RegisterFiring();
                DoBehavior("AttachOuterCapNode");
                PutFact("actionStatus", "spiralTracking");
                PutFact("auxThreadChange", "noChange");
                return true;
            }

            return false;
        }

        /// <summary>
        /// When the peripheral leg touches the capture spiral or the frame while
        /// tracking the radius, the mesh size deviation is considered, the inner
        /// cap node is attached and a move in or a reverse is considered.
        /// </summary>
        public bool AttachInnerCapNode()	// --> F&F
        {
            RegisterHandling();

            // Facts are compared by exact string, and the touch sensor reports cluster names.
            if ((IsFactValue("perTouchSenseCross", "CapSpiral") ||
                IsFactValue("perTouchSenseCross", "Frame")))
            {
                if (IsFactValue("actionStatus", "trackRadiusPeripheral"))
                {
                    RegisterFiring();
                    // ConsiderDiffMeshVar must run before AttachInnerCapNode, because the
                    // tolerance there uses curMeshSizeDeviation. ConsiderMoveIn and
                    // ConsiderReverse must run after it, to use the updated capPropDist.
                    // actionStatus is set to spiralTracking before them, so their own status can
                    // override it.
                    DoBehavior("ConsiderDiffMeshVar");
                    DoBehavior("AttachInnerCapNode");
                    PutFact("actionStatus", "spiralTracking");
                    DoBehavior("ConsiderMoveIn");
                    DoBehavior("ConsiderReverse");
                    PutFact("auxThreadChange", "noChange");
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// CutAuxThread cuts the auxiliary thread that the peripheral leg has passed.
        /// </summary>
        public bool CutAuxThread()
        {
            RegisterHandling();

            if (IsFactValue("actionStatus", "trackRadiusPeripheral") &&
                IsFactValue("auxCrossPassed", "true"))
            {
                RegisterFiring();
                // The leg pulls back to cut the passed thread, then resumes the distal track.
                DoBehavior("TrackProximal", "peripheral");
                DoBehavior("RemovePassedAuxThread");
                DoBehavior("TrackDistal", "peripheral");
                PutFact("actionStatus", "trackRadiusPeripheral");
                PutFact("auxCrossPassed", "false");
                return true;
            }

            return false;
        }

        /// <summary>
        /// FinishConstruction ends the construction when a leg touches the hub.
        /// </summary>
        public bool FinishConstruction()	// --> F&F
        {
            RegisterHandling();

            if (IsFactValue("oriTouchSense", "Hub") || IsFactValue("oriTouchSenseCross", "Hub") ||
                IsFactValue("perTouchSenseCross", "Hub"))
            {
                RegisterFiring();
                DoBehavior("FinishConstruction");
                PutFact("actionStatus", "webFinished");
                return true;
            }

            return false;
        }

        /// <summary>
        /// The spider moves the orienting leg inwards if either there is a gap ahead (no new
        /// webin material for the foot to stretch to) or if the radius of the spiral is too small.
        /// </summary>
        public bool MoveIn()	// --> F&F
        {
            RegisterHandling();

            // Same condition as TrackRadiusCentral; which of the two handles it depends on the
            // order the rule system tries the rules.
            if (IsFactValue("actionStatus", "gapAhead") || IsFactValue("actionStatus", "tooSmallSpiralDist"))
            {
                RegisterFiring();
                DoBehavior("SwitchTooCrossingThread", "orienting");
                DoBehavior("MoveBodyDistal", "orienting");
                // A second distal move when the orienting crossing is already on the capture
                // spiral.
                if (IsFactValue("oriTouchSenseCross", "CapSpiral"))
                {
                    DoBehavior("MoveBodyDistal", "orienting");
                }
                DoBehavior("ExtendSpiralDist");
                DoBehavior("SwitchTooCrossingThread", "orienting");
                PutFact("auxThreadChange", "movedIn");
                PutFact("actionStatus", "spiralTracking");
                return true;
            }
            return false;
        }

        /// <summary>
        /// The spider will move the orienting leg outwards w.r.t. the Web center if 
        /// the peripheral leg is fully stretched while tracking the radius and the
        /// aux spiral has been passed.
        /// </summary>
        public bool MoveOut()	// --> F&F
        {
            RegisterHandling();

            // This is a stricter case of AttachOuterCapNode's condition, so order decides which
            // one fires when both match.
            if (IsFactValue("perLegFullyStretched", "true") && IsFactValue("actionStatus", "trackRadiusPeripheral") &&
                IsFactValue("auxCrossPassed", "true"))
            {
                RegisterFiring();
                DoBehavior("SwitchTooCrossingThread", "orienting");
                DoBehavior("MoveBodyProximal", "orienting");
                DoBehavior("SwitchTooCrossingThread", "orienting");
                DoBehavior("ShrinkSpiralDist");
                PutFact("auxThreadChange", "movedOut");
                DoBehavior("SearchForwardDistal", "peripheral");
                PutFact("actionStatus", "trackRadiusPeripheral");
                PutFact("auxCrossPassed", "false");
                return true;
            }

            return false;
        }

        /// <summary>
        /// If the orienting leg is touching the aux thread and the Spider is tracking
        /// the spiral, then the Spider moves forward; unless there is a gap ahead, a
        /// new radius is found.
        /// </summary>
        public bool TrackAuxSpiral()	// --> F&F
        {
            RegisterHandling();

            if (IsFactValue("oriTouchSense", "AuxSpiral") && IsFactValue("actionStatus", "spiralTracking"))
            {
                RegisterFiring();
                DoBehavior("MoveBodyForward", "orienting");

                // MoveBodyForward may have just written gapAhead; this reads the fact again after
                // the behavior.
                if (!IsFactValue("actionStatus", "gapAhead"))
                {
                    PutFact("actionStatus", "newRadiusFound");
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// If there is a gap ahead or the spiral distance is too small, the spider
        /// moves into the Web and tracks the central radius.
        /// </summary>
        public bool TrackRadiusCentral()	// --> F&F
        {
            RegisterHandling();

            if (IsFactValue("actionStatus", "gapAhead") || IsFactValue("actionStatus", "tooSmallSpiralDist"))
            {
                RegisterFiring();
                DoBehavior("SwitchTooCrossingThread", "orienting");
                DoBehavior("MoveBodyDistal", "orienting");
                DoBehavior("ExtendSpiralDist");
                PutFact("actionStatus", "trackRadiusCentral");
                return true;
            }
            return false;
        }

        /// <summary>
        /// After identifying the spiral radius it wants to track, the Spider will extend
        /// the peripheral leg onto this thread.
        /// </summary>
        public bool TrackRadiusPeripheral()	// --> F&F
        {
            RegisterHandling();

            if (IsFactValue("actionStatus", "newRadiusFound") || IsFactValue("actionStatus", "contRadTracking"))
            {
                RegisterFiring();
                DoBehavior("SearchForwardDistal", "peripheral");
                PutFact("actionStatus", "trackRadiusPeripheral");
                return true;
            }

            return false;
        }

        /// <summary>
        /// BeginReverse reverses the Spider when much space has been lost.
        /// </summary>
        public bool BeginReverse()	// --> F&F
        {
            RegisterHandling();

            if (IsFactValue("actionStatus", "muchSpaceLost"))
            {
                RegisterFiring();
                DoBehavior("Reverse");
                PutFact("actionStatus", "spiralTracking");
                return true;
            }

            return false;
        }

        public bool BottomMeshVariability()	// --> F&F
        {
            RegisterHandling();

            if ((IsFactValue("perTouchSenseCross", "CapSpiral") ||
                IsFactValue("perTouchSenseCross", "Frame")) ||
                IsFactValue("perLegFullyStretched", "true"))
            {    // perLegFullyStretched because when the web is about to load the spider stretches and touches all threads
                if (IsFactValue("movementStrengthTrend", "becomesHeavy"))
                {	// Yes! Higher gravity.
                    RegisterFiring();
                    TheseusAD.LogLine("Setting bottom mesh size precision");
                    // Bottom precision 0.7 and top precision 0.5 feed the tolerance in
                    // Behavior.AttachInnerCapNode.
                    PutFact("meshSizePrecision", "0.7");
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// If the spider is tracking the radius with the peripheral leg and that leg
        /// crosses the aux spiral, the leg tracks distal and the passed crossing is registered.
        /// </summary>
        public bool RegAuxCross()	// --> F&F
        {
            RegisterHandling();

            if (IsFactValue("actionStatus", "trackRadiusPeripheral") && IsFactValue("perTouchSenseCross", "AuxSpiral"))
            {
                RegisterFiring();
                DoBehavior("TrackDistal", "peripheral");
                PutFact("auxCrossPassed", "true");
                // Clearing the crossing stops this rule from firing again on the same contact.
                PutFact("perTouchSenseCross", "null");
                return true;
            }
            return false;
        }

        public bool TopMeshVariability()	// --> F&F
        {
            RegisterHandling();

            if ((IsFactValue("perTouchSenseCross", "CapSpiral") ||
                IsFactValue("perTouchSenseCross", "Frame")) ||
                IsFactValue("perLegFullyStretched", "true"))
            {    // perLegFullyStretched because when the web is about to load the spider stretches and touches all threads

                if (IsFactValue("movementStrengthTrend", "becomesLight") &&
                    IsFactValue("movementStrength", "neutral"))
                {	// Yes! Lower gravity.
                    RegisterFiring();
                    TheseusAD.LogLine("Setting top mesh size precision");
                    PutFact("meshSizePrecision", "0.5");
                    return true;
                }
            }

            return false;
        }

        #endregion Rules that are fired

        #region Public Methods

        public Rule(RuleSystem aThRuleSystem, string name)
        {
            this.RuleSystem = aThRuleSystem;
            Name = name;
        }

        /// <summary>
        /// Unknown names return false, as if the rule did not fire.
        /// </summary>
        public bool Activate()
        {
            switch (Name)
            {
                case "MoveIn": return MoveIn();
                case "MoveOut": return MoveOut();
                case "TrackAuxSpiral": return TrackAuxSpiral();
                case "TrackRadiusCentral": return TrackRadiusCentral();
                case "TrackRadiusPeripheral": return TrackRadiusPeripheral();
                case "BeginReverse": return BeginReverse();
                case "BottomMeshVariability": return BottomMeshVariability();
                case "RegAuxCross": return RegAuxCross();
                case "TopMeshVariability": return TopMeshVariability();
                case "AttachOuterCapNode": return AttachOuterCapNode();
                case "AttachInnerCapNode": return AttachInnerCapNode();
                case "CutAuxThread": return CutAuxThread();
                case "FinishConstruction": return FinishConstruction();
            }

            return false;
        }

        #endregion Public Methods

        #region Private Methods

        public void RegisterFiring() { TheseusAD.LogLine("</white>=== Firing! ==="); }

        public void RegisterHandling() { TheseusAD.LogLine("\n</white>Checking Rule '" + Name + "'..."); }

        /// <summary>
        /// Get facts from the rule system.
        /// </summary>
        public string GetFactValue(string name) { return this.RuleSystem.GetFact(name).Value; }

        public double GetFactdValue(string name) { return this.RuleSystem.GetFact(name).dValue; }

        /// <summary>
        /// Exact, case-sensitive string compare on the stored Value.
        /// </summary>
        public bool IsFactValue(string name, string value) { return this.RuleSystem.GetFact(name).Value == value; }

        /// <summary>
        /// Put fact into the rule system.
        /// </summary>
        public void PutFact(string name, string value) { this.RuleSystem.PutFact(name, value); }

        public void DoBehavior(string name) { this.RuleSystem.DoBehavior(name); }

        public void DoBehavior(string name, string legId) { this.RuleSystem.DoBehavior(name, legId); }

        #endregion Private Methods
    }
}
