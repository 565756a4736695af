using System.Net;

namespace Geometry
{
	/// <summary>
	/// The helper other classes call on ExtrudedSolid, copied from ExtrudedSolid.cs: the operation
	/// itself belongs to the other version's workbook and stays out of the build (not-built.txt).
	/// </summary>
	public partial class ExtrudedSolid
	{
		internal static ServicePoint GetServicePoint(HttpWebRequest request, int key1, int key2)
		{
			return request.ServicePoint;
		}
	}
}
