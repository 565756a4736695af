using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using SlimDX;
using SlimDX.Direct3D9;

namespace Geometry
{
	public class IndexBufferManager : BufferManager
	{
		private D3DDevice d3dDevice;
		public IndexBufferManager(D3DFontHost device)
			: base(device)
		{
			this.d3dDevice = (D3DDevice)device;
		}
		protected override BufferBase CreateBufferCore(int count1, int count2, bool inv)
		{
			// count2 becomes the base index and inv selects 16-bit indices.
			return new D3DIndexBuffer(d3dDevice, count1, count2, inv);
		}
	}
}
