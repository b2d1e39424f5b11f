using System;
using System.Runtime.CompilerServices;
using Velvovex.GlobalTypes;

namespace GalroVan
{
    /// <summary>
    /// Encapsulate the native planner object.
    /// </summary>
    public class headPathPlan : IDisposable
    {
        /// <summary>
        /// Points to native planner object.
        /// </summary>
        unsafe headPlanner *planner;

        /// <summary>
        /// Constructor.
        /// Plans n alignment points on the sphere of that radius about centre, on the ring at angle radians from axis. Should eventually be evaluated by calling Dispose
        /// </summary>
        public unsafe headPathPlan(int n, double[] centre, double[] axis, double radius, double angle)
        {
            // 56-byte native planner; centre and axis are pinned only for the constructor call.
            headPlanner* memory = (headPlanner*)NativeMethods.operatorNew(56u);
            bool constructed = false;
            headPlanner* created;
            try
            {
                if (memory != null)
                {
                    fixed (double* c = centre, a = axis)
                    {
                        created = NativeMethods.head_planner_constructor(memory, n, c, a, radius, angle);
                    }
                }
                else
                {
                    created = null;
                }
                // Reached only if the constructor returned; otherwise finally frees the block
                // before the exception propagates.
                constructed = true;
            }finally 
            {
                if (!constructed)
                {
                    NativeMethods.operatorDelete(memory, 56u);
                }
            }

            planner = created;

            GC.KeepAlive(this); 
        }

        void destroy()
        {
            release_resources();
        }

        unsafe void release_resources()
        {
            {
                headPlanner *local = planner;
                if (local != null)
                {
                    // The destructor runs before the free; the nulled pointer makes a second
                    // Dispose do nothing.
                    NativeMethods.head_planner_destructor(local);
                    NativeMethods.operatorDelete(local, 56u);
                    planner = null;
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Bound to indexer to native object.
        /// </summary>
        [IndexerName("alignment")]
        public unsafe Vector this[int ii]
        {
            get
            {     
                // The three values are copied into a new Vector. Per the tests, each point lies at
                // radius from centre and at angle from an axis that need not be unit length.
                double *xx = NativeMethods.head_planner_getNextXYZ(planner, ii); 
                Vector vv = new Vector(xx[0],xx[1],xx[2]);

                GC.KeepAlive(this); 
                return vv;
            }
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
