/*
 * Maps pixel coordinates to machine coordinates through a 2D affine transform whose six
 * coefficients each vary with z as a uniform cubic B-spline over 13 cells, held in an unmanaged
 * array of 97 doubles. evaluate, getParametersAtZoom and evaluateInverse share one cell lookup and
 * one set of four weights; nominalScale builds on evaluate, and findNominal searches nominalScale
 * over z. The array is filled through the Parameters setter or Clone, and SplineMin and
 * SplineSpacing place the knots, so all must be set before evaluating.
 */
using System;

namespace GalroVan
{
	public class zoomLensCalibration : IDisposable
	{
        private double _rms;
        private double _max;
        /// <summary>
        /// 97 doubles (776 bytes); the evaluators read six runs of 16 coefficients at offsets 0,
        /// 16, 32, 48, 64 and 80 for sxx, sxy, syx, syy, tx and ty.
        /// </summary>
        private unsafe double* @params;
        /// <summary>
        /// minZ is the z of the first knot and spacingZ the z step between knots; every evaluator
        /// normalises z as (z - minZ) / spacingZ.
        /// </summary>
        private double minZ,spacingZ;

        void destroy()
        {
            release_resources();
        }

	unsafe void release_resources()
       {

		{
			// Nulling @params after the delete makes repeated release calls harmless, which the
			// Parameters setter relies on when it drops the old array.
			double* local = @params;
			if (local != null)
			{
				NativeMethods.operatorDelete(local, 8u);
				@params = null;
			}
		}
            GC.KeepAlive(this);
       }

       public unsafe zoomLensCalibration Clone()
        {
            zoomLensCalibration zz = new zoomLensCalibration();

            // 776 bytes holds exactly the 97 doubles copied below, so the clone owns a separate
            // array and disposing one object leaves the other intact.
            zz.@params = (double*)NativeMethods.operatorNewArray(776u);
            zz.minZ = minZ;
            zz.spacingZ = spacingZ;
            for(int i = 0; i < 97; ++i)
            {
                zz.@params[i] = @params[i];
            }

            GC.KeepAlive(this); 
            return zz;
        }

        public double rms
        {
            get { return _rms; }
        }
        public double max
        {
            get { return _max; }
        }

        public double SplineSpacing
        {
            get { return spacingZ; }
            set { spacingZ = value; }
        }

        public double SplineMin
        {
            get { return minZ; }
            set { minZ = value; }
        }

        public int ZoomLensCalibrationVersion
        {
            get { return 1; }
            set { }
        }

        /// <summary>
        /// Writes all 97 values, each followed by ", " including the last; the setter splits on
        /// that separator with empty entries removed, so the trailing separator round-trips.
        /// </summary>
        public unsafe string Parameters
        {
            get
            {
                string retval="";

                for(int j = 0; j < 97; ++j)
                {
                    retval += @params[j].ToString() + ", ";
                }

                return retval;
            }
            set
            {
                // With fewer than 97 numbers, numbers[j] throws after the old array is already
                // replaced, leaving a partly filled new one; unparsable text throws
                // FormatException the same way.
                string[] numbers = value.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries);

                release_resources();
                @params = (double*)NativeMethods.operatorNewArray(776u);
                for(int j = 0; j < 97; ++j)
                {
                    @params[j] = double.Parse(numbers[j]);
                }

                GC.KeepAlive(this);
            }
        }

