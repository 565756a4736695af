/*
 * Turns a scalar parameter into a direction: SetParameter stores it and recomputes X and Y, while
 * Clone copies all three fields without recomputing.
 */
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class Point2D
    {
        public double X;
        public double Y;
        private double m_parameter;

        public double GetParameter()
        {
            return m_parameter;
        }

        public void SetParameter(double value)
        {
            m_parameter = value;
            this.Update();
        }

        /// <summary>
        /// The parameter is wrapped into 0..4, so 5.5 and 1.5 give the same X and Y.
        /// </summary>
        private void Update()
        {
            double dbl = m_parameter;

            while (dbl > 4.0)
            {
                dbl -= 4.0;
            }

            while (dbl < 0.0)
            {
                dbl += 4.0;
            }

            // The wrapped value walks a diamond with straight edges, before
            // VectorGeometry.Normalized is applied: 0 gives (1,0), 1 gives (0,1), 2 gives (-1,0)
            // and 3 gives (0,-1).
            Vector3D _nvec = new Vector3D(dbl < 2.0 ? 1.0 - dbl : dbl - 3.0, dbl < 3.0 ? dbl > 1.0 ? 2.0 - dbl : dbl : dbl - 4.0, 0.0);
            _nvec = VectorGeometry.Normalized(_nvec);
            X = _nvec.X;
            Y = _nvec.Y;
        }

        public Point2D Clone()
        {
            Point2D _props = new Point2D();
            _props.X = X;
            _props.Y = Y;
            _props.m_parameter = m_parameter;

            return _props;
        }
    }
}
