/*
 * Implements the native objects as fixed layouts inside blocks of unmanaged memory. Each
 * constructor fills the block it is given and returns it, getters return pointers into that block,
 * and destructors release what the block owns. The head planner's points array comes from
 * operatorNewArray, so head_planner_destructor must run only after the last
 * head_planner_getNextXYZ pointer is finished with. The sphere and plane fits share the vector
 * helpers and the 3x3 solver, and the arc path calls hand their object to Module1.
 */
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
            // The size argument is ignored; FreeHGlobal releases the whole block that AllocHGlobal
            // returned.
            Marshal.FreeHGlobal(new IntPtr(block));
        }

        /// <summary>
        /// Stores the image size, the FFT size and the skips at +0..+16; the fit's results at +24, +32 and +64..+88 stay 0.
        /// </summary>
        internal static gridFitter* gridFitterConstructor(gridFitter* fitter, int r, int c, int fftn, int skipr, int skipc)
        {
            int* values = (int*)fitter;
            // Clearing all 128 bytes of the gridFitter layout before the five ints go in leaves
            // every result field at 0.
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

        /// <summary>
        /// Plans n alignment points on the sphere of that radius about centre, on the ring at angle radians from axis:
        /// +0 holds n, +8 the points, x, y, z each.
        /// </summary>
        internal static headPlanner* head_planner_constructor(headPlanner* planner, int n, double* centre, double* axis, double radius, double angle)
        {
            double* a = stackalloc double[3];
            double* e = stackalloc double[3];
            double* u = stackalloc double[3];
            double* v = stackalloc double[3];
            double length = norm(axis);
            // The helper vector e is the coordinate axis along which a has its smallest component,
            // so a × e stays well away from zero; ties keep the lower index, so axis (0, 0, 1)
            // picks e = (1, 0, 0).
            int least = 0;
            for (int j = 0; j < 3; ++j)
            {
                a[j] = axis[j] / length;
                if (Math.Abs(a[j]) < Math.Abs(a[least]))
                {
                    least = j;
                }
            }
            e[least] = 1;
            cross(a, e, u);
            length = norm(u);
            for (int j = 0; j < 3; ++j)
            {
                u[j] /= length;
            }
            // For axis (0, 0, 1) this gives u = (0, 1, 0) and v = (-1, 0, 0); a, u and v are
            // orthonormal, so every point lies exactly radius from centre.
            cross(a, u, v);

            // 24 bytes per point hold its x, y and z; the planner owns this array until
            // head_planner_destructor frees it.
            double* points = (double*)operatorNewArray((uint)(24 * n));
            for (int k = 0; k < n; ++k)
            {
                double phi = 2 * Math.PI * k / n;
                for (int j = 0; j < 3; ++j)
                {
                    // Point k sits angle radians off the axis and 2πk/n round it; with centre (10,
                    // -20, 5), axis (0, 0, 1), radius 12.5 and angle 0.6, point 0 is (10, -20 +
                    // 12.5 sin 0.6, 5 + 12.5 cos 0.6) ≈ (10, -12.942, 15.317).
                    points[3 * k + j] = centre[j] + radius * (Math.Cos(angle) * a[j] + Math.Sin(angle) * (Math.Cos(phi) * u[j] + Math.Sin(phi) * v[j]));
                }
            }
            *(int*)planner = n;
            *(double**)((nint)planner + 8) = points;
            return planner;
        }

        internal static double* head_planner_getNextXYZ(headPlanner* planner, int ii)
        {
            // Points at point ii's three doubles inside the owned array; ii must lie in 0..n-1,
            // and the pointer is valid only until the destructor runs.
            return *(double**)((nint)planner + 8) + 3 * ii;
        }

        internal static void head_planner_destructor(headPlanner* planner)
        {
            // Frees only the points array; the planner block itself is not released here.
            operatorDelete(*(double**)((nint)planner + 8), 0u);
        }

        /// <summary>
        /// Fits the centre of a sphere of the given radius to n points (x, y, z each) by Gauss-Newton from the nominal centre:
        /// doubles 0..2 hold the centre, 3..5 the offset correction, centre - nominal.
        /// </summary>
        internal static sphereFitter* sphereConstructor(sphereFitter* fitter, double* points, double radius, int n, double* nominal)
        {
            double* centre = (double*)fitter;
            double* matrix = stackalloc double[9];
            double* gradient = stackalloc double[3];
            double* unit = stackalloc double[3];
            double* step = stackalloc double[3];
            for (int j = 0; j < 3; ++j)
            {
                centre[j] = nominal[j];
            }
            // Gauss-Newton on the residuals |p - c| - radius: each point adds u uᵀ to the normal
            // matrix and u (distance - radius) to the right-hand side, so the step pulls the
            // centre toward points that are too far and away from those too near.
            for (int iteration = 0; iteration < 100; ++iteration)
            {
                new Span<double>(matrix, 9).Clear();
                new Span<double>(gradient, 3).Clear();
                for (int i = 0; i < n; ++i)
                {
                    for (int j = 0; j < 3; ++j)
                    {
                        unit[j] = points[3 * i + j] - centre[j];
                    }
                    double distance = norm(unit);
                    for (int r = 0; r < 3; ++r)
                    {
                        unit[r] /= distance;
                        gradient[r] += unit[r] * (distance - radius);
                    }
                    for (int r = 0; r < 3; ++r)
                    {
                        for (int c = 0; c < 3; ++c)
                        {
                            matrix[3 * r + c] += unit[r] * unit[c];
                        }
                    }
                }
                // The point directions must span all three axes, or the matrix is singular and its
                // determinant is 0.
                solveSymmetric(matrix, gradient, step);
                for (int j = 0; j < 3; ++j)
                {
                    centre[j] += step[j];
                }
                // The step is applied before this test; otherwise the loop stops after 100
                // iterations at whatever centre it reached.
                if (norm(step) < 1e-12)
                {
                    break;
                }
            }
            for (int j = 0; j < 3; ++j)
            {
                // Doubles 3..5 get centre - nominal, completing the 48-byte sphereFitter layout
                // that getCentre and getOffsetCorrection point into.
                centre[3 + j] = centre[j] - nominal[j];
            }
            return fitter;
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
            // Bit 0 of flags asks for the block itself to be freed; without it the call does
            // nothing, as the fitter owns no other memory.
            if ((flags & 1) != 0)
            {
                operatorDelete(fitter, 48u);
            }
        }

        /// <summary>
        /// Fits the least-squares plane to n points (x, y, z each): doubles 13..15 hold the centroid, 27..29 the unit normal
        /// (the eigenvector of the smallest eigenvalue of the points' scatter matrix) and 31 d = -normal . centroid.
        /// </summary>
        internal static bestFitPlaneFitter* bestFitPlaneFitterConstructor(bestFitPlaneFitter* fitter, int n, double* points)
        {
            double* values = (double*)fitter;
            double* centroid = values + 13;
            double* scatter = stackalloc double[9];
            double* vectors = stackalloc double[9];
            new Span<double>(values, 32).Clear();
            for (int i = 0; i < n; ++i)
            {
                for (int j = 0; j < 3; ++j)
                {
                    centroid[j] += points[3 * i + j] / n;
                }
            }
            for (int i = 0; i < n; ++i)
            {
                for (int r = 0; r < 3; ++r)
                {
                    for (int c = 0; c < 3; ++c)
                    {
                        // The scatter matrix is the sum of outer products of each point's offset
                        // from the centroid, so it is symmetric, as the Jacobi rotations require.
                        scatter[3 * r + c] += (points[3 * i + r] - centroid[r]) * (points[3 * i + c] - centroid[c]);
                    }
                }
            }

            // Jacobi rotations diagonalise the scatter matrix; the columns of vectors become its eigenvectors.
            vectors[0] = vectors[4] = vectors[8] = 1;
            for (int sweep = 0; sweep < 50; ++sweep)
            {
                for (int p = 0; p < 2; ++p)
                {
                    for (int q = p + 1; q < 3; ++q)
                    {
                        if (scatter[3 * p + q] == 0)
                        {
                            continue;
                        }
                        // t is the smaller root of t² + 2θt - 1 = 0, the tangent of the rotation
                        // that zeroes entry (p, q); skipping zero entries above also keeps theta
                        // from dividing by 0.
                        double theta = (scatter[3 * q + q] - scatter[3 * p + p]) / (2 * scatter[3 * p + q]);
                        double t = (theta < 0 ? -1 : 1) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                        double c = 1 / Math.Sqrt(t * t + 1), s = t * c;
                        for (int k = 0; k < 3; ++k)
                        {
                            rotate(scatter + 3 * k + p, scatter + 3 * k + q, c, s);
                            rotate(vectors + 3 * k + p, vectors + 3 * k + q, c, s);
                        }
                        for (int k = 0; k < 3; ++k)
                        {
                            rotate(scatter + 3 * p + k, scatter + 3 * q + k, c, s);
                        }
                    }
                }
            }

            // After the sweeps the eigenvalues lie on the diagonal at scatter[0], [4] and [8]; the
            // smallest marks the direction of least spread, the plane's normal.
            int smallest = 0;
            for (int j = 1; j < 3; ++j)
            {
                if (scatter[4 * j] < scatter[4 * smallest])
                {
                    smallest = j;
                }
            }
            for (int j = 0; j < 3; ++j)
            {
                // The eigenvector's sign is not fixed, so for points on 2x - y + 2z = 6 the normal
                // is ±(2, -1, 2)/3, and because the centroid lies on that plane d is ∓2.
                values[27 + j] = vectors[3 * j + smallest];
                values[31] -= values[27 + j] * centroid[j];
            }
            return fitter;
        }

        internal static void arc_path_finder_optimise(arcPathFinder* finder)
        {
            Module1.runArcPathFinder(finder);
        }

        internal static void arc_path_finder_destructor(arcPathFinder* finder)
        {
            Module1.destroyArcPathFinder(finder);
        }

        static void cross(double* a, double* b, double* result)
        {
            result[0] = a[1] * b[2] - a[2] * b[1];
            result[1] = a[2] * b[0] - a[0] * b[2];
            result[2] = a[0] * b[1] - a[1] * b[0];
        }

        static double norm(double* v)
        {
            return Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
        }

        static void rotate(double* x, double* y, double c, double s)
        {
            double first = *x;
            *x = c * first - s * *y;
            *y = s * first + c * *y;
        }

        /// <summary>
        /// Solves m x = b for a symmetric 3x3 m: the rows of its inverse are the cross products of its columns over its determinant.
        /// </summary>
        static void solveSymmetric(double* m, double* b, double* x)
        {
            double* adjugate = stackalloc double[9];
            // For symmetric m the rows at m, m + 3 and m + 6 are also its columns, so these cross
            // products are the adjugate's rows, row 0 being column 1 × column 2.
            cross(m + 3, m + 6, adjugate);
            cross(m + 6, m, adjugate + 3);
            cross(m, m + 3, adjugate + 6);
            double determinant = m[0] * adjugate[0] + m[1] * adjugate[1] + m[2] * adjugate[2];
            for (int r = 0; r < 3; ++r)
            {
                x[r] = (adjugate[3 * r] * b[0] + adjugate[3 * r + 1] * b[1] + adjugate[3 * r + 2] * b[2]) / determinant;
            }
        }

        internal static void RPSPointFitterDestructor(RPSPointFitter* fitter)
        {
        }

        internal static void calGridEvaluatorDestructor(calGridEvaluator* evaluator)
        {
        }
    }
}
