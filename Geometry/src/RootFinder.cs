/*
 * Finds a direction parameter at which the Y of a point offset by depth from a width-by-height
 * curve around Origin is zero, then picks a sign-mirrored partner direction whose Y is no larger
 * in size. Solve stores the root in m_viewfront and FindMirroredRoot fills m_viewback from it.
 * SelectBetter projects both offset points onto a segment, keeps the one with larger Z as m_view
 * and moves Origin there. GetChosenPosition reads m_view, so SelectBetter must run first.
 */
using System;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class RootFinder
    {
        public Vector3D Origin;

        /// <summary>
        /// Width and height scale a direction's X and Y; depth is the offset along GetNormal.
        /// </summary>
        private double m_width;
        private double m_height;
        private double m_depth;

        private double m_aspectratio;

        private Point2D m_viewfront;
        private Point2D m_viewback;
        /// <summary>
        /// Stays null until SelectBetter copies one of the two found directions.
        /// </summary>
        private Point2D m_view;

        public RootFinder(Vector3D origin, double width, double height, double depth)
        {
            this.Origin = origin;
            m_width = width;
            m_height = height;
            m_depth = depth;
            m_aspectratio = m_width / m_height;

            m_viewfront = new Point2D();
            m_viewback = new Point2D();
        }

        public int Solve()
        {
            int ret = 1;
            Point2D _viewf = new Point2D();
            Point2D _viewb = new Point2D();

            // Parameter 0 gives (1,0) and 3 gives (0,-1), so the search spans three quarters of
            // the turn; each end is checked for a root within 1e-10 first.
            _viewf.SetParameter(0.0);
            _viewb.SetParameter(3.0);

            if (Math.Abs(this.MeasureLength(_viewf)) < 1e-10)
            {
                this.m_viewfront = _viewf.Clone();
                this.FindMirroredRoot();
                return ret;
            }

            if (Math.Abs(this.MeasureLength(_viewb)) < 1e-10)
            {
                this.m_viewfront = _viewb.Clone();
                this.FindMirroredRoot();
                return ret;
            }

            double _z = this.FindRoot(_viewf.GetParameter(), _viewb.GetParameter(), 3e-16, 1e-10, this);
            this.m_viewfront.SetParameter(_z);
            this.FindMirroredRoot();
            return ret;
        }

        public double EvaluateAt(double parameter)
        {
            Point2D _props = new Point2D();
            _props.SetParameter(parameter);
            return this.MeasureLength(_props);
        }

        /// <summary>
        /// A root is a direction whose offset surface point lies on the plane Y = 0.
        /// </summary>
        public double MeasureLength(Point2D _props)
        {
            Vector3D _v = this.GetSurfacePoint(_props);
            return _v.Y;
        }

        /// <summary>
        /// Tries (X,-Y), (-X,Y) and (-X,-Y) in order, keeping the first whose |Y| is within 1e-10
        /// of the front's and which differs from the front by more than 1e-8. Failing all three,
        /// m_viewback equals m_viewfront. For a front of (1,0), (X,-Y) equals the front, so (-1,0)
        /// is tested next. Only X and Y are written, which is all GetSurfacePoint reads.
        /// </summary>
        private bool FindMirroredRoot()
        {
            double _limit = Math.Abs(this.MeasureLength(m_viewfront));

            m_viewback.X = m_viewfront.X;
            m_viewback.Y = -m_viewfront.Y;
            if (Math.Abs(this.MeasureLength(m_viewback)) < _limit + 1e-10 && this.IsDistinct())
            {
                return true;
            }

            m_viewback.X = -m_viewfront.X;
            m_viewback.Y = m_viewfront.Y;
            if (Math.Abs(this.MeasureLength(m_viewback)) < _limit + 1e-10 && this.IsDistinct())
            {
                return true;
            }

            m_viewback.X = -m_viewfront.X;
            m_viewback.Y = -m_viewfront.Y;
            if (Math.Abs(this.MeasureLength(m_viewback)) < _limit + 1e-10 && this.IsDistinct())
            {
                return true;
            }

            m_viewback.X = m_viewfront.X;
            m_viewback.Y = m_viewfront.Y;
            return Math.Abs(this.MeasureLength(m_viewback)) < _limit + 1e-10;
        }

        private bool IsDistinct()
        {
            return Math.Abs(m_viewback.X - m_viewfront.X) > 1e-08
                || Math.Abs(m_viewback.Y - m_viewfront.Y) > 1e-08;
        }

        /// <summary>
        /// Follows Brent's method: b is the current best estimate, c is the other end of the
        /// bracket and a is the previous b.
        /// </summary>
        private double FindRoot(double a, double b, double epsilon, double tolerance, RootFinder function)
        {
            double fa = function.EvaluateAt(a);
            double fb = function.EvaluateAt(b);
            double c = a;
            double fc = fa;
            double lastStep = b - a;
            double step = lastStep;

            while (true)
            {
                // Keeps b as the end with the smaller |f|, so b is what gets returned.
                if (Math.Abs(fc) < Math.Abs(fb))
                {
                    a = b;
                    b = c;
                    c = a;
                    fa = fb;
                    fb = fc;
                    fc = fa;
                }

                // tol1 combines the relative and absolute tolerances; xm is half the distance from
                // b to c.
                double tol1 = 2.0 * epsilon * Math.Abs(b) + tolerance;
                double xm = 0.5 * (c - b);

                if (Math.Abs(xm) <= tol1 || fb == 0.0)
                {
                    return b;
                }

                // Bisection is used when the last step was tiny or |f| did not shrink.
                if (Math.Abs(lastStep) < tol1 || Math.Abs(fa) <= Math.Abs(fb))
                {
                    lastStep = xm;
                    step = lastStep;
                }
                else
                {
                    double s = fb / fa;
                    double p;
                    double q;

                    // Inverse quadratic interpolation when a, b and c differ, otherwise a secant
                    // step; p is then made non-negative.
                    if (a != c)
                    {
                        q = fa / fc;
                        double r = fb / fc;
                        p = s * (2.0 * xm * a * (q - r) - (b - a) * (r - 1.0));
                        q = (q - 1.0) * (r - 1.0) * (s - 1.0);
                    }
                    else
                    {
                        p = 2.0 * xm * s;
                        q = 1.0 - s;
                    }

                    if (p > 0.0)
                    {
                        q = -q;
                    }
                    else
                    {
                        p = -p;
                    }

                    double oldStep = lastStep;
                    lastStep = step;

                    // The interpolated step is taken only if it stays within three quarters of the
                    // way toward c and is under half the step before last.
                    if (2.0 * p < 3.0 * xm * q - Math.Abs(tol1 * q) && p < Math.Abs(0.5 * oldStep * q))
                    {
                        step = p / q;
                    }
                    else
                    {
                        lastStep = xm;
                        step = lastStep;
                    }
                }

                a = b;
                fa = fb;

                // A step within tol1 is replaced by tol1 toward c, so b always moves at least that
                // far.
                if (Math.Abs(step) > tol1)
                {
                    b += step;
                }
                else if (xm > 0.0)
                {
                    b += tol1;
                }
                else
                {
                    b -= tol1;
                }

                fb = function.EvaluateAt(b);

                // When f(b) and f(c) share a sign, with zero counted as negative, c moves to a so
                // that the bracket keeps a sign change.
                if ((fb > 0.0 && fc > 0.0) || (fb <= 0.0 && fc <= 0.0))
                {
                    c = a;
                    fc = fa;
                    lastStep = b - a;
                    step = lastStep;
                }
            }
        }

        /// <summary>
        /// Returns the point on the line through start and end whose X equals Origin.X minus the
        /// surface point's X. With Origin.X 0, a surface X of 2, start.X -4 and end.X 0, t is 0.5,
        /// which gives the midpoint. A flag of 1 uses the front point, any other value the back.
        /// </summary>
        public Vector3D Interpolate(Vector3D start, Vector3D end, int flag)
        {
            Vector3D _vec;
            if (flag == 1)
            {
                _vec = this.GetFrontPoint();
            }
            else
            {
                _vec = this.GetBackPoint();
            }

            double _p = -_vec.X;
            double _t = (this.Origin.X + _p - start.X) / (end.X - start.X);

            return start + _t * (end - start);
        }

        public Vector3D GetChosenPosition()
        {
            return this.GetBasePoint(m_view);
        }

        /// <summary>
        /// Both candidates are computed before Origin changes. A tie in Z goes to the front, and
        /// the new Origin shifts every later base and surface point.
        /// </summary>
        public void SelectBetter(Vector3D start, Vector3D end)
        {
            Vector3D _v = this.Interpolate(start, end, 1);
            Vector3D _w = this.Interpolate(start, end, 2);

            if (_v.Z >= _w.Z)
            {
                this.m_view = m_viewfront.Clone();
                this.Origin = _v;
            }
            else
            {
                this.m_view = m_viewback.Clone();
                this.Origin = _w;
            }
        }

        private Vector3D GetFrontPoint()
        {
            return this.GetSurfacePoint(m_viewfront);
        }

        private Vector3D GetBackPoint()
        {
            return this.GetSurfacePoint(m_viewback);
        }

        private Vector3D GetSurfacePoint(Point2D _props)
        {
            return this.GetBasePoint(_props) + m_depth * this.GetNormal(_props);
        }

        private Vector3D GetBasePoint(Point2D _props)
        {
            Vector3D _vec = new Vector3D(this.Origin.X, this.Origin.Y, this.Origin.Z);
            _vec.X = _vec.X + m_width * _props.X;
            _vec.Y += m_height * _props.Y;
            return _vec;
        }

        /// <summary>
        /// For X and Y on the unit circle the base points lie on an ellipse with semi-axes width
        /// and height, and (height·X, width·Y) points along its outward normal.
        /// </summary>
        private Vector3D GetNormal(Point2D _props)
        {
            Vector3D _vec = new Vector3D(m_height * _props.X, m_width * _props.Y, 0.0);
            _vec = VectorGeometry.Normalized(_vec);
            return _vec;
        }
    }
}
