/*
 * Finds where the offset of an elliptical outline around Origin crosses the level Y = 0, and uses
 * those contacts to place the outline on a segment. Advance runs a root search over parameters 0
 * to 3 to set the first contact, then FindSecond picks a mirrored second contact with the same
 * residual size. Refine moves Origin along a segment to whichever contact gives the higher Z and
 * records that contact in current, which CurrentPoint reads. Calls must come in that order:
 * Advance, then Refine, then CurrentPoint. Origin is shared state, so residuals computed after
 * Refine use the new centre.
 */
using System;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// An outline point is Origin plus (radiusX*X, radiusY*Y) for a TracePoint on the unit circle,
    /// pushed outward by offset along the ellipse normal.
    /// </summary>
    public class CurveTracer
    {
        // centre of the tool outline
        public Vector3D Origin;

        double radiusX;
        double radiusY;
        double offset;
        double aspect;

        /// <summary>
        /// first and second are the two contacts written by Advance; current is the one Refine
        /// chose, and it stays null until then.
        /// </summary>
        TracePoint first;
        TracePoint second;
        TracePoint current;

        public CurveTracer(Vector3D origin, double radiusX, double radiusY, double offset)
        {
            this.Origin = origin;

            this.radiusX = radiusX;
            this.radiusY = radiusY;
            this.offset = offset;

            this.aspect = this.radiusX / this.radiusY;

            this.first = new TracePoint();
            this.second = new TracePoint();
        }

        public int Advance()
        {
            // result is never changed, so Advance returns 1 on every path.
            int result = 1;

            TracePoint start = new TracePoint();
            TracePoint end = new TracePoint();
            // Parameter 0 maps to direction (1,0) and 3 maps to (0,-1), so the search covers three
            // quarters of the outline, starting from +X through +Y and -X.
            start.Parameter = 0.0;
            end.Parameter = 3.0;

            // An endpoint that is already a root is taken directly, because Brent's search needs
            // residuals of opposite sign at its two ends.
            if (Math.Abs(Residual(start)) < 1e-10)
            {
                first = start.Clone();
                FindSecond();
                return result;
            }

            if (Math.Abs(Residual(end)) < 1e-10)
            {
                first = end.Clone();
                FindSecond();
                return result;
            }

            // The relative epsilon of 3e-16 sits near double precision, and 1e-10 is the absolute
            // tolerance. The Parameter setter recomputes first.X and first.Y from the root.
            double parameter = FindRoot(start.Parameter, end.Parameter, 3e-16, 1e-10, this);
            first.Parameter = parameter;
            FindSecond();

            return result;
        }

        public double EvaluateAt(double parameter)
        {
            TracePoint point = new TracePoint();
            point.Parameter = parameter;
            return Residual(point);
        }

        // Height of the offset outline point above the reference line
        public double Residual(TracePoint point)
        {
            Vector3D position = OffsetPoint(point);
            return position.Y;
        }

        // Looks for the mirrored contact point with the same residual
        bool FindSecond()
        {
            // expected is the first contact's absolute residual, which is near zero after Advance;
            // a candidate qualifies when its residual is at most 1e-10 above it.
            double expected = Math.Abs(Residual(first));

            // Candidates are tried in order: reflected across X, across Y, then through the
            // centre. Only X and Y are set, so second.Parameter keeps its old value. Example: with
            // Origin.Y 0 and positive radii and offset, first is (1,0) at parameter 0; (1,-0)
            // matches first within 1e-8 and is skipped, while (-1,0) has the same zero residual,
            // so second becomes (-1,0).
            second.X = first.X;
            second.Y = -first.Y;
            if (Math.Abs(Residual(second)) < expected + 1e-10)
            {
                if (Math.Abs(second.X - first.X) > 1e-08)
                {
                    return true;
                }
                if (Math.Abs(second.Y - first.Y) > 1e-08)
                {
                    return true;
                }
            }

            second.X = -first.X;
            second.Y = first.Y;
            if (Math.Abs(Residual(second)) < expected + 1e-10)
            {
                if (Math.Abs(second.X - first.X) > 1e-08)
                {
                    return true;
                }
                if (Math.Abs(second.Y - first.Y) > 1e-08)
                {
                    return true;
                }
            }

            second.X = -first.X;
            second.Y = -first.Y;
            if (Math.Abs(Residual(second)) < expected + 1e-10)
            {
                if (Math.Abs(second.X - first.X) > 1e-08)
                {
                    return true;
                }
                if (Math.Abs(second.Y - first.Y) > 1e-08)
                {
                    return true;
                }
            }

            // As a fallback, second is set equal to first, which passes the check against its own
            // residual.
            second.X = first.X;
            second.Y = first.Y;
            if (Math.Abs(Residual(second)) < expected + 1e-10)
            {
                return true;
            }

            return false;
        }

        // Brent's root search on the residual
        private double FindRoot(double lower, double upper, double epsilon, double tolerance, CurveTracer tracer)
        {
            // Expects the residuals at lower and upper to differ in sign. upper holds the best
            // estimate, contra is the point that keeps the sign change, and lower is the previous
            // estimate.
            double fLower = tracer.EvaluateAt(lower);
            double fUpper = tracer.EvaluateAt(upper);
            double contra = lower;
            double fContra = fLower;
            double previousStep = upper - lower;
            double step = previousStep;

            while (true)
            {
                // Swaps the points so that upper has the smaller residual magnitude and remains
                // the value returned.
                if (Math.Abs(fContra) < Math.Abs(fUpper))
                {
                    lower = upper;
                    upper = contra;
                    contra = lower;
                    fLower = fUpper;
                    fUpper = fContra;
                    fContra = fLower;
                }

                // The tolerance mixes a relative part with the absolute floor, so it scales with
                // large parameters.
                double tol = 2.0 * epsilon * Math.Abs(upper) + tolerance;
                double mid = 0.5 * (contra - upper);

                // mid is half the signed bracket width; the search stops once the bracket is
                // within tol or an exact zero is hit.
                if (Math.Abs(mid) <= tol || fUpper == 0.0)
                {
                    return upper;
                }

                // Bisects when the last step was already below tol or did not shrink the residual.
                if (Math.Abs(previousStep) < tol || Math.Abs(fLower) <= Math.Abs(fUpper))
                {
                    previousStep = mid;
                    step = previousStep;
                }
                else
                {
                    double p;
                    double q;
                    double s = fUpper / fLower;

                    // With only two distinct points a secant step is formed; otherwise the
                    // residual ratios q and r of three points form the step.
                    if (lower == contra)
                    {
                        p = 2.0 * mid * s;
                        q = 1.0 - s;
                    }
                    else
                    {
                        q = fLower / fContra;
                        double r = fUpper / fContra;
                        p = s * (2.0 * mid * lower * (q - r) - (upper - lower) * (r - 1.0));
                        q = (q - 1.0) * (r - 1.0) * (s - 1.0);
                    }

                    // The signs are normalised so that p is non-negative and the test below
                    // compares magnitudes.
                    if (p > 0.0)
                    {
                        q = -q;
                    }
                    else
                    {
                        p = -p;
                    }

                    s = previousStep;
                    previousStep = step;

                    // The interpolated step is accepted only if it stays well inside the bracket
                    // toward contra and is below half the step before last; otherwise the search
                    // bisects.
                    if (2.0 * p < 3.0 * mid * q - Math.Abs(tol * q) && p < Math.Abs(0.5 * s * q))
                    {
                        step = p / q;
                    }
                    else
                    {
                        previousStep = mid;
                        step = previousStep;
                    }
                }

                lower = upper;
                fLower = fUpper;

                // Steps shorter than tol are raised to tol toward contra, so every evaluation
                // moves the estimate.
                if (Math.Abs(step) > tol)
                {
                    upper += step;
                }
                else if (mid > 0.0)
                {
                    upper += tol;
                }
                else
                {
                    upper -= tol;
                }

                fUpper = tracer.EvaluateAt(upper);

                // If the new residual has contra's sign (zero counts as non-positive), the bracket
                // end moves to lower and the step history resets to the full width.
                if ((fUpper > 0.0 && fContra > 0.0) || (fUpper <= 0.0 && fContra <= 0.0))
                {
                    contra = lower;
                    fContra = fLower;
                    previousStep = upper - lower;
                    step = previousStep;
                }
            }
        }

        public Vector3D Interpolate(Vector3D start, Vector3D end, int side)
        {
            // side 1 takes first; any other value takes second.
            Vector3D point = side == 1 ? FirstPoint() : SecondPoint();
            double shift = -point.X;
            // t is where the segment's X equals Origin.X minus the contact's X, and it may fall
            // outside 0..1; end.X must differ from start.X. Example: start.X 0, end.X 10 and a
            // target of 4 give t 0.4.
            double t = (Origin.X + shift - start.X) / (end.X - start.X);
            return start + t * (end - start);
        }

        public Vector3D CurrentPoint()
        {
            return EllipsePoint(current);
        }

        // Moves the origin along the segment to the higher of both contacts
        public void Refine(Vector3D start, Vector3D end)
        {
            // Both candidates use the Origin from before this call; ties in Z go to first.
            Vector3D firstOrigin = Interpolate(start, end, 1);
            Vector3D secondOrigin = Interpolate(start, end, 2);

            if (firstOrigin.Z >= secondOrigin.Z)
            {
                current = first.Clone();
                Origin = firstOrigin;
                return;
            }

            current = second.Clone();
            Origin = secondOrigin;
        }

        private Vector3D FirstPoint()
        {
            return OffsetPoint(first);
        }

        private Vector3D SecondPoint()
        {
            return OffsetPoint(second);
        }

        private Vector3D OffsetPoint(TracePoint point)
        {
            // An offset of 0 gives the plain ellipse point.
            return EllipsePoint(point) + offset * Normal(point);
        }

        private Vector3D EllipsePoint(TracePoint point)
        {
            // Starting from Origin makes every outline point follow Origin when Refine moves it.
            Vector3D position = new Vector3D(Origin.X, Origin.Y, Origin.Z);
            position.X = position.X + radiusX * point.X;
            position.Y += radiusY * point.Y;
            return position;
        }

        private Vector3D Normal(TracePoint point)
        {
            // For an ellipse point (radiusX*x, radiusY*y), the outward normal is proportional to
            // (radiusY*x, radiusX*y); Z stays 0, so the offset acts only in the XY plane.
            Vector3D normal = new Vector3D(radiusY * point.X, radiusX * point.Y, 0.0);
            normal = Vector3DExtensions.Normalized(normal);
            return normal;
        }
    }
}
