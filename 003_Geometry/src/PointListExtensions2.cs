namespace Geometry {
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Media.Media3D;

    /// <summary>
    /// Helpers that grow a point list only with points not already in it, comparing coordinates
    /// exactly.
    /// </summary>
    public static class PointListExtensions2 {
        /// <summary>
        /// Linear scan, so adding n points one by one costs O(n²); the first match by exact X and Y
        /// equality stops the add.
        /// </summary>
        public static void AddUnique(this List<Point> points, Point point) {
            int num = 0;
            while (num < points.Count) {
                if (((point.X == points[num].X) && (point.Y == points[num].Y))) {
                    return;
                }
                num++;
            }
            points.Add(point);
        }

        /// <summary>
        /// Duplicates inside others are also dropped, since each add sees the points added before
        /// it.
        /// </summary>
        public static void AddUniqueRange(this List<Point> points, List<Point> others) {
            foreach (Point point in others) {
                points.AddUnique(point);
            }
        }
    }

    /// <summary>
    /// Vertex with position and packed ARGB color; field order and types set the layout that
    /// SizeInBytes reports.
    /// </summary>
    public struct ColoredVertex : IEquatable<ColoredVertex> {
        private SlimDX.Vector3 position;
        private int color;

        public SlimDX.Vector3 Position {
            get {
                return this.position;
            }
            set {
                this.position = value;
            }
        }

        public int Color {
            get {
                return this.color;
            }
            set {
                this.color = value;
            }
        }

        public ColoredVertex(Point3D point, int argb) {
            this = new ColoredVertex();
            // Z is negated when storing, so a point at Z = 2 becomes -2 in the vertex.
            this.Position = new SlimDX.Vector3(((float) point.X), ((float) point.Y), -((float) point.Z));
            this.Color = argb;
        }

        public ColoredVertex(SlimDX.Vector3 vector, System.Windows.Media.Color color) {
            this = new ColoredVertex();
            this.Position = new SlimDX.Vector3(vector.X, vector.Y, -vector.Z);
            // Packs channels as A<<24 | R<<16 | G<<8 | B; alpha 255 makes the int negative.
            this.Color = ((((color.A & 0xff) << 24) | ((color.R & 0xff) << 0x10)) | ((color.G & 0xff) << 8)) | (color.B & 0xff);
        }

        public ColoredVertex(Point3D point, System.Windows.Media.Color color) {
            this = new ColoredVertex();
            this.Position = new SlimDX.Vector3(((float) point.X), ((float) point.Y), -((float) point.Z));
            this.Color = ((((color.A & 0xff) << 24) | ((color.R & 0xff) << 0x10)) | ((color.G & 0xff) << 8)) | (color.B & 0xff);
        }

        public override int GetHashCode() {
            // Sum of hashes, so equal vertices always hash equal, as Equals requires.
            return (this.Position.GetHashCode() + this.Color.GetHashCode());
        }

        public override bool Equals(object obj) {
            if ((obj == null) || (this.GetType() != obj.GetType())) {
                return false;
            }
            if (!this.Equals((ColoredVertex) obj)) {
                return false;
            }
            return true;
        }

        public bool Equals(ColoredVertex other) {
            // Exact float comparison of positions; nearly equal vertices count as different.
            return ((this.Position == other.Position) && (this.Color == other.Color));
        }

        public static int SizeInBytes {
            get {
                return Marshal.SizeOf(typeof(ColoredVertex));
            }
        }

        public override string ToString() {
            return this.Position.ToString();
        }
    }
}
