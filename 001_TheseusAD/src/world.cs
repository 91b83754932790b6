/*
 * Tracks where a two-legged spider stands on a web and moves it: the body centre, heading and two
 * front feet (each a point plus the web node it holds), together with the foot points saved at the
 * last step. The legs are named by the strings in legIds, and every accessor keyed by that name
 * throws for any other value. A step changes a foot through MoveLegToNode or MoveLegAndBodyToNode,
 * then recomputes the body from the feet or drags it behind the moving leg, and finally snapshots
 * the foot points with UpdateLastLegPos. Other methods read this state to measure reach and
 * angles, to add cap-spiral nodes or cut auxiliary threads, and to draw the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing.Drawing2D;
using System.Drawing;
using EvdeFen;


namespace TheseusAD
{
    public class World
    {
        /// <summary>
        /// Owns the node lists and thread geometry that every leg movement searches and changes.
        /// </summary>
        public Web Web;
        public Spider Spider;
        /// <summary>
        /// Heading of the body in radians; foot directions are this value plus a leg's BaseAngle.
        /// </summary>
        public double SpiderAngle;
        /// <summary>
        /// Body centre; stays (0,0), its default value, until a placement method sets it, and
        /// Render uses that to skip drawing the spider.
        /// </summary>
        private Point SpiderPos;

        /// <summary>
        /// Current foot points; a foot can sit between nodes after a restricted move, so these need
        /// not equal their node's Point.
        /// </summary>
        private Point SpiderRightPos;
        private Point SpiderLeftPos;

        /// <summary>
        /// Foot points saved by the last UpdateLastLegPos, used to measure how far each foot moved
        /// and in which direction.
        /// </summary>
        private Point LastSpiderRightPos;
        private Point LastSpiderLeftPos;

        /// <summary>
        /// Web nodes the feet hold; the thread-type and cut methods read their ClassName and
        /// CoNode.
        /// </summary>
        private Node SpiderLeftNode;
        private Node SpiderRightNode;

        /// <summary>
        /// Distances each foot moved between the last two snapshots, as returned by
        /// GetLastMoveDist.
        /// </summary>
        private double LastSpiderRightMove;
        private double LastSpiderLeftMove;

        /// <summary>
        /// The only leg names the keyed accessors accept; a branch that tests for "leftFront" alone
        /// can treat its else case as "rightFront" because these checks run first.
        /// </summary>
        public string[] legIds = new string[]{ "leftFront", "rightFront" };
        
        public World ()
        {
            Web = new Web();
            Spider = new Spider(this);
        }

        public string ReportMovementFailed(string message)
        {
            TheseusAD.LogLine("*** Movement failed!! *** : " + message);
            return "failed";
        }

        public Point GetSpiderPos()
        {
            return SpiderPos;
        }

        public Node GetSpiderLegNode(string legId)
        {
            if (!legIds.Contains(legId))
            {
                throw(new Exception("Unknown leg id " + legId));
            }

            if (legId == "leftFront")
            {
                return SpiderLeftNode;
            }
            else
            {
                return SpiderRightNode;
            }
        }

        public Point GetSpiderLegPos(string legId)
        {
            if (!legIds.Contains(legId))
            {
                throw (new Exception("Unknown leg id " + legId));
            }

            if (legId == "leftFront")
            {
                return SpiderLeftPos;
            }
            else
            {
                return SpiderRightPos;
            }
        }

        /// <summary>
        /// Returns the point saved by the last UpdateLastLegPos, not the current foot point.
        /// </summary>
        public Point GetLastSpiderLegPos(string legId)
        {
            if (!legIds.Contains(legId))
            {
                throw (new Exception("Unknown leg id " + legId));
            }

            if (legId == "leftFront")
            {
                return (LastSpiderLeftPos);
            }
            else
            {
                return LastSpiderRightPos;
            }
        }

        public string GetOppLegId(string legId)
        {
            if (!legIds.Contains(legId))
            {
                throw (new Exception("Unknown leg id " + legId));
            }

            if (legId == "leftFront")
            {
                return "rightFront";
            }
            else
            {
                return "leftFront";
            }
        }

        public void SetSpiderLegNode(string legId, Node node)
        {
            if (!legIds.Contains(legId))
            {
                throw (new Exception("Unknown leg id " + legId));
            }

            if (legId == "leftFront")
            {
                SpiderLeftNode = node;
            }

            if (legId == "rightFront")
            {
                SpiderRightNode = node;
            }
        }

        public void SetSpiderLegPos(string legId, Point p)
        {
            if (!legIds.Contains(legId))
            {
                throw (new Exception("Unknown leg id " + legId));
            }

            if (legId == "leftFront")
            {
                SpiderLeftPos = p;
            }

            if (legId == "rightFront")
            {
                SpiderRightPos = p;
            }
        }

        public void SetSpider(Point spiderPos, double spiderAngle)
        {
            SpiderPos = spiderPos;
            SpiderAngle = spiderAngle;
        }

        /// <summary>
        /// The web is drawn first, so the spider appears on top of it.
        /// </summary>
        public void Render(Graphics g)
        {
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            Web.Canvas = g;
            Web.Render();

            if (SpiderPos != new Point(0, 0))
            {
                Spider.Render(g, SpiderPos, SpiderAngle, SpiderLeftPos, SpiderRightPos);
            }
        }

        public double GetDistBetweenLegs()
        {
            // Straight-line distance between the two current foot points.
            return EvdeFen.MathUtils.PointDist(SpiderRightPos, SpiderLeftPos);
        }

        /// <summary>
        /// Any LegId other than "rightFront" gets the left value; this method does not check the id
        /// against legIds.
        /// </summary>
        public double GetLastMoveDist(Leg leg)
        {
            if (leg.LegId == "rightFront")
            {
                return LastSpiderRightMove;
            }
            else
            {
                return LastSpiderLeftMove;
            }
        }


        /// <summary>
        /// Reach between the feet with the body at the origin and heading 0: the left leg at its
        /// BaseAngle and the right leg at its FullStretchAngle, each extending its posture length
        /// plus the prosoma radius. MoveLegToNode uses this as the limit for a free step.
        /// </summary>
        public double GetMaxLegDist()
        {
            Leg legA = Spider.RightFrontLeg;
            Leg legB = Spider.LeftFrontLeg;
            double prosomaRad = Spider.ProsomaDiameter / 2.0;

            Point origin = new Point(0, 0);
            Point p1 = EvdeFen.MathUtils.TranslatePoint(origin, legB.BaseAngle, legB.GetCurrentPostureLength() + prosomaRad);
            Point p2 = EvdeFen.MathUtils.TranslatePoint(origin, legA.FullStretchAngle, legA.GetCurrentPostureLength() + prosomaRad);

            return (EvdeFen.MathUtils.PointDist(p1, p2));
         }

        /// <summary>
        /// Signed angle at the opposite foot between the line to this leg's foot and the line to
        /// the opposite leg's next node, searched against the body heading.
        /// </summary>
        public double GetCutAngle(Leg leg)
        {
            Node spiderLegNode = GetSpiderLegNode(leg.LegId);
            Node oppSpiderLegNode = GetSpiderLegNode(GetOppLegId(leg.LegId));

            Node oppNextNode = Web.GetNextNode(oppSpiderLegNode, MathUtils.OppAngle(SpiderAngle));

            double oppLegAngle = MathUtils.AngleBetween(oppSpiderLegNode.Point, spiderLegNode.Point);
            double oppMoveAngle = MathUtils.AngleBetween(oppSpiderLegNode.Point, oppNextNode.Point);

            return (MathUtils.GetRelativeAngle(oppLegAngle, oppMoveAngle));
        }

        /// <summary>
        /// <para>Gets the direction of the spider to the centre of the current position. </para>
        /// </summary>
        /// <returns>"right" or "left"</returns>
        public string GetCentreDirection()
        {
            // The foot farther from Web.Origin decides the answer: "left" when the right foot is
            // farther, and "right" on a tie.
            if (MathUtils.PointDist(SpiderRightPos, Web.Origin) > MathUtils.PointDist(SpiderLeftPos, Web.Origin))
            {
                return ("left");
            }
            else
            {
                return ("right");
            }
        }

        /// <summary>
        /// Returns the class of the thread crossing at the leg's node, and only while the foot sits
        /// exactly on that node; otherwise it returns an empty string.
        /// </summary>
        public string GetCrossThreadType(TouchSensor touchSensor)
        {
            Node node = GetSpiderLegNode(touchSensor.Leg.LegId);

            if (node == null)
            {
                return "";
            }

            if (node.Point != GetSpiderLegPos(touchSensor.Leg.LegId))
            { 
                return ""; 
            }

            if (node.CoNode != null)
            {
                return node.CoNode.ClassName;
            }
            else
            { 
                return ""; 
            }
        }

        /// <summary>
        /// Same check as GetCrossThreadType, but it returns the class of the node itself instead of
        /// its CoNode.
        /// </summary>
        public string GetThreadType(TouchSensor touchSensor)
        {
            string legId = touchSensor.Leg.LegId;
            Node node = GetSpiderLegNode(legId);

            if (node == null)
            {
                return ("");
            }

            if (node.Point != GetSpiderLegPos(legId))
            {
                return ("");
            }

            return (node.ClassName);
        }

        /// <summary>
        /// Solves the law of cosines c² = x² + m² − 2·x·m·cos γ for the larger root x, with m =
        /// maxDist and c = curDist, because the radicant reduces to c² − m²·sin²γ. With m=10, c=10,
        /// γ=0 the result is 10+10=20. With m=10, c=5, γ=π/2 the radicant is −75, so no triangle
        /// exists and curDist comes back unchanged.
        /// </summary>
        public double GetPosDistOfCurDistMaxDistOnAngle(double maxDist, double curDist, double gamma)
        {
            double radicant = MathUtils.Sqr(2.0 * maxDist * Math.Cos(gamma)) / 4.0 - maxDist * maxDist + curDist * curDist;

            if (radicant < 0.0)
            {
                return curDist;
            }
            else
            {
                return maxDist * Math.Cos(gamma) + Math.Sqrt(radicant);            
            }
        }

        /// <summary>
        /// Adds a cap node between the moved foot's point and the node held by the opposite foot,
        /// in the cluster of that node's CoNode.
        /// </summary>
        public void AttachOuterCapNode(Motor motor, double distance)
        {
            string legId = motor.GetLegId();
            Point movedPoint = GetSpiderLegPos(legId);

            Node lastNode = GetSpiderLegNode(GetOppLegId(legId));
            Cluster cluster = Web.GetCluster(lastNode.CoNode);

            Web.CapSpiral.AddCapSpiralNode(movedPoint, lastNode.Point, cluster, distance);
        }

        /// <summary>
        /// Here the moving leg's own node supplies both the anchor and the cluster, and the new
        /// point is the opposite leg's node point.
        /// </summary>
        public void AttachInnerCapNode(Motor motor, double distance)
        {
            string legId = motor.GetLegId();
            Node lastNode = GetSpiderLegNode(legId);
            Node newNode = GetSpiderLegNode(GetOppLegId(legId));

            Cluster cluster = Web.GetCluster(lastNode);

            Web.CapSpiral.AddCapSpiralNode(newNode.Point, lastNode.Point, cluster, distance);
        }

        /// <summary>
        /// GetCentreDirection returns "right" when the left foot is at least as far from the
        /// origin, so the first cap node always goes at the foot farther from Web.Origin, and at
        /// the left foot on a tie.
        /// </summary>
        public void MakeInitialCapNode()
        {
            Point point;

            if (GetCentreDirection() == "right")
            {
                point = SpiderLeftPos;
            }
            else
            {
                point = SpiderRightPos;
            }

            Web.CapSpiral.AddCapSpiralNode(new Node(point, "CapSpiral", 1, true));
        }
        
        /// <summary>
        /// Only an "AuxSpiral" crossing thread is removed: the code follows it from the foot's
        /// CoNode, against the body heading, to the next cross node. A missing CoNode or a missing
        /// destination makes the call do nothing.
        /// </summary>
        public void CutAuxSpiralThread(Motor motor, double angle)
        {
            string legId = motor.GetLegId();
            Node startNode = GetSpiderLegNode(legId)?.CoNode;

            if (startNode == null)
            {
                return;
            }
            
            if (startNode.ClassName != "AuxSpiral")
            {
                TheseusAD.LogLine("WARNING: Spider has tried to cut CapThread!!'.");
                return;
            }

            Node destNode = Web.GetNextCrossNode(startNode,  MathUtils.OppAngle(SpiderAngle));

            if (destNode == null)
            {
                return;
            }

            Web.AuxSpiral.RemoveThread(startNode, destNode);
        }

        /// <summary>
        /// Does nothing while the feet coincide, because the direction between two equal points is
        /// undefined. Otherwise the heading becomes the right-to-left foot direction plus 1.5708
        /// radians.
        /// </summary>
        private void UpdateBodyAngle()
        { 
            if ( SpiderRightPos != SpiderLeftPos )
            {
                SpiderAngle = (MathUtils.AngleBetween(SpiderRightPos, SpiderLeftPos) + 1.5708);
            }
        }

        /// <summary>
        /// Treats the motor leg's foot as fixed and pulls the body back along that leg's direction
        /// by the leg's reach. It then recomputes the other front foot from the new body position
        /// and heading; that foot's node stays unchanged.
        /// </summary>
        private void UpdateBodyByMotor(Motor motor)
        {
            double prosomaRad = Spider.ProsomaDiameter / 2;
            double dragAngle = MathUtils.OppAngle(SpiderAngle + motor.ThLeg.BaseAngle);
            double thLegLength = motor.ThLeg.GetCurrentPostureLength();
            string legId = motor.ThLeg.LegId;
            Point spiderLegPos = GetSpiderLegPos(legId);

            SpiderPos = EvdeFen.MathUtils.TranslatePoint(spiderLegPos, dragAngle, thLegLength + prosomaRad);

            Leg frontLeg = legId == "rightFront" ? Spider.LeftFrontLeg : Spider.RightFrontLeg;
            Point newSpiderFrontLegPos = MathUtils.TranslatePoint(SpiderPos, (SpiderAngle + frontLeg.BaseAngle), frontLeg.GetCurrentPostureLength() + prosomaRad);

            SetSpiderLegPos(frontLeg.LegId, newSpiderFrontLegPos);
        }

        /// <summary>
        /// Returns early while the peripheral leg can still reach its foot, so the body moves only
        /// when that leg is overstretched. Otherwise the body becomes the apex of a triangle whose
        /// base joins the two feet and whose other sides are each leg's reach.
        /// </summary>
        private void UpdateBodyByLegs()
        {
            Leg periperalLeg = Spider.CNS.LowCog.PeriperalLeg;
            double prosomaRad = Spider.ProsomaDiameter / 2.0;

            if (periperalLeg.GetCurrentPostureLength() + prosomaRad > EvdeFen.MathUtils.PointDist(SpiderPos, GetSpiderLegPos(periperalLeg.LegId)))
            {
                return;
            }
            
            double rightLegDist = Spider.RightFrontLeg.GetCurrentPostureLength() + prosomaRad;
            double leftLegDist = Spider.LeftFrontLeg.GetCurrentPostureLength() + prosomaRad;
            double legPosDist = EvdeFen.MathUtils.PointDist(SpiderRightPos, SpiderLeftPos);

            // Feet on the same point give no base, and the cosine formula below would divide by
            // zero.
            if (legPosDist == 0)
            {
                return;
            }

            // When the difference in reach exceeds the foot spacing, no triangle exists. The
            // longer side is therefore cut by the excess plus 2. Example: right 50, left 30,
            // spacing 10 gives over = 12, so right becomes 38 and the difference of 8 now fits.
            if (Math.Abs(rightLegDist - leftLegDist) > legPosDist)
            {
                double over = Math.Abs(rightLegDist - leftLegDist) - legPosDist + 2.0; // plus the thread width .. cause TouchSensor dectection's sucks

                if (rightLegDist > leftLegDist)
                {
                    rightLegDist -= over;
                }
                else
                {
                    leftLegDist -= over;
                }
            }

            // Law of cosines for the angle at the right foot. With 38, 10 and 30 it gives
            // acos(644/760) ≈ 0.56 rad.
            double rightLegAngle = Math.Acos((rightLegDist * rightLegDist + legPosDist * legPosDist - leftLegDist * leftLegDist) /
                                            (2.0 * rightLegDist * legPosDist));
            
            // Subtracting that angle puts the body on one fixed side of the right-to-left foot
            // line.
            SpiderPos = EvdeFen.MathUtils.TranslatePoint(SpiderRightPos, MathUtils.AngleBetween(SpiderRightPos, SpiderLeftPos) - rightLegAngle, rightLegDist);

            Point orientingLegPoint = GetSpiderLegPos(Spider.CNS.LowCog.OrientingLeg.LegId);
            double pointsAngle = MathUtils.AngleBetween(SpiderPos, orientingLegPoint);

            // Reverses foot direction = heading + BaseAngle for the orienting leg to recover the
            // heading.
            SpiderAngle = pointsAngle - Spider.CNS.LowCog.OrientingLeg.BaseAngle; // own angle is leg angle + spiderAngle
        }

        /// <summary>
        /// Must run after every body update of a step: it overwrites the saved points that
        /// TurnBodyToLegMovement and GetLastMoveDist depend on.
        /// </summary>
        private void UpdateLastLegPos()
        {
            LastSpiderRightMove = EvdeFen.MathUtils.PointDist(LastSpiderRightPos, SpiderRightPos);
            LastSpiderLeftMove = EvdeFen.MathUtils.PointDist(LastSpiderLeftPos, SpiderLeftPos);

            LastSpiderRightPos = SpiderRightPos;
            LastSpiderLeftPos = SpiderLeftPos;
        }

        private void DragBody(Motor motor)
        {
            UpdateBodyByMotor(motor);
        }

        /// <summary>
        /// Swaps the feet together with the 180° turn, so "left" and "right" still refer to the
        /// sides of the new heading.
        /// </summary>
        public void TurnBodyAround()
        {
            SpiderAngle = MathUtils.OppAngle(SpiderAngle);

            Node newRightNode = SpiderLeftNode;
            Point newRightPos = SpiderLeftPos;

            SpiderLeftNode = SpiderRightNode;
            SpiderLeftPos = SpiderRightPos;

            SpiderRightNode = newRightNode;
            SpiderRightPos = newRightPos;
        }

       /// <summary>
       /// Points the heading along the leg's path from its saved point to its current point, so it
       /// must run before UpdateLastLegPos.
       /// </summary>
       public void TurnBodyToLegMovement(Motor motor)      
        {
            string legId = motor.GetLegId();
            double angleToNewPos = MathUtils.AngleBetween(GetLastSpiderLegPos(legId), GetSpiderLegPos(legId));

            SpiderAngle = angleToNewPos;
        }

       /// <summary>
       /// The angle is relative to the body. Returns "ok" or the "failed" string from
       /// ReportMovementFailed. A step counts as free when the whole body will follow or when the
       /// target node is within GetMaxLegDist of the other foot. Otherwise the foot stops on the
       /// line towards the node, one unit beyond that reach, and keeps its old node.
       /// </summary>
       public string MoveLegToNode(Motor motor, double angle, bool moveEntireBody)
       {
           string legId = motor.GetLegId();
           Point spiderLegPos = GetSpiderLegPos(legId);
           Node spiderLegNode = GetSpiderLegNode(legId);

           if (spiderLegNode == null)
           {
               return (ReportMovementFailed("leg (" + legId + ") not attached."));
           }

           double nextAngle = angle + SpiderAngle;

           // A single correction keeps the absolute angle near ±2π. Example: relative 1.0 with
           // heading 6.0 gives 7.0, which becomes about 0.717.
           if (nextAngle > Math.PI * 2) nextAngle -= Math.PI * 2;
           if (nextAngle < -Math.PI * 2) nextAngle += Math.PI * 2;

           Node nextNode = Web.GetNextCrossNode(spiderLegNode,nextAngle);

           if (nextNode == null)
           {
               return (ReportMovementFailed("Cannot find new node"));
           }

           // A node at the same point with the same crossing-thread class counts as no progress,
           // so that spot is marked red before the step fails.
           if ((nextNode.Point == spiderLegNode.Point) && (nextNode.CoNode.ClassName == spiderLegNode.CoNode.ClassName))
           {
               Web.MarkPoint(nextNode.Point, Color.Red);
               return (ReportMovementFailed("New node equals previous node"));
           }

           double distToNextNode = EvdeFen.MathUtils.PointDist(nextNode.Point, GetSpiderLegPos(GetOppLegId(legId)));           

           if (moveEntireBody || distToNextNode <= GetMaxLegDist() )
           {
               // free spider leg movement
               SetSpiderLegNode(legId, nextNode);
               spiderLegPos = nextNode.Point;
           }
           else
           {
               // restricted leg movement
               TheseusAD.LogLine("Restricted move");
               Point oppLegPos = GetSpiderLegPos(GetOppLegId(legId));
               spiderLegPos = EvdeFen.MathUtils.TranslatePoint(oppLegPos, EvdeFen.MathUtils.AngleBetween(oppLegPos, nextNode.Point), GetMaxLegDist() + 1);
           }

           SetSpiderLegPos(legId, spiderLegPos);
           return ("ok");
       }

        public string MoveLegAndBodyToNode (Motor motor, double angle)
       {
           // move motor leg 

           string moveLegStatus = MoveLegToNode(motor, angle, true);

           if (moveLegStatus == "failed")
           {
               return(moveLegStatus);
           }

           // The heading is realigned only when the step is exactly straight ahead (0) or straight
           // back (π). A failed step returns before UpdateLastLegPos, so the saved points stay as
           // they were.
           if ((angle == 0) || (angle == Math.PI))
           {
               TurnBodyToLegMovement(motor);
           }

           DragBody(motor);
           UpdateLastLegPos();
           return (moveLegStatus);
        }

        /// <summary>
        /// A restricted step: after the foot moves, the body is recomputed from both feet and the
        /// snapshot is taken, even when the move reported failure.
        /// </summary>
        public string MoveLegToNode(Motor motor, double angle)
        {
            string status = MoveLegToNode(motor, angle, false);

            UpdateBodyByLegs();
            UpdateLastLegPos();

            return (status);
        }

        /// <summary>
        /// Puts the motor leg's foot onto the other leg's node and at that node's point, so both
        /// feet share one node.
        /// </summary>
        public void ReferToOppositeLeg(Motor motor)
        {
            if (motor.GetLegId() != "leftFront" && motor.GetLegId() != "rightFront")
            {
                throw (new Exception("Unknown legId '" + motor.GetLegId() + "'"));
            }

            if (motor.GetLegId() == "leftFront")
            {
                SpiderLeftNode = SpiderRightNode;
                SpiderLeftPos = SpiderLeftNode.Point;
            }
            else
            {
                SpiderRightNode = SpiderLeftNode;
                SpiderRightPos = SpiderRightNode.Point;
            }
        }

       /// <summary>
       /// Moves the leg's node reference to its CoNode without changing the foot point; a null
       /// CoNode leaves the leg holding no node.
       /// </summary>
       public void TriggerOnCoCluster(Motor motor)
       {
           string legId = motor.GetLegId();
           Node node = GetSpiderLegNode(legId);

           if (node == null)
           {
               return;
           }

           SetSpiderLegNode(legId, node.CoNode);
       }

       /// <summary>
       /// Same as GetMaxLegDist, except the right leg also uses its BaseAngle instead of
       /// FullStretchAngle.
       /// </summary>
       public double GetMaxSpiderLegDist()
        {
            Leg legA = Spider.RightFrontLeg;
            Leg legB = Spider.LeftFrontLeg;
            double prosomaRad = Spider.ProsomaDiameter / 2.0;

            Point origin = new Point(0, 0);
            Point p1 = EvdeFen.MathUtils.TranslatePoint(origin, legB.BaseAngle, legB.GetCurrentPostureLength() + prosomaRad);
            Point p2 = EvdeFen.MathUtils.TranslatePoint(origin, legA.BaseAngle, legA.GetCurrentPostureLength() + prosomaRad);

            return (EvdeFen.MathUtils.PointDist(p1, p2));
        }

       public void PlaceSpiderInWebAutomatically()
       {
           //  start with aux spiral nodes nearby

           List<Node> nodes = Web.AuxSpiral.Nodes;

           // Needs at least two auxiliary spiral nodes. preAngle runs along the last segment of
           // the spiral, and gamma points from the second-to-last node towards the web origin.
           double preAngle = EvdeFen.MathUtils.AngleBetween(nodes[nodes.Count - 2].Point, nodes[nodes.Count - 1].Point);
           double gamma = EvdeFen.MathUtils.AngleBetween(nodes[nodes.Count - 2].Point, Web.Origin);

           SpiderAngle = EvdeFen.MathUtils.OppAngle(preAngle);              

           // The neighbour is searched from the last node's crossing thread, in the direction away
           // from the origin.
           Node nextCrossedNode = Web.GetNextNode(nodes.Last().CoNode, EvdeFen.MathUtils.OppAngle(gamma));
           // The target step is the spider's foot span minus the startup "targetMeshSize" fact.
           double maxDist = GetMaxSpiderLegDist() - RuleSystem.StartupFacts["targetMeshSize"].dValue;

           Point preDestPoint = MathUtils.TranslatePoint(nodes.Last().Point,
                                                          MathUtils.AngleBetween(nodes.Last().Point, nextCrossedNode.Point),
                                                          maxDist);

           // Limits the step so the foot does not pass the crossed node.
           if (MathUtils.PointDist(preDestPoint, nodes.Last().Point) > MathUtils.PointDist(nextCrossedNode.Point, nodes.Last().Point))
           {
               preDestPoint = nextCrossedNode.Point;
           }

           Point destPoint = Web.GetClosestPointOnRadius(preDestPoint);

           // Which foot takes the spiral node and which takes the radius point depends on the side
           // gamma lies on relative to the heading. Both legs still hold the spiral node.
           if (MathUtils.GetRelativeAngle(SpiderAngle, gamma) > 0)
           {
               SpiderLeftNode = nodes.Last();
               SpiderLeftPos = SpiderLeftNode.Point;
               SpiderRightNode = nodes.Last();
               SpiderRightPos = destPoint;
           }
           else
           {
               SpiderRightNode = nodes.Last();
               SpiderRightPos = SpiderRightNode.Point;
               SpiderLeftNode = nodes.Last();
               SpiderLeftPos = destPoint;
           }

           // The saved points lie 5 units back along preAngle. The first snapshot then records a
           // 5-unit move, and TurnBodyToLegMovement yields a heading opposite to preAngle, which
           // matches SpiderAngle.
           LastSpiderRightPos = MathUtils.TranslatePoint(SpiderRightPos, preAngle, 5.0);
           LastSpiderLeftPos = MathUtils.TranslatePoint(SpiderLeftPos, preAngle, 5.0);

           Spider.Orientate();
           UpdateBodyByLegs();
       }

       public void SetSpiderDirection(Point p)
       {
           // The heading is taken from the right foot's node to p, not from the body centre.
           SpiderAngle = MathUtils.AngleBetween(SpiderRightNode.Point, p);
           Spider.Orientate();
       }

       public void SetSpiderLeftLeg(Point p)
       {
           // Attaches to an auxiliary-spiral node near p rather than to p itself, and marks that
           // node on the web.
           SpiderLeftNode = Web.AuxSpiral.GetNodeNear(p);
           SpiderLeftPos = SpiderLeftNode.Point;
           Web.MarkPoint(SpiderLeftNode.Point);
       }

        public void SetSpiderRightLeg(Point p)
        {
            SpiderRightNode = Web.AuxSpiral.GetNodeNear(p);
            SpiderRightPos = SpiderRightNode.Point;
            Web.MarkPoint(SpiderRightNode.Point);
        }
       
    }
}
