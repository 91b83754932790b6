/*
 * A damped spring between two nodes. Update turns the spring's stretch and the nodes' relative
 * velocity into accelerations added to each node, and the nodes apply these in their own Update.
 */
using AdvanceMath;

namespace EvdeFen
{
    public class Spring2D
    {
        public Node2D Node1;
        public Node2D Node2;
        /// <summary>
        /// The rest length. If none is given, the nodes' distance at construction is used.
        /// </summary>
        public double D = 0;
        public double K;
        public double B;
        internal bool IsString;
        public Spring2D(Node2D node1, Node2D node2, double k, double b, bool isString, double? restDistance)
        {
            this.Node1 = node1;
            this.Node2 = node2;
            this.K = k;
            this.B = b;
            this.IsString = isString;

            if (restDistance.HasValue)
            {
                this.D = restDistance.Value;
            }
            else
            {
                this.D = node1.P.Distance(node2.P);
            }
        }

        public Spring2D Copy()
        {
            // The copy refers to the same two node objects and keeps the current rest length.
            // SpringSystem2D.Copy builds its own springs on the copied nodes instead.
            return new Spring2D(Node1,Node2,K,B,IsString,D);
        }

        public void Update()
        {
            double dist = Node1.P.Distance(Node2.P);
            // A string exerts no force while compressed, including the damping term. Coincident
            // nodes give no direction, so no spring acts on them.
            if (dist == 0 || (IsString == true && dist < D))
            {
                return;
            }
            // v1 points from Node1 toward Node2, and v2 points the opposite way.
            Vector2D v1 = (Node2.P - Node1.P).Normalized();
            Vector2D v2 = (Node1.P - Node2.P).Normalized();
            Vector2D dv1 = Node1.V - Node2.V;
            Vector2D dv2 = Node2.V - Node1.V;

            // Force is -K times the stretch, scaled by the direction divided by dist, minus B
            // times relative velocity.
            double Fx1 = -K * (dist - D) * (v1.X / dist) - B * dv1.X;
            // A worked example: Node1 is at (0,0), Node2 is at (30,0), D is 20, K is -10 and both
            // nodes are at rest. Then Fx1 = 10*10*(1/30) ≈ 3.33, pulling Node1 toward Node2, and
            // Fx2 ≈ -3.33, pulling Node2 back. A positive K would push them apart instead.
            double Fy1 = -K * (dist - D) * (v1.Y / dist) - B * dv1.Y;
            double Fx2 = -K * (dist - D) * (v2.X / dist) - B * dv2.X;
            double Fy2 = -K * (dist - D) * (v2.Y / dist) - B * dv2.Y;

            // Nodes with mass -1 are anchors and receive no spring acceleration.
            if (Node1.M > -1)
            {
                Node1.A.X += Fx1 / Node1.M;
                Node1.A.Y += Fy1 / Node1.M;
            }
            if (Node2.M > -1)
            {
                Node2.A.X += Fx2 / Node2.M;
                Node2.A.Y += Fy2 / Node2.M;
            }
        }

        /// <summary>
        /// The ratio of rest length to current length: 1 at rest, below 1 when stretched and above
        /// 1 when compressed.
        /// </summary>
        public double GetRelativeRest()
        {
            double dist = Node1.P.Distance(Node2.P);
            return D/dist;
        }
    }
}
