/*
 * Carries out the spider's motor actions by name. Activate logs the request, then dispatches the
 * string to one method that drives the active leg's motor, the orienting or peripheral leg held by
 * LowCog, or the spider itself. Outcomes that the rules must see are written back as facts through
 * LowCog.PutFact, such as actionStatus, capPropDist and lastCapPropDist. SetActiveLeg must be
 * called before Activate, because the log line reads the active leg's id and the leg-relative
 * actions move that leg. The Consider methods change facts only and move no leg.
 */
using System;

namespace TheseusAD
{
    /** Defines all the actions (motor movements) of the Spider.
     * Activate(name) is the method which performs an action.
     */
    public class Behavior
    {
        #region Fields

        /// <summary>
        /// Supplies the fact store, the spider, and the orienting and peripheral legs used by
        /// actions that are not tied to the active leg.
        /// </summary>
        private LowCog LowCog;
        /// <summary>
        /// Leg moved by the leg-relative actions and named in the log; it stays null until
        /// SetActiveLeg is called.
        /// </summary>
        private Leg ActiveLeg;

        #endregion Fields

        #region Constructors

        /// <summary> Initialize using the LowCog as an argument.
        /// </summary>
        public Behavior(LowCog lowCog)
        {
            this.LowCog = lowCog;
            ActiveLeg = null;
        }

        #endregion Constructors

        #region Public Methods

        /// Utility function. Sets the active leg.
        public void SetActiveLeg(Leg leg) { ActiveLeg = leg; }

        /// The generalized function that calls the appropriate behavior
        /// for 'name'.
        public void Activate(string name)
        {
            // Logging runs before dispatch, so unknown names are logged too; it reads
            // ActiveLeg.LegId, so an active leg must already be set.
            LogAction(name);

            // Names are matched exactly and case-sensitively; a name found in neither switch falls
            // to the inner default and does nothing.
            switch (name)
            {
                case "AttachOuterCapNode":
                    AttachOuterCapNode();
                    break;
                case "AttachInnerCapNode":
                    AttachInnerCapNode();
                    break;
                case "RemovePassedAuxThread":
                    RemovePassedAuxThread();
                    break;
                case "FinishConstruction":
                    FinishConstruction();
                    break;

                default:

                    switch (name)
                    {
                        case "FollowAuxThread": FollowAuxThread(); break;
                        case "MoveBodyDistal": MoveBodyDistal(); break;
                        case "MoveBodyForward": MoveBodyForward(); break;
                        case "MoveBodyProximal": MoveBodyProximal(); break;
                        case "MoveTowardsOppLeg": MoveTowardsOppLeg(); break;
                        case "Reverse": Reverse(); break;
                        case "SearchForwardDistal": SearchForwardDistal(); break;
                        case "TrackBackwards": TrackBackwards(); break;
                        case "TrackDistal": TrackDistal(); break;
                        case "TrackForward": TrackForward(); break;
                        case "TrackProximal": TrackProximal(); break;
                        // The key is the string "SwitchTooCrossingThread", the spelling the rules
                        // pass, so callers must use it rather than the method name.
                        case "SwitchTooCrossingThread": SwitchToCrossingThread(); break;
                        case "ConsiderDiffMeshVar": ConsiderDiffMeshVar(); break;
                        case "ConsiderMoveIn": ConsiderMoveIn(); break;
                        case "ConsiderRevCutAngle": ConsiderRevCutAngle(); break;
                        case "ConsiderReverse": ConsiderReverse(); break;
                        case "ConsiderRevPeters": ConsiderRevPeters(); break;
                        case "ExtendSpiralDist": ExtendSpiralDist(); break;
                        case "ShrinkSpiralDist": ShrinkSpiralDist(); break;
                        default: break;
                    }
                    break;
            }
        }

        public void LogAction(string name) { TheseusAD.LogLine("</white>DoBehavior '" + name + "' (" + ActiveLeg.LegId + ") ..."); }

        #endregion Public Methods

        #region Private Methods

        public void FollowAuxThread()
        {
            // Requesting this action throws, so any rule that asks for it stops with an exception.
            throw new Exception("Depreciated!");
        }

        public void MoveBodyDistal() { ActiveLeg.Motor.MoveLegAndBody("distal"); }

        public void MoveBodyForward()
        {
            // A "failed" forward move is reported as actionStatus "gapAhead"; TrackAuxSpiral
            // checks this right after the call, then skips newRadiusFound and leaves gapAhead for
            // MoveIn or TrackRadiusCentral.
            if (ActiveLeg.Motor.MoveLegAndBody("forward") == "failed") LowCog.PutFact("actionStatus", "gapAhead");
        }

