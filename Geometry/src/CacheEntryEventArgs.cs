using System;

namespace Geometry
{
	public class CacheEntryEventArgs : System.EventArgs
	{
		private Shape3D shape;
		private Toolpath toolpath;
		public Shape3D Shape
		{
			get
			{
				return this.shape;
			}
			set
			{
				this.shape = value;
			}
		}
		public Shape3D GetShape()
		{
			return this.shape;
		}
		public Toolpath Toolpath
		{
			get
			{
				return toolpath;
			}
			set
			{
				toolpath = value;
			}
		}
		/// <summary>
		/// Takes the toolpath before the shape, the reverse of the field order; both properties
		/// stay settable after construction.
		/// </summary>
		public CacheEntryEventArgs(Toolpath toolpath, Shape3D shape)
		{
			this.Shape = shape;
			this.Toolpath = toolpath;
		}
	}

	/// <summary>
	/// Handler for a toolpath's item events, which carry the toolpath and the operation.
	/// </summary>
	public delegate void CacheEntryEventHandler(object sender, CacheEntryEventArgs e);
}
