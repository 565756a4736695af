/*
 * Orders RouteConnector2 values by ascending Measure() and wraps SlimDX MatrixStack and WPF
 * Matrix3D operations in static methods that forward to the underlying call and return its result.
 */
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using SlimDX;
using SlimDX.Direct3D9;

#pragma warning disable 0168
#pragma warning disable 0219
#pragma warning disable 0618
namespace Geometry
{
    public class MatrixStackHelper : IComparer<RouteConnector2>
    {
        /// <summary>
        /// Sorts ascending by Measure(); equal measures return 0, so an unstable sort may leave
        /// ties in any order.
        /// </summary>
        public int Compare(RouteConnector2 first, RouteConnector2 second)
        {
            if(first.Measure() < second.Measure())
            {
                return -1;
            }
            else if(first.Measure() > second.Measure())
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        internal static Result PopMatrix(MatrixStack stack, int first, int second)
        {
            return stack.Pop();
        }

        internal static Result ApplyAxisRotation(MatrixStack stack, Vector3 axis, float angle, int first, int second)
        {
            return stack.RotateAxis(axis, angle);
        }

        /// <summary>
        /// Matrix3D is a struct, so ref lets Invert change the caller's matrix in place.
        /// </summary>
        internal static void InvertMatrix(ref Matrix3D matrix, int first, int second)
        {
            matrix.Invert();
        }
    }
}
