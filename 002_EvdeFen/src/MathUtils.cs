/*
 * Static helpers for radian angles, distances, projecting points onto lines, setting vector
 * length, normal random numbers and clamping. PolarAngle gives [0, 2π) measured from +x toward +y,
 * and TranslatePoint uses the same convention. Stepping from p by AngleBetween(p, q) and
 * PointDist(p, q) therefore lands on q up to rounding. Several angle helpers reduce with C# %,
 * which keeps the sign, so negative inputs stay negative.
 */
using System;
using System.Drawing;

namespace EvdeFen
{
    public class MathUtils
    {
        public const double TWOPI = 2 * Math.PI;

        public static double DegToRad(double angle)
        {
            // π/180 written as a literal, so 180 gives π.
            return angle * 0.0174532925199433;
        }//end function dtor

        public static double RadToDeg(double angle)
        {
            // 180/π written as a literal, so π gives 180.
            return angle * 57.2957795130823;
        }//end function radToDeg

        public static double Sqr(double x)
        {
            return x * x;
        }

        public static double PointDist(double x1, double y1, double x2, double y2)
        {
            Double dx = x2 - x1;
            Double dy = y2 - y1;
            return (Math.Sqrt(dx * dx + dy * dy));
        }//end function pdist

        public static double PointDist(Point p1, Point p2)
        {
            Double dx = p2.X - p1.X;
            Double dy = p2.Y - p1.Y;
            return (Math.Sqrt(dx * dx + dy * dy));
        }//end function pdist

      public static Point Subtract(Point p1, Point p2) {
        return new Point(p1.X - p2.X, p1.Y - p2.Y);
      }

        public static double PolarAngle(double x, double y)
        {
            // dx will be zero for some numbers because of rounding off
            // error.
            if (x == 0) x = 1e-4;
            // Atan only returns values in (-π/2, π/2), so the quadrant checks shift the result
            // into [0, 2π): (-1, 1) gives -π/4 + π = 3π/4. An x of zero was replaced by 1e-4, so
            // (0, -5) gives about 3π/2.
            double polar = Math.Atan(y / x);
            if (x >= 0 && y >= 0) return polar;         // 1st quadrant
            if (x < 0 && y >= 0) return Math.PI + polar;    // 2nd
            if (x < 0 && y < 0) return Math.PI + polar; // 3rd
            if (x >= 0 && y < 0) return TWOPI + polar;   // 4th
            return polar;
        }//end function PolarAngle

        public static double AngleBetween(Point p1, Point p2)
        {
            return AngleBetween(p1.X,p1.Y,p2.X,p2.Y);
        }

        public static double AngleBetween(int x1, int y1, int x2, int y2)
        {
            int dx = x2 - x1;
            int dy = y2 - y1;
            // Coincident points have no direction and return 0.
            if (dx == 0 && dy == 0) return 0;
            else return PolarAngle(dx, dy);
        }//end function AngleBetween

        public static double AngleBetween_double(double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;
            // Same rule as the integer version: identical points return 0.
            if (dx == 0 && dy == 0) return 0;
            else return PolarAngle(dx, dy);
        }//end function AngleBetween_double
 
        /// <summary>
        /// -7 % 2π gives about -0.717, so the result keeps the sign of the input.
        /// </summary>
        public static double ValidateAngle(double angle)
        {
            //-2PI < result < 2PI
            return angle % TWOPI;
        }//end function ValidateAngle

        //result between -PI and PI
        public static double GetRelativeAngle(double angle1, double angle2)
        {
            // Reducing the difference gives a value inside (-2π, 2π), and one wrap brings it into
            // [-π, π]. For angle1 = 0.1 and angle2 = 6.2 the difference is -6.1, which wraps to
            // about 0.183.
            double angle = (angle1 - angle2) % TWOPI;
            if (angle > Math.PI) angle = -TWOPI + angle;
            else if (angle < -Math.PI) angle = TWOPI + angle;
            return angle;
        }//end function GetRelativeAngle

        public static double GetRelativeAngleDEG(double angle1, double angle2)
        {
            // The same wrap in degrees: angle1 = 10 and angle2 = 350 gives -340, which becomes 20.
            double angle = (angle1 - angle2) % 360;
            if (angle > 180) angle = -360 + angle;
            else if (angle < -180) angle = 360 + angle;
            return angle;
        }//end function GetRelativeAngleDEG

        public static double OppAngle(double angle)
        {
            // 3π/2 gives 5π/2 % 2π = π/2; a negative input can give a negative result.
            return (angle + Math.PI) % TWOPI;
        }//end function OppAngle

        public static void TranslatePoint(ref double x, ref double y, double anAngle, double aDist)
        {

            // Moves the point in place; angle 0 moves toward +x and π/2 toward +y.
            x = x + aDist * Math.Cos(anAngle); //first translate along the x-axis
            y = y + aDist * Math.Sin(anAngle); //then translate along the y-axis


        }//end sub TranslatePoint


        public static Point TranslatePoint(Point p, Double a, Double d)
        {
            return TranslatePoint(p.X, p.Y, a, d);
        }

        public static Point TranslatePoint(int x, int y, Double a, Double d)
        {
            Double x2 = x + d * Math.Cos(a); //using the affine transform
            Double y2 = y + d * Math.Sin(a);
            // Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
            return new Point((int)Math.Round(x2), (int)Math.Round(y2));
        }//end function TranslatePoint


