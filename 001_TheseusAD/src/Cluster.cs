/*
 * Holds one ordered chain of web nodes (the frame, a radius, the hub or a spiral) and draws,
 * measures and serializes it. A thread runs from a node to the next node in Nodes when that node's
 * ThreadConnected is set. The last node's flag closes the chain back to the first node, except in
 * AuxSpiral, whose threads are drawn as separate runs. Capture-spiral placement projects a point
 * onto the nearest radius segment, appends a CapSpiral node here and inserts a twin Radius node
 * into that radius, linking the two through CoNode. Lookups match nodes by Point rather than by
 * reference. AddCapSpiralNode and RemoveThread set HasChanged, which makes the render methods
 * rebuild their cached arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using EvdeFen;

namespace TheseusAD {
    public class Cluster {
        public Web Web;
        public string Name;
        public List<Node> Nodes;
        /// <summary>
        /// Set to the most recently added capture-spiral node by both point-placing
        /// AddCapSpiralNode overloads.
        /// </summary>
        public Node CurNode;
        /// <summary>
        /// Keyed by cluster Name, and RenderThreads indexes it with Name, so a cluster whose name
        /// is not one of the five keys set in the static constructor throws KeyNotFoundException
        /// when drawn.
        /// </summary>
        public static Dictionary<string, Color> Colors;
        /// <summary>
        /// The loader gives each radius its index in the radius list and every other cluster 0;
        /// radius twin nodes copy this value.
        /// </summary>
        public int CId;
        public bool Visible = true;
        public bool ThreadsVisible = true;
        /// <summary>
        /// False by default, so node markers stay hidden until this is set.
        /// </summary>
        public bool NodesVisible;
        public bool ShowMovements = false;

        /// <summary>
        /// Polylines built by RenderThreads only while HasChanged is true and reused on later
        /// draws.
        /// </summary>
        public List<Point[]> RPoints;
        /// <summary>
        /// Node marker rectangles, rebuilt by RenderNodes only while HasChanged is true.
        /// </summary>
        public Rectangle[] RRectangles;
        public Rectangle RefreshRect;
        public bool HasChanged;

        /// The node will always be connected to the near radius
        public void AddCapSpiralNode(Point oriNodePoint, Point periNodePoint, Cluster radius, double distFromOriNode) {
            // The origin and peripheral points give the radius direction; the new point sits
            // distFromOriNode along it from the origin point.
            double rotation = MathUtils.AngleBetween(oriNodePoint, periNodePoint);
            Point workingPoint = MathUtils.TranslatePoint(oriNodePoint, rotation, distFromOriNode);

            if (TheseusAD.App.DebugMarkThreads) {
                // Debug aid: the marked thread uses throwaway nodes that are not added to any
                // cluster.
                Web.MarkedThreads.Add(new Thread(
                    new Node(oriNodePoint, "Radius", radius.CId, true), new Node(periNodePoint, "Radius", radius.CId, true)));
            }

            // The spiral node is created without an outgoing thread, while its twin on the radius
            // is thread-connected. Both share the same point and reference each other through
            // CoNode.
            var node = new Node(workingPoint, "CapSpiral", 0, false);
            node.IsJoint = true;
            var rConNode = new Node(workingPoint, "Radius", radius.CId, true);
            node.CoNode = rConNode;
            rConNode.CoNode = node;

            // The previous last spiral node now has a thread to the new node, so it becomes
            // connected and a joint.
            if (Nodes.Count() > 0) {
                Nodes.Last().ThreadConnected = true;
                Nodes.Last().IsJoint = true;
            }
            Nodes.Add(node);
            // The loop leaves index at the last radius node that is closer to the radius's first
            // node than the new point is, and the twin goes right after it. Example: radius nodes
            // at distances 0, 40, 80 and 120 from the first node, with the new point at 95, give
            // index 2 and then 3, so the twin lands between the 80 and 120 nodes.
            int index = 0;
            double minDist = MathUtils.PointDist(node.Point, radius.Nodes[0].Point);
            for (int i = 0; i < radius.Nodes.Count(); i++) {
                if (MathUtils.PointDist(radius.Nodes[i].Point, radius.Nodes[0].Point) < minDist) {
                    index = i;
                }
            }
            index++;
            bool exists = false;
            // If the slot already holds a node at the same point, that node is replaced rather
            // than a second node inserted, so the radius keeps one node for that point.
            if (index < radius.Nodes.Count() && radius.Nodes[index].Point == rConNode.Point) {
                exists = true;
            }
            if (exists) {
                radius.Nodes[index] = rConNode;
            }
            else {
                radius.Nodes.Insert(index, rConNode);
            }
            if (CurNode != null) {
                CurNode = node;
            }
            else {
                CurNode = node;
            }

            // Both clusters are flagged so that both rebuild their cached drawing data.
            HasChanged = true;
            radius.HasChanged = true;
        }

        /// The node will always be connected to the near radius
        public void AddCapSpiralNode(Node node, Cluster radius) {
            Node startNode;
            Node endNode;
            // First guess: the input point is projected onto the radius segment nearest to it.
            radius.GetThreadNear(node.Point, out startNode, out endNode);
            Point newNodePoint = MathUtils.ClosestPointFromLine(startNode.Point, endNode.Point, node.Point);
            // A projection that lands exactly on an existing radius node is pushed 2 units along
            // the angle toward the preceding radius node, or at angle 0 for the first node, so the
            // twin does not coincide with that node.
            foreach (Node n in radius.Nodes) {
                if (n.Point == newNodePoint) {
                    double rotation;
                    if (radius.Nodes.IndexOf(n) == 0) {
                        rotation = 0;
                    }
                    else {
                        rotation = MathUtils.AngleBetween(n.Point, radius.Nodes[radius.Nodes.IndexOf(n) - 1].Point);
                    }
                    newNodePoint = MathUtils.TranslatePoint(newNodePoint, rotation, 2);
                }
            }
            // The shifted point may now lie nearer another segment, so the segment is looked up
            // again and the point is projected onto it.
            radius.GetThreadNear(newNodePoint, out startNode, out endNode);

            if (TheseusAD.App.DebugMarkThreads) {
                Web.MarkedThreads.Add(new Thread(startNode, endNode));
            }

            newNodePoint = MathUtils.ClosestPointFromLine(startNode.Point, endNode.Point, newNodePoint);
            var cNode = new Node(newNodePoint, "CapSpiral", 0, false);
            cNode.IsJoint = true;
            var rConNode = new Node(newNodePoint, "Radius", radius.CId, true);
            cNode.CoNode = rConNode;
            rConNode.CoNode = cNode;

            // From here the steps match the point-based overload: link the previous spiral node,
            // append, then insert or replace the twin on the radius.
            if (Nodes.Count() > 0) {
                Nodes.Last().ThreadConnected = true;
                Nodes.Last().IsJoint = true;
            }
            Nodes.Add(cNode);
            int index = 0;
            double minDist = MathUtils.PointDist(cNode.Point, radius.Nodes[0].Point);
            for (int i = 0; i < radius.Nodes.Count(); i++) {
                if (MathUtils.PointDist(radius.Nodes[i].Point, radius.Nodes[0].Point) < minDist) {
                    index = i;
                }
            }
            index++;
            bool exists = false;
            if (index < radius.Nodes.Count() && radius.Nodes[index].Point == rConNode.Point) {
                exists = true;
            }
            if (exists) {
                radius.Nodes[index] = rConNode;
            }
            else {
                radius.Nodes.Insert(index, rConNode);
            }
            if (CurNode != null) {
                CurNode = cNode;
            }
            else {
                CurNode = cNode;
            }

            HasChanged = true;
            radius.HasChanged = true;
        }

        /// The node will always be connected to the near radius
        public void AddCapSpiralNode(Node node) {
            // Picks the radius whose nearest thread is closest to the node. Because nearDist
            // starts at 10000, radius 0 is used when no radius is closer than that.
            double nearDist = 10000;
            int nearIdx = 0;
            for (int i = 0; i < Web.Radii.Count(); i++) {
                double curDist = Web.Radii[i].GetDistToNearestThread(node.Point);
                if (curDist < nearDist) {
                    nearDist = curDist;
                    nearIdx = i;
                }
            }
            AddCapSpiralNode(node, Web.Radii[nearIdx]);
        }

        public void RemoveNodeLink(Node node) {
            // This removes the node's outgoing thread. The node stays a joint only if the previous
            // node's thread still arrives at it. This method never sets IsJoint to true and does
            // not set HasChanged.
            node.ThreadConnected = false;
            Node prev = GetPrevNode(node);
            if (prev == null) {
                node.IsJoint = false;
            }
            else {
                if (!prev.ThreadConnected) {
                    node.IsJoint = false;
                }
            }
        }

        /// <summary>
        /// A node is a joint when a thread leaves it (its own flag) or arrives at it (the previous
        /// node's flag). For the first node, or a node not found by point, only its own flag
        /// counts.
        /// </summary>
        public void ValidateNodeIsJoint(Node node) {
            if (node.ThreadConnected) {
                node.IsJoint = true;
            }
            else {
                Node prev = GetPrevNode(node);
                if (prev == null) {
                    node.IsJoint = false;
                    return;
                }
                if (!prev.ThreadConnected) {
                    node.IsJoint = false;
                }
            }
        }

        public void RemoveThread(Node startNode, Node endNode) {
            // The thread from startNode to its follower is stored only as startNode's flag. Both
            // ends are re-checked because each may have lost its only thread.
            startNode.ThreadConnected = false;
            ValidateNodeIsJoint(startNode);
            ValidateNodeIsJoint(endNode);
            HasChanged = true;
        }

        public int GetNodeId(Node node) {
            // The cached index is trusted only if the node at that position still has the same
            // point. Otherwise a linear scan returns the first node with an equal point, caches it
            // and returns -1 if none matches.
            if (node.CacheId > -1 && Nodes[node.CacheId].Point == node.Point) {
                return node.CacheId;
            }
            for (int i = 0; i < Nodes.Count(); i++) {
                if (Nodes[i].Point == node.Point) {
                    node.CacheId = i;
                    return i;
                }
            }
            return -1;
        }

        public int? GetNodeIdNear(Point p) {
            // Returns null for an empty cluster. Otherwise it returns the index of the closest
            // node, and on a tie the earlier index wins because the comparison is strict.
            if (Nodes.Count() == 0) {
                return null;
            }
            double nearDist = MathUtils.PointDist(Nodes.First().Point, p);
            int nearIdx = 0;
            for (int i = 0; i < Nodes.Count(); i++) {
                double curDist = MathUtils.PointDist(Nodes[i].Point, p);
                if (curDist < nearDist) {
                    nearDist = curDist;
                    nearIdx = i;
                }
            }
            return nearIdx;
        }

        public Node GetNodeNear(Point p) {
            if (Nodes.Count() == 0) {
                return null;
            }
            // Returns a copy that keeps CoNode, IsJoint and CacheId, so flag changes on the result
            // do not reach the cluster's own node.
            Node nearNode = Node.Clone(Nodes[0]);
            double nearDist = MathUtils.PointDist(Nodes.First().Point, p);
            for (int i = 0; i < Nodes.Count(); i++) {
                double curDist = MathUtils.PointDist(Nodes[i].Point, p);
                if (curDist < nearDist) {
                    nearDist = curDist;
                    nearNode = Node.Clone(Nodes[i]);
                }
            }
            return nearNode;
        }
        public Node GetPrevJointNode(Node node)
        {
            // Walks backward from the node's position and returns the first node whose CoNode is a
            // joint. A node not found (id -1) yields null.
            int id = GetNodeId(node);
            while (id > 0) {
                --id;
                Node coNode = Nodes[id].CoNode;
                if (coNode != null && coNode.IsJoint) {
                    return Nodes[id];
                }
            }
            return null;
        }

        public Node GetNextJointNode(Node node)
        {
            // Walks forward from the node's position and returns the first node whose CoNode is a
            // joint. A node not found (id -1) makes the scan start at the first node.
            int id = GetNodeId(node);
            while (id < Nodes.Count() - 1) {
                ++id;
                Node coNode = Nodes[id].CoNode;
                if (coNode != null && coNode.IsJoint) {
                    return Nodes[id];
                }
            }
            return null;
        }

        public Node GetNextNode(Node node, double angle)
        {
            // Chooses between the neighbouring joint nodes by how far each direction turns from
            // the given angle.
            Node prev = GetPrevJointNode(node);
            Node next = GetNextJointNode(node);
            double? angle1 = null;
            double? angle2 = null;
            if (prev != null)
            {
                var a = MathUtils.AngleBetween(node.Point, prev.Point);
                angle1 = MathUtils.GetRelativeAngle(angle, a);
            }
            if (next != null)
            {
                var a = MathUtils.AngleBetween(node.Point, next.Point);
                angle2 = MathUtils.GetRelativeAngle(angle, a);
            }

            // With both neighbours present, the smaller absolute turn wins, and a tie goes to
            // next. With one neighbour, it is returned only if its relative angle is below 1.5708.
            // With neither neighbour, the result is null.
            if(angle1 != null && angle2 != null)
            {
                return Math.Abs(angle1.Value) >= Math.Abs(angle2.Value) ? next : prev;
            }
            else if (angle1 == null && angle2 < 1.5708)
            {
                return next;
            }
            else if (angle1 < 1.5708)
            {
                return prev;
            }
            return null;
        }

        public Node GetNextNode(Node node) {
            // Returns null for the last node. A node not found (id -1) yields the first node.
            int i = GetNodeId(node);
            if (i != Nodes.Count() - 1) {
                return Nodes[i + 1];
            }
            else {
                return null;
            }
        }

        public Node GetPrevNode(Node node) {
            // Returns null for the first node and for a node not found by point.
            int i = GetNodeId(node);
            if (i < 1) {
                return null;
            }
            else {
                return Nodes[i - 1];
            }
        }

        public void GetThreadNear(Point p, out Node startNode, out Node endNode) {
            startNode = null;
            endNode = null;
            Node prev = null;
            Node next = null;
            // Value throws InvalidOperationException on an empty cluster. A single-node cluster
            // returns that node with a null end.
            int nearIdx = GetNodeIdNear(p).Value;
            Node near = Nodes[nearIdx];
            if (nearIdx > 0) {
                prev = Nodes[nearIdx - 1];
            }
            if (nearIdx < Nodes.Count() - 1) {
                next = Nodes[nearIdx + 1];
            }
            if (prev == null) {
                startNode = near;
                endNode = next;
                return;
            }
            if (next == null) {
                startNode = prev;
                endNode = near;
                return;
            }
            // Between two neighbours, the neighbour whose direction from p differs more from the
            // direction to the nearest node is chosen. A point lying beside the segment toward
            // that neighbour sees the two ends in more opposite directions.
            double mAngle = MathUtils.AngleBetween(p, near.Point);
            double pAngle = MathUtils.AngleBetween(p, prev.Point);
            double nAngle = MathUtils.AngleBetween(p, next.Point);
            if (MathUtils.GetRelativeAngle(mAngle, pAngle) > MathUtils.GetRelativeAngle(mAngle, nAngle)) {
                startNode = prev;
                endNode = near;
            }
            else {
                startNode = near;
                endNode = next;
            }
        }

        /// Returns distance to the nearest thread of the point @p
        public double GetDistToNearestThread(Point p) {
            Node startNode;
            Node endNode;
            GetThreadNear(p, out startNode, out endNode);
            // Measures to the segment chosen by GetThreadNear, not to every segment of the
            // cluster.
            return MathUtils.ClosestDistFromSegment(startNode.Point, endNode.Point, p);
        }

        static Cluster() {
            Colors = new Dictionary<string, Color>();
            Colors["Hub"] = Color.Magenta;
            Colors["Frame"] = Color.Red;
            Colors["Radius"] = Color.LightGray;
            Colors["AuxSpiral"] = Color.Gray;
            Colors["CapSpiral"] = Color.RoyalBlue;
        }

        public Cluster(Web web, string name, int cid, List<Node> nodes) 
        {
            Web = web;
            Name = name;
            CId = cid;
            HasChanged = true;
            Nodes = new List<Node>();
            CurNode = null;
            // An empty list yields an empty cluster with no flags touched.
            if (nodes.Count() == 0) {
                return;
            }
            // A cluster should always be line-like and not closed.
            if (nodes.Count() > 1 && nodes.First().Point == nodes.Last().Point) {
                // The caller's list is modified here and on the next line, and the node objects
                // themselves are shared with it. Example: a frame given as A, B, C, A becomes A,
                // B, C, and C is marked connected so the frame is drawn closed as A-B-C-A.
                nodes.RemoveAt(nodes.Count() - 1);
            }
            // Hub and Frame are connected by default
            nodes.Last().ThreadConnected = Name == "Frame" || Name == "Hub";
            Nodes.AddRange(nodes);
        }

        public Cluster(Web web, string name, int cid, ref System.IO.StreamReader r) : this(web, name, cid, Web.ReadNodes(ref r, name, cid))
        {
        }

        public void RenderThreads(Graphics g) {
            if (!Visible) {
                return;
            }
            Pen pen = new Pen(Colors[Name], 4);
            if (ThreadsVisible) {
                // Worked trace: with nodes A and B connected, C not connected, D connected and E
                // last, the runs become [A,B,C] and [D,E]. A node without a thread ends its run
                // after receiving the incoming segment. A new run starts at the next connected
                // node.
                if (Name == "AuxSpiral") {
                    if (HasChanged) {
                        RPoints = new List<Point[]>();
                        var line = new List<Point>();
                        Node prev = null;
                        foreach (var node in Nodes) {
                            if (prev != null && prev.ThreadConnected) {
                                if (line.Count() == 0) {
                                    line.Add(prev.Point);
                                }
                                line.Add(node.Point);
                            }
                            else if (prev != null && node.ThreadConnected) {
                                RPoints.Add(line.ToArray());
                                line = new List<Point>();
                                line.Add(node.Point);
                            }
                            prev = node;
                        }
                        RPoints.Add(line.ToArray());
                        // A run of fewer than two points has no line to draw.
                        RPoints.RemoveAll(a => a.Length < 2);
                    }
                    foreach (var points in RPoints) {
                        g.DrawLines(pen, points);
                    }
                }
                else {
                    // Non-aux clusters draw every consecutive pair regardless of per-node flags,
                    // adding the first point again only when the last node is connected.
                    if (Nodes.Count() > 1) {
                        if (HasChanged) {
                            var points = Nodes.Select(a => a.Point).ToList();
                            if (Nodes.Last().ThreadConnected) {
                                points.Add(Nodes.First().Point);
                            }
                            RPoints = new List<Point[]>();
                            RPoints.Add(points.ToArray());
                        }
                        g.DrawLines(pen, RPoints[0]);
                    }
                }
            }
            pen.Dispose();
        }

        public void RenderNodes(Graphics g) {
            if (!Visible) {
                return;
            }
            if (NodesVisible) {
                SolidBrush brush = new SolidBrush(Color.Orange);
                if (HasChanged) {
                    var tempRects = new List<Rectangle>();
                    foreach(var n in Nodes) {
                        // Each marker is a 16x16 circle centred on the node point.
                        tempRects.Add(new Rectangle(n.Point.X - 8, n.Point.Y - 8, 16, 16));
                    }
                    RRectangles = tempRects.ToArray();
                }
                foreach (Rectangle rect in RRectangles) {
                    g.FillEllipse(brush, rect);
                }
                brush.Dispose();
            }
        }

        public Point GetMaxXY() {
            // Each coordinate is the maximum taken separately, so the result need not be a node.
            // Max throws on an empty cluster.
            int x = Nodes.Select(a => a.Point.X).Max();
            int y = Nodes.Select(a => a.Point.Y).Max();
            return new Point(x, y);
        }

        public Point GetMinXY() {
            // Each coordinate is the minimum taken separately, so the result need not be a node.
            // Min throws on an empty cluster.
            int x = Nodes.Select(a => a.Point.X).Min();
            int y = Nodes.Select(a => a.Point.Y).Min();
            return new Point(x, y);
        }

        /// <summary>
        /// Appends the name line, then "(x, y)" pairs separated by spaces, then a blank line.
        /// </summary>
        public void SaveTo(ref string data) {
            data += Name + ":" + "\n";
            for (int i = 0; i < Nodes.Count; i++) {
                data += "(" + Nodes[i].Point.X + ", " + Nodes[i].Point.Y + ")";
                if (i < Nodes.Count - 1) {
                    data += " ";
                }
                // Breaks after indices 15, 30 and so on, so the first line holds 16 points and
                // later lines hold 15.
                if (i != 0 && i % 15 == 0) {
                    data += "\n";
                }
            }
            data += "\n\n";
        }
    }
}
