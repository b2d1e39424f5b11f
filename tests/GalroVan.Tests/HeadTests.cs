/*
 * Builds an eight-point headPathPlan around a fixed centre, axis, radius and angle, optionally
 * shifting every point, and checks its geometry and a sphere fit. The first test wants each point
 * at the radius from the centre, at the given angle to the axis, and more than 1 from every
 * earlier point. The second feeds the shifted points to sphereFitter6D from two nominal centres.
 * It expects the true shifted centre back, with offsetCorrection equal to the found centre minus
 * the nominal.
 */
using System;
using GalroVan;
using Velvovex.GlobalTypes;
using Xunit;

public class HeadTests
{
    static readonly double[] Centre = { 10, -20, 5 };
    static readonly double[] Axis = { 1, 2, 2 };
    const double Radius = 12.5, Angle = 0.6;
    const int N = 8;

    static double[] Plan(double[] shift)
    {
        double[] points = new double[3 * N];
        using (var plan = new headPathPlan(N, Centre, Axis, Radius, Angle))
        {
            for (int k = 0; k < N; ++k)
            {
                Vector v = plan[k];
                points[3 * k] = v.x + shift[0];
                points[3 * k + 1] = v.y + shift[1];
                points[3 * k + 2] = v.z + shift[2];
            }
        }
        return points;
    }

    [Fact]
    public void PlannedPointsLieOnTheRingAtTheRadiusAndAngle()
    {
        double[] points = Plan(new double[3]);
        // Length of Axis (1, 2, 2) is sqrt(1 + 4 + 4) = 3, used with the distance to turn the dot
        // product into a cosine.
        double axisLength = 3;
        for (int k = 0; k < N; ++k)
        {
            double dx = points[3 * k] - Centre[0], dy = points[3 * k + 1] - Centre[1], dz = points[3 * k + 2] - Centre[2];
            double distance = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            Assert.Equal(Radius, distance, 1e-9);
            Assert.Equal(Math.Cos(Angle), (dx * Axis[0] + dy * Axis[1] + dz * Axis[2]) / (distance * axisLength), 1e-12);
            for (int other = 0; other < k; ++other)
            {
                double ox = points[3 * k] - points[3 * other], oy = points[3 * k + 1] - points[3 * other + 1], oz = points[3 * k + 2] - points[3 * other + 2];
                Assert.True(Math.Sqrt(ox * ox + oy * oy + oz * oz) > 1);
            }
        }
    }

    [Fact]
    public void SphereFitFindsTheShiftedCentreFromTheNominalOrNearIt()
    {
        double[] shift = { 0.03, -0.02, 0.05 };
        double[] points = Plan(shift);
        double[][] nominals = { Centre, new[] { Centre[0] + 0.4, Centre[1] - 0.3, Centre[2] + 0.2 } };
        foreach (double[] nominal in nominals)
        {
            using (var fitter = new sphereFitter6D(points, Radius, N, nominal))
            {
                CoOrdinate centre = fitter.centre, offset = fitter.offsetCorrection;
                Assert.Equal(Centre[0] + shift[0], centre.x, 1e-9);
                Assert.Equal(Centre[1] + shift[1], centre.y, 1e-9);
                Assert.Equal(Centre[2] + shift[2], centre.z, 1e-9);
                // For the second nominal the expected x correction is 10.03 - 10.4 = -0.37.
                Assert.Equal(Centre[0] + shift[0] - nominal[0], offset.x, 1e-9);
                Assert.Equal(Centre[1] + shift[1] - nominal[1], offset.y, 1e-9);
                Assert.Equal(Centre[2] + shift[2] - nominal[2], offset.z, 1e-9);
            }
        }
    }
}
