/*
 * Vertex record of position, normal, texture coordinate and packed 32-bit colour, stored with the
 * Z components of position and normal negated. The constructors, the normal setters and
 * SetPositionZ all negate the incoming Z, and GetPositionFlipped negates it back, so callers pass
 * and read unflipped coordinates while the fields hold flipped ones. Equality compares all four
 * parts exactly, and the hash is built from the same four parts.
 */
using System;
using System.Runtime.InteropServices;
using SlimDX;
using System.Windows.Media;

namespace Geometry {
    public struct ColoredVertex2: IEquatable<ColoredVertex2> {
        /// <summary>
        /// These are public fields, so writing Position or Normal directly skips the Z negation
        /// that the setters and constructors apply.
        /// </summary>
        public Vector3 Position, Normal;
        public Vector2 TexCoord;
        int argb;

        /// <summary>
        /// Marshalled size in bytes, which is the stride of one vertex when vertices are laid out
        /// in unmanaged memory.
        /// </summary>
        public static int GetByteSize() {
            return Marshal.SizeOf(typeof(ColoredVertex2));
        }

        public int GetArgb() {
            return argb;
        }

        public void SetArgb(int value) {
            argb = value;
        }

        public void SetPositionZ(float z) {
            this.Position.Z = -z;
        }

        public Vector3 GetPositionFlipped() {
            return new Vector3(this.Position.X, this.Position.Y, -this.Position.Z);
        }

        public void SetNormal(Vector3 normal) {
            this.Normal.X = normal.X;
            this.Normal.Y = normal.Y;
            this.Normal.Z = -normal.Z;
        }

        public void SetNormalXyz(float x, float y, float z) {
            this.Normal.X = x;
            this.Normal.Y = y;
            this.Normal.Z = -z;
        }

        public void SetTexCoord(float u, float v) {
            this.TexCoord.X = u;
            this.TexCoord.Y = v;
        }

        public void SetTexCoordU(float u) {
            this.TexCoord.X = u;
        }

        public void SetTexCoordV(float v) {
            this.TexCoord.Y = v;
        }

        public void SetColor(Color color) {
            // Packs the channels as 0xAARRGGBB; for example A=255, R=16, G=32, B=48 gives
            // 0xFF102030, which is negative as an int because alpha fills the sign bit.
            this.SetArgb((color.A << 24) | (color.R << 16) | (color.G << 8) | color.B);
        }

        public void SetColorArgb(int value) {
            this.SetArgb(value);
        }

        public ColoredVertex2(Vector3 position) {
            // Zeroes every field first so the struct is fully assigned before SetColor, an
            // instance method, is called.
            this = new ColoredVertex2();
            this.Position = new Vector3(position.X, position.Y, -position.Z);
            this.Normal = new Vector3();
            TexCoord = new Vector2();
            this.SetColor(SceneLayer2.PickColor(569, 607));
        }

        public ColoredVertex2(float x, float y, float z, float normalX, float normalY, float normalZ, float u, float v, int argb) {
            this = new ColoredVertex2();
            this.Position = new Vector3(x, y, -z);
            this.Normal = new Vector3(normalX, normalY, -normalZ);
            this.TexCoord = new Vector2(u, v);
            this.SetArgb(argb);
        }

        public override int GetHashCode() {
            // Sums the component hashes, so equal vertices always hash alike, while distinct
            // vertices may still collide.
            return this.Position.GetHashCode() + this.Normal.GetHashCode() + this.TexCoord.GetHashCode() + this.GetArgb().GetHashCode();
        }

        public override bool Equals(object obj) {
            return obj == null ? false : this.GetType() != obj.GetType() ? false : this.Equals((ColoredVertex2)obj);
        }

        public bool Equals(ColoredVertex2 other) {
            return this.Position != other.Position ? false : this.Normal != other.Normal ? false : this.TexCoord != other.TexCoord ? false : this.GetArgb() == other.GetArgb();
        }
    }
}
