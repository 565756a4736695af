/*
 * Holds 3D line segments with a packed 32-bit color, and a list of geometry layers that can be
 * looked up or derived by layer id and color. Each ColoredLine constructor negates Z as it stores
 * the endpoints, so stored coordinates are mirrored from the input. SegmentList records its count
 * of non-child layers with SaveCount, so HasCountChanged can later report whether that count
 * differs. FindOrCreate appends a new layer derived from an existing layer that has the same id.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Windows.Media.Media3D;
using SlimDX;

namespace Geometry
{
    public struct ColoredLine : IEquatable<ColoredLine>
    {
        private Vector3 depart;
        private Vector3 arrive;
        private int color;

        public Vector3 GetStart()
        {
            return depart;
        }

        public void SetStart(Vector3 value)
        {
            depart = value;
        }

        public Vector3 GetEnd()
        {
            return arrive;
        }

        public void SetEnd(Vector3 value)
        {
            arrive = value;
        }

        public int GetColor()
        {
            return color;
        }

        public void SetColor(int value)
        {
            color = value;
        }

        public ColoredLine(Vector3 depart, Vector3 arrive, int color)
        {
            // Assigning default first lets the constructor call the setters, since every field of
            // a struct must be assigned before its instance methods can be used.
            this = default(ColoredLine);
            SetStart(new Vector3(depart.X, depart.Y, -depart.Z));
            SetEnd(new Vector3(arrive.X, arrive.Y, -arrive.Z));
            SetColor(color);
        }

        public ColoredLine(Point3D depart, Point3D arrive, Color color)
        {
            this = default(ColoredLine);
            SetStart(new Vector3((float)depart.X, (float)depart.Y, -(float)depart.Z));
            SetEnd(new Vector3((float)arrive.X, (float)arrive.Y, -(float)arrive.Z));
            // Packs the color as ARGB: A=255, R=0x10, G=0x20, B=0x30 gives 0xFF102030, which is
            // negative as an int because the alpha value fills the sign bit.
            SetColor((color.A << 24) | (color.R << 16) | (color.G << 8) | (color.B));
        }

        public ColoredLine(Point3D depart, Point3D arrive, int color)
        {
            this = default(ColoredLine);
            SetStart(new Vector3((float)depart.X, (float)depart.Y, -(float)depart.Z));
            SetEnd(new Vector3((float)arrive.X, (float)arrive.Y, -(float)arrive.Z));
            SetColor(color);
        }

        public override int GetHashCode()
        {
            // Sums the three component hashes, so equal lines give equal hashes, while distinct
            // lines can still collide.
            return GetStart().GetHashCode() + GetEnd().GetHashCode() + GetColor().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is ColoredLine && Equals((ColoredLine)obj);
        }

        public bool Equals(ColoredLine other)
        {
            return GetStart() == other.GetStart() && GetEnd() == other.GetEnd() && GetColor() == other.GetColor();
        }

        public static int SizeInBytes()
        {
            // Reports the marshaled size of the struct's field layout rather than its managed
            // size.
            return Marshal.SizeOf(typeof(ColoredLine));
        }
    }

    public class SegmentList : List<GeometryLayer>
    {
        /// <summary>
        /// Count of non-child layers taken at the last SaveCount call; it is zero until SaveCount
        /// has run.
        /// </summary>
        int initialCount;

        int CountNonChild()
        {
            int NewCount = 0;

            foreach (GeometryLayer hl in this)
            {
                if (hl.IsChild) continue;
                NewCount++;
            }
            return NewCount;
        }

        public bool HasCountChanged
        {
            get
            {
                return !(initialCount == CountNonChild());
            }
        }

        public void SaveCount()
        {
            initialCount = CountNonChild();
        }

        public GeometryLayer FindOrCreate(int layerid, Color color)
        {
            GeometryLayer background = null;
            GeometryLayer output = null;

            // The first layer with a matching ElementCount is kept as the template even when its
            // color differs, and only a later layer with the exact color is returned instead.
            foreach (GeometryLayer hl in this)
            {
                if (hl.ElementCount != layerid) continue;
                if (background == null) background = hl;
                if (hl.Color != color) continue;
                return hl;
            }

            // No layer carries this id, so there is nothing to derive from and the caller gets
            // null.
            if (background == null) return null;

            output = new GeometryLayer(background, color);
            Add(output);

            return output;
        }

        internal static int SmallerOf(int first, int second, int key1, int key2)
        {
            return System.Math.Min(first, second);
        }
    }
}
