/*
 * Holds a 3D matrix, a mesh state and seven doubles, and gives them value equality. Equals
 * compares the fields one by one, and GetHashCode combines all of them. The == and != operators
 * run helper checks first and fall back to Equals. GetMatrix returns the matrix, which starts as
 * default(Matrix3D).
 */
using System.Windows.Media.Media3D;

namespace Geometry
{
	public class MeshTransform
	{
		private Matrix3D _matrix;

		private MeshState _meshState;

		private double _value1;

		private double _value2;

		private double _value3;

		private double _value4;

		private double _value5;

		private double _value6;

		private double _value7;

		public MeshTransform()
		{
			_matrix = default(Matrix3D);
		}

		public Matrix3D GetMatrix()
		{
			return _matrix;
		}

		/// <summary>
		/// Returns false at the first field that differs, in this order: matrix, mesh state, five
		/// values through a helper, then the last two through object.Equals. A null argument, or
		/// one that is not a MeshTransform, also gives false.
		/// </summary>
		public override bool Equals(object obj)
		{
			MeshTransform other = obj as MeshTransform;
			if (other == null)
			{
				return false;
			}
			if (!CameraController.MatricesEqual(_matrix, other._matrix, 651, 685))
			{
				return false;
			}
			if (_meshState != other._meshState)
			{
				return false;
			}
			if (!PropertyGridControl.ObjectsEqual(_value1, other._value1, 731, 640))
			{
				return false;
			}
			if (!PropertyGridControl.ObjectsEqual(_value2, other._value2, 704, 667))
			{
				return false;
			}
			if (!PropertyGridControl.ObjectsEqual(_value3, other._value3, 481, 442))
			{
				return false;
			}
			if (!PropertyGridControl.ObjectsEqual(_value4, other._value4, 1009, 938))
			{
				return false;
			}
			if (!PropertyGridControl.ObjectsEqual(_value5, other._value5, 819, 872))
			{
				return false;
			}
			if (!object.Equals(_value6, other._value6))
			{
				return false;
			}
			return object.Equals(_value7, other._value7);
		}

		public override int GetHashCode()
		{
			// Each field's hash is multiplied by its own constant before the sum, so equal values
			// sitting in different fields tend to give different totals.
			int hash = 0;
			hash += 1000000007 * _matrix.GetHashCode();
			hash += 1000000009 * OperationList.GetHashCodeOf(_meshState, 223, 255);
			hash += 1000000021 * _value1.GetHashCode();
			hash += 1000000033 * _value2.GetHashCode();
			hash += 1000000087 * _value3.GetHashCode();
			hash += 1000000093 * _value4.GetHashCode();
			hash += 1000000097 * _value5.GetHashCode();
			hash += 1000000103 * _value6.GetHashCode();
			hash += 1000000123 * _value7.GetHashCode();
			return hash;
		}

		public static bool operator ==(MeshTransform left, MeshTransform right)
		{
			// If this first check succeeds, the method returns true. The next two return false
			// when either side matches null, so Equals runs only after all three checks fail.
			if (ResourceReader.ObjectsEqual(left, right, 1010, 903))
			{
				return true;
			}
			if (ResourceReader.ObjectsEqual(left, null, 131, 246))
			{
				return false;
			}
			if (ResourceReader.ObjectsEqual(right, null, 104, 29))
			{
				return false;
			}
			return left.Equals(right);
		}

		public static bool operator !=(MeshTransform left, MeshTransform right)
		{
			return !(left == right);
		}

		internal static bool HasMeshVertexColors(Assimp.ManagedAssimp.Mesh mesh, int index, int key1, int key2)
		{
			return mesh.hasVertexColors(index);
		}
	}
}
