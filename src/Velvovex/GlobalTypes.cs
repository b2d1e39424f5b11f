/*
 * Plain mutable holders for geometry results: CoOrdinate and Vector each carry three public
 * doubles x, y, z, and Plane carries its four equation coefficients, all set straight from the
 * constructor with no normalising or checks.
 */
namespace Velvovex.GlobalTypes
{
    public class CoOrdinate
    {
        public double x, y, z;

        public CoOrdinate(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public class Vector
    {
        public double x, y, z;

        public Vector(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    /// <summary>
    /// The plane a·x + b·y + c·z + d = 0.
    /// </summary>
    public class Plane
    {
        public double a, b, c, d;

        public Plane(double a, double b, double c, double d)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
        }
    }
}
