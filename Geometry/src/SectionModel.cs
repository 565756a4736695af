/*
 * Turns a set of selected sketch shapes into one profile-cutting element. The shapes are split
 * into chains. Each chain becomes a point list, drawn as a colored segment with a direction
 * marker, and a segment path that can carry lead arcs, tabs or outlines. Watched element groups
 * report edits, moves and resizes; these prune the chains and ask the owning stroke for a refresh.
 * Tool settings seed the lead and tab sizes, and eight indexed parameters rebuild the affected
 * features when changed. The state round-trips through named binary records, and Slice turns the
 * paths into cuts for one depth.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// Paths must exist before leads, tabs and outlines are laid out or read, because each of those
	/// is tied to a path by position or by a stored index.
	/// </summary>
	public class SectionModel : SketchElement
	{
		/// <summary>
		/// Selected source shapes in first-added order; AddNode skips duplicates, and Handles
		/// returns this same list.
		/// </summary>
		private List<Shape2> shapes;

		/// <summary>
		/// Direction used to reorder every point list and to set on every path; the constructor
		/// reads it from a setting whose default is true.
		/// </summary>
		private bool clockwise;

		/// <summary>
		/// Connected shape groups from Shape2.SplitPaths; their shapes decide which element groups
		/// are watched.
		/// </summary>
		private List<List<Shape2>> chains;

		/// <summary>
		/// Display polylines, one per chain; UpdateBounds reorders them in place, and OnReadExtra
		/// can replace them from a file.
		/// </summary>
		private List<PointList> pointLists;

		/// <summary>
		/// Render buffers owned by Material; each one is handed to Material.ReleaseSegment before
		/// the list is cleared.
		/// </summary>
		private List<BufferSlot> segments;

		/// <summary>
		/// Direction markers, one per point list that has more than one point.
		/// </summary>
		private List<LineAdorner> adorners;

		/// <summary>
		/// Toolpath geometry per chain. It stays null until UpdateLinks builds it or a file record
		/// supplies it, and ApplyDirection and Slice check for that.
		/// </summary>
		private List<SegmentPath> paths;

		private bool leadOutside;

		private double toolDiameter;

		/// <summary>
		/// Lead arcs registered in the stroke's views; Page unregisters and disposes them.
		/// </summary>
		private List<ArcPattern> leads;

		/// <summary>
		/// A positive value turns leads on and outlines off; zero does the reverse (see
		/// RebuildLeads and RebuildOutlines).
		/// </summary>
		private double leadLength;

		private bool leadArc;

		/// <summary>
		/// Paths Slice builds once and reuses on later calls; OnBeforeSave sets it back to null.
		/// </summary>
		private List<SegmentPath> cachedPaths;

		private double leadRadius;

		/// <summary>
		/// Tabs are built only when this is positive.
		/// </summary>
		private int tabCount;

		private double tabWidth;

		private double tabHeight;

		private List<RouteConnector2> tabs;

		private List<PathOutline> outlines;

		/// <summary>
		/// Groups that currently carry this element's three handlers; the list prevents double
		/// subscription and drives removal.
		/// </summary>
		private List<ElementGroup> watchedGroups;

		/// <summary>
		/// Passed to Shape2.SplitPaths when chains are rebuilt.
		/// </summary>
		private bool filled;

		/// <summary>
		/// Set by OnRemoved or UpdateLinks; read by TrySetParam for lead length and by Slice.
		/// </summary>
		private MillTool tool;

		/// <summary>
		/// Flips on each Slice call in the plain-path branch, so every second call is reversed when
		/// tool.Corner is 0.
		/// </summary>
		private bool alternatePass;

		public override bool IsFilled()
		{
			return filled;
		}

		/// <summary>
		/// The value is stored as the filled flag; it only takes effect when RebuildChains next
		/// passes it to Shape2.SplitPaths.
		/// </summary>
		public override void NotifySelection(bool value)
		{
			filled = value;
		}

		public override List<Shape2> Handles()
		{
			return shapes;
		}

		/// <summary>
		/// Lead length and tab count start at zero, so the element has no leads or tabs until a
		/// tool or the user sets them.
		/// </summary>
		public SectionModel(GeometryManager manager)
			: base(manager)
		{
			Kind = OperationKind.Section;
			clockwise = FontFactory.Api.ReadBool(StringDecoder.ResolveString(1296866930), true);
			shapes = new List<Shape2>();
			chains = new List<List<Shape2>>();
			watchedGroups = new List<ElementGroup>();
			filled = true;
			pointLists = new List<PointList>();
			segments = new List<BufferSlot>();
			adorners = new List<LineAdorner>();
			leadLength = 0.0;
			leads = new List<ArcPattern>();
			leadArc = false;
			tabCount = 0;
			tabWidth = 1.0;
			tabs = new List<RouteConnector2>();
			outlines = new List<PathOutline>();
			// The label joins a localized resource string, a decoded separator string and the next
			// page id.
			Label = SyntaxColorizer.JoinThree(Localizer.ResourceLookup.GetString(StringDecoder.DecodeString(1266591304)), StringDecoder.DecodeString(1266591377), PageManager.NextId().ToString(), 472, 452);
		}

		/// <summary>
		/// Handlers come off first so group events stop reaching this element. Render segments go
		/// back to Material, and Page, Title and Stroke2 detach leads, tabs and outlines from the
		/// stroke's views.
		/// </summary>
		public override void Dispose()
		{
			UnwatchGroups();
			base.Dispose();
			foreach (PointList item in pointLists)
			{
				item.Clear();
			}
			pointLists = null;
			foreach (BufferSlot item2 in segments)
			{
				Material.ReleaseSegment(item2);
			}
			segments.Clear();
			foreach (LineAdorner item3 in adorners)
			{
				item3.Dispose();
			}
			adorners = null;
			this.Page();
			this.Title();
			this.Stroke2();
		}

		/// <summary>
		/// Every lead leaves the stroke's view list before it is disposed; called whenever leads
		/// must be rebuilt or turned off.
		/// </summary>
		public void Page()
		{
			foreach (ArcPattern item in leads)
			{
				Stroke.GetViews().Remove(item);
				item.Dispose();
			}
			leads.Clear();
		}

		/// <summary>
		/// Same as Page, but for tabs.
		/// </summary>
		public void Title()
		{
			foreach (RouteConnector2 item in tabs)
			{
				Stroke.GetViews().Remove(item);
				item.Dispose();
			}
			tabs.Clear();
		}

		/// <summary>
		/// Same as Page, but for outlines.
		/// </summary>
		public void Stroke2()
		{
			foreach (PathOutline item in outlines)
			{
				Stroke.GetViews().Remove(item);
				item.Dispose();
			}
			outlines.Clear();
		}

		public override GeometryManager Material2()
		{
			return base.Material2();
		}

		/// <summary>
		/// Each feature is pointed at the new manager. Render segments are released and not
		/// recreated here, all before base.Material2 switches the manager.
		/// </summary>
		public override void Material2(GeometryManager value)
		{
			if (outlines != null)
			{
				foreach (PathOutline item in outlines)
				{
					item.SetContext(value);
				}
			}
			if (tabs != null)
			{
				foreach (RouteConnector2 item2 in tabs)
				{
					item2.SetContext(value);
				}
			}
			if (leads != null)
			{
				foreach (ArcPattern item3 in leads)
				{
					item3.SetContext(value);
				}
			}
			foreach (BufferSlot item4 in segments)
			{
				Material.ReleaseSegment(item4);
			}
			segments.Clear();
			base.Material2(value);
		}

		protected override SketchElement CreateInstance()
		{
			return new SectionModel(Material);
		}

		/// <summary>
		/// Only the display point lists and segments are built here; paths, leads and tabs wait for
		/// UpdateLinks. IsSelected makes UpdateBounds use the default color.
		/// </summary>
		public override void ApplyHandles(List<Shape2> handles)
		{
			foreach (Shape2 item in handles)
			{
				this.AddNode(item);
			}
			IsSelected = true;
			this.RebuildChains();
			if (chains.Count > 0)
			{
				pointLists = this.BuildSegments(chains);
				this.UpdateBounds();
			}
		}

		/// <summary>
		/// Handlers and shapes are dropped, but chains remain until the next RebuildChains.
		/// </summary>
		public override void OnAttached()
		{
			this.UnwatchGroups();
			shapes.Clear();
		}

		public void AddNode(Shape2 shape)
		{
			if (!shapes.Contains(shape))
			{
				shapes.Add(shape);
			}
		}

		/// <summary>
		/// Shapes that share a group subscribe it only once, because WatchShape skips groups
		/// already listed.
		/// </summary>
		private void WatchChains()
		{
			foreach (List<Shape2> item in chains)
			{
				foreach (Shape2 item2 in item)
				{
					this.WatchShape(item2);
				}
			}
		}

		private void UnwatchGroups()
		{
			foreach (ElementGroup item in watchedGroups)
			{
				item.RemoveModifiedHandler(new ChangeHandler(OnShapeModified));
				item.RemoveMovedHandler(new ChangeHandler(OnShapeMoved));
				item.RemoveResizedHandler(new ChangeHandler(OnShapeResized));
			}
			watchedGroups.Clear();
		}

		/// <summary>
		/// Skips null shapes, shapes without a group and groups already watched, so each group gets
		/// one set of three handlers.
		/// </summary>
		private void WatchShape(Shape2 shape)
		{
			if (shape != null && shape.Renderer() != null && !watchedGroups.Contains(shape.Renderer()))
			{
				ElementGroup group = shape.Renderer();
				watchedGroups.Add(group);
				group.AddModifiedHandler(new ChangeHandler(OnShapeModified));
				group.AddMovedHandler(new ChangeHandler(OnShapeMoved));
				group.AddResizedHandler(new ChangeHandler(OnShapeResized));
			}
		}

		/// <summary>
		/// Only the first chain containing the target is changed, because of the break. If the
		/// target was a selected shape, that chain's new first shape is added to shapes in its
		/// place unless it is already there.
		/// </summary>
		private void OnShapeModified(object sender, EntityEventArgs e)
		{
			foreach (List<Shape2> item in chains)
			{
				if (!item.Contains(e.Target()))
				{
					continue;
				}
				item.Remove(e.Target());
				if (shapes.Contains(e.Target()))
				{
					shapes.Remove(e.Target());
					if (item.Count > 0 && !shapes.Contains(item[0]))
					{
						shapes.Add(item[0]);
					}
				}
				NeedsRefresh = FontFactory.Api.ReadBool(StringDecoder.DecryptString(65597364), true);
				if (Stroke != null)
				{
					Stroke.RequestRefresh(this);
				}
				break;
			}
			// Once no selected shape is left, the pending refresh is cancelled and the stroke is
			// told the element changed.
			if (shapes.Count == 0 && Stroke != null)
			{
				NeedsRefresh = false;
				base.Stroke2().NotifyChanged(this);
			}
		}

		/// <summary>
		/// A pending refresh makes further moves a no-op. Shapes match by ZIndex, not by reference.
		/// </summary>
		private void OnShapeMoved(object sender, EntityEventArgs e)
		{
			if (NeedsRefresh)
			{
				return;
			}
			foreach (List<Shape2> item in chains)
			{
				foreach (Shape2 item2 in item)
				{
					if (item2.ZIndex() != e.Target().ZIndex())
					{
						continue;
					}
					NeedsRefresh = FontFactory.Api.ReadBool(StringDecoder.ResolveString2(2082973779), true);
					if (Stroke != null)
					{
						Stroke.RequestRefresh(this);
					}
					// This break leaves only the inner loop, so each chain holding a match sets
					// the flag and requests a refresh again.
					break;
				}
			}
		}

		/// <summary>
		/// FindMatch locates the chain's own copy of each resized entity. Unlike OnShapeModified
		/// there is no break, so every match in every chain is removed.
		/// </summary>
		private void OnShapeResized(object sender, EntityEventArgs e)
		{
			foreach (List<Shape2> item in chains)
			{
				foreach (Shape2 item2 in e.Entities())
				{
					Shape2 match = FindMatch(item2, item);
					if (match == null)
					{
						continue;
					}
					item.Remove(match);
					if (shapes.Contains(item2))
					{
						shapes.Remove(item2);
					}
					NeedsRefresh = FontFactory.Api.ReadBool(StringDecoder.DecodeString2(673209391), true);
					if (Stroke != null)
					{
						Stroke.RequestRefresh(this);
					}
				}
			}
			if (shapes.Count == 0 && Stroke != null)
			{
				NeedsRefresh = false;
				base.Stroke2().NotifyChanged(this);
			}
		}

		/// <summary>
		/// OnRemoved runs first so the current tool's settings are in place before the base
		/// refresh.
		/// </summary>
		protected override void RefreshState()
		{
			OnRemoved();
			base.RefreshState();
		}

		/// <summary>
		/// Lead and tab settings are reseeded only when the stroke names a different tool, so user
		/// edits survive refreshes with the same tool.
		/// </summary>
		public override void OnRemoved()
		{
			if (Stroke != null)
			{
				CamOperation operation = ToolLibrary.Instance.FindByName(Stroke.GetToolName());
				if (tool != operation && operation != null)
				{
					tool = (MillTool)operation;
					leadLength = tool.Speed;
					toolDiameter = tool.Diameter;
					// Example: Speed 0 and Diameter 6 give leadLength 0, leadArc false, leadRadius
					// 6, tabWidth 12 and tabHeight 6. Speed 2 would give leadLength 2 and
					// leadRadius equal to the tool's Plunge.
					if (tool.Speed == 0.0)
					{
						leadArc = false;
						leadRadius = tool.Diameter;
					}
					else
					{
						leadArc = tool.UseCoolant;
						leadRadius = tool.Plunge;
					}
					tabWidth = toolDiameter * 2.0;
					tabHeight = toolDiameter;
				}
			}
			base.OnRemoved();
		}

		/// <summary>
		/// Only while visible: resets each segment's topology to the device default and remeasures
		/// leads, tabs and outlines, with IsLocked held true for the duration.
		/// </summary>
		public override void OnEditBegin()
		{
			if (IsVisible)
			{
				IsLocked = true;
				foreach (BufferSlot item in segments)
				{
					Material.SetTopology(item, Material.Device().DefaultTopology());
				}
				foreach (ArcPattern item2 in leads)
				{
					item2.Measure();
				}
				foreach (RouteConnector2 item3 in tabs)
				{
					item3.Measure();
				}
				foreach (PathOutline item4 in outlines)
				{
					item4.Measure();
				}
				IsLocked = false;
			}
		}

		/// <summary>
		/// Direction markers are remeasured only when the element is both visible and dirty.
		/// </summary>
		public override void OnPrepare()
		{
			if (IsVisible)
			{
				IsLocked = true;
				if (IsDirty)
				{
					foreach (LineAdorner item in adorners)
					{
						item.Measure();
					}
				}
				IsLocked = false;
			}
		}

		/// <summary>
		/// Rebuilds the element between two log entries. The tool is replaced only when the
		/// stroke's tool index lies inside the library.
		/// </summary>
		public override void UpdateLinks()
		{
			object[] startMessage = new object[1]
			{
				SyntaxColorizer.JoinThree(StringDecoder.ResolveString(1296866929), Label, StringDecoder.ResolveString3(1195819729), 182, 170)
			};
			Logger.Write(startMessage);
			Stroke.GetManager().RequestNamedRefresh(Label);
			if (Stroke != null && ToolLibrary.Instance.HasTools() && Stroke.GetToolIndex() >= 0 && Stroke.GetToolIndex() < ToolLibrary.Instance.Count)
			{
				tool = (MillTool)ToolLibrary.Instance[Stroke.GetToolIndex()];
				toolDiameter = tool.Diameter;
			}
			this.RebuildChains();
			if (chains.Count > 0)
			{
				// While IsLoading, paths and point lists read from the file are kept and only the
				// display is rebuilt. Leads, tabs and outlines read from the file are left
				// untouched too.
				if (!IsLoading)
				{
					paths = this.BuildPaths(chains);
					pointLists = this.BuildSegments(chains);
				}
				this.UpdateBounds();
				if (!IsLoading)
				{
					this.Page();
					this.Title();
					this.Stroke2();
					this.RebuildFeatures();
				}
			}
			object[] endMessage = new object[1] { StringDecoder.DecodeString2(673209390) };
			Logger.Write(endMessage);
			Stroke.GetManager().RequestSilentRefresh();
		}

		/// <summary>
		/// Unsubscribing before clearing removes handlers from groups that may not belong to the
		/// new chains. With no shapes, chains stays empty and nothing is watched.
		/// </summary>
		private void RebuildChains()
		{
			this.UnwatchGroups();
			chains.Clear();
			if (shapes.Count > 0)
			{
				chains = Shape2.SplitPaths(shapes, filled);
			}
			this.WatchChains();
		}

		/// <summary>
		/// All segments and markers are rebuilt from pointLists; leads, tabs and outlines are only
		/// retinted.
		/// </summary>
		protected override void UpdateBounds()
		{
			foreach (BufferSlot item in segments)
			{
				Material.ReleaseSegment(item);
			}
			segments.Clear();
			foreach (LineAdorner item2 in adorners)
			{
				item2.Dispose();
			}
			adorners.Clear();
			foreach (PointList item3 in pointLists)
			{
				if (clockwise)
				{
					ClickBinder2.OrderClockwise(item3);
				}
				else
				{
					ClickBinder2.OrderCounterClockwise(item3);
				}
				// A single-point list gets neither a segment nor a marker.
				if (item3.Count > 1)
				{
					// Selected elements draw in the default color, all others in FillColor.
					segments.Add(Material.CreateColoredSegment(item3, IsSelected ? SketchElement.DefaultColor : FillColor));
				}
				AddDirectionAdorner(item3);
			}
			foreach (ArcPattern item4 in leads)
			{
				item4.SetTint(FillColor);
			}
			foreach (RouteConnector2 item5 in tabs)
			{
				item5.SetTint(FillColor);
			}
			foreach (PathOutline item6 in outlines)
			{
				item6.SetTint(FillColor);
			}
			this.ApplyDirection();
		}

		protected override void UpdateTransform()
		{
			foreach (BufferSlot item in segments)
			{
				Material.SetColor(item, LastColor);
			}
			foreach (LineAdorner item2 in adorners)
			{
				item2.SetTint(LastColor);
			}
			foreach (ArcPattern item3 in leads)
			{
				item3.SetTint(LastColor);
			}
			foreach (RouteConnector2 item4 in tabs)
			{
				item4.SetTint(LastColor);
			}
			foreach (PathOutline item5 in outlines)
			{
				item5.SetTint(LastColor);
			}
			base.UpdateTransform();
		}

		/// <summary>
		/// Places the marker on the middle segment, pointing toward its end point. Count 2 gives
		/// start 0 and end 1; Count 5 gives 1 and 2; Count 6 gives 2 and 3.
		/// </summary>
		private void AddDirectionAdorner(PointList points)
		{
			if (points.Count > 1)
			{
				int start = points.Count / 2 - 1;
				int end = start + 1;
				if (start < 0)
				{
					start = 0;
				}
				if (end >= points.Count)
				{
					start--;
				}
				end = start + 1;
				adorners.Add(new LineAdorner(PointMath.Midpoint(points[start], points[end]), points[end], (IsSelected ? SketchElement.DefaultColor : FillColor), Material));
			}
		}

		private void ApplyDirection()
		{
			if (paths != null)
			{
				foreach (SegmentPath item in paths)
				{
					item.SetClockwise(clockwise);
				}
			}
		}

		/// <summary>
		/// Outlines exist only without leads, so after RebuildFeatures at most one of the two lists
		/// holds items. ResolveNodes takes the current outlines and paths, and its result becomes
		/// the new list.
		/// </summary>
		private void RebuildOutlines()
		{
			if (!(leadLength > 0.0))
			{
				outlines = this.ResolveNodes(outlines, paths);
			}
			else
			{
				this.Stroke2();
			}
		}

		private void RebuildLeads()
		{
			if (!(leadLength > 0.0))
			{
				this.Page();
			}
			else
			{
				leads = this.LayoutHandlesWithFlag(leads, paths, leadLength, leadRadius, leadOutside, clockwise, leadArc);
			}
		}

		private void RebuildTabs()
		{
			if (tabCount <= 0)
			{
				this.Title();
			}
			else
			{
				tabs = this.Arrange(tabs, paths, tabCount, tabWidth, toolDiameter);
			}
		}

		/// <summary>
		/// Leads are settled before outlines because RebuildOutlines also depends on leadLength;
		/// tabs come last.
		/// </summary>
		private void RebuildFeatures()
		{
			RebuildLeads();
			RebuildOutlines();
			RebuildTabs();
			(Stroke.GetManager() as CamPathBuilder).GetCatalog();
		}

		/// <summary>
		/// Lead arc and radius (2, 3) are listed only when leads are on, and tab width and height
		/// (6, 7) only when tabs are on. Example: leadLength 3 and tabCount 0 give {2, 3} followed
		/// by the base indices.
		/// </summary>
		public override int[] GetFlatIndices()
		{
			List<int> list = new List<int>();
			if (leadLength > 0.0)
			{
				list.AddRange(new int[2] { 2, 3 });
			}
			if (tabCount > 0)
			{
				list.AddRange(new int[2] { 6, 7 });
			}
			list.AddRange(base.GetFlatIndices());
			return list.ToArray();
		}

		/// <summary>
		/// Indices 0 to 7 are this element's own; any other index goes to the base class unchanged.
		/// </summary>
		public override object GetParam(int index)
		{
			switch (index)
			{
			case 0:
				return clockwise;
			case 1:
				return leadLength;
			case 2:
				return leadArc;
			case 3:
				return leadRadius;
			case 4:
				return leadOutside;
			case 5:
				return tabCount;
			case 6:
				return tabWidth;
			case 7:
				return tabHeight;
			default:
				return base.GetParam(index);
			}
		}

		/// <summary>
		/// Names follow the same index order as GetParam.
		/// </summary>
		public override string GetParamName(int index)
		{
			switch (index)
			{
			case 0:
				return StringDecoder.DecryptString(65597365);
			case 1:
				return StringDecoder.DecodeString(1266591319);
			case 2:
				return StringDecoder.ResolveString2(2082973884);
			case 3:
				return StringDecoder.Decode(1825513688);
			case 4:
				return StringDecoder.ResolveString(1296866928);
			case 5:
				return StringDecoder.DecryptString(65597362);
			case 6:
				return StringDecoder.DecodeString(1266591318);
			case 7:
				return StringDecoder.ResolveString2(2082973875);
			default:
				return base.GetParamName(index);
			}
		}

		public override int ParamCount()
		{
			return 8 + base.ParamCount();
		}

		/// <summary>
		/// Cases 0, 2, 4, 6 and 7 return true; cases 1, 3 and 5 return false even after a change.
		/// </summary>
		public override bool TrySetParam(int index, object value)
		{
			switch (index)
			{
			case 0:
				// UpdateBounds reorders the point lists and applies the new direction to the
				// paths, then the features are rebuilt along them.
				clockwise = (bool)value;
				UpdateBounds();
				RebuildFeatures();
				return true;
			case 1:
			{
				// The input converts with the current length as fallback and passes through
				// AbsoluteValue; an unchanged result returns false without rebuilding.
				double length = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, leadLength), 876, 886);
				if (length == leadLength)
				{
					return false;
				}
				// Example: leadLength 0, tool Speed 0, Diameter 6, new value 4. leadRadius becomes
				// 6, leads are rebuilt, and RebuildOutlines removes the outlines.
				if (leadLength == 0.0 && tool.Speed == 0.0)
				{
					leadRadius = tool.Diameter;
				}
				leadLength = length;
				Page();
				UpdateBounds();
				RebuildFeatures();
				return false;
			}
			case 2:
				leadArc = (bool)value;
				Page();
				// The arc flag changes the lead shape, so the whole element is rebuilt through
				// UpdateLinks.
				UpdateLinks();
				return true;
			case 3:
			{
				double radius = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, leadRadius), 887, 877);
				if (radius != leadRadius)
				{
					leadRadius = radius;
					Page();
					UpdateBounds();
					RebuildFeatures();
				}
				return false;
			}
			case 4:
				leadOutside = (bool)value;
				UpdateLinks();
				return true;
			case 5:
			{
				int count = StateTracker.AbsOrSign(ValueConverter2.ToInt32(value, tabCount), 137, 171);
				if (count != tabCount)
				{
					tabCount = count;
					// A zero width or height is filled from the tool diameter: Diameter 6 gives
					// width 12 and height 6.
					if (tabWidth == 0.0)
					{
						tabWidth = toolDiameter * 2.0;
					}
					if (tabHeight == 0.0)
					{
						tabHeight = toolDiameter;
					}
					Title();
					UpdateLinks();
				}
				return false;
			}
			case 6:
			{
				double width = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, tabWidth), 994, 1016);
				if (width != tabWidth)
				{
					tabWidth = width;
					Title();
					UpdateBounds();
					RebuildFeatures();
				}
				return true;
			}
			case 7:
			{
				double height = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(value, tabHeight), 70, 92);
				// Height is stored only when it is positive and different. Nothing is rebuilt,
				// because it is only read by Slice as the tab top.
				if (height != tabHeight && height > 0.0)
				{
					tabHeight = height;
				}
				return true;
			}
			default:
				return base.TrySetParam(index, value);
			}
		}

		/// <summary>
		/// Each call handles one named record; a null name is ignored. Shapes are found by key in
		/// the catalog groups.
		/// </summary>
		protected override void OnReadExtra(BinaryReader reader, string name, DrillDocument document)
		{
			if (name == null)
			{
				return;
			}
			if (name == StringDecoder.DecodeString(1266591418))
			{
				clockwise = PririTra.Script.Drill.ReadBool(reader, 271, 370);
			}
			else if (name == StringDecoder.Decode(1825513687))
			{
				int id = SmoothingFilter.ReadInt(reader, 882, 784);
				this.AddNode(Stroke.GetManager().GetCatalog().GetGroups().FindElementByKey(id));
			}
			else if (name == StringDecoder.DecryptString(65597265))
			{
				int count = SmoothingFilter.ReadInt(reader, 678, 708);
				for (int i = 0; i < count; i++)
				{
					this.AddNode(Stroke.GetManager().GetCatalog().GetGroups().FindElementByKey(SmoothingFilter.ReadInt(reader, 594, 560)));
				}
			}
			else if (name == StringDecoder.ResolveString2(2082973874))
			{
				// Replaces any existing point lists with the ones read from the stream.
				pointLists = new List<PointList>();
				ErrorReporter.ReadPointLists(pointLists, reader);
			}
			else if (name == StringDecoder.ResolveString(1296866955))
			{
				paths = new List<SegmentPath>();
				PanelExtensions.ReadPanels(paths, reader);
			}
			else if (name == StringDecoder.DecodeString(1266591317))
			{
				// The lead count is always written, and the settings and states that follow are
				// written only when that count is positive.
				int count = SmoothingFilter.ReadInt(reader, 522, 616);
				// Lead m is attached to paths[m], so the paths record has to be read before this
				// one.
				if (count > 0)
				{
					leadOutside = PririTra.Script.Drill.ReadBool(reader, 128, 253);
					leadLength = PageSettings2.ReadDoubleValue(reader, 707, 724);
					leadArc = PririTra.Script.Drill.ReadBool(reader, 667, 742);
					leadRadius = PageSettings2.ReadDoubleValue(reader, 372, 355);
					toolDiameter = PageSettings2.ReadDoubleValue(reader, 989, 970);
					for (int m = 0; m < count; m++)
					{
						ArcPattern lead = new ArcPattern(Material);
						lead.SetPath(paths[m]);
						lead.ReadState(reader);
						leads.Add(lead);
						lead.SetTag(this);
						Stroke.GetViews().Add(lead);
					}
				}
			}
			else if (name == StringDecoder.Decode(1825513686))
			{
				int count = SmoothingFilter.ReadInt(reader, 491, 393);
				if (count > 0)
				{
					tabCount = SmoothingFilter.ReadInt(reader, 841, 811);
					tabWidth = PageSettings2.ReadDoubleValue(reader, 288, 311);
					tabHeight = PageSettings2.ReadDoubleValue(reader, 484, 499);
					for (int k = 0; k < count; k++)
					{
						RouteConnector2 tab = new RouteConnector2(Material);
						// The state is read before SetSegments because the anchor index comes from
						// that state.
						tab.ReadState(reader);
						tab.SetSegments(paths[tab.GetAnchorIndex()]);
						tabs.Add(tab);
						tab.SetTag(this);
						Stroke.GetViews().Add(tab);
						tab.RefreshHandles();
					}
				}
			}
			else if (name == StringDecoder.DecryptString(65597363))
			{
				// This record's count is read with reader.ReadInt32 rather than
				// SmoothingFilter.ReadInt.
				int count = reader.ReadInt32();
				for (int l = 0; l < count; l++)
				{
					PathOutline outline = new PathOutline(Material);
					outline.SetSegments(paths[l]);
					outline.ReadFrom(reader);
					outlines.Add(outline);
					outline.SetTag(this);
					Stroke.GetViews().Add(outline);
				}
			}
		}

		/// <summary>
		/// Writes clockwise, point lists and paths (each only when present), then leads, tabs and
		/// outlines, each preceded by its count. Settings follow a count only when it is positive,
		/// in the order OnReadExtra expects: outside, length, arc, radius and diameter for leads;
		/// count, width and height for tabs.
		/// </summary>
		protected override void OnWriteExtra(BinaryWriter writer)
		{
			PointSerializer.WriteBool(writer, StringDecoder.DecodeString5(1122166767), clockwise);
			if (pointLists != null)
			{
				ErrorReporter.WritePointLists(writer, StringDecoder.Decode(1825513521), pointLists);
			}
			if (paths != null)
			{
				PanelExtensions.WriteNamedPanels(writer, StringDecoder.DecodeString5(1122166760), paths);
			}
			PointSerializer.WriteInt(writer, StringDecoder.DecryptString(65597360), leads.Count);
			if (leads.Count > 0)
			{
				Segment3D.WriteFlag(writer, leadOutside, 460, 427);
				ColorSchemeUpdater.WriteValue(writer, leadLength, 704, 719);
				Segment3D.WriteFlag(writer, leadArc, 480, 391);
				ColorSchemeUpdater.WriteValue(writer, leadRadius, 781, 770);
				ColorSchemeUpdater.WriteValue(writer, toolDiameter, 582, 585);
				foreach (ArcPattern item in leads)
				{
					item.WriteState(writer);
				}
			}
			PointSerializer.WriteInt(writer, StringDecoder.ResolveString(1296866935), tabs.Count);
			if (tabs.Count > 0)
			{
				ItemListView.WriteValue(writer, tabCount, 610, 531);
				ColorSchemeUpdater.WriteValue(writer, tabWidth, 328, 327);
				ColorSchemeUpdater.WriteValue(writer, tabHeight, 251, 244);
				foreach (RouteConnector2 item2 in tabs)
				{
					item2.WriteState(writer);
				}
			}
			PointSerializer.WriteInt(writer, StringDecoder.DecodeString(1266591316), outlines.Count);
			if (outlines.Count > 0)
			{
				foreach (PathOutline item3 in outlines)
				{
					item3.WriteTo(writer);
				}
			}
			// Shapes are written as a count followed by each shape's ZIndex.
			PointSerializer.WriteInt(writer, StringDecoder.DecodeString4(877434052), shapes.Count);
			foreach (Shape2 item4 in shapes)
			{
				writer.Write(item4.ZIndex());
			}
		}

		/// <summary>
		/// Makes the next Slice rebuild its cache and start with unreversed paths.
		/// </summary>
		public override void OnBeforeSave()
		{
			cachedPaths = null;
			alternatePass = false;
		}

		/// <summary>
		/// Three branches. Without outlines or leads, copied paths are trimmed at clearance. With
		/// outlines only, cached outline paths are used, split around tabs when cutting below the
		/// tab top. With leads, cached paths from ExtractPaths are used.
		/// </summary>
		public override List<SegmentPath> Slice(double clearance, double depth, double feed, double plunge)
		{
			List<SegmentPath> list = new List<SegmentPath>();
			if (outlines.Count == 0 && leads.Count == 0)
			{
				if (paths == null)
				{
					return list;
				}
				foreach (SegmentPath item in PanelExtensions.CopyPanels(paths))
				{
					item.SetClockwise(clockwise);
					item.ScaleSegments(depth);
					list.Add(Trim(item, clearance, depth, feed, plunge));
				}
				// Example with tool.Corner 0: calls 1, 2 and 3 give normal, reversed and normal
				// paths.
				if (tool.Corner == 0 && alternatePass)
				{
					foreach (SegmentPath item2 in list)
					{
						item2.ReverseSegments(true);
					}
				}
				alternatePass = !alternatePass;
				return list;
			}
			if (leads.Count == 0)
			{
				if (cachedPaths == null)
				{
					cachedPaths = new List<SegmentPath>();
					foreach (PathOutline item3 in outlines)
					{
						cachedPaths.Add(item3.GetIsClosed().SplitAt(item3.GetIsVisible(), item3.GetTag()));
					}
				}
				// Example: surface Z 0 and tabHeight 6 give a tab top of 6, so any depth below 6
				// cuts around the tabs.
				if (tabCount > 0 && depth < Stroke.GetSurfaceZ() + tabHeight)
				{
					double tabTop = Stroke.GetSurfaceZ() + tabHeight;
					for (int i = 0; i < paths.Count; i++)
					{
						// cachedPaths[i] is taken as the outline path for paths[i]; the clone
						// leaves the cache unscaled.
						SegmentPath path = cachedPaths[i].Clone();
						path.SetClockwise(clockwise);
						// A single closed segment is split into two arcs through the point 2 ×
						// Radius along minus X from its start, at the same Y and Z.
						if (path.Count == 1 && path[0].IsClosed)
						{
							SegmentPath halves = new SegmentPath();
							Point3D start = path[0].StartPoint;
							halves.Add(new Arc2(path[0].StartPoint, path[0].CenterPoint, new Point3D(CoordinateReader.ReadX(ref start, 64, 39) - path[0].Radius * 2.0, MainWindow.ReadPointY(ref start, 218, 244), ArcShape3.ExtractZ(ref start, 565, 596)), clockwise, null));
							halves.Add(new Arc2(new Point3D(CoordinateReader.ReadX(ref start, 248, 159) - path[0].Radius * 2.0, MainWindow.ReadPointY(ref start, 78, 96), ArcShape3.ExtractZ(ref start, 850, 819)), path[0].CenterPoint, path[0].StartPoint, clockwise, null));
							path = halves;
						}
						path.ScaleSegments(depth);
						List<RouteConnector2> pathTabs = new List<RouteConnector2>();
						foreach (RouteConnector2 item4 in tabs)
						{
							// Only tabs whose GetIsClosed returns this path are used; each gets a
							// temporary connector on the clone at its anchor's X and Y and the
							// current depth.
							if (item4.GetIsClosed() != paths[i])
							{
								continue;
							}
							RouteConnector2 connector = new RouteConnector2(Material);
							connector.SetSegments(path);
							Point3D anchor = item4.GetAnchorPoint();
							connector.Configure(new Point3D(CoordinateReader.ReadX(ref anchor, 531, 628), MainWindow.ReadPointY(ref anchor, 457, 487), depth), tabWidth, toolDiameter);
							pathTabs.Add(connector);
						}
						if (pathTabs.Count > 0)
						{
							list.AddRange(SampleSegments(pathTabs, path, depth, tabTop));
							foreach (RouteConnector2 item5 in pathTabs)
							{
								item5.Dispose();
							}
						}
						else
						{
							list.Add(path);
						}
					}
					// The first piece uses clearance, and every later piece uses tabTop in its
					// place.
					List<SegmentPath> trimmedPaths = new List<SegmentPath>();
					bool isFirst = true;
					foreach (SegmentPath item6 in list)
					{
						if (isFirst)
						{
							trimmedPaths.Add(Trim(item6, clearance, depth, feed, plunge));
							isFirst = false;
						}
						else
						{
							trimmedPaths.Add(Trim(item6, tabTop, depth, feed, plunge));
						}
					}
					return trimmedPaths;
				}
			}
			else if (cachedPaths == null)
			{
				cachedPaths = this.ExtractPaths(leads, paths);
			}
			// Depth scaling is applied to the cached paths themselves rather than to copies.
			foreach (SegmentPath item7 in cachedPaths)
			{
				item7.ScaleSegments(depth);
				list.Add(Trim(item7, clearance, depth, feed, plunge));
			}
			return list;
		}

		/// <summary>
		/// The next node for key XOR 62; the next attribute for 63, whose callers read the
		/// attributes of an SVG element by name and value.
		/// </summary>
		internal static bool ReadNext(System.Xml.XmlReader reader, int key1, int key2)
		{
			// Only an XOR of exactly 63 moves to the next attribute; any other key pair calls
			// Read. Example: 60 and 3 give 63, while 60 and 2 give 62.
			if ((key1 ^ key2) == 63)
				return reader.MoveToNextAttribute();
			return reader.Read();
		}
	}
}
