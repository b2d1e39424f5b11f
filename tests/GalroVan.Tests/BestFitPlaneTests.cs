/*
 * Checks bestFitPlane against a known tilted plane, using six points on it and twelve points set
 * 0.25 either side along its unit normal. Both sets must give back that plane. The sign is flipped
 * first because either orientation is accepted, and unit-length coefficients are required because
 * each point's residual is compared to its distance.
 */
using System;
using GalroVan;
using Velvovex.GlobalTypes;
using Xunit;

public class BestFitPlaneTests
{
    // The tilted plane 2x - y + 2z - 6 = 0: unit normal (2, -1, 2) / 3, d = -2.
    static readonly double[] Normal = { 2.0 / 3, -1.0 / 3, 2.0 / 3 };
    const double D = -2;

    static double[] OnPlane(double x, double y, double offset)
    {
        // Solves 2x - y + 2z = 6 for z; for (4, 1) that is z = (6 - 8 + 1) / 2 = -0.5.
        double z = (6 - 2 * x + y) / 2;
        return new[] { x + offset * Normal[0], y + offset * Normal[1], z + offset * Normal[2] };
    }

    static void AssertPlane(Plane plane, double[] points, double offset)
    {
        double sign = Math.Sign(plane.a * Normal[0] + plane.b * Normal[1] + plane.c * Normal[2]);
        Assert.Equal(Normal[0], sign * plane.a, 1e-9);
        Assert.Equal(Normal[1], sign * plane.b, 1e-9);
        Assert.Equal(Normal[2], sign * plane.c, 1e-9);
        Assert.Equal(D, sign * plane.d, 1e-9);
        for (int i = 0; i < points.Length; i += 3)
        {
            Assert.Equal(offset, Math.Abs(plane.a * points[i] + plane.b * points[i + 1] + plane.c * points[i + 2] + plane.d), 1e-9);
        }
    }

    [Fact]
    public void FitsPointsOnAPlaneAndPointsEvenlyAboutIt()
    {
        double[][] xy = { new[] { 0.0, 0 }, new[] { 4.0, 1 }, new[] { -3.0, 2.5 }, new[] { 1.0, -6 }, new[] { 7.0, 7 }, new[] { -2.0, -1 } };

        double[] on = new double[3 * xy.Length];
        // Each xy pair gives two points, 0.25 above and below, so the fit sees 12 symmetric points
        // whose best plane is still the original.
        double[] about = new double[6 * xy.Length];
        for (int i = 0; i < xy.Length; ++i)
        {
            OnPlane(xy[i][0], xy[i][1], 0).CopyTo(on, 3 * i);
            OnPlane(xy[i][0], xy[i][1], 0.25).CopyTo(about, 6 * i);
            OnPlane(xy[i][0], xy[i][1], -0.25).CopyTo(about, 6 * i + 3);
        }

        using (var fit = new bestFitPlane(xy.Length, on))
        {
            AssertPlane(fit.plane, on, 0);
        }
        using (var fit = new bestFitPlane(2 * xy.Length, about))
        {
            AssertPlane(fit.plane, about, 0.25);
        }
    }
}
