/*
 * Stores one vertex as a position plus a color packed into an int, alpha in the top byte. Each
 * constructor negates Z and converts its inputs. Two vertices are equal only when both position
 * and color match. Stride reports the marshaled size of one vertex.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Media.Media3D;
using SlimDX;

using MediaColor = System.Windows.Media.Color;

namespace Geometry
{
    public partial struct ColoredVertex : IEquatable<ColoredVertex>
    {
        private Vector3 position;

        private int color;

        public Vector3 Position
        {
            get { return this.position; }
            set { this.position = value; }
        }

        /// <summary>
        /// Color packed as ARGB
        /// </summary>
        public int Color
        {
            get { return this.color; }
            set { this.color = value; }
        }

        /// <summary>
        /// Size of a vertex in bytes
        /// </summary>
        public static int Stride
        {
            get { return Marshal.SizeOf(typeof(ColoredVertex)); }
        }

        public ColoredVertex(Point3D position, int color)
            : this()
        {
            // Z is negated, so the point (1, 2, 3) is stored as (1, 2, -3).
            this.Position = new Vector3((float)position.X, (float)position.Y, -(float)position.Z);
            this.Color = color;
        }

        public ColoredVertex(Vector3 position, MediaColor color)
            : this()
        {
            this.Position = new Vector3(position.X, position.Y, -position.Z);
            // Packs ARGB, so A=255, R=16, G=32, B=48 gives 0xFF102030; any alpha of 128 or more
            // makes the int negative.
            this.Color = (color.A & 255) << 24 | (color.R & 255) << 16 | (color.G & 255) << 8 | color.B & 255;
        }

        public ColoredVertex(Point3D position, MediaColor color)
            : this()
        {
            this.Position = new Vector3((float)position.X, (float)position.Y, -(float)position.Z);
            this.Color = (color.A & 255) << 24 | (color.R & 255) << 16 | (color.G & 255) << 8 | color.B & 255;
        }

        public override int GetHashCode()
        {
            // Equal vertices have equal positions and colors, so their summed hashes also match.
            return this.Position.GetHashCode() + this.Color.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            // Rejects boxed values of other types before the unboxing cast below.
            if (this.GetType() != obj.GetType())
                return false;
            return this.Equals((ColoredVertex)obj);
        }

        public bool Equals(ColoredVertex other)
        {
            if (this.Position == other.Position)
                return this.Color == other.Color;
            return false;
        }

        public override string ToString()
        {
            // Only the position is shown; the color is left out.
            return this.Position.ToString();
        }
    }
}
