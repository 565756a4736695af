/*
 * Holds a direction on the unit circle given by a parameter of period 4. Setting Parameter wraps
 * it into 0..4, walks a diamond through (1,0), (0,1), (-1,0) and (0,-1) one unit per quarter, and
 * normalises the result into X and Y. Example: 0.5 gives (0.5,0.5), which normalises to about
 * (0.707,0.707).
 */
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class TracePoint
    {
        public double X;
        public double Y;

        private double parameter;

        public double Parameter
        {
            get
            {
                return parameter;
            }
            set
            {
                parameter = value;
                Update();
            }
        }

        // maps the parameter (period 4) onto the unit circle
        private void Update()
        {
            double t = parameter;

            while (t > 4.0)
            {
                t -= 4.0;
            }
            while (t < 0.0)
            {
                t += 4.0;
            }

            Vector3D direction = new Vector3D(
                t < 2.0 ? 1.0 - t : t - 3.0,
                t < 3.0 ? (t > 1.0 ? 2.0 - t : t) : t - 4.0,
                0.0);
            direction = Vector3DExtensions.Normalized(direction);

            X = direction.X;
            Y = direction.Y;
        }

        public TracePoint Clone()
        {
            TracePoint copy = new TracePoint();
            copy.X = this.X;
            copy.Y = this.Y;
            // The field is copied directly, so X and Y set without Parameter survive the copy.
            copy.parameter = this.parameter;
            return copy;
        }

        public TracePoint()
        {
        }
    }
}
