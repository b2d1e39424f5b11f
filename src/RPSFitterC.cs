/*
 * Wraps an unmanaged RPSPointFitter pointer and frees it through Dispose, running the native
 * destructor before releasing its 40-byte block.
 */
using System;

namespace GalroVan
{
    public class RPSFitter:IDisposable
    {
        unsafe RPSPointFitter *fitter;

        void destroy()
        {
            release_resources();
        }

        unsafe void release_resources()
        {
            {
                // Copying the field to a local and nulling it after the free makes release
                // idempotent, so Dispose can be called repeatedly without freeing the block twice.
                RPSPointFitter *local = fitter;
                if (local != null)
                {
                    NativeMethods.RPSPointFitterDestructor(local);
                    NativeMethods.operatorDelete(local, 40u);
                    fitter = null;
                }
            }
            GC.KeepAlive(this);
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
