using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// The base of the machining operations of an operation list: it holds the list it belongs
	/// to, the buffer manager it draws with, its name, kind, colours and transforms, and declares
	/// what every operation provides: its editable properties, its passes, its drawing and its
	/// stored state. A long computation stops when cancellation is requested; the static flags
	/// below all read that one request.
	/// </summary>
	// The operation kinds name several shared members differently (the owning list is project,
	// operation or Clock; the buffer manager is bufferManager or buffers); these are one member
	// each here.
	public abstract class ShapeElement : IDisposable
	{
		private static bool cancelRequested;

		public static Color SelectedColor = Colors.Red;

		public static Color SelectionColor = Colors.Red;

		public static Color PreviewColor = Colors.Gray;

		public static Color HighlightColor = Colors.Orange;

		/// <summary>
		/// Passes are kept in the order of their source shapes instead of being sorted by distance.
		/// </summary>
		public static bool KeepSourceOrder = false;

		/// <summary>
		/// Points of a generated path closer than this to the previous one are dropped.
		/// </summary>
		public static double MinimumPointSpacing = 0.001;

		/// <summary>
		/// The chord tolerance that curved sources are flattened with; the workbook sets it from
		/// the settings.
		/// </summary>
		public static double Tolerance = 0.1;

		public static bool CancelRequested
		{
			get { return cancelRequested; }
			set { cancelRequested = value; }
		}

		public static bool IsCancelled { get { return cancelRequested; } }

		public static bool AbortRequested { get { return cancelRequested; } }

		public static bool Cancel { get { return cancelRequested; } }

		public static bool RefreshRequested { get { return cancelRequested; } }

		public static bool CancelPending { get { return cancelRequested; } }

		/// <summary>
		/// Clears the request before a new run over the operations.
		/// </summary>
		public static void ResetEdges()
		{
			cancelRequested = false;
		}

		/// <summary>
		/// True once cancellation has been requested, so a run over the operations can stop.
		/// </summary>
		public static bool ClearEdges()
		{
			return cancelRequested;
		}

		protected OperationList project;

		protected BufferManager bufferManager;

		protected string name;

		protected ChartState state;

		protected MeshTransformList transforms;

		protected bool useTransforms;

		protected Color color;

		protected Color baseColor;

		protected Color displayColor;

		protected Color strokeColor;

		protected Color currentColor;

		protected bool isSelected;

		protected bool selected;

		protected bool highlighted;

		protected bool isPreview;

		protected bool isLoading;

		protected bool isSuspended;

		protected bool isUpdating;

		protected bool needsUpdate;

		protected bool isDirty;

		protected string startScript;

		protected string endScript;

		protected object[] startArguments = new object[0];

		protected object[] endArguments = new object[0];

		protected ShapeElement(BufferManager buffers)
		{
			this.bufferManager = buffers;
			this.transforms = new MeshTransformList();
		}

		protected BufferManager buffers
		{
			get { return this.bufferManager; }
			set { this.bufferManager = value; }
		}

		protected OperationList operation
		{
			get { return this.project; }
			set { this.project = value; }
		}

		protected OperationList Clock
		{
			get { return this.project; }
		}

		public virtual bool IsVisible { get; set; }

		/// <summary>
		/// The kind of the operation.
		/// </summary>
		public ChartState ClearMarkers()
		{
			return this.state;
		}

		/// <summary>
		/// The operation's name.
		/// </summary>
		public string IsReady()
		{
			return this.name;
		}

		public void SetName(string value)
		{
			this.name = value;
		}

		/// <summary>
		/// The script run before the operation's G-code, and its arguments.
		/// </summary>
		public string ClearIslands()
		{
			return this.startScript;
		}

		public object[] GetGroups2()
		{
			return this.startArguments;
		}

		/// <summary>
		/// The script run after the operation's G-code, and its arguments.
		/// </summary>
		public string ClearBosses()
		{
			return this.endScript;
		}

		public object[] GetEndArguments()
		{
			return this.endArguments;
		}

		public OperationList GetContainer()
		{
			return this.project;
		}

		public OperationList GetParentList()
		{
			return this.project;
		}

		public OperationList GetOwnerList()
		{
			return this.project;
		}

		public OperationList Owner()
		{
			return this.project;
		}

		public void SetOwnerList(OperationList list)
		{
			this.project = list;
		}

		/// <summary>
		/// The tool of the list the operation belongs to.
		/// </summary>
		public ToolOperation GetOperation()
		{
			return this.project.Tool();
		}

		public void SetSelected(bool value)
		{
			this.isSelected = value;
			this.selected = value;
			this.UpdateColors();
		}

		public void SetLoading(bool value)
		{
			this.isLoading = value;
		}

		public void SetColor(Color value)
		{
			this.color = value;
			this.baseColor = value;
			this.UpdateColors();
		}

		/// <summary>
		/// A copy made by the operation kind itself, with the shared values of this one.
		/// </summary>
		public ShapeElement Clone()
		{
			ShapeElement copy = this.CreateCopy();
			copy.project = this.project;
			copy.name = this.name;
			copy.state = this.state;
			copy.color = this.color;
			copy.baseColor = this.baseColor;
			copy.startScript = this.startScript;
			copy.endScript = this.endScript;
			copy.startArguments = this.startArguments;
			copy.endArguments = this.endArguments;
			return copy;
		}

		/// <summary>
		/// Regroups the sources and redraws; a closed operation needs no more.
		/// </summary>
		public void GetGroups()
		{
			this.UpdateGeometry();
			this.RenderSegments();
		}

		/// <summary>
		/// Recomputes the operation from its sources and redraws it.
		/// </summary>
		public void Rebuild()
		{
			this.UpdateState();
			this.UpdateGeometry();
			this.RenderSegments();
		}

		public void Regenerate()
		{
			this.Rebuild();
		}

		public void Recalculate()
		{
			this.Rebuild();
		}

		public void Refresh()
		{
			this.RefreshAll();
		}

		public void Commit()
		{
			this.UpdateState();
		}

		public void Revert()
		{
			this.UpdateState2();
		}

		public void Complete()
		{
			this.CollectResults();
		}

		public void ReleaseResults()
		{
			this.ResetSegments();
		}

		public void ClearConnectors()
		{
			this.ResetPlotter();
		}

		public bool ClearContours()
		{
			return this.HasNoSegments();
		}

		public void MarkForUpdate()
		{
			this.Invalidate();
		}

		/// <summary>
		/// Passes of a closed operation can be cached between G-code runs.
		/// </summary>
		public bool IsCacheable()
		{
			return this.IsClosed();
		}

		protected abstract ShapeElement CreateCopy();

		public virtual void Dispose()
		{
			this.ResetSegments();
		}

		protected virtual void ApplyDefaults()
		{
		}

		public virtual void AttachOwner(BufferManager manager)
		{
			this.bufferManager = manager;
		}

		public virtual BufferManager GetOwner()
		{
			return this.bufferManager;
		}

		public virtual bool CanFinish()
		{
			return true;
		}

		public virtual bool CanMove()
		{
			return true;
		}

		public virtual void CollectResults()
		{
		}

		public virtual List<PathNode> GetSegments()
		{
			return new List<PathNode>();
		}

		public virtual List<PathNode> GetNodes()
		{
			return this.GetSegments();
		}

		public virtual bool HasNoSegments()
		{
			return this.GetSegments().Count == 0;
		}

		public virtual int CountSegments()
		{
			return this.GetSegments().Count;
		}

		public virtual void LoadSources(List<PathNode> sources)
		{
		}

		/// <summary>
		/// The passes at one depth: the cut depth, the depth step, the offset and the final depth.
		/// An operation that cuts nothing gives none.
		/// </summary>
		public virtual List<Polygon2> GenerateHatchLines(double depth, double step, double offset, double finalDepth)
		{
			return new List<Polygon2>();
		}

		public virtual List<Polygon2> GetSegmentsAlternate(double depth, double step, double offset, double finalDepth)
		{
			return this.GenerateHatchLines(depth, step, offset, finalDepth);
		}

		public virtual List<Polygon2> SubdividePath(int index, double depth, double step, double offset, double finalDepth)
		{
			return this.GenerateHatchLines(depth, step, offset, finalDepth);
		}

		public List<Polygon2> GetPassSegments(int index, double depth, double step, double offset, double finalDepth)
		{
			return this.SubdividePath(index, depth, step, offset, finalDepth);
		}

		/// <summary>
		/// The number of separate pass sets; one unless an operation cuts several.
		/// </summary>
		public virtual int GetPassCount()
		{
			return 1;
		}

		public virtual int GetPropertyCount()
		{
			return 0;
		}

		public virtual string GetPropertyName(int index)
		{
			return null;
		}

		public virtual object GetPropertyValue(int index)
		{
			return null;
		}

		public virtual bool SetProperty(int index, object value)
		{
			return false;
		}

		public virtual int[] GetDisplayOrder()
		{
			return new int[0];
		}

		public virtual int[] GetExtendedOrder()
		{
			return new int[0];
		}

		public virtual double GetExtent()
		{
			return 0.0;
		}

		public virtual double GetSpacing()
		{
			return 0.0;
		}

		public virtual bool IsActive()
		{
			return this.IsVisible;
		}

		public virtual bool IsClosed()
		{
			return false;
		}

		public virtual bool IsClosedPath()
		{
			return this.IsClosed();
		}

		public virtual bool IsComplex()
		{
			return false;
		}

		public virtual void Invalidate()
		{
			this.needsUpdate = true;
		}

		public virtual void Reset()
		{
		}

		public virtual void ResetSegments()
		{
		}

		public virtual void SetBounds(Rect3D bounds)
		{
		}

		public virtual void UpdateGeometry()
		{
		}

		public virtual void UpdateState()
		{
		}

		public virtual void UpdateState2()
		{
		}

		protected virtual void ReadState(BinaryReader reader, string key, Document2 document)
		{
		}

		protected virtual void WriteState(BinaryWriter writer)
		{
		}

		protected virtual void RefreshAll()
		{
		}

		protected virtual void RenderSegments()
		{
		}

		protected virtual void ResetPlotter()
		{
		}

		protected virtual void UpdateColors()
		{
		}

		protected virtual void WriteDiagnostics()
		{
		}
	}
}
