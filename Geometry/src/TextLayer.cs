/*
 * BufferManager tracks every buffer made through CreateBuffer so that DisposeAll can dispose them
 * together and empty the list. CreateBufferCore is the overridable factory and returns null here.
 * TextLayer stores a font, a host, a transform, a visibility flag and an opacity for derived
 * renderers. Its MeasureText, DrawTextCore and Dispose are empty or return defaults here.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using SlimDX;
using SlimDX.Direct3D9;

namespace Geometry
{
	public partial class BufferManager
	{
		private D3DFontHost device;
		private List<BufferBase> buffers;
		public BufferManager(D3DFontHost device){
			this.device = device;buffers = new List<BufferBase>();
		}
		public void DisposeAll()
		{
			// Each tracked buffer is disposed first, and the list is cleared afterwards so that
			// later calls start from an empty list.
			using (List<BufferBase>.Enumerator enumerator = buffers.GetEnumerator()){while (enumerator.MoveNext()){BufferBase current = enumerator.Current;current.Dispose();
				}
			}
			buffers.Clear();}
		public BufferBase CreateBuffer(int count1, int count2, bool inv = false)
		{
			BufferBase result = CreateBufferCore(count1, count2, inv);
			// The buffer is recorded here so that DisposeAll disposes it later.
			buffers.Add(result);
			return result;
		}
		protected virtual BufferBase CreateBufferCore(int count1, int count2, bool inv = false)
		{
			return null;
		}
		public void ReleaseBuffer(BufferBase buffer){buffer.Dispose();}
	}
	public class TextLayer : IDisposable
	{
		protected System.Drawing.Font font;
		protected D3DFontHost device;
		protected Matrix3D transform;
		protected int opacity;
		private bool isVisible;
		public void SetTransform(Matrix3D value)
		{
			transform = value;
		}
		public bool GetIsVisible()
		{
			return isVisible;
		}
		public void SetIsVisible(bool value)
		{
			isVisible = value;
		}
		public int GetOpacity()
		{
			return opacity;
		}
		public void SetOpacity(int value)
		{
			opacity = value;
		}
		public TextLayer(D3DFontHost device, System.Drawing.Font font)
		{
			// A new layer starts visible, with an identity transform and opacity 0.
			this.font = font;this.device = device;transform = Matrix3D.Identity;SetIsVisible(true);opacity = 0;}
		public virtual void Dispose()
		{
		}
		public virtual Rect MeasureText(string str)
		{
			return default(Rect);
		}
		public void DrawText(string str, Color color, Point3D point)
		{
			// Only X and Y are passed on, so the point's Z is dropped.
			DrawTextCore(str, color, point.X, point.Y);
		}
		public virtual void DrawTextCore(string str, Color color, double x, double y
			)
		{
		}
	}
}
