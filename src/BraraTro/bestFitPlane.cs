using System;
using Velvovex.GlobalTypes;

namespace GalroVan
{
    public class bestFitPlane: IDisposable
    {
        unsafe bestFitPlaneFitter* fitty;

        void destroy()
        {
            release_resources();
        }
    
        unsafe void release_resources()
        {
            {
                bestFitPlaneFitter* local = fitty;
                if (local != null)
                {
                    NativeMethods.operatorDelete(local, 256u);
                    fitty = null;
                }
            }
            GC.KeepAlive(this); 

        }

        public unsafe Plane plane
        {
            get
            {
                double* values = (double*)fitty;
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
