using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// The base of the drawing tools: it collects the picked points until RequiredPoints are
	/// there, shows a preview while the pointer moves, reports what the tool shows in the status
	/// bar, and builds the shapes when the tool is complete.
	/// </summary>
	// The tools override the same step under names of their own (a picked point goes through
	// AttachTo, BeginCurve, Populate, Render, Draw, PlaceLabel or Update; a preview is Paint,
	// DrawPoint, RenderColored, DrawCurve, PaintNode or Render; the built shapes come from
	// BuildItems, BuildRenderItems, BuildSegments, CreateChildren, BuildHandles, BuildNodes,
	// BuildLayers or CreateSegments, and so on). Each step is declared under all its names here,
	// each name passing on to the next, so the step reaches whichever name a tool overrides. The
	// tools also name the fields their own way; those names are kept below as properties.
	public class DecoderBase : IDisposable
	{
		protected GeometryManager Manager;

		protected PointList Points = new PointList();

		/// <summary>
		/// The number of picked points that completes the tool; -1 when no fixed number does.
		/// </summary>
		protected int RequiredPoints;

		protected bool completed;

		protected bool IsRepeating;

		/// <summary>
		/// The vertex segment that shows the preview.
		/// </summary>
		protected BufferSlot PreviewSlot;

		public DecoderBase(GeometryManager manager)
		{
			this.Manager = manager;
		}

		protected GeometryManager manager
		{
			get { return this.Manager; }
		}

		protected PointList points
		{
			get { return this.Points; }
		}

		protected bool isRepeating
		{
			get { return this.IsRepeating; }
			set { this.IsRepeating = value; }
		}

		protected bool isFinished
		{
			get { return this.completed; }
			set { this.completed = value; }
		}

		protected GeometryManager geometryManager
		{
			get { return this.Manager; }
		}

		protected PointList pickedPoints
		{
			get { return this.Points; }
		}

		protected int requiredPoints
		{
			get { return this.RequiredPoints; }
			set { this.RequiredPoints = value; }
		}

		protected int PointCount
		{
			get { return this.RequiredPoints; }
			set { this.RequiredPoints = value; }
		}

		protected int member
		{
			get { return this.RequiredPoints; }
			set { this.RequiredPoints = value; }
		}

		protected int pointsNeeded
		{
			get { return this.RequiredPoints; }
			set { this.RequiredPoints = value; }
		}

		protected int ActiveIndex
		{
			get { return this.RequiredPoints; }
			set { this.RequiredPoints = value; }
		}

		protected int activeIndex
		{
			get { return this.RequiredPoints; }
			set { this.RequiredPoints = value; }
		}

		protected bool IsDone
		{
			get { return this.completed; }
			set { this.completed = value; }
		}

		protected bool fittingText
		{
			get { return this.completed; }
			set { this.completed = value; }
		}

		protected bool NeedsRedraw
		{
			get { return this.IsRepeating; }
			set { this.IsRepeating = value; }
		}

		protected bool isText
		{
			get { return this.IsRepeating; }
			set { this.IsRepeating = value; }
		}

		protected bool repeating
		{
			get { return this.IsRepeating; }
			set { this.IsRepeating = value; }
		}

		protected bool Finished
		{
			get { return this.IsRepeating; }
			set { this.IsRepeating = value; }
		}

		protected bool isActive
		{
			get { return this.IsRepeating; }
			set { this.IsRepeating = value; }
		}

		protected BufferSlot buffer
		{
			get { return this.PreviewSlot; }
			set { this.PreviewSlot = value; }
		}

		protected BufferSlot previewSlot
		{
			get { return this.PreviewSlot; }
			set { this.PreviewSlot = value; }
		}

		protected BufferSlot Slot
		{
			get { return this.PreviewSlot; }
			set { this.PreviewSlot = value; }
		}

		protected BufferSlot Segment
		{
			get { return this.PreviewSlot; }
			set { this.PreviewSlot = value; }
		}

		protected BufferSlot segment
		{
			get { return this.PreviewSlot; }
			set { this.PreviewSlot = value; }
		}

		protected BufferSlot previewBuffer
		{
			get { return this.PreviewSlot; }
			set { this.PreviewSlot = value; }
		}

		internal static object GetArgument(DoWorkEventArgs e, int key1, int key2)
		{
			return e.Argument;
		}

		public bool IsComplete()
		{
			return this.completed;
		}

		public void SetCommitted(bool value)
		{
			this.completed = value;
		}

		/// <summary>
		/// A repeating tool (a line) starts its next shape at the last point of the one it built.
		/// </summary>
		public bool CanContinue()
		{
			return this.IsRepeating;
		}

		public bool HasPreview()
		{
			return this.IsRepeating;
		}

		/// <summary>
		/// The number of points that completes the tool: -1 for an open-ended tool (a spline, a
		/// polyline), which the canvas builds when it is ended (ClearState).
		/// </summary>
		public int GetStep()
		{
			return this.RequiredPoints;
		}

		public PointList GetPlacedPoints()
		{
			return this.Points;
		}

		public PointList GetSnapPoints()
		{
			return this.Points;
		}

		/// <summary>
		/// Takes a picked point; the tool is complete once RequiredPoints are placed.
		/// </summary>
		public virtual void AddPoint(Point3D point, Shape2 shape)
		{
			this.AttachTo(point, shape);
		}

		public virtual void AttachTo(Point3D point, Shape2 shape)
		{
			this.BeginCurve(point, shape);
		}

		public virtual void BeginCurve(Point3D point, Shape2 shape)
		{
			this.Populate(point, shape);
		}

		public virtual void Populate(Point3D point, Shape2 shape)
		{
			this.Render(point, shape);
		}

		public virtual void Render(Point3D point, Shape2 shape)
		{
			this.Draw(point, shape);
		}

		public virtual void Draw(Point3D point, Shape2 shape)
		{
			this.PlaceLabel(point, shape);
		}

		public virtual void PlaceLabel(Point3D point, Shape2 shape)
		{
			this.Update(point, shape);
		}

		public virtual void Update(Point3D point, Shape2 shape)
		{
			this.Points.Add(point);
			if (this.RequiredPoints > 0 && this.Points.Count >= this.RequiredPoints)
			{
				this.completed = true;
			}
		}

		/// <summary>
		/// Follows the pointer with the preview in the given colour.
		/// </summary>
		public virtual void Draw(Point3D point, Color color, Shape2 shape)
		{
			this.Paint(point, color, shape);
		}

		public virtual void Paint(Point3D point, Color color, Shape2 shape)
		{
			this.DrawPoint(point, color, shape);
		}

		public virtual void DrawPoint(Point3D point, Color color, Shape2 shape)
		{
			this.RenderColored(point, color, shape);
		}

		public virtual void RenderColored(Point3D point, Color color, Shape2 shape)
		{
			this.DrawCurve(point, color, shape);
		}

		public virtual void DrawCurve(Point3D point, Color color, Shape2 shape)
		{
			this.PaintNode(point, color, shape);
		}

		public virtual void PaintNode(Point3D point, Color color, Shape2 shape)
		{
			this.Render(point, color, shape);
		}

		public virtual void Render(Point3D point, Color color, Shape2 shape)
		{
		}

		/// <summary>
		/// The status shown for the pointer at a point, and the status of the tool as it stands.
		/// </summary>
		public ColorChangedArgs UpdatePointer(Point3D point, Shape2 shape)
		{
			return this.GetInfoAt(point, shape);
		}

		public virtual ColorChangedArgs GetInfoAt(Point3D point, Shape2 shape)
		{
			return this.CreateHintAt(point, shape);
		}

		public virtual ColorChangedArgs CreateHintAt(Point3D point, Shape2 shape)
		{
			return this.Measure(point, shape);
		}

		public virtual ColorChangedArgs Measure(Point3D point, Shape2 shape)
		{
			return null;
		}

		public ColorChangedArgs TakeStatus()
		{
			return this.GetInfo();
		}

		public virtual ColorChangedArgs GetInfo()
		{
			return this.CreateOptions();
		}

		public virtual ColorChangedArgs CreateOptions()
		{
			return this.CreateVisualSettings();
		}

		public virtual ColorChangedArgs CreateVisualSettings()
		{
			return this.CreateHint();
		}

		public virtual ColorChangedArgs CreateHint()
		{
			return this.CreateConfig();
		}

		public virtual ColorChangedArgs CreateConfig()
		{
			return this.CreateLabelInfo();
		}

		public virtual ColorChangedArgs CreateLabelInfo()
		{
			return null;
		}

		/// <summary>
		/// The shapes the complete tool makes in the group.
		/// </summary>
		public List<Shape2> CreateShapes(ElementGroup group)
		{
			return this.BuildItems(group);
		}

		public virtual List<Shape2> BuildItems(ElementGroup group)
		{
			return this.BuildRenderItems(group);
		}

		public virtual List<Shape2> BuildRenderItems(ElementGroup group)
		{
			return this.BuildSegments(group);
		}

		public virtual List<Shape2> BuildSegments(ElementGroup group)
		{
			return this.CreateChildren(group);
		}

		public virtual List<Shape2> CreateChildren(ElementGroup group)
		{
			return this.BuildHandles(group);
		}

		public virtual List<Shape2> BuildHandles(ElementGroup group)
		{
			return this.BuildNodes(group);
		}

		public virtual List<Shape2> BuildNodes(ElementGroup group)
		{
			return this.BuildLayers(group);
		}

		public virtual List<Shape2> BuildLayers(ElementGroup group)
		{
			return this.CreateSegments(group);
		}

		public virtual List<Shape2> CreateSegments(ElementGroup group)
		{
			return new List<Shape2>();
		}

		public virtual List<Point3D> GetPoints()
		{
			return this.GetPathPoints();
		}

		public virtual List<Point3D> GetPathPoints()
		{
			return this.Points;
		}

		/// <summary>
		/// Drops the picked points and the preview.
		/// </summary>
		public virtual void Reset()
		{
			this.Points.Clear();
			this.completed = false;
			this.ResetTrail();
		}

		protected virtual void ResetTrail()
		{
			this.Rebuild();
		}

		protected virtual void Rebuild()
		{
			this.RebuildGeometry();
		}

		protected virtual void RebuildGeometry()
		{
			this.Math3D();
		}

		protected virtual void Math3D()
		{
			this.BuildLayout();
		}

		protected virtual void BuildLayout()
		{
		}

		/// <summary>
		/// After a typed value completed the tool, as Reset after a click.
		/// </summary>
		public void ClearPreview()
		{
			this.Reset();
		}

		public virtual void Dispose()
		{
		}
	}
}
