/*
 * Exercises the spider simulation's rule system, low-level behaviors, gravity sensor, web
 * clusters, web file round trip, scale conversions and world leg moves against a freshly opened
 * main window. Most tests first click Init Spider and Run 1 Step, then write facts straight into
 * the rule system. They then fire a single rule or behavior and check the resulting facts, status,
 * log text or web geometry. The shared helpers in Ui open the window, click menu items by their
 * private field names and read the actionStatus fact.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EvdeFen;
using TheseusAD;
using Xunit;
using static Tests.Ui;

namespace Tests
{
    /// <summary>
    /// The rules, behaviors, clusters, web file, scale and world moves the simulation rests on,
    /// each on the shipped web after Init Spider and one step.
    /// </summary>
    public class TheseusADRuleTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own window, opened by
        /// NewApp after it deletes any desktop.txt.
        /// </summary>
        readonly TheseusAD.TheseusAD App = NewApp();

        /// <summary>
        /// Closes that test's window so the next test starts from a new one.
        /// </summary>
        public void Dispose() => App.Close();
        RuleSystem Rules => App.World.Spider.CNS.HighCog.RuleSystem;
        LowCog LowCog => App.World.Spider.CNS.LowCog;

        /// <summary>
        /// Many rules and behaviors read the spider and web state that exists only after Init
        /// Spider and one step, so most tests call this first.
        /// </summary>
        void Started()
        {
            Click(App, "InitSpiderMenuItem");
            Click(App, "Run1StepMenuItem");
        }

        /// <summary>
        /// Sets all six facts the tested rules read, so no fact is left over from the step.
        /// oriTouchSenseCross is always Radius.
        /// </summary>
        void Facts(string actionStatus, string oriTouch, string perCross, string stretched = "false", string auxPassed = "false")
        {
            Rules.PutFact("actionStatus", actionStatus);
            Rules.PutFact("oriTouchSense", oriTouch);
            Rules.PutFact("oriTouchSenseCross", "Radius");
            Rules.PutFact("perTouchSenseCross", perCross);
            Rules.PutFact("perLegFullyStretched", stretched);
            Rules.PutFact("auxCrossPassed", auxPassed);
        }

        /// <summary>
        /// Counts every "Checking Rule" line in the whole log, so callers compare the count before
        /// and after a call rather than read it absolutely.
        /// </summary>
        int Checks() => Regex.Matches(App.RTB.Text, "Checking Rule").Count;

        [Fact]
        public void RulesFireOnlyOnTheirFacts()
        {
            Started();
            // An unknown rule name is expected to return false instead of throwing.
            Assert.False(new Rule(Rules, "NoSuchRule").Activate());

            // With a fully stretched peripheral leg on a radius, MoveOut and CutAuxThread must not
            // fire, but AttachOuterCapNode must fire, add exactly one cap node and move the status
            // to spiralTracking.
            Facts("trackRadiusPeripheral", "Radius", "", "true", "false");
            Assert.False(new Rule(Rules, "MoveOut").Activate());
            Assert.False(new Rule(Rules, "CutAuxThread").Activate());
            int capNodes = App.World.Web.CapSpiral.Nodes.Count;
            Assert.True(new Rule(Rules, "AttachOuterCapNode").Activate());
            Assert.Equal(capNodes + 1, App.World.Web.CapSpiral.Nodes.Count);
            Assert.Equal("spiralTracking", Status(App));

            // BeginReverse fires only once actionStatus is muchSpaceLost, and firing it must
            // switch the orienting leg to another leg object.
            Assert.False(new Rule(Rules, "BeginReverse").Activate());
            Leg orienting = LowCog.OrientingLeg;
            Rules.PutFact("actionStatus", "muchSpaceLost");
            Assert.True(new Rule(Rules, "BeginReverse").Activate());
            Assert.NotSame(orienting, LowCog.OrientingLeg);

            // With the peripheral leg touching the Hub, FinishConstruction ends the build: the
            // spider becomes inactive and the status becomes webFinished.
            Facts("spiralTracking", "Radius", "Hub");
            Assert.True(new Rule(Rules, "FinishConstruction").Activate());
            Assert.False(App.World.Spider.IsActive);
            Assert.Equal("webFinished", Status(App));
        }

        [Fact]
        public void HandleNextFiringRuleCyclesOncePastTheStart()
        {
            Started();
            Facts("idle", "Radius", "");
            // Resets the scan position so the first call starts from sequence 0, rule 0. After a
            // full pass with no firing rule, both ids are expected back at zero.
            Rules.InitRuleHandling();
            int before = Checks();
            Rules.HandleNextFiringRule();
            Assert.Equal(10, Checks() - before);
            Assert.Equal(0, Rules.RuleSequenceId + Rules.RuleId);

            // Starting the scan mid-way at sequence 3, rule 5 is expected to check twelve rules
            // before it stops.
            Rules.RuleSequenceId = 3;
            Rules.RuleId = 5;
            before = Checks();
            Rules.HandleNextFiringRule();
            Assert.Equal(12, Checks() - before);

            // With muchSpaceLost set, the scan from sequence 1 stops after nine checks on a rule
            // that fires, resets both ids to zero and leaves the status at spiralTracking.
            Rules.PutFact("actionStatus", "muchSpaceLost");
            Rules.RuleSequenceId = 1;
            before = Checks();
            Rules.HandleNextFiringRule();
            Assert.Equal(9, Checks() - before);
            Assert.Equal(0, Rules.RuleSequenceId + Rules.RuleId);
            Assert.Equal("spiralTracking", Status(App));
        }

        [Fact]
        public void ConsiderBehaviorsSetTheirStatus()
        {
            Started();
            // capPropDist drops from 100 to 60. ConsiderReverse keeps spiralTracking while the aux
            // thread moved in, and also when the drop is only to 75. It switches to muchSpaceLost
            // only for the drop to 60 with noChange.
            Rules.PutFact("actionStatus", "spiralTracking");
            Rules.PutFact("lastCapPropDist", "100");
            Rules.PutFact("capPropDist", "60");
            Rules.PutFact("auxThreadChange", "movedIn");
            LowCog.DoBehavior("ConsiderReverse");
            Assert.Equal("spiralTracking", Status(App));
            Rules.PutFact("auxThreadChange", "noChange");
            Rules.PutFact("capPropDist", "75");
            LowCog.DoBehavior("ConsiderReverse");
            Assert.Equal("spiralTracking", Status(App));
            Rules.PutFact("capPropDist", "60");
            LowCog.DoBehavior("ConsiderReverse");
            Assert.Equal("muchSpaceLost", Status(App));
            Rules.PutFact("actionStatus", "spiralTracking");
            // A peripheral leg on the Frame makes ConsiderRevPeters set muchSpaceLost.
            Rules.PutFact("perTouchSenseCross", "Frame");
            LowCog.DoBehavior("ConsiderRevPeters");
            Assert.Equal("muchSpaceLost", Status(App));

            Rules.PutFact("actionStatus", "spiralTracking");
            // ConsiderMoveIn keeps spiralTracking for minSpiralDist 1 but sets tooSmallSpiralDist
            // for 10000. ConsiderReverse then leaves that status unchanged.
            Rules.PutFact("minSpiralDist", "1");
            LowCog.DoBehavior("ConsiderMoveIn");
            Assert.Equal("spiralTracking", Status(App));
            Rules.PutFact("minSpiralDist", "10000");
            LowCog.DoBehavior("ConsiderMoveIn");
            Assert.Equal("tooSmallSpiralDist", Status(App));
            Rules.PutFact("actionStatus", "tooSmallSpiralDist");
            LowCog.DoBehavior("ConsiderReverse");
            Assert.Equal("tooSmallSpiralDist", Status(App));
        }

        [Fact]
        public void GravitySensorTogglesOnAQuarterTurnOrMore()
        {
            World world = App.World;
            GravitySensor sensor = world.Spider.GravitySense;
            // Needs no started spider; each SetSpider call alone feeds the sensor a new body
            // angle.
            world.SetSpider(new Point(0, 0), 1.0);
            // Angles 1.0, 3.0, 2.9 and 3.0 are expected to give false, true, false, true, so the
            // result follows whether the newest angle rose over the one before.
            Assert.False(sensor.IsAngleIncreasing());
            world.SetSpider(new Point(0, 0), 3.0);
            Assert.True(sensor.IsAngleIncreasing());
            world.SetSpider(new Point(0, 0), 2.9);
            Assert.False(sensor.IsAngleIncreasing());
            world.SetSpider(new Point(0, 0), 3.0);
            Assert.True(sensor.IsAngleIncreasing());
            // At angle 3.0 the effort is neutral, and at minus a quarter turn it is heavy.
            Assert.Equal("neutral", sensor.GetMovementEffort());
            world.SetSpider(new Point(0, 0), -Math.PI / 2);
            Assert.Equal("heavy", sensor.GetMovementEffort());
        }

        [Fact]
        public void SpiralDistanceArithmetic()
        {
            Started();
            // The one step has to have moved the orienting leg, or the checks below could not tell
            // extend from shrink.
            double move = LowCog.OrientingLeg.ProprioSensor.GetLastMoveDist();
            Assert.True(move > 0);
            Rules.PutFact("capPropDist", "100");
            Rules.PutFact("lastCapPropDist", "90");
            // ExtendSpiralDist adds the leg's last move distance to both capPropDist and
            // lastCapPropDist. ShrinkSpiralDist takes it off capPropDist again, back to 100.
            LowCog.DoBehavior("ExtendSpiralDist");
            Assert.Equal(100 + move, Rules.GetFact("capPropDist").dValue, 6);
            Assert.Equal(90 + move, Rules.GetFact("lastCapPropDist").dValue, 6);
            LowCog.DoBehavior("ShrinkSpiralDist");
            Assert.Equal(100, Rules.GetFact("capPropDist").dValue, 6);

            double d = App.World.GetDistBetweenLegs();
            Rules.PutFact("curMeshSizeDeviation", "0.2");
            LowCog.DoBehavior("AttachInnerCapNode");
            // The expected value mixes the leg gap minus 20 with the old 100 half and half. For
            // example, a gap of 60 gives 20 + 50 = 70. Since 40 < 70 the result is min(70, 55) =
            // 55, and lastCapPropDist keeps the old 100.
            double blend = (d - 20) * 0.5 + 100 * 0.5;
            Assert.Equal(d - 20 < blend ? Math.Min(blend, d - 5) : blend, Rules.GetFact("capPropDist").dValue, 6);
            Assert.Equal(100, Rules.GetFact("lastCapPropDist").dValue, 6);

            Rules.PutFact("capPropDist", "100");
            // At deviation 0.9 the expected value is the old 100 unblended, still capped at the
            // gap minus 5 when the gap minus 20 is below 100.
            Rules.PutFact("curMeshSizeDeviation", "0.9");
            LowCog.DoBehavior("AttachInnerCapNode");
            Assert.Equal(d - 20 < 100 ? Math.Min(100, d - 5) : 100, Rules.GetFact("capPropDist").dValue, 6);
        }

        [Fact]
        public void ClusterNodeLookup()
        {
            Cluster aux = App.World.Web.AuxSpiral;
            Point p7 = aux.Nodes[7].Point;
            // A point a few units off node 7 still resolves to id 7.
            Assert.Equal(7, aux.GetNodeIdNear(new Point(p7.X + 3, p7.Y - 2)));
            // GetNodeNear hands back a distinct Node object, yet GetNodeId and GetNextNode still
            // treat it as node 7. A node at an unknown point gives -1.
            Node copy = aux.GetNodeNear(p7);
            Assert.NotSame(aux.Nodes[7], copy);
            Assert.Equal(7, aux.GetNodeId(copy));
            Assert.Equal(-1, aux.GetNodeId(new Node(new Point(1, 1), "AuxSpiral", 0, true)));
            Assert.Null(aux.GetPrevNode(aux.Nodes[0]));
            Assert.Null(aux.GetNextNode(aux.Nodes.Last()));
            Assert.Same(aux.Nodes[8], aux.GetNextNode(copy));
            // GetNodeIdNear returns null on an empty cluster.
            Assert.Null(new Cluster(App.World.Web, "CapSpiral", 0, new System.Collections.Generic.List<Node>()).GetNodeIdNear(p7));

            Point p3 = aux.Nodes[3].Point, p4 = aux.Nodes[4].Point;
            // The point lies one third of the way from node 3 to node 4, so the thread found there
            // must run from node 3 to node 4.
            aux.GetThreadNear(new Point((2 * p3.X + p4.X) / 3, (2 * p3.Y + p4.Y) / 3), out Node start, out Node end);
            Assert.Same(aux.Nodes[3], start);
            Assert.Same(aux.Nodes[4], end);

            Cluster radius = App.World.Web.Radii[0];
            Node middle = radius.Nodes[2];
            // On a radius, angle 0 steps to the next higher index and angle pi to the lower one.
            // There is no lower node before node 0.
            Assert.Same(radius.Nodes[3], radius.GetNextNode(middle, 0));
            Assert.Same(radius.Nodes[1], radius.GetNextNode(middle, Math.PI));
            Assert.Null(radius.GetNextNode(radius.Nodes[0], Math.PI));
        }

        [Fact]
        public void ClusterEdgeCases()
        {
            Web web = App.World.Web;
            Point p = web.Radii[0].Nodes[2].Point;
            // A cluster built from a single node keeps exactly that one node.
            Assert.Single(new Cluster(web, "Hub", 0, new List<Node> { new Node(p, "Hub", 0, true) }).Nodes);

            // The new cap node is expected to land about 2 units from the point it was given,
            // compared to whole units.
            web.CapSpiral.AddCapSpiralNode(new Node(p, "CapSpiral", 1, true), web.Radii[0]);
            Assert.Equal(2, MathUtils.PointDist(p, web.CapSpiral.Nodes.Last().Point), 0);

            var lone = new Cluster(web, "AuxSpiral", 0, new List<Node> {
                new Node(new Point(0, 0), "AuxSpiral", 0, false), new Node(p, "AuxSpiral", 0, true), new Node(new Point(9, 9), "AuxSpiral", 0, true) });
            // Only passes if drawing a cluster whose first node has no thread connection, on a
            // small bitmap, throws nothing.
            using (var g = Graphics.FromImage(new Bitmap(50, 50))) lone.RenderThreads(g);
        }

        [Fact]
        public void JointsFollowThreadRemoval()
        {
            Cluster aux = App.World.Web.AuxSpiral;
            Node n3 = aux.Nodes[3], n4 = aux.Nodes[4], n5 = aux.Nodes[5];
            // Cutting the 3–4 thread disconnects node 3 and makes both ends joints. Also cutting
            // 4–5 clears node 4's joint flag. Removing a node link leaves that node no joint.
            aux.RemoveThread(n3, n4);
            Assert.False(n3.ThreadConnected);
            Assert.True(n3.IsJoint);
            Assert.True(n4.IsJoint);
            aux.RemoveThread(n4, n5);
            Assert.False(n4.IsJoint);
            aux.RemoveNodeLink(aux.Nodes[0]);
            Assert.False(aux.Nodes[0].IsJoint);
            aux.RemoveNodeLink(aux.Nodes[1]);
            Assert.False(aux.Nodes[1].IsJoint);
        }

        [Fact]
        public void WebSaveAsLoadsBackTheSame()
        {
            var web = App.World.Web;
            // The comment is changed first so that the round trip has a non-default value to
            // carry.
            web.Comment = "made up: 16 radii";
            string file = Path.Combine(Path.GetTempPath(), "roundtrip_web.txt");
            web.SaveAs(file);
            var back = new Web();
            back.Load(file);
            // Name, comment, date, origin and unit are joined into one string, so a mismatch in
            // any of them fails this one assertion.
            Assert.Equal(web.Name + web.Comment + web.RegistDateTime + web.Origin + web.RealityScale.Unit,
                         back.Name + back.Comment + back.RegistDateTime + back.Origin + back.RealityScale.Unit);
            Assert.Equal(web.RealityScale.XRel, back.RealityScale.XRel);
            Assert.Equal(web.Radii.Select(r => r.Nodes.Count), back.Radii.Select(r => r.Nodes.Count));
            Assert.Equal(web.AuxSpiral.Nodes.Select(n => n.Point), back.AuxSpiral.Nodes.Select(n => n.Point));
            Assert.Equal(web.Frame.Nodes.Select(n => n.Point), back.Frame.Nodes.Select(n => n.Point));
            // Each loaded aux spiral node must be linked back to a Radius node.
            Assert.All(back.AuxSpiral.Nodes, n => Assert.Equal("Radius", n.CoNode.ClassName));
            Assert.Equal(web.MinXY, back.MinXY);
            Assert.Equal(web.MaxXY, back.MaxXY);
        }

        [Fact]
        public void ScaleConversions()
        {
            // This cm scale maps 1 cm to 100 web points, so 250 points is 2.5 cm, and YRel comes
            // out 0. The microm scale gives 5000 points per cm.
            var cm = new Scale(new Point(1000, 10), new Point(0, 5), new Point(1000, 10), "cm");
            Assert.Equal(100, cm.CM2WebPoints(1), 9);
            Assert.Equal(2.5, cm.WebPoints2CM(250), 9);
            Assert.Equal(0, cm.YRel);
            var microm = new Scale(new Point(1, 2), new Point(1, 2), new Point(1, 2), "microm");
            Assert.Equal(5000, microm.CM2WebPoints(1), 9);
            Assert.Equal(1, microm.WebPoints2CM(5000), 9);
        }

        [Fact]
        public void WorldLegMovesAndTheirFailures()
        {
            Started();
            World world = App.World;
            // An unknown leg name must throw exactly System.Exception, not a subclass.
            Assert.Throws<Exception>(() => world.GetSpiderLegNode("middle"));
            // At angle 0 the position distance is the sum 10 + 10 = 20. At a quarter turn it is
            // the current distance 3.
            Assert.Equal(20, world.GetPosDistOfCurDistMaxDistOnAngle(10, 10, 0), 9);
            Assert.Equal(3, world.GetPosDistOfCurDistMaxDistOnAngle(10, 3, Math.PI / 2), 9);

            Motor right = world.Spider.RightFrontLeg.Motor;
            // With the right front leg detached, the move reports failed and logs that the leg is
            // not attached.
            world.SetSpiderLegNode("rightFront", null);
            world.CutAuxSpiralThread(right, 0);
            Assert.Equal("failed", world.MoveLegToNode(right, 0, false));
            Assert.Contains("*** Movement failed!! *** : leg (rightFront) not attached.", App.RTB.Text);

            Cluster radius = world.Web.Radii[0];
            // With the legs set two nodes apart on radius 0, the unflagged move keeps the leg on
            // node 2, logs Restricted move and leaves the legs one unit past the maximum leg
            // distance.
            world.SetSpider(world.GetSpiderPos(), 0);
            world.SetSpiderLegPos("leftFront", radius.Nodes[0].Point);
            world.SetSpiderLegNode("rightFront", radius.Nodes[2]);
            world.SetSpiderLegPos("rightFront", radius.Nodes[2].Point);
            Assert.Equal("ok", world.MoveLegToNode(right, 0, false));
            Assert.Same(radius.Nodes[2], world.GetSpiderLegNode("rightFront"));
            Assert.Equal(world.GetMaxLegDist() + 1, world.GetDistBetweenLegs(), 0);
            Assert.EndsWith("Restricted move\n", App.RTB.Text);

            // With the flag set, the same move reaches node 3, both as the leg's node and as its
            // position.
            Assert.Equal("ok", world.MoveLegToNode(right, 0, true));
            Assert.Same(radius.Nodes[3], world.GetSpiderLegNode("rightFront"));
            Assert.Equal(radius.Nodes[3].Point, world.GetSpiderLegPos("rightFront"));
        }
    }
}