        /// <summary>
        /// Projects p onto the infinite line through a and b; t is not limited to [0, 1], so the
        /// result can lie beyond either end. For a(0,0), b(10,0) and p(15,5), t = 150/100 = 1.5,
        /// giving (15,0). The points a and b must differ.
        /// </summary>
        public static Point ClosestPointFromLine(Point a, Point b, Point p)
        {
            //Vector2 from a to p
            Point atop = new Point(p.X - a.X, p.Y - a.Y);

            //Vector2 from a to b
            Point atob = new Point(b.X - a.X, b.Y - a.Y);
            
            //squared distance from a to b
            Double atob2 = atob.X * atob.X + atob.Y * atob.Y;  
            
            //dot product of atop and atob
            Double atop_atob = atop.X * atob.X + atop.Y * atob.Y;
                        
            //normalize dot product so that it falls between 0 and 1
            Double t = atop_atob / atob2;
 
            //finally the closest point on the segment to P is A + (Vector2 from A to B) * t.
            return new Point((int)Math.Round(a.X + atob.X * t), (int)Math.Round(a.Y + atob.Y * t));
        }//end function ClosestPointFromLine

        /// <summary>
        /// Gives the same projection by a closed formula, with vertical and horizontal lines
        /// handled separately so the division by yDelta is never by zero.
        /// </summary>
        public static Point NearestPointOnLine(Point a, Point b, Point p)
        {
            int xDelta = a.X-b.X;
            int yDelta = a.Y-b.Y;

            if (xDelta == 0)
            {
                if (yDelta == 0)
                {
                    return a;   // a and b are the same points, no best
                }
                else
                {
                    // On a vertical line the nearest point keeps the line's x and p's y.
                    return new Point(a.X, p.Y);
                }
            }

            if (yDelta == 0)
            {
                return new Point(p.X, a.Y);
            }

            // For a(0,0), b(4,4) and p(4,0), both squares are 16, intrsctX = (64 + 64 - 64)/32 =
            // 2, and intrsctY = 0 - (2 - 4)·(-4)/(-4) = 2, so the result is (2,2).
            int xDeltaSqr = xDelta * xDelta;
            int yDeltaSqr = yDelta * yDelta;

            double pntX = p.X;
            double pntY = p.Y;

            // find intersect point of the line as if extended infinitely
            double intrsctX = (pntX*xDeltaSqr + b.X*yDeltaSqr + (pntY-b.Y)*xDelta*yDelta)/
                              (xDeltaSqr + yDeltaSqr);
            double intrsctY = pntY - (intrsctX-pntX)*xDelta/yDelta;

            return new Point((int)Math.Round(intrsctX),(int)Math.Round(intrsctY));
        }//end function NearestPointOnLine

        public static Double ClosestDistFromSegment(Point a, Point b, Point p)
        {
            // Builds the segment's bounding box, widening any side under 20 pixels by 10 on each
            // side, so nearly flat or vertical segments still have a usable box.
            int x1 = Math.Min(a.X,b.X);
            int y1 = Math.Min(a.Y, b.Y);
            int w1 = Math.Abs(a.X - b.X);
            int h1 = Math.Abs(a.Y-b.Y);
            if (w1 < 20)
            {
                x1 -= 10;
                w1 += 20;
            }
            if (h1 < 20)
            {
                y1 -= 10;
                h1 += 20;
            }
            Rectangle r = new Rectangle(x1, y1, w1, h1);

            // Inside the box the perpendicular distance to the line is used; outside it, the
            // distance to the nearer endpoint. For a(0,0), b(100,0), p(50,7) the result is 7, and
            // for p(120,3) it is 20. Rectangle.Contains excludes the right and bottom edges.
            if (r.Contains(p))
                return EvdeFen.MathUtils.PointDist(p, EvdeFen.MathUtils.ClosestPointFromLine(a, b, p));
            else
                return Math.Min(MathUtils.PointDist(p, a), MathUtils.PointDist(p, b));
        }//end function ClosestDistFromSegment

        public static void Normalize(ref double x, ref double y)
        {
            // Scales to unit length; vectors with a near-zero length are left unchanged.
            SetLength(ref x, ref y, 1);
        }//end function Normalize

        public static void SetLength(ref double x, ref double y, double length)
        {
            double hypo = x * x + y * y;//hypotenuse
            //if too small, then no need to normalize
            if (hypo < 0.0000000001) return;
            hypo = Math.Sqrt(hypo);
            // For (3,4) and length 10, hypo is 5 and the ratio 2, giving (6,8).
            double ratio = length / hypo;

            x *= ratio;
            y *= ratio;
        }//end sub SetLength

        //returns random value normally distributed with given mean and std dev
        public static double GetNormRand(ref System.Random rand, double mean, double stdDev)
        {
            double u1 = 1.0 - rand.NextDouble(); //uniform(0,1] random doubles
            double u2 = 1.0 - rand.NextDouble();
            // Box–Muller transform: sqrt(-2 ln u1)·sin(2π u2) is a standard normal value, which
            // the next line scales by stdDev and shifts by mean.
            double randStdNormal = Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Sin(MathUtils.TWOPI * u2); //random normal(0,1)
            double randNormal = mean + stdDev * randStdNormal; //random normal(mean,stdDev^2)
            return randNormal;
        }

        public static double Clamp(double value, double min, double max)
        {
            // Max is applied last, so min wins when min > max: Clamp(5, 10, 0) gives 10.
            return Math.Max(Math.Min(value, max), min);
        }
    }//end class MathUtils
}
