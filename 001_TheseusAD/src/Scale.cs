using System.Drawing;

namespace TheseusAD
{
    public class Scale
    {
        public Point XCal;
        public Point YCal;
        public Point ZCal;
        public string Unit;
        public double XRel, YRel, ZRel;

        /// <summary>
        /// Each relative factor is the calibration point's Y divided by its X, or 0 when X is not
        /// positive.
        /// </summary>
        public Scale(Point xCal, Point yCal, Point zCal, string unit)
        {
            XCal = xCal;
            YCal = yCal;
            ZCal = zCal;
            Unit = unit;
            XRel = xCal.X > 0 ? (double)xCal.Y / xCal.X : 0;
            YRel = yCal.X > 0 ? (double)yCal.Y / yCal.X : 0;
            ZRel = zCal.X > 0 ? (double)zCal.Y / zCal.X : 0;
        }

        /// <summary>
        /// Only the X factor is used. Example: with XRel 0.5, 2 cm gives 4 web points. The "microm"
        /// unit multiplies by 10000 first. A factor of 0 gives infinity from double division.
        /// </summary>
        public double CM2WebPoints(double cm)
        {
            int micromMult = 1;
            if (Unit == "microm")
                micromMult = 10000;
            return (cm * micromMult) / XRel;
        }

        public double WebPoints2CM(double wp)
        {
            double micromMult = 1;
            if (Unit == "microm")
                micromMult = 10000;
            return (wp * XRel) / micromMult;
        }
    }
}
