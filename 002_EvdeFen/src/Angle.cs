/*
 * Wraps a radian value, built from radians or degrees, with + and - that reduce the sum or
 * difference by % 2π. Because C# % keeps the sign of the left operand, 10° - 30° stays -20° rather
 * than 340°.
 */
using System;

namespace EvdeFen
{
    public class Angle
    {
        private Double Value;
        public static Angle Rad(double r)
        {
            return new Angle(r);
        }

        public static Angle Deg(double d)
        {
            return new Angle(MathUtils.DegToRad(d));
        }

        public static Angle operator +(Angle a, Angle b)
        {
            return Angle.Rad((a.Rad() + b.Rad()) % MathUtils.TWOPI);
        }

        public static Angle operator -(Angle a, Angle b)
        {
            return Angle.Rad((a.Rad() - b.Rad()) % MathUtils.TWOPI);
        }


        public Angle(double r)
        {
            Value = r;
        }

        public double Rad()
        {
            return Value;
        }

        public double Deg()
        {
            return MathUtils.RadToDeg(Value);
        }
    }

  }
