namespace Geometry
{
	public partial class ItemCollection2
	{
		/// <summary>
		/// The tool library: the callers read it under this name, the other versions' name for
		/// the list of tools (their ItemCollection2 is List&lt;CamOperation&gt;).
		/// </summary>
		public static ToolLibrary Instance
		{
			get { return ToolLibrary.Instance; }
		}

		internal static SlimDX.Matrix CreatePerspectiveMatrix(float left, float right, float bottom, float top, float znear, float zfar, int key1, int key2)
		{
			return SlimDX.Matrix.PerspectiveOffCenterLH(left, right, bottom, top, znear, zfar);
		}
	}
}
