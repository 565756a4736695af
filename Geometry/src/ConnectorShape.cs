/*
 * Draws a point-like marker as a single vertex, or as a small cross centred on its first point,
 * and exports it as a short line in PDF output. GPU meshes are cached in three static parallel
 * lists keyed by ActiveColor, so every instance with the same colour shares one mesh, and each
 * entry also records the camera zoom it was built for. Render looks up that cache, rebuilds it on
 * a miss or a zoom change, then translates and scales the device transform around the point.
 * Switching the static active flag empties the cache, because the cached meshes were built for the
 * other mode. Properties are read and written through numbered indices, and persistence stores the
 * point under a name tag.
 */
using PdfSharp.Drawing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using global::Geometry;

namespace Geometry
{
	public class ConnectorShape : PathNode
	{
		/// <summary>
		/// Chooses the drawing mode for every instance: true gives a four-vertex cross drawn as a
		/// line list, false gives one vertex drawn as a point list.
		/// </summary>
		private static bool isActive;

		/// <summary>
		/// The three lists are parallel: index i of each holds the mesh, its colour and the zoom it
		/// was built for. They must only be added to or cleared together.
		/// </summary>
		private static List<BufferSlice> sharedBuffers;

		private static List<Color> bufferColors;

		private static List<double> bufferScales;

		/// <summary>
		/// Half-length of the cross arms in screen units; BuildVertices divides it by the zoom.
		/// </summary>
		public double OffsetScale = 5.0;

		public static bool GetIsActive()
		{
			return global::Geometry.ConnectorShape.isActive;
		}

		public static void SetIsActive(bool value)
		{
			if (global::Geometry.ConnectorShape.isActive != value)
			{
				global::Geometry.ConnectorShape.isActive = value;
				// Cached meshes hold the vertex count of the old mode, so they are dropped and
				// rebuilt on the next Render.
				global::Geometry.ConnectorShape.ClearCache();
			}
		}

		static ConnectorShape()
		{
			StringDecoder.Initialize();
			global::Geometry.ConnectorShape.isActive = true;
			global::Geometry.ConnectorShape.sharedBuffers = new List<BufferSlice>();
			global::Geometry.ConnectorShape.bufferColors = new List<Color>();
			global::Geometry.ConnectorShape.bufferScales = new List<double>();
		}

		public override Rect ComputeBounds()
		{
			// Gives a zero-size rectangle at the minimum point, since the shape has no extent of
			// its own.
			return new Rect(this.GetMinPoint().X, this.GetMinPoint().Y, 0.0, 0.0);
		}

		public ConnectorShape(string name, BufferManager manager, bool register = true)
			: base(name, manager, register)
		{
			this.Index = manager.Device2().PointListType();
			this.Anchor = ShapeKind.None;
			this.CanHitTest = false;
			// When the given name equals a fixed stored string, it is replaced by a generated name
			// ending in the value returned by CadObject.IncrementLiveCount.
			if (PolylineVisual3D.StringEquals(this.Name, StringDecoder.DecodeString4(978986909), 325, 303))
			{
				this.Name = DocumentManager.Catalog.Translate(StringDecoder.ResolveCachedString(1265196636)) + StringDecoder.ResolveCachedString(1265196950) + CadObject.IncrementLiveCount().ToString();
			}
		}

		protected override object CreateInstance(bool register = true)
		{
			return new ConnectorShape(StringDecoder.DecodeString4(978986909), this.Style, register);
		}

		protected override void OnCopied(PathNode source)
		{
			if (source is ConnectorShape shape)
			{
				// Appends the first point of source to the point set of the same object, since the
				// pattern binds source itself.
				shape.GetPointSet().Add(source.GetPointSet().First());
			}
		}

		protected override PathNode CreateEmpty()
		{
			return new ConnectorShape(StringDecoder.DecodeString2(417595552), this.Style, true);
		}

		public static void ClearCache()
		{
			global::Geometry.ConnectorShape.bufferColors.Clear();
			global::Geometry.ConnectorShape.sharedBuffers.Clear();
			global::Geometry.ConnectorShape.bufferScales.Clear();
		}

