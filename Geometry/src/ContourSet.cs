using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using SlimDX;
using System.Collections;
using System.Windows.Media.Media3D;

using TVertex = SlimDX.Vector3;
using TLine = System.Windows.Media.Media3D.Point3D;
namespace Geometry {
	public class ContourSet : PathNode, IDisposable {
		/// <summary>
		/// One vertex array per drawable contour, rebuilt from contours; every access that mutates
		/// or draws it holds lock(this) so Update never sees a half-changed list.
		/// </summary>
		private List<TVertex[]> contourVertices;
		private List<Polygon2> contours;
		/// <summary>
		/// Update draws nothing until this is true; it is set by ReadCustomProperty, SetLoaded or
		/// copying.
		/// </summary>
		private bool loaded;
		/// <summary>
		/// Created from the style's device, used by Update to draw each vertex array and handed
		/// back to that device in Dispose.
		/// </summary>
		private RenderPrimitive primitive;

		/// <summary>
		/// Returns the live list, not a copy, so changes made through it reach this set but leave
		/// contourVertices stale until GetAnchor runs.
		/// </summary>
		public List<Polygon2> GetViewBounds() {
			return this.contours;
		}

		public void SetLoaded(bool value) {
			this.loaded = value;
		}

		public ContourSet(string name, BufferManager style, bool initialize = true) : base(name, style, initialize) {
			this.contours = new List<Polygon2>();
			this.Anchor = ShapeKind.ContourSet;
			// The default name is replaced by catalog text plus a running counter, so new outlines
			// get distinct names.
			if (this.Name == "Outline") {
				this.Name = DocumentManager.Catalog.GetText("Polyline") + "Outline" + CadObject.IncrementLiveCount().ToString();
			}
			this.IsFocusable = true;
			this.primitive = (style.Device2().CreatePrimitive());
			this.primitive.Scale = 3.0;
			this.contourVertices = new List<TVertex[]>();
		}

		/// <summary>
		/// Clearing Initialized first stops Update from drawing; the null check and reset let
		/// Dispose run more than once.
		/// </summary>
		public override void Dispose() {
			this.ResetInitialized();
			if (this.primitive != null) {
				this.Style.Device2().ReleasePrimitive(this.primitive);
			}
			this.primitive = null;
		}

		private void ResetInitialized() {
			this.Initialized = false;
		}

		public override BufferManager GetStyle() => base.GetStyle();

		/// <summary>
		/// A new primitive is made only when the style actually changes, from the new style's
		/// device.
		/// </summary>
		public override void SetStyle(BufferManager style) {
			if (this.Style != style) {
				base.SetStyle(style);
				this.primitive = this.Style.Device2().CreatePrimitive();
				this.primitive.Scale = 3.0;
			}
		}

		/// <summary>
		/// Rebuilds every vertex array from contours. Initialized is false during the build so
		/// Update skips drawing, and the swap happens under the lock. Contours with fewer than two
		/// points are dropped, so array count can be below contour count.
		/// </summary>
		public void GetAnchor() {
			this.ResetInitialized();
			List<TVertex[]> rebuilt = new List<TVertex[]>();
			foreach (Polygon2 contour in this.contours) {
				List<TLine> list = contour.ToPoints();
				if (list.Count > 1) {
					TVertex[] vertices = new TVertex[list.Count];
					int vertexIndex = 0;
					foreach (TLine tline in list) {
						// Doubles narrow to float and Z is negated, e.g. point (1, 2, 3) becomes
						// vertex (1, 2, -3).
						vertices[vertexIndex++] = new TVertex((float)tline.X, (float)tline.Y, (float)(-tline.Z));
					}

					rebuilt.Add(vertices);
				}
			}

			lock (this) {
				this.contourVertices.Clear();
				this.contourVertices.AddRange(rebuilt);
			}

			this.Initialized = true;
			// Bounds are refreshed only after the vertices, from the contours themselves.
			this.Bounds3D = MeshExtensions.ComputeBounds(this.contours);
		}

		public override bool Finish() {
			this.GetAnchor();
			return base.Finish();
		}

