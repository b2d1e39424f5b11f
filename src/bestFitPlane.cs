/*
 * Fits a least-squares plane in native code and exposes it as a Plane. The constructor allocates a
 * 256-byte native block and builds the fitter in it from the pinned point array; the plane getter
 * reads the result straight from that block, and Dispose frees it.
 */
using System;
using Velvovex.GlobalTypes;

namespace GalroVan
{
    public class bestFitPlane: IDisposable
    {
        unsafe bestFitPlaneFitter* fitter;

        /// <summary>
        /// Constructor.
        /// Fits the least-squares plane to n points (x, y, z each). Should eventually be evaluated by calling Dispose
        /// </summary>
        public unsafe bestFitPlane(int n, double[] points)
        {
            bestFitPlaneFitter* memory = (bestFitPlaneFitter*)NativeMethods.operatorNew(256u);
            // constructed stays false only if the native constructor throws, and then the finally
            // block frees the raw memory; a null allocation skips construction and leaves fitter
            // null.
            bool constructed = false;
            bestFitPlaneFitter* created;
            try
            {
                if (memory != null)
                {
                    // points stays pinned only for the constructor call; a null array yields a
                    // null pointer.
                    fixed (double* p = points)
                    {
                        created = NativeMethods.bestFitPlaneFitterConstructor(memory, n, p);
                    }
                }
                else
                {
                    created = null;
                }
                constructed = true;
            }finally 
            {
                if (!constructed)
                {
                    NativeMethods.operatorDelete(memory, 256u);
                }
            }

            fitter = created;

            GC.KeepAlive(this); 
        }

        void destroy()
        {
            release_resources();
        }
    
        unsafe void release_resources()
        {
            {
                bestFitPlaneFitter* local = fitter;
                if (local != null)
                {
                    NativeMethods.operatorDelete(local, 256u);
                    fitter = null;
                }
            }
            GC.KeepAlive(this); 

        }

        public unsafe Plane plane
        {
            get
            {
                // Reads entries 27, 28, 29 and 31 of the native object as doubles into a new
                // Plane, a copy unaffected by later disposal.
                double* values = (double*)fitter;
                Plane p = new Plane(values[27],values[28],values[29],values[31]);
                GC.KeepAlive(this); 

                return p;
            }
        }

        protected  virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                release_resources();
            }
            else
            {
                release_resources();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this); 
        }
    };
}
