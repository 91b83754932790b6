// Stand-in for the AdvanceMath library, which no package registry serves: a plain holder of three
// numbers, all that its callers use.
namespace AdvanceMath
{
    public struct Vector3D
    {
        public double X;
        public double Y;
        public double Z;

        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
