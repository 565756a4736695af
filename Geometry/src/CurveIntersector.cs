/*
 * Finds where an ellipse centred on Position, with semi-axes scaleX and scaleY and pushed along
 * its normal by offset, crosses world Y = 0. Run solves for a ParametricPoint parameter over [0,
 * 3] with FindRoot, then CheckSymmetry picks a mirrored companion in mirror. UpdateBracket
 * interpolates a segment at both points, keeps the higher-Z one in result and moves Position
 * there. Every evaluation reads the shared Position, so moving it changes all later results, and
 * GetResultPosition needs UpdateBracket to have set result.
 */
namespace Geometry
{
	using System;
	using System.Windows.Media;
	using System.Windows.Media.Media3D;


    public class CurveIntersector
    {
        /// <summary>
        /// Centre of the ellipse; read by every evaluation and overwritten by UpdateBracket.
        /// </summary>
        public Vector3D Position;
        private double scaleX;
        private double scaleY;
        private double offset;
        private double ratio;
        /// <summary>
        /// Point whose curve Y is zero, set by Run.
        /// </summary>
        private ParametricPoint root;
        /// <summary>
        /// Sign-flipped copy of root chosen by CheckSymmetry, or root's own X and Y when no flip
        /// qualifies.
        /// </summary>
        private ParametricPoint mirror;
        /// <summary>
        /// Null until UpdateBracket copies root or mirror into it.
        /// </summary>
        private ParametricPoint result;

        public CurveIntersector(Vector3D position, double scaleX, double scaleY, double offset)
        {
            this.Position = position;
            this.scaleX = scaleX;
            this.scaleY = scaleY;
            this.offset = offset;
            this.ratio = this.scaleX / this.scaleY;
            this.root = new ParametricPoint();
            this.mirror = new ParametricPoint();
        }

        public int Run()
        {
            // Every path reports one root.
            int found = 1;
            ParametricPoint lower = new ParametricPoint();
            ParametricPoint upper = new ParametricPoint();
            lower.SetParameter(0.0);
            upper.SetParameter(3.0);
            // An endpoint already within 1e-10 of zero is taken as is and the solver is skipped.
            if (Math.Abs(this.EvaluatePoint(lower)) < 1E-10)
            {
                this.root = lower.Clone();
                this.CheckSymmetry();
                return found;
            }
            if (Math.Abs(this.EvaluatePoint(upper)) < 1E-10)
            {
                this.root = upper.Clone();
                this.CheckSymmetry();
                return found;
            }
            // FindRoot expects the values at 0 and 3 to differ in sign; 3e-16 is the relative and
            // 1e-10 the absolute tolerance.
            double parameter = this.FindRoot(lower.GetParameter(), upper.GetParameter(), 3E-16, 1E-10, this);
            this.root.SetParameter(parameter);
            this.CheckSymmetry();
            return found;
        }


        public double EvaluateAt(double parameter)
        {
            ParametricPoint point = new ParametricPoint();
            point.SetParameter(parameter);
            return this.EvaluatePoint(point);
        }


        /// <summary>
        /// Returns world-space Y, not Y relative to Position, so a root is where the curve meets Y
        /// = 0.
        /// </summary>
        public double EvaluatePoint(ParametricPoint point)
        {
            Vector3D vector3D = this.PointAt(point);
            return vector3D.Y;
        }