		/// <summary>
		/// Index 0 and 1 set X or Y of the point and force Z to 0; index 2 moves the whole point.
		/// Index 3 returns false without calling base, while every other index reaches base and
		/// returns true.
		/// </summary>
		public override bool Invalidate(int index, object value)
		{
			switch (index)
			{
			case 0:
				this.Points[0] = new Point3D(CadObject.EvaluateOrDefault(value, this.Points[0].X), this.Points[0].Y, 0.0);
				break;
			case 1:
				this.Points[0] = new Point3D(this.Points[0].X, CadObject.EvaluateOrDefault(value, this.Points[0].Y), 0.0);
				break;
			case 2:
				this.MovePoint(0, ValueConverter.ToPoint3DOrDefault(value, this.Points[0]));
				break;
			case 3:
				// The redraw notification runs before the state change, and OnChanged and
				// UpdateLayout run after it, but only once the object is initialised.
				if (this.IsEnabled != (bool)value)
				{
					if (this.Initialized)
					{
						this.NotifyRedrawn();
					}
					this.IsEnabled = (bool)value;
					if (this.GetHostCanvas() != null)
					{
						this.FillColor = this.GetHostCanvas().FillColor;
					}
					if (this.Initialized)
					{
						this.OnChanged(EventArgs.Empty);
						this.UpdateLayout();
					}
				}
				return false;
			case 4:
				if (ChartModel.ColorsDiffer(ColorParser.Parse(value), this.FillColor, 693, 733))
				{
					if (this.Initialized)
					{
						this.NotifyRedrawn();
					}
					this.FillColor = ColorParser.Parse(value);
					if (this.Initialized)
					{
						this.OnChanged(EventArgs.Empty);
						this.UpdateLayout();
					}
				}
				break;
			}
			base.Invalidate(index, value);
			return true;
		}

		public override object GetValue(int index)
		{
			switch (index)
			{
			case 0:
				return this.Points.First().X;
			case 1:
				return this.Points.First().Y;
			case 3:
				return this.IsEnabled;
			case 4:
				return this.FillColor;
			default:
				return null;
			}
		}

		public override string GetLabel(int index)
		{
			switch (index)
			{
			case 0:
				return StringDecoder.DecryptString4(1188681442);
			case 1:
				return StringDecoder.DecodeString2(417595667);
			case 3:
				return StringDecoder.ResolveCachedString(1265196995);
			case 4:
				return StringDecoder.DecodeString3(1596659243);
			default:
				return StringDecoder.DecodeString4(978986909);
			}
		}

		public override int GetCount()
		{
			return 5;
		}

		public override int[] GetIndices()
		{
			// Index 2 (the point) is always exposed; index 4 (fill colour) appears only while
			// enabled.
			if (this.IsEnabled)
			{
				return new int[2]
				{
					2,
					4
				};
			}
			return new int[1]
			{
				2
			};
		}

		public override List<Polyline3D> GetSegments()
		{
			List<Polyline3D> list = new List<Polyline3D>();
			list.Add(this.Points.DeepCopy());
			return list;
		}

		protected override void RefreshGeometry()
		{
			// Builds a mesh only when no cached entry exists for this colour. The mesh size, 4 or
			// 1, must match the vertex count from BuildVertices for the current mode.
			if (!global::Geometry.ConnectorShape.bufferColors.Contains(this.ActiveColor))
			{
				if (!GetIsActive())
				{
					this.Key = this.Style.AllocateMesh(1, this.Style.Device2().VertexFormat(), false);
				}
				else
				{
					this.Key = this.Style.AllocateMesh(4, this.Style.Device2().VertexFormat(), false);
				}
				this.Style.UploadData(this.Key, this.BuildVertices());
				global::Geometry.ConnectorShape.sharedBuffers.Add(this.Key);
				global::Geometry.ConnectorShape.bufferColors.Add(this.ActiveColor);
				global::Geometry.ConnectorShape.bufferScales.Add(this.Style.Device2().Camera.Zoom());
			}
		}

