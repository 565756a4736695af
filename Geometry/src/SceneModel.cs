/*
 * Keeps a 3D box, given by an origin and a size, that is drawn through a BufferManager as a solid
 * mesh and an outline mesh. Alongside the box it holds nested lists of Polygon2 paths, uploaded as
 * mesh slices, and a list of Layer2 shapes with one current shape. Setting the origin or size
 * rebuilds only the two box meshes. Setting Renderer releases everything on the old renderer, then
 * rebuilds the box and re-uploads every path. ReadFrom and WriteTo handle the model as a stream of
 * keyed values that ends with a closing key string.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry {
	public class SceneModel {
		private System.Collections.Generic.List<PathNode> annotations;
		/// <summary>
		/// Holds each mesh made from a polygon. FlushPendingShapes and ClearPending release every
		/// slice through the renderer and empty the list, and ApplyFillColor recolours them.
		/// </summary>
		private System.Collections.Generic.List<BufferSlice> slices;
		private System.Collections.Generic.List<Layer2> shapes;
		/// <summary>
		/// Starts as the one Layer2 the constructor adds to shapes. ReadFrom can replace it with
		/// the first loaded shape. IsComplete and SetAllEnabled act on its facets.
		/// </summary>
		private Layer2 currentShape;
		private ShapeBuilder fillBox;
		private ShapeBuilder outlineBox;
		private System.Windows.Media.Color fillColor;
		private System.Windows.Media.Color lineColor;
		private double originX;
		private double originY;
		private double originZ;
		private double width;
		private double height;
		private double depth;
		private BufferManager renderer;
		private System.Windows.Media.Media3D.Rect3D bounds3D;
		private System.Windows.Rect bounds;
		private System.Collections.Generic.LinkedList<Facet>[][] cells;
		private bool[][] cellsChanged;
		/// <summary>
		/// Nested three levels deep: group, then list of polygon lists, then polygons. AddPathGroup
		/// appends a group, and AddPathItem always writes into the last one.
		/// </summary>
		private System.Collections.Generic.List<System.Collections.Generic.List<System.Collections.Generic.List<Polygon2>>> pathGroups;
		private System.Collections.Generic.List<System.Collections.Generic.List<Polygon2>> pendingPaths;
		private double thickness;
		private bool visible;
		public System.Collections.Generic.List<PathNode> Annotations { get { return annotations; } }
		public System.Collections.Generic.List<Layer2> Shapes { get { return shapes; } }

		public System.Windows.Media.Color FillColor {
			get { return fillColor; }
			// The equality check skips recolouring every slice when the colour is unchanged.
			set { if(fillColor==value)return; fillColor = value; ApplyFillColor(); }
		}

		public System.Windows.Media.Color LineColor { set { lineColor = value; } }
		/// <summary>
		/// The false argument rebuilds only the box meshes; the path slices are left as they are.
		/// </summary>
		public double OriginX { set { if(originX==value)return;originX=value; RebuildGeometry(false); } }
		public double OriginY { set { if(originY==value)return;originY=value; RebuildGeometry(false); } }
		public double OriginZ { set { if(originZ==value)return;originZ=value; RebuildGeometry(false); } }
		public double Width { set { if(width==value)return;width=value; RebuildGeometry(false); } }
		public double Height { set { if(height==value)return;height=value; RebuildGeometry(false); } }
		public double Depth { set { if(depth==value)return;depth=value; RebuildGeometry(false); } }
		/// <summary>
		/// Flushing first releases the old meshes while the old renderer is still held. The rebuild
		/// with true then recreates the box and all path meshes on the new one.
		/// </summary>
		public BufferManager Renderer { set { if(renderer==value)return;FlushPendingShapes();renderer=value; RebuildGeometry(true); } }
		public System.Collections.Generic.List<System.Collections.Generic.List<System.Collections.Generic.List<Polygon2>>> PathGroups { get {return pathGroups; } }
		/// <summary>
		/// Reports the split flag of the first facet in the current shape, or false when that shape
		/// has no facets.
		/// </summary>
		public bool IsComplete { get { if(currentShape.Count>0)return currentShape[0].GetIsSplit();return false; } }
		public void SetAllEnabled(bool value) {foreach(Facet a in currentShape){a.SetIsSplit(value);} }
		public double Thickness { set { thickness = value; } }
		public bool Visible { set { visible = value; } }
		public SceneModel() {
			shapes = new System.Collections.Generic.List<Layer2>();
			bounds3D = System.Windows.Media.Media3D.Rect3D.Empty;
			bounds = System.Windows.Rect.Empty;
			cells = null; 
			pathGroups = new System.Collections.Generic.List<System.Collections.Generic.List<System.Collections.Generic.List<Polygon2>>>(); 
			pendingPaths = new System.Collections.Generic.List<System.Collections.Generic.List<Polygon2>>(); 
			currentShape = new Layer2();
			shapes.Add(currentShape);
			slices = new System.Collections.Generic.List<BufferSlice>();
			annotations = new System.Collections.Generic.List<PathNode>();
		}

		/// <summary>
		/// Leaves pathGroups and pendingPaths untouched, so a later RebuildGeometry(true) can
		/// upload them again.
		/// </summary>
		public void FlushPendingShapes() {
			if (fillBox != null) { fillBox.Dispose(); fillBox = null; }
			if (outlineBox != null) { outlineBox.Dispose(); outlineBox = null; }
			foreach (BufferSlice a in slices) {
				renderer.ReleaseMesh(a);
			}
			slices.Clear();
			
		}
		public void RebuildGeometry(bool rebuildPaths = true) {
			// The solid box gets a colour derived from fillColor's channels, while the outline
			// below uses fillColor as it is.
			System.Windows.Media.Color a = PageSummaryComparer.MakeColor(10, ColorBrushList.GetColorChannel(ref fillColor, 419, 483), ColorBrushList.GetColorChannel(ref fillColor, 632, 569), ColorBrushList.GetColorChannel(ref fillColor, 413, 476), 136, 167);
			// The old box meshes are disposed before they are replaced, so repeated size changes
			// do not pile up meshes.
			if (fillBox != null) fillBox.Dispose();
			if (outlineBox != null) outlineBox.Dispose();
			fillBox = ShapeBuilder.CreateBox(renderer, new System.Windows.Media.Media3D.Rect3D(new System.Windows.Media.Media3D.Point3D(originX, originY, originZ),
																new System.Windows.Media.Media3D.Size3D(width, height, depth)), MeshKind.Solid, RectComparer.ToArgb(a));
			outlineBox = ShapeBuilder.CreateBox(renderer, new System.Windows.Media.Media3D.Rect3D(new System.Windows.Media.Media3D.Point3D(originX, originY, originZ),
																new System.Windows.Media.Media3D.Size3D(width, height, depth)), MeshKind.Outline, RectComparer.ToArgb(fillColor));
			// Uploads every group and then pendingPaths. The slices list is not cleared here, so
			// existing slices should be released first, as the Renderer setter does.
			if (rebuildPaths) {
				foreach (System.Collections.Generic.List<System.Collections.Generic.List<Polygon2>> a_1 in pathGroups) {
					UploadGroups(a_1);
				}
				UploadGroups(pendingPaths);
			}
		}
		
		/// <summary>
		/// Releases all path meshes and drops the groups, but keeps pendingPaths and the box
		/// meshes.
		/// </summary>
		public void ClearPending() {
			slices.ForEach(
				delegate(BufferSlice slice) {
					renderer.ReleaseMesh(slice);
					}
			);
			slices.Clear();
			pathGroups.Clear();
		}

		/// <summary>
		/// Does nothing when no grid exists. Otherwise each row is nulled before the arrays are
		/// dropped, and AppPaths is then asked to release memory.
		/// </summary>
		public void ReleaseCellGrid() {
			if (cells != null) {
				for (int a = 0; a < cells.Length; a++) {
					cells[a] = null;
					cellsChanged[a] = null;
				}
				cells = null;
				cellsChanged = null;
				AppPaths.ReleaseMemory();
			}
		}
		public System.Collections.Generic.List<System.Collections.Generic.List<Polygon2>> AddPathGroup() {
			System.Collections.Generic.List<System.Collections.Generic.List<Polygon2>> a = new System.Collections.Generic.List<System.Collections.Generic.List<Polygon2>>();
			pathGroups.Add(a);
			return a;

		}
		/// <summary>
		/// Appends a fresh Polygon2 to the last inner list of the last group, creating that inner
		/// list if the group is empty. It then invalidates the renderer's device so the change is
		/// drawn. At least one group from AddPathGroup must exist, since with none the index
		/// Count-1 is -1 and throws.
		/// </summary>
		public Polygon2 AddPathItem(Polygon2 item) {
			item = new Polygon2();
			var a = pathGroups[pathGroups.Count - 1];
			if (a.Count == 0) {
				a.Add(new System.Collections.Generic.List<Polygon2>());
			}
			a[a.Count - 1].Add(item);
			renderer.Device2().Invalidate();
			return item;
		}
		public void RebuildPathGroups(System.Collections.Generic.List<System.Collections.Generic.List<Polygon2>> groups) { UploadGroups(groups); }

		private void UploadPolygon(Polygon2 polygon) {
			// Empty polygons make no slice, so there can be fewer slices than polygons.
			if (polygon.Count > 0) slices.Add(renderer.CreateMeshFromPoints(polygon.ToPoints(), fillColor));
		}
		private void UploadGroups(System.Collections.Generic.List<System.Collections.Generic.List<Polygon2>> groups) {
			foreach (System.Collections.Generic.List<Polygon2> a in groups) {

				foreach (Polygon2 b in a) {
					// Each polygon is reduced before upload, so the mesh is built from the reduced
					// points.
					b.ReduceWithTimeBudget();
					UploadPolygon(b);
				}
			}
		}

		private void ApplyFillColor() {
			foreach (BufferSlice a in slices) {
				renderer.SetVertexColor(a, fillColor);
			}
		}
		/// <summary>
		/// The outline is refreshed only while visible. Every slice gets its index data rebased to
		/// the device's current index base.
		/// </summary>
		public void RefreshRenderState() {
			if (outlineBox != null) {
				if (visible) outlineBox.Refresh();
			}
			foreach (BufferSlice a in slices) renderer.SetIndexData(a, renderer.Device2().GetIndexBase());
		}
		/// <summary>
		/// Reads a key string, then the value that belongs to it, and repeats until the closing
		/// key. An unmatched key reads no value, so the next string is taken as a key.
		/// </summary>
		public void ReadFrom(System.IO.BinaryReader reader) {
			string key = reader.ReadString();
			// The flag is kept until the loop ends, because a shapes block later in the stream can
			// replace currentShape.
			bool allEnabled = false;
			while (key != StringDecoder.DecryptString(428062776)) {
				if (key == StringDecoder.ResolveCachedString(1265196860)) {
					originX = reader.ReadDouble();
				}
				else if (key == StringDecoder.DecodeString4(978986815)) {
					originY = reader.ReadDouble();
				}
				else if (key == StringDecoder.DecodeString2(417595402)) {
					originZ = reader.ReadDouble();
				}
				else if (key == StringDecoder.DecodeString3(1596659386)) {
					width = reader.ReadDouble();
				}
				else if (key == StringDecoder.DecryptString4(1188681666)) {
					height = reader.ReadDouble();
				}
				else if (key == StringDecoder.ResolveCachedString(1265196861)) {
					depth = reader.ReadDouble();
				}
				else if (key == StringDecoder.DecodeString4(978986814)) {
					allEnabled = reader.ReadBoolean();
				}
				else if (key == StringDecoder.DecodeString2(417595405)) {
					visible = reader.ReadBoolean();
				}
				else if (key == StringDecoder.DecodeString3(1596659387)) {
					MeshExtensions.PointComparer(pathGroups, reader);
				}
				else if (key == StringDecoder.DecryptString4(1188681669)) {
					MeshExtensions.DistanceMath(pendingPaths, reader);
				}
				else if (key == StringDecoder.DecodeString(1390533339)) {
					// Replaces all shapes with count freshly read layers, each coloured with
					// lineColor and attached to the current renderer. The count must be at least
					// one, since shapes[0] then becomes the current shape.
					int count = reader.ReadInt32();
					shapes.Clear(); 
					for (int e = 0; e < count; e++) {
						Layer2 d = new Layer2();
						d.Read(reader);
						d.SetColor(lineColor);
						d.Attach(renderer, null);
						d.RebuildVertices();
						shapes.Add(d);
					}
					this.currentShape = shapes[0];
				}
				else if (key == StringDecoder.DecodeString2(417595404)) {
					// Unlike the shapes block, this reads into the existing current shape and
					// colours it with fillColor before reading.
					this.currentShape.SetColor(fillColor);
					this.currentShape.Read(reader);
					this.currentShape.Attach(renderer, null);
					this.currentShape.RebuildVertices();
				}
				key = reader.ReadString();
			}
			SetAllEnabled(allEnabled);
		}
		/// <summary>
		/// Writes the six dimensions and two flags as named values, then each path list behind its
		/// own key string, and ends with a closing string for ReadFrom's loop.
		/// </summary>
		public void WriteTo(System.IO.BinaryWriter writer) {
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeText(1401822924), originX);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString3(1596659388), originY);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString2(920046982), this.originZ);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.ResolveCachedString(1265196850), this.width);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString(428062777), this.height);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString2(417595634), depth);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecodeString(1390533318), IsComplete);
			BinaryExtensions.WriteNamedBool(writer, StringDecoder.DecryptString4(1188681668), visible);
			writer.Write(StringDecoder.DecryptString3(871140153));
			MeshExtensions.WriteNestedGroups(pathGroups, writer);
			writer.Write(StringDecoder.DecryptString4(1188681669));
			MeshExtensions.WriteNestedItems(pendingPaths, writer);
			writer.Write(StringDecoder.DecodeString(1390533313));
		}
	}
}