        /// <summary>
        /// Tries (X,-Y), (-X,Y), then (-X,-Y) and keeps in mirror the first whose residual is
        /// within 1e-10 of root's and that differs from root by more than 1e-8 in a coordinate.
        /// Only X and Y are written, so mirror's parameter field is not updated.
        /// </summary>
        private bool CheckSymmetry()
        {
            double rootResidual = Math.Abs(this.EvaluatePoint(this.root));
            this.mirror.X = this.root.X;
            this.mirror.Y = -this.root.Y;
            if (Math.Abs(this.EvaluatePoint(this.mirror)) < rootResidual + 1E-10 && (Math.Abs(this.mirror.X - this.root.X) > 1E-08 || Math.Abs(this.mirror.Y - this.root.Y) > 1E-08))
            {
                return true;
            }
            this.mirror.X = -this.root.X;
            this.mirror.Y = this.root.Y;
            if (Math.Abs(this.EvaluatePoint(this.mirror)) < rootResidual + 1E-10 && (Math.Abs(this.mirror.X - this.root.X) > 1E-08 || Math.Abs(this.mirror.Y - this.root.Y) > 1E-08))
            {
                return true;
            }
            this.mirror.X = -this.root.X;
            this.mirror.Y = -this.root.Y;
            if (Math.Abs(this.EvaluatePoint(this.mirror)) < rootResidual + 1E-10 && (Math.Abs(this.mirror.X - this.root.X) > 1E-08 || Math.Abs(this.mirror.Y - this.root.Y) > 1E-08))
            {
                return true;
            }
            this.mirror.X = this.root.X;
            this.mirror.Y = this.root.Y;
            return Math.Abs(this.EvaluatePoint(this.mirror)) < rootResidual + 1E-10;
        }

        /// <summary>
        /// Brent-style search: upper is the best estimate, other the point of opposite sign, lower
        /// the previous estimate. Each pass takes an interpolation step when it passes the checks
        /// and halves the bracket otherwise.
        /// </summary>
        private double FindRoot(double lower, double upper, double epsilon, double tolerance, CurveIntersector evaluator)
        {
            double fLower = evaluator.EvaluateAt(lower);
            double fUpper = evaluator.EvaluateAt(upper);
            double other = lower;
            double fOther = fLower;
            double previousStep = upper - lower;
            double step = previousStep;
            while (true)
            {
                // Swap so upper always holds the smaller absolute value.
                if (Math.Abs(fOther) < Math.Abs(fUpper))
                {
                    lower = upper;
                    upper = other;
                    other = lower;
                    fLower = fUpper;
                    fUpper = fOther;
                    fOther = fLower;
                }
                // Grows with |upper|: at upper = 2, tol = 1.2e-15 + 1e-10 ≈ 1.000012e-10.
                double tol = 2.0 * epsilon * Math.Abs(upper) + tolerance;
                double half = 0.5 * (other - upper);
                // Converged when half the bracket is within tol or upper lands on an exact zero.
                if (Math.Abs(half) <= tol || fUpper == 0.0)
                {
                    return upper;
                }
                // Bisect when the step before was already below tol or the last step did not
                // shrink |f|.
                if (Math.Abs(previousStep) < tol || Math.Abs(fLower) <= Math.Abs(fUpper))
                {
                    previousStep = half;
                    step = previousStep;
                }
                else
                {
                    double s = fUpper / fLower;
                    double p;
                    double q;
                    // With only two distinct points a secant step is used; otherwise all three
                    // points are interpolated.
                    if (lower != other)
                    {
                        q = fLower / fOther;
                        double r = fUpper / fOther;
                        p = s * (2.0 * half * lower * (q - r) - (upper - lower) * (r - 1.0));
                        q = (q - 1.0) * (r - 1.0) * (s - 1.0);
                    }
                    else
                    {
                        p = 2.0 * half * s;
                        q = 1.0 - s;
                    }
                    // Makes p non-negative so the step's direction is carried by q's sign.
                    if (p > 0.0)
                    {
                        q = -q;
                    }
                    else
                    {
                        p = -p;
                    }
                    double oldStep = previousStep;
                    previousStep = step;
                    // The step is kept only if it lands within three quarters of the way to other
                    // and is under half the step before last.
                    if (2.0 * p < 3.0 * half * q - Math.Abs(tol * q) && p < Math.Abs(0.5 * oldStep * q))
                    {
                        step = p / q;
                    }
                    else
                    {
                        previousStep = half;
                        step = previousStep;
                    }
                }
                lower = upper;
                fLower = fUpper;
                // Moves at least tol toward other so the next evaluation differs from the last.
                if (Math.Abs(step) > tol)
                {
                    upper += step;
                }
                else if (half > 0.0)
                {
                    upper += tol;
                }
                else
                {
                    upper -= tol;
                }
                fUpper = evaluator.EvaluateAt(upper);
                // Zero counts as non-positive; when the new value shares other's sign, other
                // becomes the previous estimate so a sign change stays between upper and other.
                if ((fUpper > 0.0 && fOther > 0.0) || (fUpper <= 0.0 && fOther <= 0.0))
                {
                    other = lower;
                    fOther = fLower;
                    previousStep = upper - lower;
                    step = previousStep;
                }
            }
        }

