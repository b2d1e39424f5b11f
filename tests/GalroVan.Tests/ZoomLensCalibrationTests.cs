/*
 * Builds a zoom lens calibration whose six mapping parameters vary linearly with zoom. It checks
 * evaluate and evaluateInverse against each other and against the parameters, and checks that the
 * Parameters text and Clone reproduce the calibration. It also checks that findNominal finds the
 * zoom for a scale and clamps to the ends of the spline range. The mapping under test is machine =
 * S · pixel + t, with S the 2x2 matrix sxx, sxy, syx, syy.
 */
using System;
using GalroVan;
using Xunit;

public class ZoomLensCalibrationTests
{
    const double Rotation = 0.3;

    // Scale 0.01 + 0.002 u and translation (5 + u, -3 + 0.5 u) over the spline parameter u = (zoom - 10) / 2:
    // the cubic B-spline (summing to 6) reproduces a linear function from coefficients (a + b (k - 1)) / 6.
    static zoomLensCalibration Calibration()
    {
        double cos = Math.Cos(Rotation), sin = Math.Sin(Rotation);
        double[] a = { 0.01 * cos, -0.01 * sin, 0.01 * sin, 0.01 * cos, 5, -3 };
        double[] b = { 0.002 * cos, -0.002 * sin, 0.002 * sin, 0.002 * cos, 1, 0.5 };
        string text = "";
        // Writes 97 comma-separated values: 16 coefficients for each of the six parameters in the
        // order sxx, sxy, syx, syy, tx, ty (picked by j / 16), then a final 0. For j = 20 that is
        // sxy with k = 4, giving (-0.01 sin + 3 · -0.002 sin) / 6.
        for (int j = 0; j < 97; ++j)
        {
            double value = j < 96 ? (a[j / 16] + b[j / 16] * (j % 16 - 1)) / 6 : 0;
            text += value.ToString() + ", ";
        }
        return new zoomLensCalibration { Parameters = text, SplineMin = 10, SplineSpacing = 2 };
    }

    [Fact]
    public void EvaluateInverseUndoesEvaluateAndParametersGiveTheMapping()
    {
        using (zoomLensCalibration calibration = Calibration())
        {
            foreach (double zoom in new[] { 10.0, 13.7, 25.1, 36.0 })
            {
                double machinex = 0, machiney = 0, pixelx = 0, pixely = 0;
                calibration.evaluate(zoom, 100, 200, ref machinex, ref machiney);
                calibration.evaluateInverse(zoom, machinex, machiney, ref pixelx, ref pixely);
                Assert.Equal(100, pixelx, 1e-9);
                Assert.Equal(200, pixely, 1e-9);

                double sxx = 0, sxy = 0, syx = 0, syy = 0, tx = 0, ty = 0;
                calibration.getParametersAtZoom(zoom, ref sxx, ref sxy, ref syx, ref syy, ref tx, ref ty);
                // At zoom 13.7, u = 1.85, giving scale 0.0137, tx = 6.85 and ty = -2.075.
                double u = (zoom - 10) / 2, scale = 0.01 + 0.002 * u;
                Assert.Equal(scale * Math.Cos(Rotation), sxx, 1e-12);
                Assert.Equal(-scale * Math.Sin(Rotation), sxy, 1e-12);
                Assert.Equal(scale * Math.Sin(Rotation), syx, 1e-12);
                Assert.Equal(scale * Math.Cos(Rotation), syy, 1e-12);
                Assert.Equal(5 + u, tx, 1e-12);
                Assert.Equal(-3 + 0.5 * u, ty, 1e-12);
                Assert.Equal(sxx * 100 + sxy * 200 + tx, machinex, 1e-12);
                Assert.Equal(syx * 100 + syy * 200 + ty, machiney, 1e-12);
            }
        }
    }

    [Fact]
    public void ParametersTextComesBackAndCloneEvaluatesAsOriginal()
    {
        using (zoomLensCalibration calibration = Calibration())
        using (var restored = new zoomLensCalibration())
        {
            restored.Parameters = calibration.Parameters;
            Assert.Equal(calibration.Parameters, restored.Parameters);

            using (zoomLensCalibration clone = calibration.Clone())
            {
                double x1 = 0, y1 = 0, x2 = 0, y2 = 0;
                calibration.evaluate(21.3, -40, 75, ref x1, ref y1);
                clone.evaluate(21.3, -40, 75, ref x2, ref y2);
                // Exact equality: the clone must give the same numbers, not merely close ones.
                Assert.Equal(x1, x2);
                Assert.Equal(y1, y2);
            }
        }
    }

    [Fact]
    public void FindNominalFindsTheZoomOfAScaleOrTheEndOfTheRange()
    {
        using (zoomLensCalibration calibration = Calibration())
        {
            double actual = 0;
            double zoom = calibration.findNominal(0.0213, ref actual);
            Assert.Equal(0.0213, calibration.nominalScale(zoom), 1e-6);
            Assert.Equal(actual, calibration.nominalScale(zoom), 1e-12);

            // Sixteen coefficients span 13 intervals, so the range is zoom 10 to 10 + 2 · 13 = 36.
            // A scale below the range gives zoom 10 with its scale 0.01, and one above gives 36
            // with 0.036.
            Assert.Equal(10, calibration.findNominal(0.001, ref actual));
            Assert.Equal(0.01, actual, 1e-12);
            Assert.Equal(36, calibration.findNominal(1, ref actual));
            Assert.Equal(0.01 + 0.002 * 13, actual, 1e-12);
        }
    }
}
