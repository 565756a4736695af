/*
 * Turns a set of outline shapes into hatch-style contours and thick strokes, one set for each
 * entry of an assigned page list. Child shapes come in through AddChild or AddChildren.
 * RefreshIfNeeded then frees the old strokes and rebuilds the chains, subscribing to each chain
 * shape's renderer group. Next it builds per-entry contours, dashes and offsets them into Context
 * buffer slots plus matching point lists, and unions the bounds. Group events set refreshPending,
 * and Suspend/Resume hold a refresh until a batch ends. Draw replays the stored points into a PDF
 * graphics context, while ReadExtra and OnSave persist the mirrored flag, the page, the child ids
 * and the contours.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;
using Color = System.Drawing.Color;
using GraphicsUnit = TORVITRO.GraphicsUnit;

namespace Geometry
{
	/// <summary>
	/// Implementing ContainerNode lets a tree wrap a batch of edits in Suspend and Resume, so group
	/// events in between cause at most one rebuild.
	/// </summary>
	public class SheetPart : Shape2, ContainerNode
	{
		/// <summary>
		/// Page list whose Count sizes contours, strokePoints and strokeSlots; each entry supplies
		/// distance, spacing, angle, dash pattern and width.
		/// </summary>
		private CameraList page;
		private List<Shape2> elements;
		/// <summary>
		/// Elements split into connected paths by SplitPaths; the renderer groups of the shapes in
		/// these chains are the ones whose events this part listens to.
		/// </summary>
		private List<List<Shape2>> chains;
		/// <summary>
		/// One path list per page entry, indexed like page; stays null until BuildContours runs or
		/// ReadExtra loads it.
		/// </summary>
		private List<SegmentPath>[] contours;
		/// <summary>
		/// Parallel to strokeSlots: for each page entry, the point list at index j is the geometry
		/// uploaded into slot j, so Draw can replay what the buffers hold.
		/// </summary>
		private List<List<Point3D>>[] strokePoints;
		private List<BufferSlot>[] strokeSlots;
		private bool mirrored;
		/// <summary>
		/// ZIndex values read from a file, turned into shapes on the next RefreshGeometry and then
		/// cleared.
		/// </summary>
		private int[] pendingIds;
		private List<BufferSlot> edgeSlots;
		private List<PointList> edges;
		/// <summary>
		/// Distinct groups with handlers attached, so each group is subscribed once and
		/// UnsubscribeGroups can detach exactly these.
		/// </summary>
		private List<ElementGroup> groups;
		private bool suspended;
		/// <summary>
		/// Set by group events; it is acted on only by Resume, and it also makes OnElementChanged
		/// return early.
		/// </summary>
		private bool refreshPending;
		private bool followLayer;
		/// <summary>
		/// Set after a recolor; the next RefreshIfNeeded consumes it and skips one rebuild, so a
		/// color-only change does not regenerate geometry.
		/// </summary>
		private bool colorsUpdated;

		public void SetMirrored(bool value)
		{
			mirrored = value;
		}

		public bool NeedsRedraw()
		{
			return elements.Count == 0;
		}

		public List<Shape2> Name()
		{
			return elements;
		}

		public SheetPart(string name, GeometryManager manager, bool flag = true)
			: base(name, manager, flag)
		{
			Index = manager.Device().GetLineLayer();
			LayoutState = ShapeKind.SheetPart;
			HoveredFlag = false;
			// When the incoming label equals a fixed string, it is replaced by localized text plus
			// the next layout id, so each default part gets a distinct label.
			if (Label == StringDecoder.DecodeString2(673209530))
			{
				Label = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167247)) + StringDecoder.DecodeString3(1419167315) + LayoutBase.NextId().ToString();
			}
			elements = new List<Shape2>();
			chains = new List<List<Shape2>>();
			page = PageList.Instance.FindPage(StringDecoder.ResolveString3(1195819532));
			edgeSlots = new List<BufferSlot>();
			edges = new List<PointList>();
			groups = new List<ElementGroup>();
			followLayer = true;
		}

		protected override object CreateInstance(bool flag = true)
		{
			// The copy refers to the same child shape objects and the same page object; AddChild
			// applies the usual kind and duplicate filtering.
			SheetPart copy = new SheetPart(StringDecoder.ResolveString3(1195819591), Context, flag);
			copy.followLayer = followLayer;
			copy.page = page;
			copy.mirrored = mirrored;
			foreach (Shape2 element in elements)
			{
				copy.AddChild(element);
			}
			copy.groups.AddRange(groups);
			return copy;
		}

		protected override void OnCopied(Shape2 source)
		{
			// Sources that are not sheet parts are ignored; the source's children are appended to
			// any existing ones, and AddChild drops duplicates.
			SheetPart other = source as SheetPart;
			if (other == null)
			{
				return;
			}
			page = other.page;
			followLayer = other.followLayer;
			mirrored = other.mirrored;
			foreach (Shape2 element in other.elements)
			{
				AddChild(element);
			}
		}

		public override void Dispose()
		{
			// Stroke slots and edge slots are handed back to Context before the base disposal
			// runs.
			ReleaseStrokes();
			if (edgeSlots != null)
			{
				foreach (BufferSlot slot in edgeSlots)
				{
					Context.ReleaseSegment(slot);
				}
				edgeSlots.Clear();
			}
			base.Dispose();
		}

		protected override Shape2 CreateSnapshot()
		{
			return new SheetPart(StringDecoder.Decode(1825513560), Context, true);
		}

		public void AddChildren(List<Shape2> shapes)
		{
			foreach (Shape2 shape in shapes)
			{
				AddChild(shape);
			}
			// RebuildChains does nothing while disabled, so in that state the edges are rebuilt
			// from the chains that were already there.
			RebuildChains();
			if (chains.Count > 0)
			{
				edges = BuildSegments(chains);
				FlushEdges();
			}
		}

		public void AddChild(Shape2 shape)
		{
			if (shape == null)
			{
				return;
			}
			ShapeKind kind = shape.Layout();
			// Groups, other sheet parts, holes, pictures, text, dimensions and kindless shapes are
			// rejected, so a sheet part never nests inside another.
			if (kind == ShapeKind.None || kind == ShapeKind.Group || kind == ShapeKind.SheetPart || kind == ShapeKind.Hole || kind == ShapeKind.Picture || kind == ShapeKind.Text || kind == ShapeKind.Dimension)
			{
				return;
			}
			if (elements.Contains(shape))
			{
				return;
			}
			elements.Add(shape);
		}

		private void SubscribeChains()
		{
			foreach (List<Shape2> chain in chains)
			{
				foreach (Shape2 shape in chain)
				{
					Subscribe(shape);
				}
			}
		}

		private void UnsubscribeGroups()
		{
			foreach (ElementGroup group in groups)
			{
				// A new delegate over the same target and method compares equal to the one added
				// in Subscribe, so these calls do remove those handlers.
				group.RemoveModifiedHandler(new ChangeHandler(OnElementRemoved));
				group.RemoveMovedHandler(new ChangeHandler(OnElementChanged));
				group.RemoveResizedHandler(new ChangeHandler(OnElementsRemoved));
			}
			groups.Clear();
		}

		private void Subscribe(Shape2 shape)
		{
			// Handlers are attached per group rather than per shape, so a group shared by several
			// chain shapes gets only one set.
			if (shape == null || shape.Renderer() == null || groups.Contains(shape.Renderer()))
			{
				return;
			}
			ElementGroup group = shape.Renderer();
			groups.Add(group);
			// The modified event maps to OnElementRemoved, moved maps to OnElementChanged and
			// resized maps to OnElementsRemoved; UnsubscribeGroups must undo this same pairing.
			group.AddModifiedHandler(new ChangeHandler(OnElementRemoved));
			group.AddMovedHandler(new ChangeHandler(OnElementChanged));
			group.AddResizedHandler(new ChangeHandler(OnElementsRemoved));
		}

		/// <summary>
		/// Shapes are matched by ZIndex rather than by reference. For example, if chain [A,B,C]
		/// loses child A, the chain becomes [B,C] and B replaces A in elements, so the part keeps a
		/// representative for that chain.
		/// </summary>
		private void OnElementRemoved(object sender, EntityEventArgs e)
		{
			foreach (List<Shape2> chain in chains)
			{
				for (int i = 0; i < chain.Count; i++)
				{
					Shape2 shape = chain[i];
					if (shape.ZIndex() != e.Target().ZIndex())
					{
						continue;
					}
					chain.Remove(shape);
					if (elements.Contains(e.Target()))
					{
						elements.Remove(e.Target());
						if (chain.Count > 0 && !elements.Contains(chain[0]))
						{
							elements.Add(chain[0]);
						}
					}
					refreshPending = true;
					// Only the first match in each chain is removed, and the loop stops because
					// the chain was just changed under its index.
					break;
				}
			}
			// Once no children remain, the part detaches from every group and removes itself from
			// its renderer.
			if (elements.Count == 0 && Renderer() != null)
			{
				refreshPending = false;
				UnsubscribeGroups();
				Renderer().RemoveElement(this);
			}
		}

		/// <summary>
		/// Only marks a pending refresh when the target's ZIndex belongs to some chain; break
		/// leaves the inner loop only, so later chains are still scanned.
		/// </summary>
		private void OnElementChanged(object sender, EntityEventArgs e)
		{
			if (refreshPending)
			{
				return;
			}
			foreach (List<Shape2> chain in chains)
			{
				foreach (Shape2 shape in chain)
				{
					if (shape.ZIndex() == e.Target().ZIndex())
					{
						refreshPending = true;
						break;
					}
				}
			}
			if (elements.Count == 0 && Renderer() != null)
			{
				refreshPending = false;
				UnsubscribeGroups();
				Renderer().RemoveElement(this);
			}
		}

		/// <summary>
		/// Batch form of OnElementRemoved: every reported entity is compared by ZIndex against
		/// every chain, with the same promotion of the chain's first shape into elements.
		/// </summary>
		private void OnElementsRemoved(object sender, EntityEventArgs e)
		{
			foreach (List<Shape2> chain in chains)
			{
				foreach (Shape2 removed in e.Entities())
				{
					for (int i = 0; i < chain.Count; i++)
					{
						Shape2 shape = chain[i];
						if (shape.ZIndex() != removed.ZIndex())
						{
							continue;
						}
						chain.Remove(shape);
						if (elements.Contains(removed))
						{
							elements.Remove(removed);
							if (chain.Count > 0 && !elements.Contains(chain[0]))
							{
								elements.Add(chain[0]);
							}
						}
						refreshPending = true;
					}
				}
			}
			if (elements.Count == 0 && Renderer() != null)
			{
				refreshPending = false;
				UnsubscribeGroups();
				Renderer().RemoveElement(this);
			}
		}

		/// <summary>
		/// While disabled, nothing changes. Otherwise handlers are detached, chains are rebuilt
		/// from elements and handlers are reattached, so with no elements the chains and groups are
		/// both left empty.
		/// </summary>
		private void RebuildChains()
		{
			if (!Enabled)
			{
				return;
			}
			UnsubscribeGroups();
			chains.Clear();
			if (elements.Count > 0)
			{
				chains = SplitPaths(elements, mirrored);
			}
			SubscribeChains();
		}

		/// <summary>
		/// Index 0 selects a page, 1 sets the selected state and 2 sets the color. Indexes 1 and 2
		/// return false once handled, even when the value is unchanged, and only other indexes
		/// reach the trailing code and return true.
		/// </summary>
		public override bool TryUpdate(int index, object value)
		{
			switch (index)
			{
				case 0:
					// The value is read as an array whose first element is the chosen title, the
					// same layout that GetAttribute returns for index 0.
					SetPageByName((string)((Array)value).GetValue(0));
					break;
				case 1:
					if (IsSelected == (bool)value)
					{
						return false;
					}
					// OnRendered runs before the change and OnChanged after it, and Points2 pushes
					// the resulting FillColor into every edge and stroke slot.
					if (Enabled)
					{
						OnRendered();
					}
					IsSelected = (bool)value;
					if (Renderer() != null)
					{
						FillColor2 = Renderer().GetColor();
					}
					if (Enabled)
					{
						OnChanged(EventArgs.Empty);
						Points2();
					}
					return false;
				case 2:
					if ((System.Windows.Media.Color)value != FillColor2)
					{
						if (Enabled)
						{
							OnRendered();
						}
						FillColor2 = (System.Windows.Media.Color)value;
						if (Enabled)
						{
							OnChanged(EventArgs.Empty);
							Points2();
						}
					}
					return false;
			}
			if (Context != null && Enabled)
			{
				Context.Device().GetCurrentBody();
			}
			return true;
		}

		public override object GetAttribute(int index)
		{
			switch (index)
			{
				case 0:
					// Slot 0 holds the current page title and slots 1 to n hold every page title;
					// with three pages the result is [current, p0, p1, p2].
					string[] names = new string[PageList.Instance.Count + 1];
					for (int i = 1; i < names.Length; i++)
					{
						names[i] = PageList.Instance[i - 1].Title;
					}
					if (page != null)
					{
						names[0] = page.Title;
					}
					else
					{
						// Without an assigned page, slot 0 falls back to a page looked up by a
						// fixed name.
						names[0] = PageList.Instance.FindPage(StringDecoder.DecodeString3(1419167246)).Title;
					}
					return names;
				case 1:
					return IsSelected;
				case 2:
					return FillColor2;
				default:
					return null;
			}
		}

		public override string GetLabel(int index)
		{
			switch (index)
			{
				case 0:
					return StringDecoder.ResolveString2(2082973822);
				case 1:
					return StringDecoder.Decode(1825513495);
				case 2:
					return StringDecoder.ResolveString(1296866995);
				default:
					return StringDecoder.DecryptString(65597238);
			}
		}

		public override int GetCount()
		{
			// Three attributes (page, selection and color), matching the cases in TryUpdate,
			// GetAttribute and GetLabel.
			return 3;
		}

		public override int[] GetOutlineIndices()
		{
			// When selected, attribute 2 is reported as an outline index; otherwise it is reported
			// among the face indices.
			if (IsSelected)
			{
				return new int[] { 2 };
			}
			return new int[0];
		}

		public override int[] GetFaceIndices()
		{
			if (IsSelected)
			{
				return base.GetFaceIndices();
			}
			return new int[] { 2 };
		}

		private void SetPageByName(string name)
		{
			SetPage(PageList.Instance.FindPage(name));
		}

		private void SetPage(CameraList newPage)
		{
			// Assigning the same page object again does nothing; a different one triggers a
			// geometry rebuild and then a change notification.
			if (ReferenceEquals(newPage, page))
			{
				return;
			}
			page = newPage;
			RefreshIfNeeded();
			OnChanged(EventArgs.Empty);
		}

		protected override void OnChanging()
		{
			// Marks the colors as updated, so the following RefreshIfNeeded does not rebuild
			// geometry for this change.
			colorsUpdated = true;
			Points2();
		}

		protected override void ComputeBounds()
		{
			// Bounds are the union of every path across all page entries, and stay empty when
			// contours is null or every list is empty.
			Bounds = Rect.Empty;
			if (contours == null)
			{
				return;
			}
			for (int i = 0; i < contours.Length; i++)
			{
				if (Bounds.IsEmpty && contours[i].Count > 0)
				{
					Bounds = contours[i][0].GetBounds();
				}
				foreach (SegmentPath path in contours[i])
				{
					Bounds = Rect.Union(Bounds, path.GetBounds());
				}
			}
		}

		protected override void RefreshGeometry()
		{
			// Each stored id is looked up through the renderer; AddChild drops null results, and
			// clearing pendingIds means the lookup happens only once.
			if (pendingIds != null)
			{
				List<Shape2> found = new List<Shape2>();
				for (int i = 0; i < pendingIds.Length; i++)
				{
					found.Add(Renderer().FindElementById(pendingIds[i], true));
				}
				AddChildren(found);
				pendingIds = null;
			}
			RefreshIfNeeded();
			base.RefreshGeometry();
		}

		protected override void RefreshIfNeeded()
		{
			// Does nothing while suspended or when InitializedFlag is set; a pending colorsUpdated
			// is consumed here instead of rebuilding.
			if (suspended || InitializedFlag)
			{
				return;
			}
			if (colorsUpdated)
			{
				colorsUpdated = false;
				return;
			}
			if (elements.Count > 0)
			{
				// ReleaseStrokes also reallocates the stroke arrays to page.Count, which
				// BuildStrokes indexes directly.
				ReleaseStrokes();
			}
			RebuildChains();
			// If any precondition fails, the old strokes are already gone but the previous
			// contours and bounds remain.
			if (!Enabled || elements.Count <= 0 || chains.Count <= 0 || Renderer() == null)
			{
				return;
			}
			// The order matters: BuildStrokes reads the contours and ComputeBounds reads them too.
			BuildContours();
			BuildStrokes();
			ComputeBounds();
		}

		protected void FlushEdges()
		{
			if (InitializedFlag)
			{
				return;
			}
			// Previous edge slots are released first, then each edge with at least two points is
			// uploaded with DefaultStroke.
			foreach (BufferSlot slot in edgeSlots)
			{
				Context.ReleaseSegment(slot);
			}
			edgeSlots.Clear();
			foreach (PointList edge in edges)
			{
				if (edge.Count > 1)
				{
					edgeSlots.Add(Context.CreateColoredSegment(edge, DefaultStroke));
				}
			}
		}

		protected void Points2()
		{
			if (!InitializedFlag)
			{
				lock (this)
				{
					foreach (BufferSlot slot in edgeSlots)
					{
						Context.SetColor(slot, FillColor);
					}
					// The loop is bounded by both page.Count and strokeSlots.Length, so a page
					// list that has grown since the arrays were allocated is not indexed past
					// their end.
					for (int i = 0; strokeSlots != null && i < page.Count && i < strokeSlots.Length; i++)
					{
						if (strokeSlots[i] == null)
						{
							continue;
						}
						for (int j = 0; j < strokeSlots[i].Count; j++)
						{
							Context.SetColor(strokeSlots[i][j], FillColor);
						}
					}
				}
			}
			// Set even when InitializedFlag skips the recolor.
			colorsUpdated = true;
		}

		private void BuildContours()
		{
			Bounds = Rect.Empty;
			contours = new List<SegmentPath>[page.Count];
			DockLayout layout = new DockLayout();
			// Only a part made of a single circle gets a layout that is not collapsed.
			if (elements.Count == 1 && elements[0].Layout() == ShapeKind.Circle)
			{
				layout.SetCollapsed(false);
			}
			else
			{
				layout.SetCollapsed(true);
			}
			layout.GetMainCurves().AddRange(BuildPolygons(chains, true));
			layout.SetVisible(true);
			layout.SetMerged(true);
			for (int i = 0; i < page.Count; i++)
			{
				if (Renderer().GetLayer().GetUnit() == GraphicsUnit.Millimeter)
				{
					contours[i] = layout.BuildLayoutFromTree(page[i].GetDistance(), page[i].GetSpacing(), page[i].GetAngle());
				}
				else
				{
					// Outside millimetre layers, distance and spacing are converted from
					// millimetres to inches; for example, a distance of 5 becomes 5 / 25.4 ≈
					// 0.197. The angle is passed through unchanged.
					contours[i] = layout.BuildLayoutFromTree(page[i].GetDistance() / 25.4, page[i].GetSpacing() / 25.4, page[i].GetAngle());
				}
			}
		}

		private void BuildStrokes()
		{
			for (int i = 0; i < page.Count; i++)
			{
				// Lists are created on first use or emptied and released for reuse; the arrays
				// themselves come from ReleaseStrokes.
				if (strokeSlots[i] == null)
				{
					strokeSlots[i] = new List<BufferSlot>();
				}
				else
				{
					foreach (BufferSlot slot in strokeSlots[i])
					{
						Context.ReleaseSegment(slot);
					}
					strokeSlots[i].Clear();
				}
				if (strokePoints[i] == null)
				{
					strokePoints[i] = new List<List<Point3D>>();
				}
				else
				{
					strokePoints[i].Clear();
				}
				foreach (PointList outline in PanelExtensions.ToOutlines(contours[i]))
				{
					OffsetGenerator generator = new OffsetGenerator();
					generator.SetDistance(Context.Device().GetFooter().GetOffsetTolerance());
					generator.SetClosed(true);
					// The pattern is cloned, so converting it for inch layers does not change the
					// page entry's own pattern.
					double[] pattern = (double[])page[i].GetDash().GetPattern().Clone();
					double width = page[i].GetWidth();
					if (Renderer().GetLayer().GetUnit() == GraphicsUnit.Inch)
					{
						for (int j = 0; j < pattern.Length; j++)
						{
							pattern[j] /= 25.4;
						}
						width /= 25.4;
					}
					// A solid dash passes false, so each outline comes back undivided.
					List<SegmentPath> dashes = generator.Dash(outline, pattern, !page[i].GetDash().IsSolid());
					foreach (SegmentPath dash in dashes)
					{
						List<Point3D> points = generator.BuildOffset(dash, width);
						ColoredVertex[] vertices = CreateNodes(points);
						// A slot and its point list are added together or not at all, which keeps
						// their indexes aligned.
						if (vertices.Length > 1)
						{
							BufferSlot slot = Context.CreateVertexSegment(vertices.Length, Context.Device().GetFillLayer(), false);
							Context.UploadData<ColoredVertex>(slot, vertices);
							strokeSlots[i].Add(slot);
							strokePoints[i].Add(points);
						}
					}
				}
			}
		}

		/// <summary>
		/// Repeats the dashing step of BuildStrokes without offsetting or uploading, and returns
		/// the dash paths of all page entries as one flat list; contours must already be set.
		/// </summary>
		public List<SegmentPath> Rotation()
		{
			List<SegmentPath> result = new List<SegmentPath>();
			for (int i = 0; i < contours.Length; i++)
			{
				foreach (PointList outline in PanelExtensions.ToOutlines(contours[i]))
				{
					OffsetGenerator generator = new OffsetGenerator();
					generator.SetDistance(Context.Device().GetFooter().GetOffsetTolerance());
					generator.SetClosed(true);
					double[] pattern = (double[])page[i].GetDash().GetPattern().Clone();
					if (Renderer().GetLayer().GetUnit() == GraphicsUnit.Inch)
					{
						for (int j = 0; j < pattern.Length; j++)
						{
							pattern[j] /= 25.4;
						}
					}
					result.AddRange(generator.Dash(outline, pattern, !page[i].GetDash().IsSolid()));
				}
			}
			return result;
		}

		private void ReleaseStrokes()
		{
			if (strokePoints != null)
			{
				// Every slot is returned to Context and each list is dropped; fresh arrays of null
				// entries sized to page.Count follow.
				for (int i = 0; i < strokeSlots.Length; i++)
				{
					if (strokeSlots[i] == null)
					{
						continue;
					}
					foreach (BufferSlot slot in strokeSlots[i])
					{
						Context.ReleaseSegment(slot);
					}
					strokeSlots[i].Clear();
					strokeSlots[i] = null;
				}
			}
			if (strokePoints != null)
			{
				for (int i = 0; i < strokePoints.Length; i++)
				{
					if (strokePoints[i] != null)
					{
						strokePoints[i].Clear();
						strokePoints[i] = null;
					}
				}
			}
			strokePoints = new List<List<Point3D>>[page.Count];
			strokeSlots = new List<BufferSlot>[page.Count];
		}

		public override void UpdateLayout()
		{
			Rect view = DefaultBounds;
			if (Enabled && (view.Contains(Bounds) || view.IntersectsWith(Bounds)))
			{
				// When the unit scale changes and any entry is at least 0.7 wide, the part is
				// invalidated so that entry's geometry is rebuilt at the new scale.
				if (ScaleFactor != Context.Device().GetFooter().GetUnitScale())
				{
					ScaleFactor = Context.Device().GetFooter().GetUnitScale();
					for (int i = 0; i < page.Count; i++)
					{
						if (page[i].GetWidth() >= 0.7)
						{
							Invalidate();
							break;
						}
					}
				}
				if (strokeSlots == null)
				{
					return;
				}
				for (int i = 0; i < page.Count; i++)
				{
					int layer = Context.Device().GetLineLayer();
					// Entries wider than 0.7 move their slots to the wide-line layer; the rest use
					// the normal line layer.
					if (page[i].GetWidth() > 0.7)
					{
						layer = Context.Device().GetWideLineLayer();
					}
					if (strokeSlots[i] == null)
					{
						continue;
					}
					for (int j = 0; j < strokeSlots[i].Count; j++)
					{
						if (!ReferenceEquals(strokeSlots[i][j], null))
						{
							Context.SetTopology(strokeSlots[i][j], layer);
						}
					}
				}
				return;
			}
			// An enabled part that is out of view keeps its layers; only a disabled part moves its
			// edge slots to the outline layer.
			if (Enabled)
			{
				return;
			}
			foreach (BufferSlot slot in edgeSlots)
			{
				Context.SetTopology(slot, Context.Device().GetOutlineLayer());
			}
		}

		public override void Draw(XGraphics gfx, GraphicsUnit unit, double scale, Rect clip)
		{
			// Graphics is stored even when the part lies outside the clip and nothing is drawn.
			Graphics = gfx;
			if (!clip.Contains(Bounds) && !clip.IntersectsWith(Bounds))
			{
				return;
			}
			for (int i = 0; i < strokePoints.Length; i++)
			{
				if (strokePoints[i] == null)
				{
					continue;
				}
				// Narrow entries are drawn as pen lines, with the width given in millimetres and
				// converted to points. A list whose first and last points are equal is drawn as a
				// closed polygon; any other list is drawn as a chain of segments.
				if (page[i].GetWidth() < 0.7)
				{
					XPen pen = new XPen(XColor.FromArgb(FillColor2.A, FillColor2.R, FillColor2.G, FillColor2.B), XUnit.FromMillimeter(page[i].GetWidth()).Point);
					foreach (List<Point3D> line in strokePoints[i])
					{
						if (line.Count <= 0)
						{
							continue;
						}
						XPoint[] points = new XPoint[line.Count];
						int n = 0;
						foreach (Point3D point in line)
						{
							points[n++] = ToPagePoint(point.X, point.Y, unit, scale);
						}
						if (points[0] == points[points.Length - 1])
						{
							gfx.DrawPolygon(pen, points);
						}
						else
						{
							for (int j = 0; j < points.Length - 1; j++)
							{
								gfx.DrawLine(pen, points[j], points[j + 1]);
							}
						}
					}
				}
				else
				{
					// Wider entries treat each point list as a triangle list: every three
					// consecutive points make one triangle, filled with a winding fill.
					XSolidBrush brush = new XSolidBrush(XColor.FromArgb(FillColor2.A, FillColor2.R, FillColor2.G, FillColor2.B));
					foreach (List<Point3D> triangles in strokePoints[i])
					{
						for (int j = 0; j < triangles.Count; j += 3)
						{
							XPoint[] triangle = new XPoint[3];
							triangle[0] = ToPagePoint(triangles[j].X, triangles[j].Y, unit, scale);
							triangle[1] = ToPagePoint(triangles[j + 1].X, triangles[j + 1].Y, unit, scale);
							triangle[2] = ToPagePoint(triangles[j + 2].X, triangles[j + 2].Y, unit, scale);
							gfx.DrawPolygon(brush, triangle, XFillMode.Winding);
						}
					}
				}
			}
		}

		protected override void ReadExtra(BinaryReader reader, string key, DrillDocument document)
		{
			// Each key selects one field; unknown keys and a null key skip straight to the version
			// check.
			if (key != null)
			{
				if (key == StringDecoder.DecodeString4(877433990))
				{
					mirrored = reader.ReadBoolean();
				}
				else if (key == StringDecoder.DecryptString(65597303))
				{
					CameraList loaded = new CameraList();
					loaded.Load(reader);
					// A page whose title is already in the global list is reused; otherwise the
					// loaded page is added to the list and then assigned.
					if (PageList.Instance.FindPage(loaded.Title) != null)
					{
						SetPage(PageList.Instance.FindPage(loaded.Title));
					}
					else
					{
						PageList.Instance.Add(loaded);
						SetPage(loaded);
					}
				}
				else if (key == StringDecoder.DecodeString5(1122166569))
				{
					// Only the ids are stored here; RefreshGeometry resolves them to shapes later.
					pendingIds = new int[reader.ReadInt32()];
					for (int i = 0; i < pendingIds.Length; i++)
					{
						pendingIds[i] = reader.ReadInt32();
					}
				}
				else if (key == StringDecoder.DecodeString(1266591366))
				{
					contours = new List<SegmentPath>[reader.ReadInt32()];
					for (int i = 0; i < contours.Length; i++)
					{
						contours[i] = new List<SegmentPath>();
						PanelExtensions.ReadPanels(contours[i], reader);
					}
				}
			}
			// Runs for every key: documents older than version 2005 always load as mirrored.
			if (DrillDocument.VersionNumber < 2005u)
			{
				mirrored = true;
			}
		}

		protected override void OnSave(BinaryWriter writer)
		{
			// Written in the order mirrored, page key plus page, child count followed by each
			// child's ZIndex, then contour count followed by each contour; contours must be
			// non-null here.
			PointSerializer.WriteBool(writer, StringDecoder.DecryptString(65597291), mirrored);
			writer.Write(StringDecoder.DecodeString4(877433989));
			page.Save(writer);
			PointSerializer.WriteInt(writer, StringDecoder.DecryptString(65597300), elements.Count);
			foreach (Shape2 element in elements)
			{
				writer.Write(element.ZIndex());
			}
			PointSerializer.WriteInt(writer, StringDecoder.DecodeString2(673209495), contours.Length);
			for (int i = 0; i < contours.Length; i++)
			{
				PanelExtensions.WritePanels(contours[i], writer);
			}
		}

		public void Suspend()
		{
			suspended = true;
			// Clearing the flag means Resume reacts only to events that arrive during the batch.
			refreshPending = false;
		}

		public void Resume()
		{
			suspended = false;
			// A refresh runs only if a group event set the flag after Suspend; the flag is cleared
			// either way.
			if (refreshPending)
			{
				RefreshIfNeeded();
			}
			refreshPending = false;
		}

		public List<List<Shape2>> Sibling()
		{
			// Returns the live chains list, so changes a caller makes to it affect this part
			// directly.
			return chains;
		}

		internal static void SetHandshake(System.IO.Ports.SerialPort port, System.IO.Ports.Handshake handshake, int key1, int key2)
		{
			port.Handshake = handshake;
		}

		internal static void SetScrollBarVisibility(System.Windows.Controls.TextBox textBox, System.Windows.Controls.ScrollBarVisibility visibility, int key1, int key2)
		{
			textBox.VerticalScrollBarVisibility = visibility;
		}

		internal static string[] ReadLines(string path, int key1, int key2)
		{
			return System.IO.File.ReadAllLines(path);
		}

		// The tree node's batch slots: updates held, then a refresh once the batch ends.

		void ContainerNode.BeginBatch() { this.Suspend(); }

		void ContainerNode.RefreshSelection() { this.Resume(); }
	}
}
