using System;
using System.Runtime.InteropServices;

namespace GalroVan
{
    /// <summary>
    /// The native side of the module: creates, computes and frees the native objects
    /// over blocks of unmanaged memory, laid out as Module1 reads them.
    /// </summary>
    internal static unsafe class NativeMethods
    {
        internal static void* operatorNew(uint size)
        {
            return Marshal.AllocHGlobal((int)size).ToPointer();
        }

        internal static void* operatorNewArray(uint size)
        {
            return operatorNew(size);
        }

        internal static void operatorDelete(void* block, uint size)
        {
            Marshal.FreeHGlobal(new IntPtr(block));
        }

        /// <summary>
        /// Stores the image size, the FFT size and the skips at +0..+16; the fit's results at +24, +32 and +64..+88 stay 0.
        /// </summary>
        internal static gridFitter* gridFitterConstructor(gridFitter* fitter, int r, int c, int fftn, int skipr, int skipc)
        {
            int* values = (int*)fitter;
            new Span<byte>(fitter, 128).Clear();
            values[0] = r;
            values[1] = c;
            values[2] = fftn;
            values[3] = skipr;
            values[4] = skipc;
            return fitter;
        }

        internal static void gridFitterDestructor(gridFitter* fitter)
        {
        }

        internal static double* head_planner_getNextXYZ(headPlanner* planner, int ii)
        {
            return *(double**)((nint)planner + 8) + 3 * ii;
        }

        internal static void head_planner_destructor(headPlanner* planner)
        {
            operatorDelete(*(double**)((nint)planner + 8), 0u);
        }

        internal static double* getCentre(sphereFitter* fitter)
        {
            return (double*)fitter;
        }

        internal static double* getOffsetCorrection(sphereFitter* fitter)
        {
            return (double*)fitter + 3;
        }

        internal static void sphereDestructor(sphereFitter* fitter, int flags)
        {
            if ((flags & 1) != 0)
            {
                operatorDelete(fitter, 48u);
            }
        }

        internal static void arc_path_finder_optimise(arcPathFinder* finder)
        {
            Module1.runArcPathFinder(finder);
        }

        internal static void arc_path_finder_destructor(arcPathFinder* finder)
        {
            Module1.destroyArcPathFinder(finder);
        }

        internal static void RPSPointFitterDestructor(RPSPointFitter* fitter)
        {
        }

        internal static void calGridEvaluatorDestructor(calGridEvaluator* evaluator)
        {
        }
    }
}