		protected override void UpdateLayout()
		{
			this.ClipBounds = Layer3.ComputeBounds(840, 888);
			this.ComputeBounds2();
			base.UpdateLayout();
		}

		private ColoredVertex[] BuildVertices()
		{
			this.ComputeBounds2();
			if (!GetIsActive())
			{
				return new ColoredVertex[1]
				{
					new ColoredVertex(new Point3D(0.0, 0.0, 0.0), this.ActiveColor)
				};
			}
			// Dividing by zoom cancels the zoom scale that Render applies, so the cross keeps a
			// fixed screen size: OffsetScale 5 at zoom 2 gives arm 2.5, scaled back to 5.
			double armLength = this.OffsetScale / this.Style.Device2().Camera.Zoom();
			return new ColoredVertex[4]
			{
				new ColoredVertex(new Point3D(0.0 - armLength, 0.0, 0.0), this.ActiveColor),
				new ColoredVertex(new Point3D(armLength, 0.0, 0.0), this.ActiveColor),
				new ColoredVertex(new Point3D(0.0, armLength, 0.0), this.ActiveColor),
				new ColoredVertex(new Point3D(0.0, 0.0 - armLength, 0.0), this.ActiveColor)
			};
		}

		protected override void OnReset()
		{
			// Adds the marker child only once; OnPointChanged relies on Children[0] existing.
			if (this.Children.Count != 0)
			{
				return;
			}
			this.Children.Add(new ShapeMarker(this.Points.First(), this.Style));
		}

		private void UpdateVertexBuffer()
		{
			// Assumes the colour is already cached; Render calls this only after checking that the
			// index is not -1.
			int bufferIndex = global::Geometry.ConnectorShape.bufferColors.IndexOf(this.ActiveColor);
			this.Key = global::Geometry.ConnectorShape.sharedBuffers[bufferIndex];
			global::Geometry.ConnectorShape.bufferScales[bufferIndex] = this.Style.Device2().Camera.Zoom();
			this.Style.UploadIndexData(this.Key, this.BuildVertices());
		}

		public override void Render()
		{
			int bufferIndex = global::Geometry.ConnectorShape.bufferColors.IndexOf(this.ActiveColor);
			if (bufferIndex == -1)
			{
				// On a cache miss the mesh is built and nothing is drawn this frame.
				this.RefreshGeometry();
				return;
			}
			if (global::Geometry.ConnectorShape.bufferScales[bufferIndex] != this.Style.Device2().Camera.Zoom())
			{
				this.UpdateVertexBuffer();
			}
			this.Key = global::Geometry.ConnectorShape.sharedBuffers[bufferIndex];
			Point3D point3D = this.Points.First();
			// The push/pop pair keeps the point and zoom transform from leaking into later draws.
			// Vertices are built around the origin, so they are translated to the point and camera
			// offset, then scaled.
			this.Style.Device2().PushTransform();
			this.Style.Device2().LoadIdentity();
			this.Style.Device2().Translate(point3D);
			this.Style.Device2().Translate(this.Style.Device2().Camera.Offset());
			this.Style.Device2().Scale(this.Style.Device2().Camera.Zoom(), this.Style.Device2().Camera.Zoom(), 0.0);
			this.Style.Device2().ApplyTransform();
			if (global::Geometry.ConnectorShape.GetIsActive())
			{
				this.Style.SetIndexData(this.Key, this.Style.Device2().LineListType());
			}
			else
			{
				this.Style.SetIndexData(this.Key, this.Style.Device2().PointListType());
			}
			this.Style.Device2().PopTransform();
		}

		public override bool ContainsPoint(Point3D point)
		{
			// DefaultHeight is compared against the squared distance, so it acts as a squared
			// radius.
			return Point3DExtensions.DistanceSquared(point, this.Points.First()) < PathNode.DefaultHeight;
		}

