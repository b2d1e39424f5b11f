using System;
using Velvovex.GlobalTypes;

namespace GalroVan
{
    public class sphereFitter6D : IDisposable
    {
        unsafe sphereFitter* fitter;

        void destroy()
        {
            release_resources();
        }

        unsafe void release_resources()
        {
             {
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
