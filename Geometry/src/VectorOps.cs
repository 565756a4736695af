using SlimDX;

namespace Geometry
{
    public static class VectorOps
    {
        internal static Vector3 Divide(Vector3 vector, float divisor, int key1, int key2)
        {
            return new Vector3(vector.X / divisor, vector.Y / divisor, vector.Z / divisor);
        }
    }
}
