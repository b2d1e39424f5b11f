/*
 * Runs each native-backed wrapper once and prints what it returns: a grid fitter given a blank
 * image, a zoom lens calibration built from a generated parameter string, an alignment ring whose
 * shifted points feed a sphere fit, and a plane fitted to six coplanar points. Every wrapper sits
 * in a using block or is disposed straight away, so each is released right after use.
 */
using System;
using GalroVan;
using Velvovex.GlobalTypes;

class Program
{
    static void Main()
    {
        using (var grid = new cppGridFitter(480, 640, 256, 2, 2))
        {
            grid.image = new byte[480 * 640];
            Console.WriteLine("grid fitter: 480 x 640 image of " + grid.image.Length + " bytes");
        }

        // A calibration whose scale grows from 0.01 to 0.036 mm/pixel over zoom 10..36, rotated 0.3 rad.
        double cos = Math.Cos(0.3), sin = Math.Sin(0.3);
        double[] start = { 0.01 * cos, -0.01 * sin, 0.01 * sin, 0.01 * cos, 5, -3 };
        double[] step = { 0.002 * cos, -0.002 * sin, 0.002 * sin, 0.002 * cos, 1, 0.5 };
        string text = "";
        for (int j = 0; j < 97; ++j)
        {
            // Writes 96 values, 16 per entry of start and step, each (start + step * (m - 1)) / 6
            // with m = j % 16; j = 17, for example, gives (-0.01 sin 0.3) / 6, and j = 96 adds a
            // trailing 0.
            text += (j < 96 ? (start[j / 16] + step[j / 16] * (j % 16 - 1)) / 6 : 0).ToString() + ", ";
        }
        using (var zoom = new zoomLensCalibration { Parameters = text, SplineMin = 10, SplineSpacing = 2 })
        {
            foreach (double z in new[] { 12.0, 30.5 })
            {
                double mx = 0, my = 0, px = 0, py = 0;
                zoom.evaluate(z, 100, 200, ref mx, ref my);
                // evaluateInverse is fed the machine coordinates evaluate just produced, so the
                // second printed pixel pair can be compared with (100, 200).
                zoom.evaluateInverse(z, mx, my, ref px, ref py);
                Console.WriteLine($"zoom {z}: pixel (100, 200) -> machine ({mx:F6}, {my:F6}) -> pixel ({px:F6}, {py:F6}); nominal scale {zoom.nominalScale(z):F6}");
            }
            foreach (double scale in new[] { 0.02, 0.05 })
            {
                double actual = 0;
                double z = zoom.findNominal(scale, ref actual);
                Console.WriteLine($"scale {scale}: findNominal gives zoom {z:F4} with scale {actual:F6}");
            }
        }

        double[] centre = { 10, -20, 5 };
        double[] points = new double[3 * 8];
        using (var plan = new headPathPlan(8, centre, new double[] { 0, 0, 1 }, 12.5, 0.6))
        {
            for (int k = 0; k < 8; ++k)
            {
                Vector v = plan[k];
                Console.WriteLine($"alignment point {k}: ({v.x:F4}, {v.y:F4}, {v.z:F4})");
                // Each planned point is moved by the same (0.03, -0.02, 0.05), so the sphere fit's
                // offset correction can be compared with that shift.
                points[3 * k] = v.x + 0.03;
                points[3 * k + 1] = v.y - 0.02;
                points[3 * k + 2] = v.z + 0.05;
            }
        }
        using (var sphere = new sphereFitter6D(points, 12.5, 8, centre))
        {
            CoOrdinate c = sphere.centre, o = sphere.offsetCorrection;
            Console.WriteLine($"sphere fit of the points shifted by (0.03, -0.02, 0.05): centre ({c.x:F6}, {c.y:F6}, {c.z:F6}), offset correction ({o.x:F6}, {o.y:F6}, {o.z:F6})");
        }

        // Six x, y, z triples, each on 2x - y + 2z = 6; (4, 1, -0.5), for example, gives 8 - 1 - 1
        // = 6.
        double[] surface = { 0, 0, 3, 4, 1, -0.5, -3, 2.5, 7.25, 1, -6, -1, 7, 7, -0.5, -2, -1, 4.5 };
        using (var fit = new bestFitPlane(6, surface))
        {
            Plane p = fit.plane;
            Console.WriteLine($"best-fit plane of 6 points on 2x - y + 2z = 6: {p.a:F6} x + {p.b:F6} y + {p.c:F6} z + {p.d:F6} = 0");
        }

        new RPSFitter().Dispose();
        new calGridFitter().Dispose();
        new arcPath().Dispose();
        Console.WriteLine("holders: RPSFitter, calGridFitter and arcPath disposed");
    }
}
