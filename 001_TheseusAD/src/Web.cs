/*
 * Holds one digitised web as clusters of nodes (frame, hub, radii, auxiliary and capture spirals)
 * and moves it between a line-based text file and the screen. Load reads "name: value" header
 * lines and hands each section to a Cluster. It then computes the coordinate bounds and links
 * spiral, frame and hub nodes to radius nodes at identical points. SaveAs writes the same layout
 * back. The CoNode links are what GetNextNode and the arrow drawing follow, and every drawing
 * method paints onto Canvas, which must be set before any Render or Mark call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Bitmap = System.Drawing.Bitmap;
using EvdeFen;
using Rectangle = System.Drawing.Rectangle;

namespace TheseusAD
{
    public class Web
    {
        public string Name, Comment, Treatment, RegistProgName;
        public DateTime RegistDateTime;
        public string RegistTechName;

        public Cluster Frame, Hub;
        public List<Cluster> Radii;
        public Cluster AuxSpiral, CapSpiral;

        /// <summary>
        /// Names of clusters whose nodes have already been linked to radii; GenerateRadiusLinks
        /// skips any name found here, so each cluster name is linked at most once per Web.
        /// </summary>
        private List<string> NodeLinked;

        public Point Origin, MinXY, MaxXY;

        public Scale ScrScale, InvScrScale;

        public string FileVersion, System;
        public Scale RealityScale;

        public int MarkedNodeId;
        /// <summary>
        /// When it has a value, Render draws a marker at this point.
        /// </summary>
        public Point? MarkP;
        public List<Thread> MarkedThreads;
        public bool partialDigitised;
        public bool GCMode;
        public Point BoundingBoxOrigin;
        public string SimReadlId, TreatId;

        public Graphics Canvas;

        /// <summary>
        /// Only Radii and MarkedThreads start as empty lists, so Load can append radii and Render
        /// can count marked threads; the single clusters stay null until loaded.
        /// </summary>
        public Web()
        {
            Radii = new List<Cluster>();
            MarkedThreads = new List<Thread>();
        }
        /// <summary>
        /// Takes the minimum of each coordinate on its own, so (3, 9) and (7, 2) give (3, 2);
        /// GetPointMax does the same with the maximum, giving (7, 9).
        /// </summary>
        public Point GetPointMin(Point p1, Point p2)
        {
            return new Point(p1.X < p2.X ? p1.X : p2.X, p1.Y < p2.Y ? p1.Y : p2.Y);
        }

        public Point GetPointMax(Point p1, Point p2)
        {
            return new Point(p1.X > p2.X ? p1.X : p2.X, p1.Y > p2.Y ? p1.Y : p2.Y);
        }

        /// <summary>
        /// The bounds start at (10000, 10000) and (0, 0) so that any cluster point pulls them
        /// inward, and with no nodes anywhere they keep these values. A frame with nodes replaces
        /// the start values outright, and each non-empty radius and spiral is then merged in. The
        /// hub takes no part.
        /// </summary>
        public void UpdateMinAndMaxXY()
        {
            MinXY = new Point(10000, 10000);
            MaxXY = new Point(0, 0);

            if (Frame != null && Frame.Nodes.Count > 0)
            {
                MinXY = Frame.GetMinXY();
                MaxXY = Frame.GetMaxXY();
            }
            foreach (Cluster cluster in Radii)
            {
                if (cluster.Nodes.Count > 0)
                {
                    MinXY = GetPointMin(MinXY, cluster.GetMinXY());
                    MaxXY = GetPointMax(MaxXY, cluster.GetMaxXY());
                }
            }

            if (AuxSpiral != null && AuxSpiral.Nodes.Count > 0)
            {
                MinXY = GetPointMin(MinXY, AuxSpiral.GetMinXY());
                MaxXY = GetPointMax(MaxXY, AuxSpiral.GetMaxXY());
            }

            if (CapSpiral != null && CapSpiral.Nodes.Count > 0)
            {
                MinXY = GetPointMin(MinXY, CapSpiral.GetMinXY());
                MaxXY = GetPointMax(MaxXY, CapSpiral.GetMaxXY());
            }

        }
        /// <summary>
        /// Maps a node back to its cluster by ClassName. A radius node's CId is used as the index
        /// into Radii, which holds because Load numbers radii in the order it adds them. A null
        /// node or an unknown class name gives null.
        /// </summary>
        public Cluster GetCluster(Node p)
        {
            if (p == null) return null;

            if (p.ClassName == "AuxSpiral") return AuxSpiral;
            if (p.ClassName == "CapSpiral") return CapSpiral;
            if (p.ClassName == "Frame") return Frame;
            if (p.ClassName == "Hub") return Hub;
            if (p.ClassName == "Radius") return Radii[p.CId];
            return null;
        }
        /// <summary>
        /// Replaces the capture spiral with an empty cluster rather than null, so SaveAs, Render
        /// and SetNodesVisible can still call it.
        /// </summary>
        public void RemoveCapSpiral()
        {
            CapSpiral = new Cluster(this, "CapSpiral", 0, new List<Node>());
        }

        /// <summary>
        /// For each radius, takes its nodes linked to a hub or auxiliary-spiral node in order and
        /// measures the distance between consecutive linked nodes. The largest gap over all radii
        /// is returned, or 0 when there is none. prev_p is reset for each radius, so a gap never
        /// spans two radii.
        /// </summary>
        public double GetMaxAuxSpiralSpacing()
        {
            if (AuxSpiral == null) return 0;
            double maxspacing = 0;

            foreach (Cluster radius in Radii)
            {
                Node prev_p = null;
                foreach (Node n in radius.Nodes)
                {
                    Node p = n.CoNode;
                    if (p != null)
                    {
                        if (p.ClassName == "Hub" || p.ClassName == "AuxSpiral")
                        {
                            if (prev_p != null)
                                maxspacing = Math.Max(MathUtils.PointDist(p.Point, prev_p.Point), maxspacing);
                            prev_p = p;
                        }
                    }
                }
            }
            return maxspacing;
        }

        /// <summary>
        /// Parses text like "(12, 34)": splitting at the comma gives "(12" and " 34)". After
        /// trimming, the first part loses its leading character and the second its last, which
        /// yields (12, 34).
        /// </summary>
        public static Point ReadPoint(string s)
        {
            string[] xy = s.Split(',');
            int x = int.Parse(xy[0].Trim().Substring(1, xy[0].Trim().Length - 1));
            int y = int.Parse(xy[1].Trim().Substring(0, xy[1].Trim().Length - 1));
            return new Point(x, y);
        }

        /// <summary>
        /// Parses a run such as "(1, 2) (3, 4)": splitting at ')' gives "(1, 2", " (3, 4" and a
        /// trailing piece that the loop skips, so any text after the last ')' is ignored. Each
        /// piece is trimmed, stripped of its first character and split at the comma.
        /// </summary>
        public static List<Point> ReadPoints(string s)
        {
            List<Point> points = new List<Point>();
            string[] plist = s.Split(')');
            for (int n = 0; n < plist.Length - 1; n++)
            {
                string[] xy = plist[n].Trim().Substring(1, plist[n].Trim().Length - 1).Split(',');
                points.Add(new Point(int.Parse(xy[0].Trim()), int.Parse(xy[1].Trim())));
            }
            return points;
        }

        /// <summary>
        /// Reads lines until end of file or a blank line, which is consumed. Every point on each
        /// line becomes a node with the given class name and cluster id.
        /// </summary>
        public static List<Node> ReadNodes(ref StreamReader r, string className, int cId)
        {
            List<Node> nodes = new List<Node>();
            bool readComplete = false;
            while (!readComplete)
            {
                string line = r.ReadLine();
                readComplete = line == null || line.Trim() == "";
                if (!readComplete)
                {
                    foreach (Point p in ReadPoints(line))
                    {
                        nodes.Add(new Node(p, className, cId, true));
                    }
                }
            }
            return nodes;
        }

        public void Load(string filename)
        {
            // A missing file leaves the web untouched.
            if (!File.Exists(filename)) return;
            int num_radii = 0; ;

            string line;
            // The calibration points and unit are only gathered here; RealityScale is built once
            // the whole file has been read.
            Point realityorigin = new Point(0, 0), 
                realityx = new Point(0, 0), realityy = new Point(0, 0);
            string unit = "";
            StreamReader r = new StreamReader(filename);

            // The reader is closed even when a line fails to parse.
            try
            {
                while ((line = r.ReadLine()) != null)
                {
                    if (line.Trim() != "")
                    {
                        // Header lines need a colon followed by a space, and a name matching none
                        // below is ignored.
                        if (line.Contains(": "))
                        {
                            // Split at the first colon only, so a value keeps its own colons.
                            var s = line.Split(new[] { ':' }, 2);
                            var name = s[0].Trim();
                            var value = s[1].Trim();

                            if (name == "FileVersion") FileVersion = value;
                            if (name == "Name") Name = value;
                            if (name == "Treatment") Treatment = value;
                            if (name == "Comment") Comment = value;
                            if (name == "RegistProgName") RegistProgName = value;
                            if (name == "RegistTechName") RegistTechName = value;
                            // The value must match the exact format SaveAs writes, read with the
                            // invariant culture, or ParseExact throws.
                            if (name == "RegistDateTime") RegistDateTime = DateTime.ParseExact(value, "yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture);
                            if (name == "Origin") Origin = ReadPoint(value);
                            if (name == "XCal") realityorigin = ReadPoint(value);
                            if (name == "YCal") realityx = ReadPoint(value);
                            if (name == "ZCal") realityy = ReadPoint(value);
                            if (name == "Unit") unit = value;
                            if (name == "NumRadii") int.Parse(value);
                        }
                        // Section headers hand the open reader to the Cluster constructor.
                        // Matching uses StartsWith, so these lines were also checked against the
                        // header names above.
                        if (line.StartsWith("Frame:")) Frame = new Cluster(this, "Frame", 0, ref r);
                        if (line.StartsWith("Hub:")) Hub = new Cluster(this, "Hub", 0, ref r);
                        if (line.StartsWith("Radius:"))
                        {
                            // Radii get consecutive ids in file order, and these ids serve as the
                            // Radii index in GetCluster and RenderCoNodeCross.
                            Radii.Add(new Cluster(this, "Radius", num_radii, ref r));
                            num_radii++;
                        }
                        if (line.StartsWith("AuxSpiral:")) AuxSpiral = new Cluster(this, "AuxSpiral", 0, ref r);
                        if (line.StartsWith("CapSpiral:")) CapSpiral = new Cluster(this, "CapSpiral", 0, ref r);
                    }
                
                }
            }
            finally
            {
                r.Close();
            }

            // The bounds and the co-node links need the finished clusters, so they come after
            // reading.
            RealityScale = new Scale(realityorigin, realityx, realityy, unit);
            UpdateMinAndMaxXY();
            GenerateAccessTable();

        }

        /// <summary>
        /// Writes the header in the form Load reads, then the sections in a fixed order: frame,
        /// hub, radius count, each radius, then the auxiliary and capture spirals. All four single
        /// clusters must be non-null. The whole text is built as one string before the file is
        /// opened.
        /// </summary>
        public void SaveAs(string filename)
        {

            string s = "";
            s += "TheseusAD Web File" + "\n";
            s += "\n";
            s += "FileVersion: " + FileVersion + "\n";
            s += "Name: " + Name + "\n";
            s += "Treatment: " + Treatment + "\n";
            s += "Comment: " + Comment + "\n";
            s += "RegistProgName: " + RegistProgName + "\n";
            s += "RegistTechName: " + RegistTechName + "\n";
            s += "RegistDateTime: " + RegistDateTime.ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture) + "\n";
            s += "Origin: " + "(" + Origin.X + ", " + Origin.Y + ")" + "\n";
            s += "XCal: " + "(" + RealityScale.XCal.X + ", " + RealityScale.XCal.Y + ")" + "\n";
            s += "YCal: " + "(" + RealityScale.YCal.X + ", " + RealityScale.YCal.Y + ")" + "\n";
            s += "ZCal: " + "(" + RealityScale.ZCal.X + ", " + RealityScale.ZCal.Y + ")" + "\n";
            s += "Unit: " + RealityScale.Unit + "\n";
            s += "\n";

            Frame.SaveTo(ref s);
            Hub.SaveTo(ref s);
            s += "NumRadii: " + Radii.Count + "\n";
            foreach (var r in Radii) r.SaveTo(ref s);

            AuxSpiral.SaveTo(ref s);
            CapSpiral.SaveTo(ref s);

            s += "\n" + "End of Web File" + "\n";

            StreamWriter sw = new StreamWriter(filename);
            sw.Write(s);
            sw.Close();
        }

        /// <summary>
        /// Finds the radius whose nearest thread is closest to p; index 0 seeds the minimum and
        /// ties keep the lower index. It then projects p onto the line through that thread's two
        /// end nodes. Needs at least one radius.
        /// </summary>
        public Point GetClosestPointOnRadius(Point p)
        {
            double min_d = 0;
            int min_i = 0;
            for (int i = 0; i < Radii.Count(); i++)
            {
                double d = Radii[i].GetDistToNearestThread(p);
                if (d < min_d || i == 0)
                {
                    min_d = d;
                    min_i = i;
                }

            }
            Node prev_n, next_n;
            Radii[min_i].GetThreadNear(p, out prev_n, out next_n);
            return MathUtils.ClosestPointFromLine(prev_n.Point, next_n.Point, p);
        }

        /// <summary>
        /// Steps through the node's own cluster in the given direction until it reaches a node
        /// linked to another cluster (CoNode set) or runs out of nodes (null). It also stops when
        /// the cluster returns the same node twice in a row, and returns that node or null.
        /// </summary>
        public Node GetNextNode(Node node, double angle)
        {
            bool isTraversing = true;
            Node previous_node = null;

            Cluster cluster = GetCluster(node);
            Node current_node = node;
            while (isTraversing)
            {
                current_node = cluster.GetNextNode(current_node, angle);
                
                isTraversing = current_node != null && current_node.CoNode == null && current_node != previous_node;
                previous_node = current_node;
            }
            return current_node;
        }

        public Node GetNextCrossNode(Node node, double angle)
        {
            return GetNextNode(node, angle);
        }

        /// <summary>
        /// Links each node of the cluster to the first radius node at exactly the same point,
        /// scanning the radii and their nodes in order, and sets each node as the other's CoNode.
        /// The loop flag ends both inner loops after a match and is reset for the next node.
        /// Unmatched nodes keep their CoNode. A null cluster, or one whose name was already linked,
        /// does nothing.
        /// </summary>
        public void GenerateRadiusLinks(Cluster cluster)
        {
            if (NodeLinked == null)
            {
                NodeLinked = new List<string>();
            }

            if (cluster == null || NodeLinked.Contains(cluster.Name)) return;

            List<Node> ns = cluster.Nodes;

            for (int i = 0; i < ns.Count(); i++)
            {
                int r = -1;
                bool loop = true;

                while (r < Radii.Count() - 1 && loop)
                {
                    r++;

                    Cluster radius = Radii[r];

                    int n = -1;
                    while (n < radius.Nodes.Count() - 1 && loop)
                    {
                        n++;

                        if (ns[i].Point == radius.Nodes[n].Point)
                        {
                            ns[i].CoNode = radius.Nodes[n];
                            radius.Nodes[n].CoNode = ns[i];
                            loop = false;
                        }
                    }
                }
            }
            NodeLinked.Add(cluster.Name);
        }

        /// <summary>
        /// Links the named spiral only if it is the auxiliary or capture spiral, and always frame
        /// and hub; clusters already linked are skipped inside GenerateRadiusLinks.
        /// </summary>
        public void GenerateAccessTable(string clusterName)
        {

            if (clusterName == "AuxSpiral")
                GenerateRadiusLinks(AuxSpiral);
            if (clusterName == "CapSpiral")
                GenerateRadiusLinks(CapSpiral);
            GenerateRadiusLinks(Frame);
            GenerateRadiusLinks(Hub);

        }

        /// <summary>
        /// Called at the end of Load; it links the auxiliary spiral, frame and hub but not the
        /// capture spiral.
        /// </summary>
        public void GenerateAccessTable()
        {
            GenerateRadiusLinks(AuxSpiral);
            GenerateRadiusLinks(Frame);
            GenerateRadiusLinks(Hub);
        }

        /// <summary>
        /// All five kinds of cluster must be non-null here.
        /// </summary>
        public void SetNodesVisible(bool isVisible)
        {
            Frame.NodesVisible = isVisible;
            Hub.NodesVisible = isVisible;
            foreach (var r in Radii) r.NodesVisible = isVisible;
            AuxSpiral.NodesVisible = isVisible;
            CapSpiral.NodesVisible = isVisible;
        }

        /// <summary>
        /// Gives the real length of 1000 web points divided by 25 cm: if 1000 points convert to 50
        /// cm, the result is 2.
        /// </summary>
        public float GetScale_25cm_1000pixels()
        {
            double pixels = 1000;
            double cm = RealityScale.WebPoints2CM(pixels);
            double target_cm = 25;
            return (float)(cm/target_cm);
        }

        /// <summary>
        /// Scales by window height against 1000, so a window 800 pixels high gives 0.8.
        /// </summary>
        public float GetWindowScale()
        {
            return TheseusAD.App.Size.Height / 1000f;
        }

        public float GetWebTimesWindowScale()
        {
            return GetScale_25cm_1000pixels() * GetWindowScale();
        } 
        /// <summary>
        /// All threads are drawn before any nodes, so node markers sit on top of the lines. The
        /// legend, the mark and the marked threads follow, with the last drawn on top.
        /// </summary>
        public void Render()
        {
            Frame.RenderThreads(Canvas); Hub.RenderThreads(Canvas);
            foreach (var r in Radii) r.RenderThreads(Canvas);

            AuxSpiral.RenderThreads(Canvas);
            CapSpiral.RenderThreads(Canvas);

            Frame.RenderNodes(Canvas); Hub.RenderNodes(Canvas);
            foreach (var r in Radii) r.RenderNodes(Canvas);
            
            AuxSpiral.RenderNodes(Canvas);
            CapSpiral.RenderNodes(Canvas);

            if (TheseusAD.ViewWebLegend) RenderRadiiIds();

            if (MarkP != null) MarkPoint((Point)MarkP);

            if (MarkedThreads.Count() > 0) RenderMarkedThreads();
        }

        public void RenderMarkedThreads()
        {
            Pen p = new Pen(Color.LightBlue, 8);
            foreach (Thread t in MarkedThreads)
            {
                Canvas.DrawLine(p, t.StartNode.Point, t.EndNode.Point);
            }
            p.Dispose();
        }

        public void RenderPOI()
        {
            Point p = Origin; int size = 10;
            Rectangle r = new Rectangle(p.X - size / 2, p.Y - size / 2, size, size);
            using (var brush = new SolidBrush(Color.LightBlue)) Canvas.FillRectangle(brush, r);
            using (var pen = new Pen(Color.White, 3)) Canvas.DrawRectangle(pen, r);
        }

        /// <summary>
        /// Draws the text in dark grey at p, then in yellow one pixel up and left, so the grey
        /// shows as a shadow.
        /// </summary>
        public void RenderText(string s, Point p, bool isSmallText)
        {
            using (var shadow = new SolidBrush(Color.DarkGray))
                Canvas.DrawString(s, isSmallText ? TheseusAD.FontSmall : TheseusAD.FontMain, 
                    shadow, p);
            using (var text = new SolidBrush(Color.Yellow))
                Canvas.DrawString(s, isSmallText ? TheseusAD.FontSmall : TheseusAD.FontMain, 
                    text, new Point(p.X - 1, p.Y - 1));
        }

        public void RenderRadiiIds()
        {
            for (int rId = 0; rId < Radii.Count; rId++)
            {
                // Labels such as "R03" go at each radius's last node, so every radius needs at
                // least one node.
                RenderText("R" + rId.ToString("00"), Radii[rId].Nodes.Last().Point, false);
            }
        }
        /// <summary>
        /// Draws a shaft of the given length from p along angle, then two 20-unit barbs from its
        /// tip turned 140 degrees either way, which forms an arrowhead pointing along angle.
        /// </summary>
        public void DrawArrow(Pen pen, Point p, double angle, int length)
        {
            Point p1 = MathUtils.TranslatePoint(p, angle, length);
            Point p2 = MathUtils.TranslatePoint(p1, angle + MathUtils.DegToRad(-140), 20);
            Point p3 = MathUtils.TranslatePoint(p1, angle + MathUtils.DegToRad(140), 20);
            Canvas.DrawLine(pen, p, p1);
            Canvas.DrawLine(pen, p1, p2);
            Canvas.DrawLine(pen, p1, p3);
        }
        /// <summary>
        /// Draws an arrow at an auxiliary-spiral node pointing in the direction from its
        /// predecessor, and nothing when it has none. If the node has a co-node, its CId is used as
        /// a radius index and a second arrow is drawn at the co-node, pointing in the direction
        /// from the preceding radius node. The first node of a radius (nId 0) gets no second arrow.
        /// </summary>
        public void RenderCoNodeCross(Pen pen, Node node)
        {
            Node prevNode = AuxSpiral.GetPrevNode(node);

            if (prevNode != null)
            {
                Point p = node.Point;
                double angle = MathUtils.AngleBetween(prevNode.Point, p);
                DrawArrow(pen, p, angle, 40);

                Node coNode = node.CoNode;
                if (coNode == null) return;
                int cId = coNode.CId;

                int nId = Radii[cId].GetNodeId(coNode);
                if (nId > 0)
                {
                    prevNode = Radii[cId].Nodes[nId - 1];
                    p = node.CoNode.Point;
                    angle = MathUtils.AngleBetween(prevNode.Point, p);
                    DrawArrow(pen, p, angle, 40);
                }
            }
        }
        public void RenderAuxSpiralCoNodeCrosses()
        {
            // One pen serves every arrow and is disposed after the loop.
            Pen pen = new Pen(Color.Red, 8);
            for (int n = 0; n < AuxSpiral.Nodes.Count; n++)
            {
                RenderCoNodeCross(pen, AuxSpiral.Nodes[n]);
            }
            pen.Dispose();
        }

        /// <summary>
        /// Fills a disc of colour c with radius 16 centred on p, then outlines a blue circle of
        /// radius 12 inside it.
        /// </summary>
        public void MarkPoint(Point p, Color c)
        {
            int r = 16;
            using (var brush = new SolidBrush(c)) Canvas.FillEllipse(brush, p.X - r, p.Y - r, 2 * r, 2 * r);
            r -= 4;
            using (var pen = new Pen(Color.Blue)) Canvas.DrawEllipse(pen, p.X - r, p.Y - r, 2 * r, 2 * r);
        }
        /// <summary>
        /// Uses the application's mark colour.
        /// </summary>
        public void MarkPoint(Point p)
        {
            MarkPoint(p, TheseusAD.MarkNodeColor);
        }
    }
}
