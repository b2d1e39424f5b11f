/*
 * Builds a native grid fitter from row, column, FFT-size and skip settings and frees it through
 * Dispose. The constructor allocates a 128-byte block and constructs the fitter in place, keeping
 * the row and column counts on the managed side. An image byte array can be attached and read
 * back, and Dispose runs the native destructor before releasing the block.
 */
using System;

namespace GalroVan
{
    /// <summary>
    /// Encapsulate the c++/CLI grid class.
    /// </summary>
    public class cppGridFitter : IDisposable
    {
        /// <summary>
        /// Encapsulate grid fitter
        /// </summary>
        unsafe gridFitter* fitter;
        byte[] imageBytes;
        int rows, cols;

        /// <summary>
        /// Constructor.
        /// Creates an encapsulated gridFit class. Should eventually be evaluated by calling Dispose
        /// </summary>
        public unsafe cppGridFitter(int r, int c, int fftn, int skipr, int skipc)
        {
            gridFitter* memory = (gridFitter*)NativeMethods.operatorNew(128u);
            // If the native constructor throws, constructed stays false and the finally block
            // returns the raw block; if allocation yields null, fitter is left null.
            bool constructed = false;
            gridFitter* created;
            try
            {
                if (memory != null)
                {
                    created = NativeMethods.gridFitterConstructor(memory, r, c, fftn, skipr, skipc);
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
                    NativeMethods.operatorDelete(memory, 128u);
                }
            }

            fitter = created;
            rows = r;
            cols = c;

            GC.KeepAlive(this); 
        }

        /// <summary>
        /// Stores the caller's array reference without copying, so changes through either reference
        /// are seen by both.
        /// </summary>
        public byte[] image
        {
            get { return imageBytes; }
            set { imageBytes = value; }
        }

        void destroy()
        {
             releaseResources();
        }

        unsafe void releaseResources()
        {
            {
                gridFitter* local = fitter;
                if (local != null)
                {
                    NativeMethods.gridFitterDestructor(local);
                    NativeMethods.operatorDelete(local, 128u);
                    fitter = null;
                }
            }

            GC.KeepAlive(this); 
        }

        protected  virtual void Dispose(
        bool disposing)
        {
            if (disposing)
            {
                releaseResources();

            }
            else
            {
                releaseResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this); 
        }
    }
}