        public unsafe void evaluate(double z,double pixelx,double pixely,ref double machinex, ref double machiney)
        {
            // Example: minZ 0, spacingZ 2 and z 5 give 2.5, so cell 2 and fraction 0.5.
            z = (z-minZ)/spacingZ;

            // The cast truncates toward zero and the clamp keeps ii in 0..12, so ii+3 never passes
            // index 15 of a 16-entry block; outside the range the fraction drops below 0 or
            // exceeds 1 and the end cell's cubics extrapolate.
            int ii = (int)z;
            if(ii < 0) ii=0;
            if(ii > 12) ii=12;
            z = z - ii;

            // (1-t)^3, the first of four B-spline weights scaled by 6; they always sum to 6 (at t
            // 0.5: 0.125, 2.875, 2.875, 0.125) and no division by 6 follows.
            double f = ((3 - z)*z - 3)*z + 1;
            // Each knot adds its weight times sxx*pixelx + sxy*pixely + tx, so the sum is the
            // affine map with coefficients interpolated at z.
            machinex    = @params[ii+16]   * f*pixely +
                          @params[ii+0]   * f*pixelx +
                          @params[ii+64] * f;

            machiney    = @params[ii+32]   * f*pixelx +
                          @params[ii+48]   * f*pixely +
                          @params[ii+80]  * f;

            ii++;

            double zz =3*z;
            // 3t^3 - 6t^2 + 4, for the knot one step further into every block.
            f  = ((zz - 6)*z*z + 4);
            machinex    += @params[ii+16]   * f*pixely +
                          @params[ii+0]   * f*pixelx +
                          @params[ii+64] * f;

            machiney    += @params[ii+32]   * f*pixelx +
                           @params[ii+48]   * f*pixely +
                           @params[ii+80]  * f;

            ii++;

            // -3t^3 + 3t^2 + 3t + 1, reusing zz = 3t.
            f = ((3 - zz)*z + 3)*z + 1;
            machinex    += @params[ii+16]   * f*pixely +
                          @params[ii+0]   * f*pixelx +
                          @params[ii+64] * f;

            machiney    += @params[ii+32]   * f*pixelx +
                           @params[ii+48]   * f*pixely +
                           @params[ii+80]  * f;

            ii++;

            // t^3 weights the last knot, index ii+3, at most 15 within each block.
            f = z*z*z;
            machinex    += @params[ii+16]   * f*pixely +
                          @params[ii+0]   * f*pixelx +
                          @params[ii+64] * f;

            machiney    += @params[ii+32]   * f*pixelx +
                           @params[ii+48]   * f*pixely +
                           @params[ii+80]  * f;
        }

        public unsafe void getParametersAtZoom(double z,ref double sxx, ref double sxy,ref double syx, ref double syy,ref double tx, ref double ty)
        {
            // Same cell choice and weights as evaluate, but returns the interpolated coefficients,
            // so machinex = sxx*pixelx + sxy*pixely + tx reproduces evaluate.
            z = (z-minZ)/spacingZ;

            int ii = (int)z;
            if(ii < 0) ii=0;
            if(ii > 12) ii=12;
            z = z - ii;

            double f = ((3 - z)*z - 3)*z + 1;
            sxx = @params[ii+0] * f;
            tx  = @params[ii+64] * f;

            syx = @params[ii+32] * f;
            ty  = @params[ii+80] * f;

            sxy = @params[ii+16] * f;
            syy = @params[ii+48] * f;
            ii++;

            double zz =3*z;
            f  = ((zz - 6)*z*z + 4);
            sxx    += @params[ii+0]   * f;
            syx    += @params[ii+32]   * f;
            tx     += @params[ii+64] * f;

            sxy    += @params[ii+16]   * f;
            syy    += @params[ii+48]   * f;
            ty     += @params[ii+80]  * f;

            ii++;

            f = ((3 - zz)*z + 3)*z + 1;
            sxx    += @params[ii+0]   * f;
            syx    += @params[ii+32]   * f;
            tx     += @params[ii+64] * f;

            sxy    += @params[ii+16]   * f;
            syy    += @params[ii+48]   * f;
            ty     += @params[ii+80]  * f;

            ii++;

            f = z*z*z;
            sxx    += @params[ii+0]   * f;
            syx    += @params[ii+32]  * f;
            tx     += @params[ii+64]  * f;

            sxy    += @params[ii+16]   * f;
            syy    += @params[ii+48]  * f;
            ty     += @params[ii+80]  * f;
        }

