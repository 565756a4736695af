/*
 * Holds six corner positions and three texture coordinates as public mutable fields, with no logic
 * to fill or read them.
 */
using SlimDX;

namespace Geometry
{
    public class GeometryBuffer
    {
        public Vector3 Corner1;
        public Vector3 Corner2;
        public Vector3 Corner3;
        public Vector3 Corner4;
        public Vector3 Corner5;

        public Vector3 Corner6;

        public Vector2 TexCoord1;
        public Vector2 TexCoord2;
        public Vector2 TexCoord3;
    }
}
