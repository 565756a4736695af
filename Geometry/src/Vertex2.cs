/*
 * Defines a value-type record pairing a 3D position with a texture coordinate, sequentially laid
 * out so Marshal.SizeOf gives its unmanaged size. Fields are reached only through get and set
 * methods. Only the constructor negates Z, and equality and hashing compare both fields by value.
 */
using System;
using System.Runtime.InteropServices;
using SlimDX;

namespace Geometry
{
    [StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct Vertex2 : IEquatable<Vertex2>
    {
        Vector3 position;
        Vector2 texCoord;

        public Vector3 GetPosition()
        {
            return this.position;
        }

        /// <summary>
        /// Stores the value as given, with no Z negation, so a position set here is not flipped the
        /// way one passed to the constructor is.
        /// </summary>
        public void SetPosition(Vector3 value)
        {
            this.position = value;
        }

        public Vector2 GetTexCoord()
        {
            return texCoord;
        }

        public void SetTexCoord(Vector2 value)
        {
            texCoord = value;
        }

        public Vertex2(Vector3 position, Vector2 texCoord)
            : this()
        {
            // Z is negated here, so (4, 5, 6) becomes (4, 5, -6); copying GetPosition into a new
            // Vertex2 through this constructor flips the sign back.
            this.SetPosition(new Vector3(position.X, position.Y, -position.Z));
            this.SetTexCoord(texCoord);
        }

        public override int GetHashCode()
        {
            // Summing the two field hashes keeps equal vertices equal in hash, and unequal
            // vertices may still collide.
            return GetPosition().GetHashCode() +
                GetTexCoord().GetHashCode();
        }


        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (this.GetType() != obj.GetType())
            {
                return false;
            }
            return Equals((Vertex2)obj);
        }


        public bool Equals(Vertex2 other)
        {
            // Equal only when position and texture coordinate both match exactly under the vector
            // equality operators.
            return this.GetPosition() == other.GetPosition() &&
                GetTexCoord() == other.GetTexCoord();
        }

        public static int MarshalSize()
        {
            return Marshal.SizeOf(typeof(Vertex2));
        }
    }
}
