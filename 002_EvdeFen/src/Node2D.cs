/*
 * A point mass for the spring simulation. Springs add to its acceleration A, and Update integrates
 * A into velocity and position once per step.
 */
namespace EvdeFen
{
    using AdvanceMath;
    public class Node2D
    {
        public Vector2D P;
        public Vector2D A;
        public Vector2D V;
        public double M;
        public Node2D(double x, double y, double m)
        {
            this.P = new Vector2D(x, y);
            this.A = new Vector2D(0, 0);
            this.V = new Vector2D(0, 0);
            this.M = m;
        }

        public void Update()
        {
            // A mass of -1 gets no gravity, while other nodes get 0.08 added downward (positive
            // Y). Velocity then keeps 97% and A keeps 30% for the next step.
            Vector2D A2 = this.M == -1 ? this.A : this.A + new Vector2D(0, 0.08);
            this.V += A2;
            this.P += this.V;
            this.V = this.V * 0.97;
            this.A = this.A * 0.3;
        }

        public Node2D Copy()
        {
            return new Node2D(this.P.X, this.P.Y, this.M);
        }
    }
}
