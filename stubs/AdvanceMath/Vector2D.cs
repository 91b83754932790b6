// Stand-in for the AdvanceMath library, which no package registry serves: only the members that
// EvdeFen calls, doing real double-precision vector arithmetic.
using System;
using System.Drawing;

namespace AdvanceMath
{
    public struct Vector2D
    {
        public double X;
        public double Y;

        public Vector2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public Vector2D(Point p) : this(p.X, p.Y)
        {
        }

        public static Vector2D operator +(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.X + b.X, a.Y + b.Y);
        }

        public static Vector2D operator -(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.X - b.X, a.Y - b.Y);
        }

        public static Vector2D operator *(Vector2D a, double f)
        {
            return new Vector2D(a.X * f, a.Y * f);
        }

        public double Distance(Vector2D other)
        {
            return Math.Sqrt((other.X - X) * (other.X - X) + (other.Y - Y) * (other.Y - Y));
        }

        public Vector2D Normalized()
        {
            return this * (1 / Distance(new Vector2D(0, 0)));
        }

        public Point AsPoint()
        {
            return new Point((int)Math.Round(X), (int)Math.Round(Y));
        }
    }
}
