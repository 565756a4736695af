/*
 * Defines a value-type record holding two 3D positions and one texture coordinate, laid out
 * sequentially so its byte size can be taken with Marshal.SizeOf. The constructor negates the Z of
 * both positions, and equality and hashing compare all three fields by value.
 */
using System;
using System.Runtime.InteropServices;
using SlimDX;

namespace Geometry
{
    [StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct Triangle2 : IEquatable<Triangle2> 
    {
        public Vector3 PositionA;
        public Vector3 PositionB;
        public Vector2 TexCoord;

        public Triangle2(Vector3 positionA, Vector3 positionB,
            Vector2 texCoord) 
            : this()
        {
            // Z is negated on the way in, so (1, 2, 3) is stored as (1, 2, -3); passing stored
            // positions back into this constructor would flip them again.
            this.PositionA = new Vector3(positionA.X, positionA.Y, -positionA.Z);
            this.PositionB = new Vector3(positionB.X, positionB.Y, -positionB.Z);
            this.TexCoord = texCoord;
        }

        public override int GetHashCode()
        {
            // The sum of the field hashes keeps equal values equal in hash, but swapping PositionA
            // and PositionB gives the same hash even though Equals then returns false.
            return PositionA.GetHashCode() +
                PositionB.GetHashCode() + TexCoord.GetHashCode();
        }


        public override bool Equals(object obj)
        {
            if(obj == null)
            {
                return false;
            }
            if(this.GetType() != obj.GetType())
            {
                return false;
            }
            return Equals((Triangle2)obj);
        }


        public bool Equals(Triangle2 other)
        {
            // The components are compared with the vector equality operators, so positions must
            // match exactly for Equals to be true.
            return this.PositionA == other.PositionA &&
                this.PositionB == other.PositionB && 
                this.TexCoord == other.TexCoord;
        }

        /// <summary>
        /// Returns the unmanaged byte size of the sequential layout, as the marshaller computes it.
        /// </summary>
        public static int MarshalSize()
        {
            return Marshal.SizeOf(typeof(Triangle2));
        }
    }
}