        /// <summary>
        /// Axis 1 uses root, any other value uses mirror. Example: Position.X 5, curve X 2, start.X
        /// 0, end.X 6 gives fraction (5 - 2 - 0) / 6 = 0.5. Equal start and end X divide by zero.
        /// </summary>
        public Vector3D Interpolate(Vector3D start, Vector3D end, int axis)
        {
            Vector3D a = ((axis != 1) ? this.MirrorPoint() : this.RootPoint());
            double negatedPointX = -a.X;
            double fraction = (this.Position.X + negatedPointX - start.X) / (end.X - start.X);
            return start + fraction * (end - start);
        }

        public Vector3D GetResultPosition()
        {
            return this.PlanarPoint(this.result);
        }

        /// <summary>
        /// Ties in Z go to root; moving Position shifts every later PointAt.
        /// </summary>
        public void UpdateBracket(Vector3D start, Vector3D end)
        {
            Vector3D vector3D = this.Interpolate(start, end, 1);
            Vector3D vector3D2 = this.Interpolate(start, end, 2);
            bool rootIsHigher = vector3D.Z >= vector3D2.Z;
            if (rootIsHigher)
            {
                this.result = this.root.Clone();
            }
            else
            {
                this.result = this.mirror.Clone();
                vector3D = vector3D2;
            }
            this.Position = vector3D;
        }

        private Vector3D RootPoint()
        {
            return this.PointAt(this.root);
        }

        private Vector3D MirrorPoint()
        {
            return this.PointAt(this.mirror);
        }

        /// <summary>
        /// Ellipse point plus offset times the unit normal there.
        /// </summary>
        private Vector3D PointAt(ParametricPoint point)
        {
            Vector3D a = this.PlanarPoint(point);
            Vector3D b = this.offset * this.Direction(point);
            return a + b;
        }

        private Vector3D PlanarPoint(ParametricPoint point)
        {
            Vector3D vector3D = new Vector3D(this.Position.X, this.Position.Y, this.Position.Z);
            vector3D.X += this.scaleX * point.X;
            vector3D.Y += this.scaleY * point.Y;
            return vector3D;
        }

        private Vector3D Direction(ParametricPoint point)
        {
            // (scaleY·X, scaleX·Y) is the ellipse's normal direction at (scaleX·X, scaleY·Y).
            Vector3D vector3D = new Vector3D(this.scaleY * point.X, this.scaleX * point.Y, 0.0);
            vector3D = Vector3DExtensions.Normalized(vector3D);
            return vector3D;
        }

        /// <summary>
        /// Lifts a 2D point to 3D with Z 0; key1 and key2 do not affect the result.
        /// </summary>
        internal static System.Windows.Media.Media3D.Point3D ConvertToPoint3D(System.Windows.Point point, int key1, int key2)
        {
            return new System.Windows.Media.Media3D.Point3D(point.X, point.Y, 0);
        }

        /// <summary>
        /// Returns the constant names of the given enum type; key1 and key2 do not affect the
        /// result.
        /// </summary>
        internal static string[] GetEnumNames(System.Type type, int key1, int key2)
        {
            return System.Enum.GetNames(type);
        }
    }
}
