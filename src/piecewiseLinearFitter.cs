/*
 * Declares a class that holds only an unmanaged pointer to a native fitter.
 */
namespace GalroVan
{
    public class piecewiseLinearFitter
    {
        unsafe piecewiseLinearFitterNative* fitter;
    }
}
