using System;
using System.Collections;
using System.IO;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// Accepts the section so it is listed, but reads nothing; its pairs are skipped by the
	/// document loop.
	/// </summary>
	public class ProjectionSection : LayoutSection
	{
		public override void ReadSection(string[] lines)
		{
		}
		public override void ReadSection(StreamReader reader)
		{
		}
		public ProjectionSection(LayoutDocument document) : base(document)
		{
		}
		internal static IEnumerator GetItemEnumerator(Array array, int key1, int key2)
		{
			return array.GetEnumerator();
		}
		internal static Vector3D ScaleVector(double factor, Vector3D vector, int key1, int key2)
		{
			return factor * vector;
		}
		/// <summary>
		/// Returns the credentials of the current process's security context.
		/// </summary>
		internal static System.Net.ICredentials GetDefaultCredentials(int key1, int key2)
		{
			return System.Net.CredentialCache.DefaultCredentials;
		}
		internal static SlimDX.Vector3 UnprojectVector(SlimDX.Vector3 vector, float x, float y, float width, float height, float minZ, float maxZ, SlimDX.Matrix worldViewProjection, int key1, int key2)
		{
			return SlimDX.Vector3.Unproject(vector, x, y, width, height, minZ, maxZ, worldViewProjection);
		}
	}
}
