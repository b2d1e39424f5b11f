/*
 * Fits a sphere of known radius to points in native code and reads back its centre and an offset
 * correction. The constructor allocates a 48-byte block and constructs the fitter in it from the
 * pinned point and nominal-centre arrays. Both getters copy three doubles from native memory into
 * a new CoOrdinate, and Dispose hands the object to the native destructor.
 */
using System;
using Velvovex.GlobalTypes;

namespace GalroVan
{
    public class sphereFitter6D : IDisposable
    {
        unsafe sphereFitter* fitter;

        /// <summary>
        /// Constructor.
        /// Fits the centre of a sphere of the given radius to n points (x, y, z each), starting from the nominal centre. Should eventually be evaluated by calling Dispose
        /// </summary>
        public unsafe sphereFitter6D(double[] points, double radius, int n, double[] nominal)
        {
            sphereFitter* memory = (sphereFitter*)NativeMethods.operatorNew(48u);
            // A throwing native constructor leaves constructed false so the finally block frees
            // the raw block; a null allocation leaves fitter null.
            bool constructed = false;
            sphereFitter* created;
            try
            {
                if (memory != null)
                {
                    // Both arrays stay pinned only while the constructor runs.
                    fixed (double* p = points, c = nominal)
                    {
                        created = NativeMethods.sphereConstructor(memory, p, radius, n, c);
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
                    NativeMethods.operatorDelete(memory, 48u);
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
                // Release passes the pointer to sphereDestructor alone, with no separate
                // operatorDelete here, then nulls the field so a second Dispose does nothing.
                sphereFitter* local = fitter;
                if (local != null)
                {
                    NativeMethods.sphereDestructor(local, 1);
                    fitter = null;
                }
            }
            GC.KeepAlive(this);

        }

        public unsafe CoOrdinate offsetCorrection
        {
            get
            {
                // The returned pointer is read at once and its three values copied, so the
                // CoOrdinate does not depend on native memory afterwards.
                double *xx = NativeMethods.getOffsetCorrection(fitter);
                CoOrdinate cc = new CoOrdinate(xx[0],xx[1],xx[2]);

                GC.KeepAlive(this);
                return cc;
            }
        }
         public unsafe CoOrdinate centre
        {
            get
            {
                double *xx = NativeMethods.getCentre(fitter);
                CoOrdinate cc = new CoOrdinate(xx[0],xx[1],xx[2]);

                GC.KeepAlive(this);
                return cc;
            }
        }

        protected virtual void Dispose(bool disposing)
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
    }
}
