/*
 * Turns a set of selected sketch shapes into drill-hole positions placed along their paths. The
 * selected shapes are split into chains, each chain is sorted as closed or open, and each is
 * sampled at a spacing taken from the current tool; the samples become hole visuals plus a point
 * list that is then reordered into rows. UpdateLinks drives the rebuild in a fixed order (chains,
 * default spacing, holes, tint), and parameter edits and file reads both end in a call to it. The
 * element listens to the renderer groups of its chain shapes and, on a change, drops affected
 * shapes, flags a refresh and removes itself once no handles remain.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using TORVITRO;
using PririTra.Script;
using TORVITRO.Cam;
using Assimp.ManagedAssimp;

namespace Geometry
{
	public class DrillScript : SketchElement
	{
		/// <summary>
		/// Current operation; SetOperation maps it onto each hole's cutter state.
		/// </summary>
		private DrillOperation operation;
		private double depth;
		private double startDepth;
		private double retract;
		/// <summary>
		/// Hole visuals in creation order; SortPoints reorders only the points list, not this one.
		/// </summary>
		private List<ShapeVisual> holes;
		/// <summary>
		/// Distance between holes; -1 means "not yet chosen", and UpdateLinks replaces it with a
		/// tool-based default.
		/// </summary>
		private double spacing;
		/// <summary>
		/// Shapes the user picked; the source for chains and the list that is written to file by
		/// ZIndex.
		/// </summary>
		private List<Shape2> handles;
		/// <summary>
		/// Handles split into connected paths by RebuildChains; rebuilt only while IsDirty is set.
		/// </summary>
		private List<System.Collections.Generic.List<Shape2>> chains;
		/// <summary>
		/// Distinct renderer groups with handlers attached, kept so each group is subscribed once
		/// and can be unsubscribed later.
		/// </summary>
		private List<ElementGroup> groups;
		/// <summary>
		/// Hole positions; after SortPoints they are grouped into rows with alternating sort order.
		/// </summary>
		private List<System.Windows.Media.Media3D.Point3D> points;
		private bool filled;
		private bool offsetStart;
		private bool alternate;
		private bool hasClosed;
		private bool evenSpacing;
		private bool useLayout;
		/// <summary>
		/// Largest coordinate difference still counted as the same row in SortPoints; 0 falls back
		/// to CurveMath.Epsilon.
		/// </summary>
		private double rowTolerance;
		public DrillOperation Page()
		{
			return this.operation;
		}
		public double Title()
		{
			return this.depth;
		}
		public override bool IsFilled()
		{
			return this.filled;
		}
		public override void NotifySelection(bool value)
		{
			this.filled = value;
		}
		public override List<Shape2> Handles()
		{
			return this.handles;
		}
		/// <summary>
		/// Layout flags start true and spacing starts at the -1 sentinel, so the first UpdateLinks
		/// outside loading picks a spacing from the tool.
		/// </summary>
		public DrillScript(GeometryManager manager) : base(manager)
		{
			base.Kind = OperationKind.DrillScript;
			this.operation = DrillOperation.Drilling;
			this.depth = 0.0;
			this.retract = 0.0;
			this.holes = new List<ShapeVisual>();
			// Label is a translated prefix joined with a separator and the next page id, so new
			// elements get distinct labels.
			base.Label = SyntaxColorizer.JoinThree(Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819739)), StringDecoder.ResolveString3(1195819547), PageManager.NextId().ToString(), 583, 603);
			this.handles = new List<Shape2>();
			this.chains = new System.Collections.Generic.List<System.Collections.Generic.List<Shape2>>();
			this.groups = new List<ElementGroup>();
			this.points = new List<System.Windows.Media.Media3D.Point3D>();
			this.evenSpacing = true;
			this.spacing = -1.0;
			this.alternate = true;
			this.offsetStart = true;
			this.useLayout = true;
			this.rowTolerance = 0.0;
		}
		public override void Dispose()
		{
			// Handlers are removed before the hole visuals are disposed, so a late group event
			// cannot rebuild onto disposed visuals.
			this.UnsubscribeGroups();
			this.ClearHoles();
			base.Dispose();
		}
		private void ClearHoles()
		{
			foreach (ShapeVisual current in this.holes)
			{
				current.Dispose();
			}
			this.holes.Clear();
		}
		public override GeometryManager Material2()
		{
			return base.Material2();
		}
		/// <summary>
		/// Besides storing the manager in the base, pushes it into every existing hole visual so
		/// they all share the new context.
		/// </summary>
		public override void Material2(GeometryManager manager)
		{
			base.Material2(manager);
			foreach (ShapeVisual current in this.holes)
			{
				current.SetContext(manager);
			}
		}
		protected override SketchElement CreateInstance()
		{
			return new DrillScript(this.Material);
		}
		/// <summary>
		/// Adds shapes without duplicates, selects the element and rebuilds chains; tints are
		/// refreshed only when at least one chain came out.
		/// </summary>
		public override void ApplyHandles(List<Shape2> shapes)
		{
			foreach (Shape2 current in shapes)
			{
				this.AddSelectedObject(current);
			}
			this.IsSelected = true;
			this.RebuildChains();
			if (this.chains.Count > 0)
			{
				this.UpdateBounds();
			}
		}
		/// <summary>
		/// Drops all group subscriptions and forgets the handles, leaving chains as they were until
		/// the next RebuildChains.
		/// </summary>
		public override void OnAttached()
		{
			this.UnsubscribeGroups();
			this.handles.Clear();
		}
		/// <summary>
		/// Keeps handles free of duplicates; matching uses List.Contains, so equality is the shape
		/// type's own.
		/// </summary>
		public void AddSelectedObject(Shape2 shape)
		{
			if (this.handles.Contains(shape))
			{
				return;
			}
			this.handles.Add(shape);
		}
		private void SubscribeChains()
		{
			foreach (List<Shape2> current in this.chains)
			{
				using (List<Shape2>.Enumerator enumerator2 = current.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						Shape2 current2 = enumerator2.Current;
						this.Subscribe(current2);
					}
				}
			}
		}
		private void UnsubscribeGroups()
		{
			foreach (ElementGroup current in this.groups)
			{
				current.RemoveModifiedHandler(new ChangeHandler(this.OnGroupModified));
				current.RemoveMovedHandler(new ChangeHandler(this.OnGroupMoved));
				current.RemoveResizedHandler(new ChangeHandler(this.OnGroupResized));
			}
			this.groups.Clear();
		}
		/// <summary>
		/// Adds the three handlers only the first time a group is seen; a null shape or a shape
		/// with no renderer group is skipped.
		/// </summary>
		private void Subscribe(Shape2 shape)
		{
			ElementGroup group;
			if (shape != null)
			{
				group = shape.Renderer();
				if (group != null)
				{
					if (!this.groups.Contains(shape.Renderer()))
					{
						this.groups.Add(group);
						group.AddModifiedHandler(new ChangeHandler(this.OnGroupModified));
						group.AddMovedHandler(new ChangeHandler(this.OnGroupMoved));
						group.AddResizedHandler(new ChangeHandler(this.OnGroupResized));
					}
				}
			}
		}
		/// <summary>
		/// For each chain, removes the first shape whose ZIndex matches the target's, so shapes are
		/// matched by ZIndex rather than by reference. If the target was a handle, the chain's new
		/// first shape takes its place so the chain stays reachable; break only leaves the inner
		/// loop, so later chains are still searched. Once no handles remain, the element removes
		/// itself from its Stroke2.
		/// </summary>
		private void OnGroupModified(object sender, EntityEventArgs e)
		{
			foreach (System.Collections.Generic.List<Shape2> current in this.chains)
			{
				int i = 0;
				while (i < current.Count)
				{
					Shape2 shape = current[i];
					if (shape.ZIndex() == e.Target().ZIndex())
					{
						current.Remove(shape);
						if (this.handles.Contains(e.Target()))
						{
							this.handles.Remove(e.Target());
							if (current.Count > 0 && !this.handles.Contains(current[0]))
							{
								this.handles.Add(current[0]);
							}
						}
						this.NeedsRefresh = FontFactory.Api.GetBool(StringDecoder.ResolveString3(1195819738), true);
						if (this.Stroke != null)
						{
							this.Stroke.Invalidate(this);
							break;
						}
						break;
					}
					else
					{
						i++;
					}
				}
			}
			if (this.handles.Count == 0)
			{
				this.NeedsRefresh = false;
				base.Stroke2().RemoveElement(this);
			}
		}
		private void OnGroupMoved(object sender, EntityEventArgs e)
		{
			// A move does not change chain membership, so once a refresh is already pending
			// nothing more is done.
			if (this.NeedsRefresh)
			{
				return;
			}
			foreach (System.Collections.Generic.List<Shape2> current in this.chains)
			{
				foreach (Shape2 current2 in current)
				{
					if (current2.ZIndex() == e.Target().ZIndex())
					{
						this.NeedsRefresh = FontFactory.Api.GetBool(StringDecoder.ResolveString2(2082973779), true);
						if (this.Stroke != null)
						{
							this.Stroke.Invalidate(this);
							break;
						}
						break;
					}
				}
			}
			if (this.handles.Count == 0)
			{
				this.NeedsRefresh = false;
				base.Stroke2().RemoveElement(this);
			}
		}
		/// <summary>
		/// Same removal as OnGroupModified, repeated for every entity the event carries; each
		/// entity removes at most one shape per chain.
		/// </summary>
		private void OnGroupResized(object sender, EntityEventArgs e)
		{
			foreach (System.Collections.Generic.List<Shape2> current in this.chains)
			{
				using (List<Shape2>.Enumerator enumerator2 = e.Entities().GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						Shape2 entity = enumerator2.Current;
						int i = 0;
						while (i < current.Count)
						{
							Shape2 shape = current[i];
							if (shape.ZIndex() == entity.ZIndex())
							{
								current.Remove(shape);
								if (this.handles.Contains(entity))
								{
									this.handles.Remove(entity);
									if (current.Count > 0 && !this.handles.Contains(current[0]))
									{
										this.handles.Add(current[0]);
									}
								}
								this.NeedsRefresh = FontFactory.Api.GetBool(StringDecoder.DecodeString3(1419167276), true);
								if (this.Stroke != null)
								{
									this.Stroke.Invalidate(this);
									break;
								}
								break;
							}
							else
							{
								i++;
							}
						}
					}
				}
			}
			if (this.handles.Count == 0)
			{
				this.NeedsRefresh = false;
				base.Stroke2().RemoveElement(this);
			}
		}
		/// <summary>
		/// IsLocked is held around the measuring pass and released afterwards; nothing is measured
		/// while the element is hidden.
		/// </summary>
		public override void OnEditBegin()
		{
			if (this.IsVisible)
			{
				this.IsLocked = true;
				foreach (ShapeVisual current in this.holes)
				{
					current.Measure();
				}
				this.IsLocked = false;
			}
		}
		/// <summary>
		/// Cutter state is pushed to every hole even when the value is unchanged, but Invalidate
		/// runs only on a real change. Operations with no case here, such as Target, leave each
		/// hole's state as it was.
		/// </summary>
		private void SetOperation(DrillOperation value)
		{
			foreach (ShapeVisual current in this.holes)
			{
				DrillOperation drillOperation = value;
				switch (drillOperation)
				{
				case DrillOperation.Drilling:
					current.SetState(CutterAction.Drill);
					break;
				case DrillOperation.Tapping:
					current.SetState(CutterAction.Tap);
					break;
				case DrillOperation.Boring:
					current.SetState(CutterAction.Bore);
					break;
				default:
					switch (drillOperation)
					{
					case DrillOperation.Manual:
						current.SetState(CutterAction.Manual);
						break;
					case DrillOperation.PeckDrilling:
						current.SetState(CutterAction.Peck);
						break;
					}
					break;
				}
			}
			if (this.operation != value)
			{
				this.operation = value;
				if (this.Stroke != null)
				{
					this.Stroke.Invalidate(this);
				}
			}
		}
		/// <summary>
		/// Order matters: chains must exist before holes are sampled, and holes before tinting.
		/// While IsLoading is set, the page-manager refreshes and the spacing default are skipped,
		/// so values read from file are kept.
		/// </summary>
		public override void UpdateLinks()
		{
			Logger.Log(new object[]
			{
				SyntaxColorizer.JoinThree(StringDecoder.ResolveString2(2082973764), this.Label, StringDecoder.DecodeString5(1122166753), 777, 789)
			});
			if (!this.IsLoading)
			{
				this.Stroke.GetPageManager().RequestNamedRefresh(this.Label);
			}
			this.RebuildChains();
			if (!this.IsLoading)
			{
				// Sentinel -1 becomes 10, or five tool diameters when a valid tool is selected; a
				// diameter of 3 gives spacing 15 and row tolerance 4.5.
				if (this.spacing == -1.0)
				{
					this.spacing = 10.0;
					if (this.Stroke != null)
					{
						if (ToolLibrary.Instance.HasTools())
						{
							if (this.Stroke.ToolIndex() >= 0)
							{
								if (this.Stroke.ToolIndex() < ToolLibrary.Instance.Count)
								{
									MillTool tool = (MillTool)ToolLibrary.Instance[this.Stroke.ToolIndex()];
									this.spacing = tool.Diameter * 5.0;
									this.rowTolerance = tool.Diameter * 1.5;
								}
							}
						}
					}
				}
			}
			this.RebuildHoles();
			this.UpdateBounds();
			if (!this.IsLoading)
			{
				this.Stroke.GetPageManager().RequestSilentRefresh();
			}
			Logger.Log(new object[] { StringDecoder.ResolveString3(1195819741) });
		}
		/// <summary>
		/// Selected elements show their holes in the default color, others in FillColor.
		/// </summary>
		protected override void UpdateBounds()
		{
			foreach (ShapeVisual hole in this.holes)
			{
				hole.SetTint(this.IsSelected ? SketchElement.DefaultColor : this.FillColor);
			}
		}
		protected override void UpdateTransform()
		{
			foreach (ShapeVisual hole in this.holes)
			{
				hole.SetTint(this.LastColor);
			}
			base.UpdateTransform();
		}
		/// <summary>
		/// Rebuilds the holes and points from scratch. A chain counts as closed if its first shape
		/// is a circle, a closed polyline, a closed spline or an ellipse with equal angles, or if
		/// it has several shapes and the first segment's start point equals the last segment's end
		/// point. A single open shape, or a multi-shape chain whose ends differ, is treated as
		/// open.
		/// </summary>
		private void RebuildHoles()
		{
			this.ClearHoles();
			this.points.Clear();
			if (this.chains.Count > 0)
			{
				System.Collections.Generic.List<System.Collections.Generic.List<Shape2>> list = new System.Collections.Generic.List<System.Collections.Generic.List<Shape2>>();
				System.Collections.Generic.List<System.Collections.Generic.List<Shape2>> openChains = new System.Collections.Generic.List<System.Collections.Generic.List<Shape2>>();

				foreach (System.Collections.Generic.List<Shape2> current in this.chains)
				{
					if (current.Count > 0)
					{
						if (current[0].Layout() == ShapeKind.Circle
							|| (current[0].Layout() == ShapeKind.Polyline && (current[0] as PolylineShape).IsClosed())
							|| (current[0].Layout() == ShapeKind.Spline && (current[0] as SplineCurve).GetIsClosed())
							|| (current[0].Layout() == ShapeKind.Ellipse && (current[0] as ArcShape2).AnglesEqual()))
						{
							list.Add(current);
						}
						else if (current.Count == 1)
						{
							openChains.Add(current);
						}
						else if (current.Count > 1)
						{
							System.Collections.Generic.List<PointList> firstSegments = current[0].GetSegments();
							System.Collections.Generic.List<PointList> lastSegments = current[current.Count - 1].GetSegments();
							PointList pointList = firstSegments[0];
							PointList pointList2 = lastSegments[lastSegments.Count - 1];
							if (ScriptEditorControl.ArePointsEqual(pointList[0], pointList2[pointList2.Count - 1], 704, 684))
							{
								list.Add(current);
							}
							else
							{
								openChains.Add(current);
							}
						}
					}
				}
				this.hasClosed = list.Count > 0;
				if (this.hasClosed)
				{
					// Closed chains are handed to DockLayout, which starts at 0 when offsetStart
					// is set and one spacing in otherwise; holes are placed along the segments it
					// returns.
					if (this.useLayout)
					{
						DockLayout layout = new DockLayout();
						layout.SetCollapsed(true);
						layout.GetMainCurves().AddRange(this.BuildPaths(list));
						layout.SetFloating(this.alternate);
						layout.SetEnabled(false);
						layout.SetVisible(true);
						layout.SetDirty(this.offsetStart);
						layout.SetInitialized(false);
						layout.ComputeLayout(this.offsetStart ? 0.0 : this.spacing, this.spacing);
						foreach (SegmentPath current3 in layout.GetOtherSegments())
						{
							this.AddHolesAlong(current3);
						}
					}
					else
					{
						foreach (SegmentPath current4 in this.BuildPaths(list))
						{
							this.AddHolesAlong(current4);
						}
					}
				}
				// Open chains are sampled path by path after the closed ones, so their points
				// follow the closed-chain points before SortPoints runs.
				foreach (System.Collections.Generic.List<Shape2> current5 in openChains)
				{
					foreach (SegmentPath current6 in this.BuildPath(current5))
					{
						this.AddHolesAlong(current6);
					}
				}
				this.SortPoints();
			}
			// Reapplies the operation and tint, because new visuals can start with settings older
			// than the current ones.
			this.SetOperation(this.operation);
			foreach (ShapeVisual current2 in this.holes)
			{
				current2.SetTint(this.IsSelected ? SketchElement.DefaultColor : this.FillColor);
			}
		}
		/// <summary>
		/// Skips all work unless IsDirty is set; when there are no handles, chains stays empty and
		/// nothing is subscribed.
		/// </summary>
		private void RebuildChains()
		{
			if (!this.IsDirty)
			{
				return;
			}
			this.UnsubscribeGroups();
			this.chains.Clear();
			if (this.handles.Count > 0)
			{
				this.chains = Shape2.SplitPaths(this.handles, this.filled);
			}
			this.SubscribeChains();
		}
		/// <summary>
		/// Without a stroke or a valid tool index, no holes are added for this path.
		/// </summary>
		private void AddHolesAlong(SegmentPath path)
		{
			if (this.Stroke == null)
			{
				return;
			}
			if (!ToolLibrary.Instance.HasTools())
			{
				return;
			}
			if (this.Stroke.ToolIndex() < 0 || this.Stroke.ToolIndex() >= ToolLibrary.Instance.Count)
			{
				return;
			}
			SegmentPath segmentPath = path;
			double holeSpacing = this.spacing;
			// With even spacing the step is stretched so the holes divide the length evenly:
			// length 47 and spacing 10 give ratio 4.7, so 4 steps of 11.75. A length of exactly 40
			// leaves the spacing at 10.
			if (this.evenSpacing)
			{
				double spacingRatio = segmentPath.Length() / holeSpacing;
				if (spacingRatio - (int)spacingRatio > 0.0)
				{
					double stepCount = (int)spacingRatio;
					holeSpacing = segmentPath.Length() / stepCount;
				}
			}
			List<System.Windows.Media.Media3D.Point3D> collection = segmentPath.Sample(holeSpacing);
			this.points.AddRange(collection);
			foreach (System.Windows.Media.Media3D.Point3D current in collection)
			{
				ShapeVisual hole = new ShapeVisual(current, this.FillColor, this.Material);
				switch (this.operation)
				{
				case DrillOperation.Drilling:
					hole.SetState(CutterAction.Drill);
					break;
				case DrillOperation.Tapping:
					hole.SetState(CutterAction.Tap);
					break;
				case DrillOperation.Boring:
					hole.SetState(CutterAction.Bore);
					break;
				default:
					switch (this.operation)
					{
					case DrillOperation.Manual:
						hole.SetState(CutterAction.Manual);
						break;
					case DrillOperation.PeckDrilling:
						hole.SetState(CutterAction.Peck);
						break;
					}
					break;
				}
				this.holes.Add(hole);
				hole.Close();
			}
		}
		/// <summary>
		/// Walks the points in order and starts a new row whenever the coordinate read by
		/// ReadPointY differs from the current row's first value by the tolerance or more. With
		/// tolerance 1.5, values 0, 0.4, 2, 2.3, 0.1 give rows [0, 0.4], [2, 2.3], [0.1]; an
		/// earlier row is never reopened. Rows are then sorted alternately with Validator and
		/// Interpolator and concatenated.
		/// </summary>
		private void SortPoints()
		{
			List<System.Windows.Media.Media3D.Point3D> row = new List<System.Windows.Media.Media3D.Point3D>();
			List<List<System.Windows.Media.Media3D.Point3D>> rows = new List<List<System.Windows.Media.Media3D.Point3D>>();
			if (this.points.Count == 0)
			{
				return;
			}
			System.Windows.Media.Media3D.Point3D first = this.points[0];
			double rowY = MainWindow.ReadPointY(ref first, 1013, 987);
			rows.Add(row);
			double tolerance = this.rowTolerance > 0.0 ? this.rowTolerance : CurveMath.Epsilon;
			foreach (System.Windows.Media.Media3D.Point3D current in this.points)
			{
				System.Windows.Media.Media3D.Point3D point = current;
				if (MeshBuilder.AbsoluteValue(MainWindow.ReadPointY(ref point, 288, 270) - rowY, 806, 828) < tolerance)
				{
					row.Add(point);
				}
				else
				{
					row = new List<System.Windows.Media.Media3D.Point3D>();
					rows.Add(row);
					row.Add(point);
					rowY = MainWindow.ReadPointY(ref point, 996, 970);
				}
			}
			bool reversed = false;
			this.points.Clear();
			foreach (List<System.Windows.Media.Media3D.Point3D> current2 in rows)
			{
				if (!reversed)
				{
					current2.Sort(new Validator());
				}
				else
				{
					current2.Sort(new Interpolator());
				}
				reversed = !reversed;
				this.points.AddRange(current2);
			}
		}
		public override int[] GetFlatIndices()
		{
			List<int> list = new List<int>();
			// Parameter indices 2 and 3 (alternate and offsetStart) are listed ahead of the base
			// indices only while the layout is on.
			if (this.useLayout)
			{
				list.AddRange(new int[]
				{
					2,
					3
				});
			}
			list.AddRange(base.GetFlatIndices());
			return list.ToArray();
		}
		/// <summary>
		/// Indices 0–5 are this element's own; 0 returns the current operation's label followed by
		/// the option labels, and any other index goes to the base unchanged.
		/// </summary>
		public override object GetParam(int index)
		{
			object result;
			switch (index)
			{
			case 0:
				result = new string[]
				{
					Localizer.ResourceLookup.Translate(CuboidModel.Concat(StringDecoder.DecodeString5(1122166587), TORVITRO.Motion.MotionScript.ToUpperText(ValueConverter.ToText(this.operation, 781, 849), 649, 696), 329, 290)),
					Localizer.ResourceLookup.Translate(CuboidModel.Concat(StringDecoder.DecodeString4(877434095), TORVITRO.Motion.MotionScript.ToUpperText(ValueConverter.ToText(DrillOperation.Manual, 667, 711), 493, 476), 579, 552)),
					Localizer.ResourceLookup.Translate(CuboidModel.Concat(StringDecoder.DecodeString4(877434095), TORVITRO.Motion.MotionScript.ToUpperText(ValueConverter.ToText(DrillOperation.Drilling, 386, 478), 220, 237), 654, 741)),
					Localizer.ResourceLookup.Translate(CuboidModel.Concat(StringDecoder.DecodeString(1266591412), TORVITRO.Motion.MotionScript.ToUpperText(ValueConverter.ToText(DrillOperation.PeckDrilling, 994, 958), 201, 248), 779, 864)),
					Localizer.ResourceLookup.Translate(CuboidModel.Concat(StringDecoder.DecodeString(1266591412), TORVITRO.Motion.MotionScript.ToUpperText(ValueConverter.ToText(DrillOperation.Tapping, 466, 398), 554, 539), 725, 702)),
					Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819552) + DrillOperation.Boring.ToString().ToUpper()),
					Localizer.ResourceLookup.Translate(StringDecoder.ResolveString(1296866961) + DrillOperation.Target.ToString().ToUpper())
				};
				break;
			case 1:
				result = this.useLayout;
				break;
			case 2:
				result = this.alternate;
				break;
			case 3:
				result = this.offsetStart;
				break;
			case 4:
				result = this.evenSpacing;
				break;
			case 5:
				result = this.spacing;
				break;
			default:
				result = base.GetParam(index);
				break;
			}
			return result;
		}
		public override string GetParamName(int index)
		{
			switch (index)
			{
			case 0:
				return StringDecoder.DecodeString4(877434094);
			case 1:
				return StringDecoder.DecodeString5(1122166769);
			case 2:
				return StringDecoder.DecodeString3(1419167448);
			case 3:
				return StringDecoder.ResolveString3(1195819740);
			case 4:
				return StringDecoder.DecodeString2(673209373);
			case 5:
				return StringDecoder.DecodeString4(877433907);
			default:
				return base.GetParamName(index);
			}
		}
		/// <summary>
		/// Six parameters of its own, which must match the cases in GetParam, GetParamName and
		/// TrySetParam.
		/// </summary>
		public override int ParamCount()
		{
			return 6 + base.ParamCount();
		}
		/// <summary>
		/// Each case here returns false after its change. Case 0 reads element 0 of the array and
		/// compares it with each translated operation label; a text that matches none leaves the
		/// operation as it was but still runs UpdateLinks.
		/// </summary>
		public override bool TrySetParam(int index, object value)
		{
			switch (index)
			{
			case 0:
				{
					string text = (string)CurveGeometry.GetArrayValue((Array)value, 0, 123, 60);
					if (MeshBuilder.StringEquals(text, Localizer.ResourceLookup.Translate(CuboidModel.Concat(StringDecoder.DecodeString(1266591412), TORVITRO.Motion.MotionScript.ToUpperText(ValueConverter.ToText(DrillOperation.Drilling, 701, 737), 931, 914), 517, 622)), 729, 754))
					{
						this.SetOperation(DrillOperation.Drilling);
					}
					if (MeshBuilder.StringEquals(text, Localizer.ResourceLookup.Translate(CuboidModel.Concat(StringDecoder.DecodeString4(877434095), TORVITRO.Motion.MotionScript.ToUpperText(ValueConverter.ToText(DrillOperation.PeckDrilling, 745, 693), 278, 295), 306, 345)), 83, 120))
					{
						this.SetOperation(DrillOperation.PeckDrilling);
					}
					if (MeshBuilder.StringEquals(text, Localizer.ResourceLookup.Translate(CuboidModel.Concat(StringDecoder.DecryptString(65597271), TORVITRO.Motion.MotionScript.ToUpperText(ValueConverter.ToText(DrillOperation.Manual, 46, 114), 429, 412), 37, 78)), 640, 683))
					{
						this.SetOperation(DrillOperation.Manual);
					}
					if (MeshBuilder.StringEquals(text, Localizer.ResourceLookup.Translate(CuboidModel.Concat(StringDecoder.DecodeString5(1122166587), TORVITRO.Motion.MotionScript.ToUpperText(ValueConverter.ToText(DrillOperation.Tapping, 109, 49), 141, 188), 950, 989)), 913, 954))
					{
						this.SetOperation(DrillOperation.Tapping);
					}
					if (MeshBuilder.StringEquals(text, Localizer.ResourceLookup.Translate(CuboidModel.Concat(StringDecoder.ResolveString(1296866961), TORVITRO.Motion.MotionScript.ToUpperText(ValueConverter.ToText(DrillOperation.Boring, 624, 556), 92, 109), 467, 440)), 1013, 990))
					{
						this.SetOperation(DrillOperation.Boring);
					}
					if (text == Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819552) + ValueConverter.ToText(DrillOperation.Target, 857, 773).ToUpper()))
					{
						this.SetOperation(DrillOperation.Target);
					}
					this.UpdateLinks();
					return false;
				}
			case 1:
				this.useLayout = (bool)value;
				this.UpdateLinks();
				return false;
			case 2:
				this.alternate = (bool)value;
				this.UpdateLinks();
				return false;
			case 3:
				this.offsetStart = (bool)value;
				this.UpdateLinks();
				return false;
			case 4:
				this.evenSpacing = (bool)value;
				this.UpdateLinks();
				return false;
			case 5:
				{
					// Values that do not convert fall back to 0 and, like any non-positive
					// spacing, are ignored without a rebuild.
					double newSpacing = ValueConverter2.ToDouble(value, 0.0);
					if (newSpacing > 0.0)
					{
						this.spacing = newSpacing;
						this.UpdateLinks();
					}
					return false;
				}
			default:
				return base.TrySetParam(index, value);
			}
		}
		/// <summary>
		/// Each field is read by its stored name through the key table; a recognised name sets one
		/// field and returns at once. Only a null or unknown name reaches the FillColor reset and
		/// UpdateLinks at the end.
		/// </summary>
		protected override void OnReadExtra(System.IO.BinaryReader reader, string name, DrillDocument document)
		{
			string a;
			if ((a = name) != null)
			{
				// The key table is set in EnumCache.ReadKeys, which hands it out once, so the angle
				// dimension's reader never gets it.
				if (EnumCache.ReadKeys == null)
				{
					Dictionary<string, int> dictionary = new Dictionary<string, int>(11);
					dictionary.Add(StringDecoder.ResolveString(1296866941), 0);
					dictionary.Add(StringDecoder.DecodeString(1266591389), 1);
					dictionary.Add(StringDecoder.Decode(1825513710), 2);
					dictionary.Add(StringDecoder.DecryptString(65597368), 3);
					dictionary.Add(StringDecoder.ResolveString2(2082973820), 4);
					dictionary.Add(StringDecoder.ResolveString(1296866940), 5);
					dictionary.Add(StringDecoder.DecodeString(1266591388), 6);
					dictionary.Add(StringDecoder.Decode(1825513691), 7);
					dictionary.Add(StringDecoder.DecryptString(65597300), 8);
					dictionary.Add(StringDecoder.ResolveString2(2082973866), 9);
					dictionary.Add(StringDecoder.ResolveString3(1195819743), 10);
					EnumCache.ReadKeys = dictionary;
				}
				int fieldIndex;
				if (EnumCache.ReadKeys.TryGetValue(a, out fieldIndex))
				{
					switch (fieldIndex)
					{
					case 0:
						this.operation = (DrillOperation)SmoothingFilter.ReadInt(reader, 379, 281);
						return;
					case 1:
						this.spacing = PageSettings2.ReadDoubleValue(reader, 952, 943);
						return;
					case 2:
						this.startDepth = PageSettings2.ReadDoubleValue(reader, 856, 847);
						return;
					case 3:
						this.retract = PageSettings2.ReadDoubleValue(reader, 137, 158);
						return;
					case 4:
						this.depth = PageSettings2.ReadDoubleValue(reader, 744, 767);
						return;
					case 5:
						this.useLayout = PririTra.Script.Drill.ReadBool(reader, 289, 348);
						return;
					case 6:
						this.evenSpacing = PririTra.Script.Drill.ReadBool(reader, 903, 1018);
						return;
					case 7:
						this.offsetStart = PririTra.Script.Drill.ReadBool(reader, 216, 165);
						return;
					case 8:
						this.alternate = PririTra.Script.Drill.ReadBool(reader, 7, 122);
						return;
					// Handle ids are the ZIndex values written by OnWriteExtra, resolved through
					// the page catalog; AddSelectedObject keeps out duplicates.
					case 9:
						{
							int count = SmoothingFilter.ReadInt(reader, 76, 46);
							for (int i = 0; i < count; i++)
							{
								int id = SmoothingFilter.ReadInt(reader, 29, 127);
								this.AddSelectedObject(this.Stroke.GetPageManager().GetCatalog().Elements().Find(id));
							}
							return;
						}
					// After the point list is read, hasClosed is cleared for the Manual, Boring
					// and Tapping operations.
					case 10:
						ClickBinder2.ReadPoints(this.points, reader);
						if (this.operation == DrillOperation.Manual || this.operation == DrillOperation.Boring || this.operation == DrillOperation.Tapping)
						{
							this.hasClosed = false;
							return;
						}
						return;
					}
				}
			}
			this.FillColor = this.Stroke.GetDefaultColor();
			this.UpdateLinks();
		}
		/// <summary>
		/// Fields are written under names; handles are written as a count followed by one ZIndex
		/// each, which the reader resolves by id. A string is written after the handles and before
		/// the point list.
		/// </summary>
		protected override void OnWriteExtra(System.IO.BinaryWriter writer)
		{
			PointSerializer.WriteInt(writer, StringDecoder.Decode(1825513525), (int)this.operation);
			PointSerializer.WriteDouble(writer, StringDecoder.ResolveString3(1195819630), this.depth);
			PointSerializer.WriteDouble(writer, StringDecoder.ResolveString2(2082973865), this.startDepth);
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString3(1419167451), this.retract);
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString(1266591324), this.spacing);
			PointSerializer.WriteBool(writer, StringDecoder.DecodeString5(1122166770), this.evenSpacing);
			PointSerializer.WriteBool(writer, StringDecoder.DecryptString(65597307), this.useLayout);
			PointSerializer.WriteBool(writer, StringDecoder.DecodeString4(877433906), this.offsetStart);
			PointSerializer.WriteBool(writer, StringDecoder.ResolveString(1296866993), this.alternate);
			PointSerializer.WriteInt(writer, StringDecoder.DecodeString2(673209372), this.handles.Count);
			foreach (Shape2 current in this.handles)
			{
				ItemListView.WriteValue(writer, current.ZIndex(), 51, 66);
			}
			PageSettings2.WriteString(writer, StringDecoder.ResolveString2(2082973864), 581, 521);
			ClickBinder2.WritePoints(this.points, writer);
		}
		public override void OnBeforeSave()
		{
		}
		public override List<SegmentPath> Slice(double startX, double startY, double endX, double endY)
		{
			return new System.Collections.Generic.List<SegmentPath>();
		}
		/// <summary>
		/// Returns the element's own points list, the same instance, so callers that change it
		/// change this element's points.
		/// </summary>
		public System.Collections.Generic.List<System.Windows.Media.Media3D.Point3D> Clone()
		{
			return this.points;
		}
		/// <summary>
		/// Runs Bootstrap.Initialize once, before the type is first used.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		static DrillScript()
		{
			Bootstrap.Initialize();
		}
		/// <summary>
		/// Returns the node's mesh count; the group and node indices are not used.
		/// </summary>
		internal static int GetMeshCount(Node node, int groupIndex, int nodeIndex)
		{
			return node.getNumMeshes();
		}
	}
}