		/// <summary>
		/// Bounds are recomputed lazily only when empty, after each contour's cache is reset so
		/// stale cached geometry is not used.
		/// </summary>
		protected override Rect3D GetBounds3D2() {
			if (this.Bounds3D.IsEmpty) {
				foreach (Polygon2 contour in this.contours) {
					contour.ResetCache();
				}

				this.Bounds3D = MeshExtensions.ComputeBounds(this.contours);
			}

			return this.Bounds3D;
		}

		/// <summary>
		/// Appends incrementally without a full rebuild; Bounds3D and Initialized are left as they
		/// were.
		/// </summary>
		public void AddContour(Polygon2 contour) {
			this.contours.Add(contour);
			List<TLine> list = contour.ToPoints();
			if (list.Count > 1) {
				TVertex[] vertices = new TVertex[list.Count];
				int vertexIndex = 0;
				foreach (TLine tline in list) {
					vertices[vertexIndex++] = new TVertex((float)tline.X, (float)tline.Y, (float)(-tline.Z));
				}

				lock (this) {
					this.contourVertices.Add(vertices);
				}
			}
		}

		/// <summary>
		/// An index outside the list makes RemoveAt throw inside the lock, before any rebuild.
		/// </summary>
		public void RemoveContour(int index) {
			lock (this) {
				this.contours.RemoveAt(index);
			}

			this.GetAnchor();
		}

		/// <summary>
		/// The copy gets its own cloned vertex arrays and contours passed through ProjectItems, so
		/// editing one set's arrays does not touch the other's.
		/// </summary>
		protected override object CreateInstance(bool initialize) {
			var copy = new ContourSet("ShadeTrace", this.Style, initialize) {
				loaded = this.loaded
			};
			foreach (TVertex[] value in this.contourVertices) {
				copy.contourVertices.Add((TVertex[])value.Clone());
			}

			copy.contours.AddRange(MeshExtensions.ProjectItems(this.contours));
			return copy;
		}

		/// <summary>
		/// Replaces this set's state with the source's under the lock, then lets the base finish
		/// copying.
		/// </summary>
		protected override void OnCopied(PathNode node) {
			ContourSet source = (ContourSet)node;
			this.loaded = source.loaded;
			lock (this) {
				this.contourVertices.Clear();
				foreach (TVertex[] value in source.contourVertices) {
					this.contourVertices.Add((TVertex[])value.Clone());
				}

				this.contours.Clear();
				this.contours.AddRange(MeshExtensions.ProjectItems(source.contours));
			}

			base.OnCopied(node);
		}

		protected override PathNode CreateEmpty() {
			return new ContourSet("Spline", this.Style, true);
		}

		public override void Render() {
			this.Update();
		}

		/// <summary>
		/// Draws only when both loaded and Initialized, all in ActiveColor; the lock keeps the list
		/// stable while drawing.
		/// </summary>
		public override void Update() {
			if (this.loaded) {
				if (this.Initialized) {
					Color4 color = new Color4(ColorHelper.ToArgb(this.ActiveColor));
					lock (this) {
						foreach (TVertex[] vertexes in this.contourVertices) {
							this.primitive.Draw(vertexes, color);
						}
					}
				}
			}
		}

		protected override bool HasChildren() {
			return true;
		}

		/// <summary>
		/// Each segment is transformed in place and the vertices rebuilt; the method then returns
		/// false.
		/// </summary>
		protected override bool CanTransform(System.Windows.Media.Media3D.Matrix3D matrix) {
			foreach (Polygon2 contour in this.contours) {
				foreach (ArcSegment segment in contour) {
					segment.Transform(matrix);
				}
			}

			this.GetAnchor();
			return false;
		}

