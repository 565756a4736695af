/*
 * Keeps a list of contour paths and, beside it, one point strip per contour, and draws those
 * strips through a renderer created from the manager's device. Opacity() rebuilds every strip from
 * the contours, turning each Point3D into a float Vector3 with Z negated. Commit, RemoveFaceAt and
 * CanTransform call it, while AddContour appends a single strip. The strip list is swapped and
 * drawn under lock(this). Drawing happens only once loaded is set, by ReadExtra, SetLoaded or
 * copying.
 */
using SlimDX;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{

	public class MeshBody : Shape2, IDisposable
	{

		/// <summary>
		/// Contours with fewer than two points get no strip, so an index here does not match the
		/// same index in contours.
		/// </summary>
		private List<Vector3[]> lines;
		/// <summary>
		/// Source geometry for the strips; changing it directly leaves the strips stale until
		/// Opacity() runs.
		/// </summary>
		private List<SegmentPath> contours;
		/// <summary>
		/// Invalidate2 draws nothing while this is false.
		/// </summary>
		private bool loaded;
		private RenderableBase renderer;

		public List<SegmentPath> Points2()
		{
			// Hands out the live list rather than a copy.
			return this.contours;
		}

		public void SetLoaded(bool value)
		{
			this.loaded = value;
		}

		public MeshBody(string name, GeometryManager manager, bool initialize = true)
		 : base(name, manager, initialize)
		{
			this.contours = new List<SegmentPath>();
			this.LayoutState = ShapeKind.Mesh;
			// A label still equal to this fixed value is replaced by a localized prefix, a
			// separator and the next LayoutBase index, so each new mesh gets a numbered name.
			if (this.Label == StringDecoder.DecodeString4(877434034))
			{
				this.Label = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString3(1195819544)) + StringDecoder.ResolveString3(1195819547) + LayoutBase.NextIndex().ToString();
			}
			this.ActiveFlag = true;
			this.renderer = manager.Device().CreateSurface();
			this.renderer.Opacity = 3.0;
			this.lines = new List<Vector3[]>();
		}

		/// <summary>
		/// Drawing is switched off before the renderer is released, and the field is nulled so a
		/// second Dispose releases nothing.
		/// </summary>
		public override void Dispose()
		{
			this.DisableDrawing();
			if (this.renderer != null)
			{
				this.Context.Device().ReleaseRenderer(this.renderer);
			}
			this.renderer = null;
		}

		private void DisableDrawing()
		{
			this.Enabled = false;
		}

		public override GeometryManager Settings()
		{
			return base.Settings();
		}

		/// <summary>
		/// The same manager returns early; otherwise a fresh surface is created from the new
		/// manager's device.
		/// </summary>
		public override void Settings(GeometryManager value)
		{
			if (this.Context == value)
			{
				return;
			}
			base.Settings(value);
			this.renderer = this.Context.Device().CreateSurface();
			this.renderer.Opacity = 3.0;
		}

		/// <summary>
		/// The new strips are built outside the lock and swapped in whole, so Invalidate2 never
		/// sees a half-filled list. For example, the points (1,2,3),(4,5,6) become the strip
		/// (1,2,-3),(4,5,-6), and a one-point contour is skipped.
		/// </summary>
		public void Opacity()
		{
			this.DisableDrawing();
			List<Vector3[]> rebuilt = new List<Vector3[]>();
			foreach (SegmentPath contour in this.contours)
			{
				List<Point3D> list = contour.GetPointList();
				if (list.Count <= 1)
				{
					continue;
				}
				Vector3[] strip = new Vector3[list.Count];
				int pointIndex = 0;
				foreach (Point3D point3D in list)
				{
					strip[pointIndex++] = new Vector3((float)point3D.X, (float)point3D.Y, (float)(-(float)point3D.Z));
				}
				rebuilt.Add(strip);
			}
			lock (this)
			{
				this.lines.Clear();
				this.lines.AddRange(rebuilt);
			}
			this.Enabled = true;
			// Bounds come from the contours, not the float strips.
			this.Bounds3D = PanelExtensions.GetBounds(this.contours);
		}

		public override bool Commit()
		{
			this.Opacity();
			// Strips are rebuilt before the base commit runs.
			return base.Commit();
		}

		protected override Rect3D GetBounds3D()
		{
			// An empty box is treated as stale, so each contour's cached bounds are reset before
			// the box is recomputed.
			if (this.Bounds3D.IsEmpty)
			{
				foreach (SegmentPath contour in this.contours)
				{
					contour.ResetBounds();
				}
				this.Bounds3D = PanelExtensions.GetBounds(this.contours);
			}
			return this.Bounds3D;
		}

		public void AddContour(SegmentPath contour)
		{
			// The contour is kept even when it is too short for a strip.
			this.contours.Add(contour);
			List<Point3D> list = contour.GetPointList();
			if (list.Count <= 1)
			{
				return;
			}
			Vector3[] strip = new Vector3[list.Count];
			int pointIndex = 0;
			foreach (Point3D point3D in list)
			{
				strip[pointIndex++] = new Vector3((float)point3D.X, (float)point3D.Y, (float)(-(float)point3D.Z));
			}
			lock (this)
			{
				this.lines.Add(strip);
			}
		}

		public void RemoveFaceAt(int index)
		{
			lock (this)
			{
				// The contour itself is removed and the strips rebuilt, so it does not come back
				// later.
				this.contours.RemoveAt(index);
			}
			this.Opacity();
		}

		protected override object CreateInstance(bool initialize)
		{
			// Strips are cloned array by array and contours copied through CopyPanels, so the copy
			// shares no arrays with this mesh.
			MeshBody copy = new MeshBody(StringDecoder.DecodeString5(1122166639), this.Context, initialize);
			copy.loaded = this.loaded;
			foreach (Vector3[] array in this.lines)
			{
				copy.lines.Add((Vector3[])array.Clone());
			}
			copy.contours.AddRange(PanelExtensions.CopyPanels(this.contours));
			return copy;
		}

		protected override void OnCopied(Shape2 source)
		{
			// Throws InvalidCastException if the source is not a MeshBody.
			MeshBody sourceBody = (MeshBody)source;
			this.loaded = sourceBody.loaded;
			lock (this)
			{
				this.lines.Clear();
				foreach (Vector3[] array in sourceBody.lines)
				{
					this.lines.Add((Vector3[])array.Clone());
				}
				this.contours.Clear();
				this.contours.AddRange(PanelExtensions.CopyPanels(sourceBody.contours));
			}
			base.OnCopied(source);
		}

		protected override Shape2 CreateSnapshot()
		{
			// The snapshot starts with no contours or strips.
			return new MeshBody(StringDecoder.ResolveString3(1195819591), this.Context, true);
		}

		public override void UpdateLayout()
		{
			this.Invalidate2();
		}

		public override void Invalidate2()
		{
			if (this.loaded && this.Enabled)
			{
				Color4 color = new Color4(LayerRegistry.ToColor(this.FillColor));
				// The lock is held for the whole draw, so a rebuild waits until every strip has
				// been drawn.
				lock (this)
				{
					foreach (Vector3[] points in this.lines)
					{
						this.renderer.Draw(points, color);
					}
				}
			}
		}

		protected override void OnReset()
		{
			base.OnReset();
		}

		protected override bool CanTransform(Matrix3D matrix)
		{
			// Every arc is transformed in place, the strips are rebuilt, and the method then
			// returns false.
			foreach (SegmentPath contour in this.contours)
			{
				foreach (Arc2 arc in contour)
				{
					arc.Transform(matrix);
				}
			}
			this.Opacity();
			return false;
		}

		public override int GetCount()
		{
			return 1;
		}

		public override string GetLabel(int index)
		{
			return StringDecoder.DecodeString2(673209579);
		}

		public override object GetAttribute(int index)
		{
			// The index is ignored, and the single attribute is the contour count.
			return this.contours.Count;
		}

		public override bool TryUpdate(int index, object value)
		{
			return base.TryUpdate(index, value);
		}

		protected override void ReadExtra(BinaryReader reader, string key, DrillDocument document)
		{
			// Contours are replaced only for this key. Loaded is set for any key, but the strips
			// are not rebuilt here.
			if (key != null && key == StringDecoder.DecryptString(65597298))
			{
				this.contours = new List<SegmentPath>();
				PanelExtensions.ReadPanels(this.contours, reader);
			}
			this.RefreshIfNeeded();
			this.loaded = true;
		}

		protected override void OnSave(BinaryWriter writer)
		{
			// A key string is written before the contours.
			writer.Write(StringDecoder.DecodeString(1266591389));
			PanelExtensions.WritePanels(this.contours, writer);
		}

		[SecuritySafeCritical]
		static MeshBody()
		{
			Bootstrap.Initialize();
		}

		internal static void SetVectorX(ref Vector3D vector, double x, int key1, int key2)
		{
			while ((key2 ^ key1) != 71)
			{
			}
			vector.X = x;
		}

		internal static void SetWindowStyle(Window window, WindowStyle style, int key1, int key2)
		{
			while ((key2 ^ key1) != 71)
			{
			}
			window.WindowStyle = style;
		}
	}
}