        public void MoveBodyProximal() { ActiveLeg.Motor.MoveLegAndBody("proximal"); }

        public void MoveTowardsOppLeg()
        {
            throw new Exception("Depreciated!");
        }

        /** Swaps the leg functions and turns the spider around.
         */
        public void Reverse()
        {
            TheseusAD.LogLine("Reverse: Performing reverse!");

            LowCog.ChangeLegFunctions();
            LowCog.Spider.TurnAround();
        }

        public void SearchForwardDistal()
        {
            ActiveLeg.Motor.ReferToOppositeLeg();
            ActiveLeg.Motor.TriggerOnCrossingThread();
            ActiveLeg.Motor.MoveLeg("distal");
        }

        public void TrackBackwards() { ActiveLeg.Motor.MoveLeg("backwards"); }

        public void TrackDistal() { ActiveLeg.Motor.MoveLeg("distal"); }

        public void TrackForward() { ActiveLeg.Motor.MoveLeg("forward"); }

        public void TrackProximal() { ActiveLeg.Motor.MoveLeg("proximal"); }

        public void SwitchToCrossingThread() { ActiveLeg.Motor.TriggerOnCrossingThread(); }

        public void AttachOuterCapNode()
        {
            // Gives capPropDist its first value: the distance to the opposite leg minus the target
            // mesh size, e.g. 10 - 4 = 6; AttachInnerCapNode later blends new readings into it.
            double distToOC = LowCog.OrientingLeg.ProprioSensor.GetDistToOppLeg();
            double meshSize = LowCog.GetFact("targetMeshSize").dValue;

            LowCog.PeriperalLeg.Motor.AttachOuterCapNode(meshSize);

            LowCog.PutFact("capPropDist", (distToOC - meshSize).ToString());
        }

        public void AttachInnerCapNode()
        {
            double distToOC = LowCog.OrientingLeg.ProprioSensor.GetDistToOppLeg();
            double meshSize = LowCog.GetFact("targetMeshSize").dValue;
            double capPropDist = LowCog.GetFact("capPropDist").dValue;
            // The tolerance is the weight given to the new reading: precision minus the current
            // deviation, e.g. 0.7 - 0.2 = 0.5.
            double tolerance = LowCog.GetFact("meshSizePrecision").dValue -
                               LowCog.GetFact("curMeshSizeDeviation").dValue;

            if (tolerance < 0) tolerance = 0;   // for security measure, don't overestimate tolerance (precision could be too close to deviation)
            // The old value is saved before the update so ConsiderReverse can compare old and new
            // to detect lost space.
            LowCog.PutFact("lastCapPropDist", capPropDist.ToString());

            // Weighted blend of the fresh reading and the old value: with distToOC 10, meshSize 4,
            // tolerance 0.5 and old 5, the result is 6*0.5 + 5*0.5 = 5.5; with tolerance 0 the old
            // value is kept.
            capPropDist = (distToOC - meshSize) * tolerance + capPropDist * (1 - tolerance);
            // just in case the variability mismatches
            capPropDist = (distToOC - meshSize < capPropDist) ?
                Math.Min(capPropDist, distToOC - (meshSize / 4)) : capPropDist;

            // Value after the blend and the cap above; the cap only applies when the blend exceeds
            // the fresh reading, e.g. distToOC 10, meshSize 8, blend 12 gives 2 < 12, so min(12,
            // 10 - 2) = 8.
            LowCog.PutFact("capPropDist", capPropDist.ToString());

            LowCog.PeriperalLeg.Motor.AttachInnerCapNode(capPropDist);
        }

        public void RemovePassedAuxThread() { LowCog.PeriperalLeg.Motor.CutPassedCrossThread(); }

        /// <summary>
        /// Clearing IsActive on the spider ends construction; the calling rule then records
        /// webFinished.
        /// </summary>
        public void FinishConstruction() { LowCog.Spider.IsActive = false; }

        public void ConsiderDiffMeshVar()
        {
            // Only a heavier trend, or a lighter trend while effort is neutral, changes
            // curMeshSizeDeviation, and the two need different trend strings, so at most one
            // applies; AttachInnerCapNode runs right after in the rule and subtracts this
            // deviation from the precision.
            string movementStr = LowCog.Spider.GravitySense.GetMovementEffort();
            string movementTrendStr = LowCog.Spider.GravitySense.GetMovementEffortTrend();

            if (movementTrendStr == "becomesHeavy")
                LowCog.PutFact("curMeshSizeDeviation", LowCog.GetFact("meshSizeDeviationBottom").Value);

            if ((movementTrendStr == "becomesLight") && (movementStr == "neutral"))
                LowCog.PutFact("curMeshSizeDeviation", LowCog.GetFact("meshSizeDeviationTop").Value);
        }

