using SlimDX;

namespace Geometry
{
    public static partial class VectorExtensions
    {
        /// <summary>
        /// The name the camera code calls TransformPointFromMatrix by.
        /// </summary>
        public static Vector3 TransformByMatrix(Matrix matrix, Vector3 vector)
        {
            return TransformPointFromMatrix(matrix, vector);
        }
    }
}
