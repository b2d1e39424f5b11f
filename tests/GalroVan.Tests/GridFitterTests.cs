/*
 * Reads cppGridFitter's private native pointer by reflection to check that the native block holds
 * the five constructor arguments in order, that image returns the same array, and that Dispose
 * nulls the pointer and tolerates a second call.
 */
using System.Reflection;
using GalroVan;
using Xunit;

public class GridFitterTests
{
    static unsafe int* Block(cppGridFitter fitter)
    {
        object field = typeof(cppGridFitter).GetField("fitter", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fitter);
        return (int*)Pointer.Unbox(field);
    }

    [Fact]
    public unsafe void FitterHoldsImageSizeAndImageAndIsFreedOnce()
    {
        var fitter = new cppGridFitter(480, 640, 256, 2, 3);
        byte[] image = new byte[480 * 640];
        fitter.image = image;

        int* block = Block(fitter);
        Assert.Equal(new[] { 480, 640, 256, 2, 3 }, new[] { block[0], block[1], block[2], block[3], block[4] });
        Assert.Same(image, fitter.image);

        fitter.Dispose();
        Assert.True(Block(fitter) == null);
        fitter.Dispose();
    }
}
