/*
 * Defines two geometry data types: GeometryBuffer2, a plain holder of six corner positions and
 * three texture coordinates with static helpers that forward to WPF and file-system calls, and
 * Vertex, a sequentially laid out struct. Vertex stores position and normal with Z negated on
 * every write path, and GetPosition negates it back. Callers therefore pass and read ordinary
 * coordinates while the stored fields hold the flipped ones. The vertex colour is one packed ARGB
 * int.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Media;
using SlimDX;

namespace Geometry
{
    public class GeometryBuffer2
    {
        public Vector3 Corner1;

        public Vector3 Corner2;

        public Vector3 Corner3;

        public Vector3 Corner4;

        public Vector3 Corner5;

        public Vector3 Corner6;

        public Vector2 TexCoordA;

        public Vector2 TexCoordB;

        public Vector2 TexCoordC;

        public GeometryBuffer2()
        {
        }

        internal static char[] GetInvalidChars(int key1, int key2)
        {
            return System.IO.Path.GetInvalidFileNameChars();
        }

        internal static object GetSelectedItem(System.Windows.Controls.Primitives.Selector list, int key1, int key2)
        {
            return list.SelectedItem;
        }

        internal static System.Windows.Point GetTopLeft(ref System.Windows.Rect rect, int key1, int key2)
        {
            return rect.TopLeft;
        }

        /// <summary>
        /// Grows rect in place to the smallest rectangle enclosing both; rect is passed by ref
        /// because Rect is a struct and a copy would lose the change.
        /// </summary>
        internal static void UnionRect(ref System.Windows.Rect rect, System.Windows.Rect other, int key1, int key2)
        {
            rect.Union(other);
        }
    }
    
    /// <summary>
    /// Sequential layout keeps the fields in declaration order (Position, Normal, TexCoord, then
    /// the colour int), so Marshal.SizeOf gives 12 + 12 + 8 + 4 = 36 bytes.
    /// </summary>
    [StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
    public struct Vertex : IEquatable<Vertex>
    {
        public Vertex(Vector3 pos)
            : this()
        {
            // Z is flipped on the way in: pos (1, 2, 3) is stored as (1, 2, -3).
            this.Position = new Vector3(pos.X, pos.Y, -pos.Z);
            Normal = new Vector3();
            this.TexCoord = new Vector2();
            SetColor(Colors.White);
        }

        public Vertex(float x, float y, float z, float nx, float ny, float nz, float u, float v, int color)
            : this()
        {
            this.Position = new Vector3(x, y, -z);
            this.Normal = new Vector3(nx, ny, -nz);
            this.TexCoord = new Vector2(u, v);
            this.PackedColor = color;
        }

        public Vector3 Position;

        public Vector3 Normal;

        public Vector2 TexCoord;

        int packedColor;

        public int PackedColor
        {
            get { return packedColor; }
            set { packedColor = value; }
        }

        /// <summary>
        /// Sets the stored Z to -z, matching the flip the constructors apply.
        /// </summary>
        public void ResourceDisposer(float z)
        {
            Position.Z = -z;
        }

        public void SetPackedColor(int c)
        {
            PackedColor = c;
        }

        public void SetColor(Color c)
        {
            // Packs alpha, red, green and blue into bits 31-24, 23-16, 15-8 and 7-0; opaque white
            // gives 0xFFFFFFFF, which as an int is -1.
            PackedColor = ((((c.A & 255) << 24) | ((c.R & 255) << 16) | ((c.G & 255) << 8)) | (c.B & 255));
        }

        public Vector3 GetPosition()
        {
            return new Vector3(Position.X, Position.Y, -Position.Z);
        }

        public void SetNormal(Vector3 pos)
        {
            Normal.X = pos.X;
            Normal.Y = pos.Y;
            Normal.Z = -pos.Z;
        }

        public void SetNormalXYZ(float x, float y, float z)
        {
            Normal.X = x;
            Normal.Y = y;
            Normal.Z = -z;
        }

        public void SetTexCoord(float U, float V)
        {
            TexCoord.X = U;
            TexCoord.Y = V;
        }

        public void SetTexCoordU(float U)
        {
            TexCoord.X = U;
        }

        public void SetTexCoordV(float V)
        {
            TexCoord.Y = V;
        }

        public override int GetHashCode()
        {
            // Sums the component hashes, so vertices that Equals treats as equal get equal hashes.
            return Position.GetHashCode() + Normal.GetHashCode() + TexCoord.GetHashCode()+PackedColor.GetHashCode();
        }

        public override bool Equals(Object obj)
        {
            //Check for null and compare run-time types.
            if ((obj == null) || this.GetType() != obj.GetType())
                return false;

            return Equals((Vertex)obj);
        }

        public bool Equals(Vertex obj)
        {
            return Position == obj.Position && Normal == obj.Normal && TexCoord == obj.TexCoord && PackedColor == obj.PackedColor;
        }

        public static int SizeInBytes
        {
            get
            {
                return Marshal.SizeOf(typeof(Vertex));
            }
        }

        public static int GetSizeInBytes()
        {
            return SizeInBytes;
        }
    }
    
}
