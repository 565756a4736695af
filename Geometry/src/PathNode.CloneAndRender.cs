/*
 * Copies, renders and converts path nodes. Duplicate, Clone2, CopyFrom and CloneThroughBuffer fill
 * a target node from this one, each copying a different subset of state. Finish marks a node
 * Initialized, and Render and Update do nothing until then. UpdateBounds and CreateText read the
 * device through Style, and CreateText and CreateXFont also read font settings from PropertyBag2.
 * The segment helpers join each group of nodes into one polyline and turn the polylines into
 * Polygon2 segment lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;

namespace Geometry
{
	public partial class PathNode : IDisposable, ICloneable, BaseRecordSource
	{
		/// <summary>
		/// Copies geometry, colours and transform onto the node from CreateInstance(true); parent
		/// and sibling links are copied only when copyLinks is set. The closing Finish call sets
		/// Initialized and recomputes geometry and DirtyRect. Point3D is a struct, so AddRange
		/// copies the point values.
		/// </summary>
		public object Duplicate(bool copyLinks)
		{
			PathNode copy = (PathNode)CreateInstance(true);
			copy.IsEnabled = IsEnabled;
			copy.Points.AddRange(Points);
			copy.Style = Style;
			copy.ActiveColor = ActiveColor;
			copy.FillColor = FillColor;
			copy.Index = Index;
			copy.Anchor = Anchor;
			copy.Scale = Scale;
			copy.Angle = Angle;
			copy.Name = Name;
			// When the name contains the marker, the part from the separator onward is replaced by
			// a new live count. For example, "Part<sep>3" becomes "Part<sep>N", where N is the
			// value IncrementLiveCount returns.
			if (copy.Name.Contains(StringDecoder.DecryptString4(1188681579)))
			{
				string separator = StringDecoder.DecryptString(428062856);
				copy.Name = StringExtensions2.TakeBeforeMatch(copy.Name, separator) + separator + CadObject.IncrementLiveCount().ToString();
			}
			copy.tag = tag;
			if (copyLinks)
			{
				copy.parent = parent;
				copy.Next = Next;
				copy.ParentId = ParentId;
				copy.SiblingId = SiblingId;
			}
			copy.tag = tag;
			copy.CanHitTest = CanHitTest;
			copy.Finish();
			return copy;
		}

		/// <summary>
		/// Unlike Duplicate, this always copies links, Depth, Registry and IsHighlighted, and it
		/// never calls Finish.
		/// </summary>
		public object Clone2()
		{
			PathNode copy = (PathNode)CreateInstance(false);
			CadObject.DecrementLiveCount();
			copy.Depth = Depth;
			copy.IsEnabled = IsEnabled;
			copy.Points.AddRange(Points);
			copy.Style = Style;
			copy.ActiveColor = ActiveColor;
			copy.FillColor = FillColor;
			copy.IsHighlighted = IsHighlighted;
			copy.Index = Index;
			copy.Anchor = Anchor;
			copy.Scale = Scale;
			copy.SetIsVisible(IsHighlighted);
			copy.Angle = Angle;
			copy.Name = Name;
			copy.Registry = Registry;
			copy.tag = tag;
			copy.parent = parent;
			copy.Next = Next;
			copy.ParentId = ParentId;
			copy.SiblingId = SiblingId;
			copy.CanHitTest = CanHitTest;
			return copy;
		}

		protected virtual object CreateInstance(bool newInstance = true)
		{
			return this;
		}

		/// <summary>
		/// With Initialized cleared, Render and Update do nothing until Finish runs again.
		/// </summary>
		public virtual void Reset()
		{
			Points.Clear();
			Children.Clear();
			Initialized = false;
		}

		/// <summary>
		/// Copying onto itself is rejected because Points.Clear would empty the source list before
		/// AddRange reads it.
		/// </summary>
		public void CopyFrom(PathNode source)
		{
			if (this == source)
			{
				throw new Exception(StringDecoder.DecodeString4(978986962));
			}
			// OnCopied runs first, so an override still sees this node's old state. ParentId and
			// SiblingId are not copied here.
			this.OnCopied(source);
			IsEnabled = source.IsEnabled;
			Points.Clear();
			Points.AddRange(source.Points);
			Depth = source.Depth;
			Style = source.Style;
			ActiveColor = source.ActiveColor;
			FillColor = source.FillColor;
			Index = source.Index;
			this.SetIsVisible(source.IsHighlighted);
			Anchor = source.Anchor;
			Scale = source.Scale;
			Angle = source.Angle;
			Name = source.Name;
			tag = source.tag;
			parent = source.parent;
			Next = source.Next;
			CanHitTest = source.CanHitTest;
			IsDirty = true;
			Children.Clear();
			this.UpdateLayout();
			// Emptying ClipBounds makes UpdateBounds rebuild it on its next call rather than
			// returning early.
			ClipBounds = Rect.Empty;
			this.ComputeBounds2();
		}

		protected virtual void OnCopied(PathNode source)
		{
		}

		/// <summary>
		/// Round-trips this node through Serialize and Deserialize into a node from CreateEmpty.
		/// The copy keeps its own Depth and Name, which are saved before deserializing and restored
		/// afterwards.
		/// </summary>
		public PathNode CloneThroughBuffer()
		{
			PathNode copy = this.CreateEmpty();
			int depth = copy.Depth;
			string text = copy.Name;
			MemoryStream memoryStream = new MemoryStream();
			BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
			this.Serialize(binaryWriter);
			// The writer leaves the stream at its end, so the reader needs the position reset to
			// 0.
			memoryStream.Position = 0L;
			BinaryReader reader = new BinaryReader(memoryStream);
			copy.Deserialize(reader, Registry.Pattern);
			reader.Close();
			binaryWriter.Close();
			memoryStream.Close();
			copy.Depth = depth;
			copy.Name = text;
			return copy;
		}

		protected virtual PathNode CreateEmpty()
		{
			return null;
		}

		public virtual int[] GetIndices()
		{
			return new int[0];
		}

		public virtual int[] GetFlags()
		{
			return new int[0];
		}

		/// <summary>
		/// Always returns true. A redraw is requested only for a node that has a Style and has been
		/// finished.
		/// </summary>
		public virtual bool Invalidate(int index, object value)
		{
			Children.Clear();
			this.UpdateLayout();
			this.ComputeBounds2();
			this.OnChanged(EventArgs.Empty);
			if (Style != null && Initialized)
			{
				Style.Device2().Redraw();
			}
			return true;
		}

		public virtual object GetValue(int index)
		{
			return null;
		}

		public virtual string GetLabel(int index)
		{
			return StringDecoder.DecodeString3(1596659218);
		}

		public virtual int GetCount()
		{
			return 0;
		}

		public virtual bool HasFill()
		{
			return false;
		}

		public virtual FontFamily GetFont(int index)
		{
			return null;
		}

		/// <summary>
		/// Returns early when the node is not Initialized or its Bounds do not intersect
		/// DefaultBounds. Without annotation slices, only the Key and Index are passed to the
		/// style.
		/// </summary>
		public virtual void Render()
		{
			Rect rect = DefaultBounds;
			if (!Initialized)
			{
				return;
			}
			if (!rect.Contains(Bounds) && !rect.IntersectsWith(Bounds))
			{
				return;
			}
			if (Annotations == null)
			{
				Style.SetIndexData(Key, Index);
				return;
			}
			double zoom = Style.Device2().GetCamera().GetZoom();
			// When Scale2 is above 1, Scale follows the camera zoom and the layout is rebuilt only
			// when the zoom has changed.
			if (Scale != zoom && Scale2 > 1.0)
			{
				Scale = zoom;
				this.UpdateLayout();
			}
			int lineMode = Style.Device2().GetLineMode();
			if (Scale2 > 1.0)
			{
				lineMode = Style.Device2().GetThickLineMode();
			}
			foreach (BufferSlice item in Annotations)
			{
				Style.SetIndexData(item, lineMode);
			}
		}

		public virtual void Update()
		{
			if (Initialized)
			{
				this.OnUpdate();
			}
		}

		protected virtual void OnUpdate()
		{
		}

		/// <summary>
		/// IsHovered2 guards against re-entry while the children are validated, and the finally
		/// block clears it even if a call throws.
		/// </summary>
		public virtual void Flush()
		{
			if (!IsHighlighted || IsHovered2)
			{
				return;
			}
			this.OnReset();
			IsHovered2 = true;
			try
			{
				// Iterating a snapshot lets ValidateBounds change Children without breaking the
				// loop.
				List<ShapeMarker> list = new List<ShapeMarker>(Children);
				foreach (ShapeMarker item in list)
				{
					item?.ValidateBounds();
				}
			}
			finally
			{
				IsHovered2 = false;
			}
		}

		protected virtual void OnFlush()
		{
		}

		/// <summary>
		/// Pads Bounds by DefaultScale on every side. For example, Bounds (10,20,100,50) with a
		/// DefaultScale of 5 give ClipBounds (5,15,110,60). The method returns early when the zoom
		/// matches Scale and ClipBounds already exists, or when Bounds is empty.
		/// </summary>
		protected void UpdateBounds()
		{
			if (Scale == Style.Device2().GetCamera().GetZoom() && !ClipBounds.IsEmpty)
			{
				return;
			}
			if (Bounds.IsEmpty)
			{
				return;
			}
			double pf = PathNode.DefaultScale;
			try
			{
				double clipWidth = Bounds.Width + 2.0 * pf;
				double clipHeight = Bounds.Height + 2.0 * pf;
				// A Rect cannot have a negative size, so a non-positive padded size leaves
				// ClipBounds unchanged.
				if (clipWidth > 0.0 && clipHeight > 0.0)
				{
					ClipBounds = new Rect(Bounds.X - pf, Bounds.Y - pf, clipWidth, clipHeight);
				}
			}
			catch
			{
			}
		}

		protected TextRendererBase CreateText(double factor)
		{
			string fontName = PropertyBag2.Instance.GetStringOrDefault(StringDecoder.DecodeString(1390533227), StringDecoder.DecodeString3(1596659245));
			// The default size of 2.5 is scaled by factor before the renderer is created.
			double fontSize = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString4(978986961), 2.5);
			bool bold = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecryptString(428062887), false);
			bool italics = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString2(417595544), false);
			return Style.Device2().CreateTextRenderer(fontName, fontSize * factor, italics, bold);
		}

		protected XFont CreateXFont(double factor)
		{
			string familyName = PropertyBag2.Instance.GetStringOrDefault(StringDecoder.DecodeString4(978986960), StringDecoder.DecryptString(428062884));
			double emSize = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString2(920046874), 2.5);
			bool bold = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecryptString4(1188681578), false);
			bool italics = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecryptString3(871140303), false);
			XFontStyleEx style = XFontStyleEx.Regular;
			if (bold)
			{
				style |= XFontStyleEx.Bold;
			}
			if (italics)
			{
				style |= XFontStyleEx.Italic;
			}
			// The setting is read as millimetres and converted to points, so the default 2.5
			// becomes about 7.09 pt.
			return new XFont(familyName, XUnit.FromMillimeter(emSize).Point, style);
		}

		public virtual void AddPoint2(Point3D point)
		{
			// The Z coordinate is dropped and always stored as 0.
			Points.Add(new Point3D(point.X, point.Y, 0.0));
		}

		public virtual void AddCoordinates(double x, double y, double z = 0.0)
		{
			Points.Add(new Point3D(x, y, z));
		}

		public virtual void SetPoint(int index, Point3D point)
		{
			Points[index] = point;
		}

		public virtual bool Finish()
		{
			Initialized = true;
			this.RefreshGeometry();
			DirtyRect = Bounds;
			return true;
		}

		public virtual List<Point3D> GetPoints(int index = -1)
		{
			return new List<Point3D>();
		}

		/// <summary>
		/// Children is filled through OnReset only when it is empty. The index must still be within
		/// the resulting count.
		/// </summary>
		public Point3D GetSegmentPoint(int index)
		{
			if (Children.Count == 0)
			{
				this.OnReset();
			}
			return Children[index].GetPosition();
		}

		public virtual List<Polyline3D> GetSegments()
		{
			return new List<Polyline3D>();
		}

		public virtual List<List<CurveSegment>> GetSegmentGroups()
		{
			return new List<List<CurveSegment>>();
		}

		protected List<Polyline3D> BuildSegments(List<List<PathNode>> groups)
		{
			List<Polyline3D> list = new List<Polyline3D>();
			using (List<List<PathNode>>.Enumerator enumerator = groups.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					List<PathNode> current = enumerator.Current;
					list.AddRange(this.BuildSegment(current));
					// Events are pumped after each group, so long conversions keep the UI
					// responsive.
					DispatcherPump.DoEvents();
				}
				return list;
			}
		}

		/// <summary>
		/// Nodes are joined into one chain. Each node with exactly one polyline contributes every
		/// point except its last, and the last such node adds its final point afterwards. For
		/// example, [A,B] and [B,C] give A,B,C. Nodes with zero or several polylines are skipped.
		/// </summary>
		protected List<Polyline3D> BuildSegment(List<PathNode> nodes)
		{
			if (nodes.Count == 1)
			{
				return nodes[0].GetSegments();
			}
			List<Polyline3D> list = new List<Polyline3D>();
			Polyline3D chain = new Polyline3D();
			Polyline3D last = null;
			using (List<PathNode>.Enumerator enumerator = nodes.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					List<Polyline3D> segments = enumerator.Current.GetSegments();
					if (segments.Count == 1)
					{
						last = segments[0];
						chain.AddRange(last.GetRange(0, last.Count - 1));
					}
				}
			}
			if (last != null)
			{
				chain.Add(last[last.Count - 1]);
			}
			for (int i = 0; i < chain.Count - 1; i++)
			{
				if (chain[i] == chain[i + 1])
				{
					// Decrementing i makes the loop compare the same position again after a
					// removal, so runs of duplicate points collapse to one.
					chain.RemoveAt(i--);
				}
			}
			list.Add(chain);
			return list;
		}

		protected List<Polygon2> ConvertSegments(List<Polyline3D> segments)
		{
			List<Polygon2> list = new List<Polygon2>();
			using (List<Polyline3D>.Enumerator enumerator = segments.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					List<Point3D> current = enumerator.Current;
					list.Add(ConvertPoints(current));
				}
				return list;
			}
		}

		/// <summary>
		/// Each consecutive pair of points becomes one segment, so n points give n-1 segments, and
		/// fewer than two points give an empty polygon.
		/// </summary>
		protected Polygon2 ConvertPoints(List<Point3D> points)
		{
			Polygon2 polygon = new Polygon2();
			for (int i = 0; i < points.Count - 1; i++)
			{
				polygon.Add(new ArcSegment(points[i], points[i + 1], null));
			}
			return polygon;
		}

		protected List<Polygon2> ConvertGroups(List<List<PathNode>> groups, bool flatten = false)
		{
			List<Polygon2> list = new List<Polygon2>();
			using (List<List<PathNode>>.Enumerator enumerator = groups.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					List<PathNode> current = enumerator.Current;
					if (flatten)
					{
						// With flatten set, each group goes through FlattenJoints before its
						// chains are built.
						List<PathNode> flattened = FlattenJoints(current);
						list.AddRange(this.BuildChains(flattened));
						continue;
					}
					list.AddRange(this.BuildChains(current));
				}
				return list;
			}
		}

		/// <summary>
		/// The IFontProvider members forward to the virtual methods above, so subclasses change
		/// this behaviour by overriding those methods.
		/// </summary>
		bool IFontProvider.SetValue(int index, object value) { return this.Invalidate(index, value); }
		bool IFontProvider.IsModified() { return this.HasFill(); }
		System.Windows.Media.FontFamily IFontProvider.GetFontFamily(int index) { return this.GetFont(index); }
		int[] IFontProvider.GetIndexList() { return this.GetIndices(); }
		int[] IFontProvider.FormatHelper() { return this.GetFlags(); }
	}
}
