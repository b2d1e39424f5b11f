/*
 * Wraps an unmanaged arcPathFinder pointer, exposes its native optimisation step and frees it
 * through Dispose, running the native destructor before returning the 24-byte block.
 */
using System;

namespace GalroVan
{
    /// <summary>
    /// Encapsulate an arc path object.
    /// </summary>
    public class arcPath : IDisposable
    {
        /// <summary>
        /// Encapsulate optimizer
        /// </summary>
        unsafe arcPathFinder* finder;

        void destroy()
        {
            release_resources();
        }

        unsafe void release_resources()
        {
            {
                // Reading the field into a local and nulling it after the free means a second
                // Dispose finds null and does nothing.
                arcPathFinder* local = finder;
                if (local != null)
                {
                    NativeMethods.arc_path_finder_destructor(local);
                    NativeMethods.operatorDelete(local, 24u);
                    finder = null;
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Bound to interface to optimization code.
        /// </summary>
        public unsafe void optimise()
        {
            // Optimisation runs in native code on the wrapped finder itself; KeepAlive holds this
            // wrapper reachable until the call returns.
            NativeMethods.arc_path_finder_optimise(finder); 
            GC.KeepAlive(this); 
        }

        protected virtual void Dispose(
        bool disposing)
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