		/// <summary>
		/// Each value passed is the segment point's Z reflected about point.Z, e.g. point.Z 1 and
		/// start Z 4 give -2.
		/// </summary>
		protected override void GetParts(TLine point) {
			foreach (Polygon2 contour in this.contours) {
				foreach (ArcSegment segment in contour) {
					segment.SetStartX(point.Z + (point.Z - segment.GetStartPoint().Z));
					segment.SetEndX(point.Z + (point.Z - segment.GetEndPoint().Z));
					segment.SetCenterX(point.Z + (point.Z - segment.GetCenterPoint().Z));
				}
			}

			this.GetAnchor();
		}

		/// <summary>
		/// Mirrors every start, end and center point across x = point.X, e.g. point.X 2 and start X
		/// 5 give -1; Y and Z stay.
		/// </summary>
		protected override void OnPointInserted(TLine point) {
			foreach (Polygon2 contour in this.contours) {
				foreach (ArcSegment segment in contour) {
					segment.InitStartPoint(new System.Windows.Media.Media3D.Point3D(point.X + (point.X - segment.GetStartPoint().X), segment.GetStartPoint().Y, segment.GetStartPoint().Z));
					segment.InitEndPoint(new System.Windows.Media.Media3D.Point3D(point.X + (point.X - segment.GetEndPoint().X), segment.GetEndPoint().Y, segment.GetEndPoint().Z));
					segment.InitCenterPoint(new System.Windows.Media.Media3D.Point3D(point.X + (point.X - segment.GetCenterPoint().X), segment.GetCenterPoint().Y, segment.GetCenterPoint().Z));
				}
			}

			this.GetAnchor();
		}

		/// <summary>
		/// Mirrors every start, end and center point across y = point.Y, e.g. point.Y 0 and Y 3
		/// give -3; X and Z stay.
		/// </summary>
		protected override void OnPointChanged(TLine point) {
			foreach (Polygon2 contour in this.contours) {
				foreach (ArcSegment segment in contour) {
					segment.InitStartPoint(new System.Windows.Media.Media3D.Point3D(segment.GetStartPoint().X, point.Y + (point.Y - segment.GetStartPoint().Y), segment.GetStartPoint().Z));
					segment.InitEndPoint(new System.Windows.Media.Media3D.Point3D(segment.GetEndPoint().X, point.Y + (point.Y - segment.GetEndPoint().Y), segment.GetEndPoint().Z));
					segment.InitCenterPoint(new System.Windows.Media.Media3D.Point3D(segment.GetCenterPoint().X, point.Y + (point.Y - segment.GetCenterPoint().Y), segment.GetCenterPoint().Z));
				}
			}

			this.GetAnchor();
		}

		/// <summary>
		/// Exposes a single property row, whose value is the number of contours.
		/// </summary>
		public override int GetCount() {
			return 1;
		}

		public override string GetLabel(int index) {
			return "Convex Shape";
		}

		public override object GetValue(int index) {
			return this.contours.Count;
		}

		public override bool Invalidate(int index, object value) {
			return base.Invalidate(index, value);
		}

		/// <summary>
		/// The "Shadow" property replaces the contours with those read from the stream; any
		/// property name still updates the layout and marks the set loaded. Vertices are not
		/// rebuilt here.
		/// </summary>
		protected override void ReadCustomProperty(BinaryReader reader, string name, Document2 document) {
			if (name == "Shadow") {
				this.contours = new List<Polygon2>();
				MeshExtensions.ReadItems(this.contours, reader);
			}

			this.UpdateLayout();
			this.loaded = true;
		}

		/// <summary>
		/// Writes the "Shadow" tag that ReadCustomProperty looks for, followed by the contours.
		/// </summary>
		protected override void WriteExtra(BinaryWriter writer) {
			writer.Write("Shadow");
			MeshExtensions.WriteItems(this.contours, writer);
		}

		internal static void SetListItem(ArrayList list, int index, object value, int key1, int key2) {
			list[index] = value;
		}

		internal static void ArrangeElement(UIElement element, Rect rect, int key1, int key2) {
			element.Arrange(rect);
		}

		internal static string[] SplitText(string text, char[] separators, int key1, int key2) {
			return text.Split(separators);
		}

		internal static byte[] ToByteArray(MemoryStream stream, int key1, int key2) {
			return stream.ToArray();
		}
	}
}
