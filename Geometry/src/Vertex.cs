/*
 * Holds a vertex's position, direction, texture coordinate and packed ARGB colour. Positions and
 * directions are stored with Z negated, which mirrors them across the XY plane. Equality and
 * hashing cover all four members. GetSizeInBytes reports the marshalled size of this layout.
 */
using System;
using SlimDX;
using SlimDX.Direct3D9;

namespace Geometry
{
    public struct Vertex : IEquatable<Vertex>
    {
        public SlimDX.Vector3 Position;
        public SlimDX.Vector3 Direction;
        public SlimDX.Vector2 TexCoord;
        private int color;

        public int Color
        {
            get
            {
                return this.color;
            }
            set
            {
                this.color = value;
            }
        }

        public void SetPositionZ(float z)
        {
            // The stored value is the negation, so SetPositionZ(2) leaves Position.Z at -2.
            this.Position.Z = -z;
        }
        /// <summary>
        /// Negating Z again undoes the stored flip and returns the coordinates the caller
        /// originally supplied.
        /// </summary>
        public Vector3 GetMirroredPosition()
        {
            return new Vector3(this.Position.X, this.Position.Y, -this.Position.Z);
        }
        public void SetDirection(Vector3 direction)
        {
            // Only Z is flipped; X and Y are copied unchanged, the same as for positions.
            this.Direction.X = direction.X;
            this.Direction.Y = direction.Y;
            this.Direction.Z = -direction.Z;
        }
        public void SetDirectionComponents(float x, float y, float z)
        {
            this.Direction.X = x;
            this.Direction.Y = y;
            this.Direction.Z = -z;
        }

        public void SetTexCoord(float u, float v)
        {
            this.TexCoord.X = u;
            this.TexCoord.Y = v;
        }
        public void SetTexCoordU(float u)
        {
            this.TexCoord.X = u;
        }
        public void SetTexCoordV(float v)
        {
            this.TexCoord.Y = v;
        }
        public void SetColor(System.Windows.Media.Color value)
        {
            // Packs the channels as 0xAARRGGBB. For example A=255, R=16, G=32, B=48 gives
            // 0xFF102030. Any alpha of 128 or more sets bit 31, so the int is negative.
            this.Color = (int)value.A << 24 |
                         (int)value.R << 16 |
                         (int)value.G << 8 |
                         (int)value.B;
        }
        public void SetColorArgb(int argb)
        {
            this.Color = argb;
        }

        public Vertex(SlimDX.Vector3 position)
        {
            // A struct constructor must assign every field, including the private color, and this
            // zeroes them all before the explicit assignments.
            this = default(Vertex);
            this.Position = new Vector3(position.X, position.Y, -position.Z);
            this.Direction = default(Vector3);
            this.TexCoord = default(Vector2);
            // The colour comes from SweepShape.PickColor and is packed through SetColor.
            this.SetColor(SweepShape.PickColor(949, 930));
        }

        public Vertex(float x, float y, float z, float dx, float dy, float dz, float u, float v, int color)
        {
            this = default(Vertex);
            // Both z and dz arrive as caller-side values and are negated here, as in the setters.
            this.Position = new Vector3(x, y, -z);
            this.Direction = new Vector3(dx, dy, -dz);
            this.TexCoord = new Vector2(u, v);
            this.Color = color;
        }

        public override int GetHashCode()
        {
            // Combines the member hashes by adding them; the sum wraps on overflow in the default
            // unchecked context. Vertices that are equal under Equals produce equal sums.
            return this.Position.GetHashCode() + this.Direction.GetHashCode() + this.TexCoord.GetHashCode() + this.Color.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // For a struct, base.GetType() reports Vertex, so only a boxed Vertex reaches the
            // unboxing cast.
            return obj != null && (!(obj.GetType() != base.GetType()) && this.Equals((Vertex)obj));
        }
        public bool Equals(Vertex other)
        {
            return this.Position == other.Position && this.Direction == other.Direction && this.TexCoord == other.TexCoord && this.Color == other.Color;
        }

        public static int GetSizeInBytes()
        {
            // This is the unmanaged size of the sequential layout: three floats, three floats, two
            // floats and one int, which totals 36 bytes.
            return System.Runtime.InteropServices.Marshal.SizeOf(typeof(Vertex));
        }
    }
}
