/*
 * Holds one 3D point as a Vector3D and offers component accessors, copying constructors and two
 * tests that pass the stored vector to VectorGeometry; Box3D runs these tests before recording a
 * hit. The static helpers forward straight to Encoding, BinaryReader, Matrix and Mutex calls and
 * return their results.
 */
using System.IO;
using System.Security;
using System.Text;
using System.Threading;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class Position3D
	{
		private Vector3D vector;

		public double ReadX() {
			return vector.X;
		}

		public double ReadY() {
			return vector.Y;
		}

		public double ReadZ() {
			return vector.Z;
		}

		public void WriteX(double value) {
			this.vector.Z = value;
		}

		public Vector3D GetVector() {
			return vector;
		}

		public void SetVector(Vector3D value) {
			this.vector = value;
		}

		public Position3D() {
		}

		public Position3D(double x, double y, double z) {
			vector = new Vector3D(x, y, z);
		}

		/// <summary>
		/// Copies the X, Y and Z values into a new vector instead of keeping the argument.
		/// </summary>
		public Position3D(Vector3D source) {
			vector = new Vector3D(source.X, source.Y, source.Z);
		}

		/// <summary>
		/// Reads the source through its accessors, so the new instance keeps its own copy of the
		/// coordinates.
		/// </summary>
		public Position3D(Position3D source) {
			vector = new Vector3D(source.ReadX(), source.ReadY(), source.ReadZ());
		}

		public bool IsWithin(Vector3D first, Vector3D second) {
			return VectorGeometry.IntersectsPlane(this.vector, first, second);
		}

		public bool Overlaps(MeshFace face) {
			return VectorGeometry.IntersectsTriangle(this.vector, face);
		}

		public override string ToString() {
			return CylinderMeshBuilder.FormatText(StringDecoder.DecodeString5(1122166530), this.vector, 975, 913);
		}

		[SecuritySafeCritical]
		static Position3D() {
			Bootstrap.Initialize();
		}

		internal static byte[] EncodeString(Encoding encoding, string text, int key1, int key2) {
			return encoding.GetBytes(text);
		}

		internal static string ReadText(BinaryReader reader, int key1, int key2) {
			return reader.ReadString();
		}

		internal static System.Windows.Media.Matrix IdentityMatrix(int key1, int key2) {
			return System.Windows.Media.Matrix.Identity;
		}

		/// <summary>
		/// Mutex.OpenExisting throws when no mutex of that name exists; it never creates one.
		/// </summary>
		internal static Mutex OpenNamedMutex(string name, int key1, int key2) {
			return Mutex.OpenExisting(name);
		}
	}
}