        public void ConsiderMoveIn()
        {
            TheseusAD.LogLine("DistToOppLeg:  " + LowCog.OrientingLeg.ProprioSensor.GetDistToOppLeg());
            TheseusAD.LogLine("MinSpiralDist: " + LowCog.GetFact("minSpiralDist").Value);

            // Flags tooSmallSpiralDist when the legs are closer than minSpiralDist; the later
            // Consider methods then skip their own checks.
            if (LowCog.OrientingLeg.ProprioSensor.GetDistToOppLeg() < LowCog.GetFact("minSpiralDist").dValue)
                LowCog.PutFact("actionStatus", "tooSmallSpiralDist");
        }

        public void ConsiderRevCutAngle()
        {
            // No reverse is considered after a move in or out, or once ConsiderMoveIn has set
            // tooSmallSpiralDist; returning early keeps that status from being replaced by
            // muchSpaceLost.
            if (LowCog.GetFact("auxThreadChange").Value == "movedOut") return;
            if (LowCog.GetFact("auxThreadChange").Value == "movedIn") return;
            if (LowCog.GetFact("actionStatus").Value == "tooSmallSpiralDist") return;

            // A cut angle above the fixed limit counts as much space lost, which BeginReverse
            // answers by turning the spider.
            if (LowCog.PeriperalLeg.ProprioSensor.GetCutAngle() > 1.65806) LowCog.PutFact("actionStatus", "muchSpaceLost");
        }

        public void ConsiderReverse()
        {
            if (LowCog.GetFact("auxThreadChange").Value == "movedOut") return;
            if (LowCog.GetFact("auxThreadChange").Value == "movedIn") return;
            if (LowCog.GetFact("actionStatus").Value == "tooSmallSpiralDist") return;

            // Space counts as lost when the cap distance shrank by more than lostSpaceThreshold,
            // e.g. last 6, current 4, threshold 1 gives 6 > 5. ConsiderMoveIn runs first in
            // AttachInnerCapNode, so its status takes priority through the guards above.
            if (LowCog.GetFact("lastCapPropDist").dValue > LowCog.GetFact("capPropDist").dValue + LowCog.GetFact("lostSpaceThreshold").dValue)
                LowCog.PutFact("actionStatus", "muchSpaceLost");
        }

        public void ConsiderRevPeters()
        {
            if (LowCog.GetFact("auxThreadChange").Value == "movedOut") return;
            if (LowCog.GetFact("auxThreadChange").Value == "movedIn") return;
            if (LowCog.GetFact("actionStatus").Value == "tooSmallSpiralDist") return;

            // Same check as ConsiderReverse, but only while the peripheral leg's crossing is the
            // frame.
            if ((LowCog.GetFact("perTouchSenseCross").Value == "Frame") &&
                (LowCog.GetFact("lastCapPropDist").dValue > LowCog.GetFact("capPropDist").dValue + LowCog.GetFact("lostSpaceThreshold").dValue))
                LowCog.PutFact("actionStatus", "muchSpaceLost");
        }

        /// Extends capPropDist
        public void ExtendSpiralDist()
        {
            // Both values grow by the orienting leg's last move distance, so their difference,
            // which ConsiderReverse tests, is unchanged; a move of 3 turns 5 and 6 into 8 and 9.
            double dist = LowCog.OrientingLeg.ProprioSensor.GetLastMoveDist();

            LowCog.PutFact("capPropDist", (LowCog.GetFact("capPropDist").dValue + dist).ToString());
            LowCog.PutFact("lastCapPropDist", (LowCog.GetFact("lastCapPropDist").dValue + dist).ToString());
        }

        /// Shrinks capPropDist
        public void ShrinkSpiralDist()
        {
            // Mirrors ExtendSpiralDist after an outward move: both values drop by the same
            // distance, so the gap between them is kept.
            double dist = LowCog.OrientingLeg.ProprioSensor.GetLastMoveDist();

            LowCog.PutFact("capPropDist", (LowCog.GetFact("capPropDist").dValue - dist).ToString());
            LowCog.PutFact("lastCapPropDist", (LowCog.GetFact("lastCapPropDist").dValue - dist).ToString());
        }

        #endregion Private Methods
    }
}