       public unsafe void evaluateInverse(double z,double machinex,double machiney,ref double pixelx, ref double pixely)
        {
            // Interpolates the same six coefficients, then inverts the map: subtract the
            // translation and solve the 2x2 system by Cramer's rule.
            z = (z-minZ)/spacingZ;

            int ii = (int)z;
            if(ii < 0) ii=0;
            if(ii > 12) ii=12;
            z = z - ii;

            double f = ((3 - z)*z - 3)*z + 1;
            double sxx = @params[ii+0] * f;
            double sxy = @params[ii+16] * f;
            double tx  = @params[ii+64] * f;

            double syx = @params[ii+32] * f;
            double syy = @params[ii+48] * f;
            double ty  = @params[ii+80] * f;

            ii++;

            double zz =3*z;
            f  = ((zz - 6)*z*z + 4);
            sxx    += @params[ii+0]   * f;
            sxy    += @params[ii+16]   * f;
            tx     += @params[ii+64] * f;

            syx    += @params[ii+32]   * f;
            syy    += @params[ii+48]   * f;
            ty     += @params[ii+80]  * f;

            ii++;

            f = ((3 - zz)*z + 3)*z + 1;
            sxx    += @params[ii+0]   * f;
            sxy    += @params[ii+16]   * f;
            tx     += @params[ii+64] * f;

            syx    += @params[ii+32]   * f;
            syy    += @params[ii+48]   * f;
            ty     += @params[ii+80]  * f;

            ii++;

            f = z*z*z;
            sxx    += @params[ii+0]   * f;
            sxy    += @params[ii+16]   * f;
            syx    += @params[ii+32]  * f;
            syy    += @params[ii+48]   * f;

            // The last knot's translation term goes straight into the subtraction; machinex and
            // machiney are value parameters, so the caller's inputs are untouched.
            machinex -=  (@params[ii+64] * f + tx);
            machiney -=  (@params[ii+80]  * f + ty);

            // Reciprocal of the determinant; a zero determinant makes d infinite and the outputs
            // infinite or NaN, with no exception.
            double d = 1/(syy*sxx - syx*sxy);

            // Example: sxx 2, syy 4, sxy and syx 0, no translation, machine (6, 8): d is 1/8,
            // pixelx 24/8 = 3, pixely 16/8 = 2.
            pixelx = (syy * machinex - sxy * machiney)*d;
            pixely = (sxx * machiney - syx * machinex)*d;
        }

        public double nominalScale(double z)
        {
                // Maps pixels (0,0) and (1,1) and returns their distance over sqrt 2; for a pure
                // scale s both deltas are s and the result is s.
                double deltax,deltay,x1 = 0,x2 = 0,y1 = 0,y2 = 0;
            evaluate(z,0,0,ref x1,ref y1);
            evaluate(z,1,1,ref x2,ref y2);
            deltax = x1-x2;
            deltay = y1-y2;
            return Math.Sqrt((deltax*deltax + deltay*deltay)*.5);
        }

        public double findNominal(double desiredScale, ref double actualScale)
        {
                double minScale,maxScale,minz,maxz;

            minz = minScale = minZ;
            // The range top is 13 spacings above minZ, matching the 13 cells evaluate can select.
            maxz = maxScale = minZ+spacingZ*13;

            minScale = nominalScale(minz);
            maxScale = nominalScale(maxz);

            // Orders the bracket so minScale <= maxScale, swapping the z ends with their scales,
            // so minz can be the larger z when scale falls as z rises.
            if(maxScale < minScale)
            {
                double t = minScale;
                minScale =maxScale;
                maxScale = t;

                t = minz;
                minz = maxz;
                maxz = t;
            }

            // Targets outside the bracket return the nearer end at once, and actualScale reports
            // that end's scale.
            if(desiredScale < minScale)
            {
                actualScale = minScale;
                GC.KeepAlive(this); 
                return minz;
            }
            if(desiredScale > maxScale)
            {
                actualScale = maxScale;
                GC.KeepAlive(this); 
                return maxz;
            }

            // False-position search: minScale is only replaced by a scale at or below the target,
            // so lerr stays >= 0, and the loop stops within 1e-6.
            double lerr = desiredScale-minScale;
            while(lerr > 1e-6)
            {
                // Example: scales 1 and 3 with target 2 give t 0.5, so zz is the midpoint of minz
                // and maxz.
                double t = lerr/(maxScale-minScale);
                double zz = (1.0-t)*minz +t*maxz;
                double s = nominalScale(zz);

                if(desiredScale < s)
                {
                    maxScale = s;
                    maxz = zz;
                }
                else
                {
                    minScale = s;
                    minz = zz;
                }
                lerr = desiredScale-minScale;
            }

            actualScale= minScale;
            GC.KeepAlive(this); 
            return minz;
        }

        /// <summary>
        /// Both branches release the array, and release tolerates a repeat, so Dispose may run more
        /// than once.
        /// </summary>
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
