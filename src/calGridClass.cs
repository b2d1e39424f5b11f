/*
 * Wraps an unmanaged calGridEvaluator pointer and frees it through Dispose, running the native
 * destructor before releasing its 80-byte block.
 */
using System;

namespace GalroVan
{
    public class calGridFitter : IDisposable
    {
        unsafe calGridEvaluator* fitter;

        void destroy()
        {
            release_resources();
        }

        unsafe void release_resources()
        {
            {
                // Nulling the field after the free makes release idempotent, so repeated Dispose
                // calls, whichever branch they take, free the block only once.
                calGridEvaluator* local = fitter;
                if (local != null)
                {
                    NativeMethods.calGridEvaluatorDestructor(local);
                    NativeMethods.operatorDelete(local, 80u);
                    fitter = null;
                }
            }
            GC.KeepAlive(this); 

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
    } 

}