		public override void OnPointChanged(int index, Point3D delta)
		{
			base.OnPointChanged(index, delta);
			Point3D value = this.Points[0];
			value.X += delta.X;
			value.Y += delta.Y;
			this.Points[0] = value;
			// Requires a child marker, which OnReset adds and OnPointMoved removes.
			this.Children[0].SetPosition(value);
			this.UpdateLayout();
		}

		protected override void OnPointMoved(int index, Point3D point)
		{
			this.Points[index] = point;
			this.Children.Clear();
			this.UpdateLayout();
			base.OnPointMoved(index, point);
		}

		public override List<Point3D> GetPoints(int index)
		{
			List<Point3D> list = new List<Point3D>();
			// Only index -1 returns the point; any other index gives an empty list.
			if (index == -1)
			{
				list.Add(this.Points.First());
			}
			return list;
		}

		protected override void LoadFromRecord(TaggedBinaryStore store)
		{
			int depth = store.GetDepth();
			// Reads at least one entry and stops once the store's depth drops below its starting
			// depth. Entries of kind 0 with the matching name add a point; other kind-0 entries go
			// to ReadIdentity.
			do
			{
				store.ReadNext();
				if (store.GetValueKind() == 0)
				{
					string text = store.GetCurrentName();
					if (text != null && PolylineVisual3D.StringEquals(text, StringDecoder.DecryptString3(871140276), 20, 126))
					{
						this.Points.Add(store.ReadPoint3D());
					}
					else
					{
						this.ReadIdentity(store);
					}
				}
			}
			while (store.GetDepth() >= depth);
		}

		protected override void ReadExtra(TaggedBinaryStore store)
		{
			store.WriteNamedValue(StringDecoder.DecodeString2(417595588), this.Points.First());
		}

		protected override void ReadCustomProperty(BinaryReader reader, string key, Document2 document)
		{
			string text = key;
			if (text == null)
			{
				return;
			}
			if (PolylineVisual3D.StringEquals(text, StringDecoder.ResolveCachedString(1265196980), 353, 267))
			{
				this.Points.Add(BinaryExtensions.ReadPoint3D(reader));
			}
			else if (PolylineVisual3D.StringEquals(text, StringDecoder.DecryptString2(920046961), 401, 507))
			{
				// Reads and discards the boolean so the reader stays positioned on the next
				// property.
				reader.ReadBoolean();
			}
		}

		protected override void WriteExtra(BinaryWriter writer)
		{
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecodeString3(1596659255), this.Points.First());
		}

		protected override void OnDraw(XGraphics graphics, double width, TORVITRO.GraphicsUnit unit, double scale, Rect clip)
		{
			// Skips drawing when the clip neither contains nor intersects the bounds.
			if (!Route.RectContains(ref clip, this.Bounds, 528, 541))
			{
				if (!RectHelper.Intersects(ref clip, this.Bounds, 557, 614))
				{
					return;
				}
			}
			XPen pen = new XPen(MarkupNode.CreateColor(VectorExtensions.GetAlpha(ref this.FillColor, 619, 634), ColorBrushList.GetColorChannel(ref this.FillColor, 188, 252), SurfaceModel.GetGreen(ref this.FillColor, 46, 47), ColorBrushList.GetColorChannel(ref this.FillColor, 391, 454), 776, 815), width);
			Point3D point3D = this.Points[0];
			// The line spans a quarter of the width to each side of the point: width 0.8 draws
			// from X-0.2 to X+0.2 at the point's Y.
			double leftX = point3D.X - width / 4.0;
			Point3D point3D2 = this.Points[0];
			XPoint p = this.ToPdfPointFromXY(leftX, point3D2.Y, unit, scale);
			Point3D point3D3 = this.Points[0];
			double rightX = point3D3.X + width / 4.0;
			Point3D point3D4 = this.Points[0];
			XPoint p2 = this.ToPdfPointFromXY(rightX, point3D4.Y, unit, scale);
			graphics.DrawLine(pen, p, p2);
		}
	}
}
