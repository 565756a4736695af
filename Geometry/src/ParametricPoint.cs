/*
 * Holds a unit direction (X, Y) driven by a scalar parameter. SetParameter wraps the value and
 * walks a diamond through (1,0), (0,1), (-1,0), (0,-1) before normalising, so each unit covers a
 * quarter turn.
 */
using System.Windows.Media.Media3D;


namespace Geometry
{
	public class ParametricPoint {

        public double X;
        public double Y;
        private double parameter;

        public double GetParameter()
        {
            return this.parameter;
        }

        public void SetParameter(double value)
        {
            this.parameter = value;
            this.Update();
        }

        private void Update()
        {
            double t = this.parameter;
            // Wraps into [0, 4]; 4 itself stays and maps to (1, 0) like 0.
            while (t > 4.0)
            {
                t -= 4.0;
            }
            while (t < 0.0)
            {
                t += 4.0;
            }
            // t = 0.5 gives (0.5, 0.5) and t = 2.5 gives (-0.5, -0.5) before normalising.
            Vector3D direction = new Vector3D(t < 2.0 ? 1.0 - t : t - 3.0, t < 3.0 ? (t > 1.0 ? 2.0 - t : t) : t - 4.0, 0.0);
            direction = Vector3DExtensions.Normalized(direction);
            this.X = direction.X;
            this.Y = direction.Y;
        }

        /// <summary>
        /// Copies the parameter without recomputing X and Y.
        /// </summary>
        public ParametricPoint Clone()
        {
            ParametricPoint newPoint = new ParametricPoint();
            newPoint.X = this.X;
            newPoint.Y = this.Y;
            newPoint.parameter = this.parameter;
            return newPoint;
        }

        internal static System.Windows.Input.MouseButtonState GetLeftButtonState(System.Windows.Input.MouseEventArgs args, int key1, int key2)
        {
            return args.LeftButton;
        }
    }

}
