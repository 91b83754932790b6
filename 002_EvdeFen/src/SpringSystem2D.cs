/*
 * Holds a set of nodes and springs, builds shapes from them, steps the simulation, draws it and
 * supports mouse picking and editing. The static fields M, K, B, D and IsString are the defaults
 * the builders pass to new nodes and springs. Update applies every spring before moving any node,
 * because springs only add to accelerations that Node2D.Update then uses up. After moving, each
 * node is clamped into Frame, and its velocity is reversed on the axis it crossed. Copy produces
 * an independent system whose springs and selections point at the copied nodes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using AdvanceMath;
using System.Drawing;

namespace EvdeFen
{
    public class SpringSystem2D
    {
        public static double M = 1;
        /// <summary>
        /// K is negative, so with Spring2D's -K sign a stretched spring pulls its nodes together.
        /// </summary>
        public static double K = -10;
        public static double B = .1;
        public static double D = 20;
        public static bool IsString = true;

        public List<Node2D> Nodes;
        public List<Spring2D> Springs;
        public Node2D SelectedNode;
        public Spring2D SelectedSpring;
        public int TableY;
        /// <summary>
        /// Chooses how nodes are drawn: None hides them, Color draws dots of radius 10, and any
        /// other value draws dots of radius 2.
        /// </summary>
        public RNMType RNM;
        public Rectangle Frame;
        
        public SpringSystem2D(Rectangle r)
        {
            Frame = r;
            Initialize();
        }

        public void Initialize()
        {
            Nodes = new List<Node2D>();
            Springs = new List<Spring2D>();
            SelectedNode = null;
            SelectedSpring = null;
            TableY = 400;
        }

        public SpringSystem2D Copy()
        {
            // The constructor calls Initialize, so the copy starts with empty lists and TableY at
            // 400 until it is overwritten below.
            SpringSystem2D b = new SpringSystem2D(Frame);
            // Node2D.Copy keeps position and mass but not velocity or acceleration, so the copied
            // nodes start at rest.
            b.Nodes = Nodes.Select(a => a.Copy()).ToList();
            // Each original node is matched to its copy at the same index, so nodes that share a
            // position stay apart.
            var d = Nodes.Zip(b.Nodes, (o, c) => new { o, c }).ToDictionary(x => x.o, x => x.c);

            for (int i = 0; i < Springs.Count; i++)
            {
                Spring2D sp = Springs[i];
                // Every spring's nodes must be in Nodes, or the dictionary lookup throws.
                b.Springs.Add(new Spring2D(
                    d[sp.Node1],
                    d[sp.Node2],
                    sp.K,
                    sp.B,
                    sp.IsString,
                    sp.D));
            }

            b.SelectedNode = SelectedNode == null ? null : d[SelectedNode];
            b.SelectedSpring = null;
            if (SelectedSpring != null)
            {
                // The copied springs keep the originals' order, so the selected spring is found by
                // its index.
                for (int i = 0; i < Springs.Count(); i++)
                {
                    if (Springs[i] == SelectedSpring)
                    {
                        b.SelectedSpring = b.Springs[i];
                    }
                }
            }
            
            b.TableY = TableY;
            b.RNM = RNM;
            return b;
        }

        public Spring2D AddSpring(Node2D node1, Node2D node2)
        {
            // This always creates a string-type spring, whatever IsString is, between existing
            // nodes, using the default K, B and D.
            Spring2D spring = new Spring2D(node1, node2, K, B, true, D);
            Springs.Add(spring);
            return spring;
        }

        public void AddPendulum(int x1, int y1, double mass1, int x2, int y2, double mass2)
        {
            Node2D node1 = new Node2D(x1, y1, mass1);
            Node2D node2 = new Node2D(x2, y2, mass2);

            Nodes.Add(node1);
            Nodes.Add(node2);

            Springs.Add(new Spring2D(node1, node2, K, B, IsString, D));
        }

        /// <summary>
        /// Builds a vertical chain of numNodes nodes going down from (x, y), nodeDist apart, each
        /// linked to the next. For example, 3 nodes with nodeDist 10 at (50, 0) sit at y 0, 10 and
        /// 20, joined by 2 springs. Rest length is D, not nodeDist, and attached ends get mass -1.
        /// </summary>
        public void AddChain(int x, int y, int numNodes, int nodeDist, bool attachedAtStart, bool attachedAtEnd)
        {
            // Indices start at n0 so that springs join only the nodes added here, after any that
            // already existed.
            int n0 = Nodes.Count;
            for (int i = 0; i < numNodes; i++)
            {
                double m = M;
                if ((i == 0 && attachedAtStart != false) || (i == numNodes - 1 && attachedAtEnd != false))
                {
                    m = -1;
                }
                Nodes.Add(new Node2D(x, y + nodeDist * i, m)); 
            }
            for (int i = 1; i < numNodes; i++)
            {
                Springs.Add(new Spring2D(Nodes[n0 + i - 1], Nodes[n0 + i], K, B, IsString, D));
            }
        }

        /// <summary>
        /// Three fixed anchors (upper left, upper right and below) are each joined to a free center
        /// node at (x, y).
        /// </summary>
        public void AddWebY(int x, int y, int nodeDist)
        {
            int n0 = Nodes.Count;
            Nodes.Add(new Node2D(x - nodeDist, y - nodeDist , -1));
            Nodes.Add(new Node2D(x + nodeDist, y - nodeDist , -1));
            Nodes.Add(new Node2D(x , y + nodeDist, -1));
            Nodes.Add(new Node2D(x, y, SpringSystem2D.M));
            Springs.Add(new Spring2D(Nodes[n0], Nodes[n0 + 3], K, B, true, D));
            Springs.Add(new Spring2D(Nodes[n0 + 1], Nodes[n0 + 3], K, B, true, D));
            Springs.Add(new Spring2D(Nodes[n0 + 2], Nodes[n0 + 3], K, B, true, D));
        }

        /// <summary>
        /// Two fixed anchors 2*nodeDist apart are joined by one string spring with rest length D.
        /// </summary>
        public void AddWebBridge(int x, int y, int nodeDist)
        {
            int n0 = Nodes.Count;
            Nodes.Add(new Node2D(x - nodeDist, y, -1));
            Nodes.Add(new Node2D(x + nodeDist, y, -1));
            Springs.Add(new Spring2D(Nodes[n0], Nodes[n0 + 1], K, B, true, D));
        }

        public void Update()
        {
            foreach (Spring2D s in Springs)
            {
                s.Update();
            }

            foreach (Node2D n in Nodes)
            {
                n.Update();

                // A bounce example: with Frame X 0 and Width 100, a node that reaches x 105 with
                // velocity +3 is placed at 100 with velocity -3.
                if (n.P.X < Frame.X)
                {
                    n.P.X = Frame.X;
                    n.V.X = -n.V.X;
                }
                if (n.P.Y < Frame.Y)
                {
                    n.P.Y = Frame.Y;
                    n.V.Y = -n.V.Y;
                }
                if (n.P.X > Frame.X + Frame.Width)
                {
                    n.P.X = Frame.X + Frame.Width;
                    n.V.X = -n.V.X;
                }
                if (n.P.Y > Frame.Y + Frame.Height)
                {
                    n.P.Y = Frame.Y + Frame.Height;
                    n.V.Y = -n.V.Y;
                }
            }
        }

        public void Render(Graphics g)
        {
            Pen pen;
            foreach (var s in Springs)
            {
                // The selected spring is drawn twice as thick and in a different red. Each pen is
                // disposed after its line.
                if (SelectedSpring != s)
                {
                    pen = new Pen(Color.Red, 4);
                }
                else
                {
                    pen = new Pen(Color.OrangeRed, 8);
                }
                g.DrawLine(pen, s.Node1.P.AsPoint(), s.Node2.P.AsPoint());
                pen.Dispose();
            }
            if (RNM != RNMType.None)
            {
                foreach (var n in Nodes)
                {
                    Point p = n.P.AsPoint();
                    int r = RNM == RNMType.Color ? 10 : 2; //r == ellipse radius
                    Rectangle rect = new Rectangle(p.X - r, p.Y - r, r * 2, r * 2);
                    Color c = n.M < 0 ? Color.Green : Color.PaleVioletRed;
                    // The selected node is matched by its rounded pixel, so every node on that
                    // pixel is drawn in the small, thick-outlined style.
                    if (SelectedNode == null || (SelectedNode != null && p != SelectedNode.P.AsPoint()))
                    {
                        using (var brush = new SolidBrush(c)) g.FillEllipse(brush, rect);
                        using (var nodePen = new Pen(c)) g.DrawEllipse(nodePen, rect);
                    }
                    else
                    {
                        r = 5;
                        rect = new Rectangle(p.X - r, p.Y - r, r * 2, r * 2);
                        using (var brush = new SolidBrush(c)) g.FillEllipse(brush, rect);
                        using (var nodePen = new Pen(c, 3)) g.DrawEllipse(nodePen, rect);
                    }
                }
            }
            using (var framePen = new Pen(Color.White, 5)) g.DrawRectangle(framePen, Frame);
        }

        /// <summary>
        /// Picks the nearest node within 10 pixels of p. The selection is cleared first, so a miss
        /// leaves nothing selected, and on a tie the earlier node wins.
        /// </summary>
        public bool TrySelectNode(Point p)
        {
            Vector2D mouse = new Vector2D(p);
            bool isSelected = false;
            double mind = 1000000;
            SelectedNode = null;
            foreach (var n in Nodes)
            {
                if (mouse.Distance(n.P) < mind && mouse.Distance(n.P) < 10)
                {
                    mind = mouse.Distance(n.P);
                    SelectedNode = n;
                    isSelected = true;
                }
            }
            return isSelected;
        }

        /// <summary>
        /// Works like node picking, but measures distance to each spring's segment and allows up to
        /// 20 pixels.
        /// </summary>
        public bool TrySelectSpring(Point p)
        {
            double mind = 1000000;
            SelectedSpring = null;
            bool isSelected = false;
            for (int i = 0; i < Springs.Count; i++)
            {
                double d = MathUtils.ClosestDistFromSegment(Springs[i].Node1.P.AsPoint(), Springs[i].Node2.P.AsPoint(), p);
                if (d < mind && d < 20)
                {
                    mind = d;
                    SelectedSpring = Springs[i];
                    isSelected = true;
                }
            }
            return isSelected;
        }

        /// <summary>
        /// Replaces the nearest spring within 20 pixels of p with two string springs through a new
        /// node of the given mass. The node is placed at the closest point on the line through the
        /// spring's ends. When nothing is in range, it returns null with both outputs null.
        /// </summary>
        public Node2D TrySplitSpring(Point p, double mass, out Spring2D spring1, out Spring2D spring2)
        {
            Node2D node = null;
            double mind = 1000000;
            Spring2D selectedSpring = null;
            spring1 = null;
            spring2 = null;
            bool isSelected = false;

            for (int i = 0; i < Springs.Count; i++)
            {
                double d = MathUtils.ClosestDistFromSegment(Springs[i].Node1.P.AsPoint(), Springs[i].Node2.P.AsPoint(), p);
                if (d < mind && d < 20)
                {
                    mind = d;
                    selectedSpring = Springs[i];
                    isSelected = true;
                }
            }
            if (isSelected == true)
            {
                Point mp = MathUtils.ClosestPointFromLine(selectedSpring.Node1.P.AsPoint(), selectedSpring.Node2.P.AsPoint(), p);
                node = new Node2D(mp.X, mp.Y, mass);
                Nodes.Add(node);
                // Each rest length is a quarter of the new node's distance to that end, so both
                // halves start at four times their rest length. For example, a node 40 pixels from
                // Node1 gets a rest length of 10.
                double restDistance = node.P.Distance(selectedSpring.Node1.P) / 4;
                spring1 = new Spring2D(selectedSpring.Node1, node, K, B, true, restDistance);
                Springs.Add(spring1);
                restDistance = node.P.Distance(selectedSpring.Node2.P) / 4;
                spring2 = new Spring2D(selectedSpring.Node2, node, K, B, true, restDistance);
                Springs.Add(spring2);
                Springs.Remove(selectedSpring);
            }
            return node;
        }

        /// <summary>
        /// Springs attached to the node are collected first and removed after the loop, because
        /// removing from Springs while enumerating it would throw.
        /// </summary>
        public void RemoveNode(Node2D delNode)
        {
            List<Spring2D> ss = new List<Spring2D>();
            foreach (var s in Springs)
            {
                if (s.Node1 == delNode || s.Node2 == delNode)
                {
                    ss.Add(s);
                }
            }
            for (int i = 0; i < ss.Count(); i++)
            {
                Springs.Remove(ss[i]);
            }
            Nodes.Remove(delNode);
        }

        public void CutSpringBeforeSelectedNode()
        {
            if (SelectedNode == null)
            {
                return;
            }
            int id_cut = -1;
            for (int i = 0; i < Springs.Count; i++)
            {
                // The last spring whose second node sits on the selected node's rounded position
                // is cut; with no match no spring is removed.
                if (Springs[i].Node2.P.AsPoint() == SelectedNode.P.AsPoint())
                {
                    id_cut = i;
                }
            }
            if (id_cut >= 0) Springs.RemoveAt(id_cut);
            // The selection is cleared even when no spring was cut.
            SelectedNode = null;
        }
    }
}
