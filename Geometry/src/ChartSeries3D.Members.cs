using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	/// <summary>
	/// The fields the other pieces of the 3D surface operation read and write, with the
	/// constructor and the cutter setter its callers use. Types follow the uses in those pieces.
	/// </summary>
	public partial class ChartSeries3D : Shape3D
	{
		private List<DrawingItem> features;

		private List<FaceGroup> segments;

		private List<GridMesher> bars;

		private List<ShapeGroup2> cuts;

		private List<Contour> edges;

		private List<long> ids;

		private MillCutter seriesStyle;

		private LinkedList<Edge2>[][] edgeBuckets;

		private List<List<List<Contour>>> faceLayers;

		private Point3D origin;

		private Rect3D bounds;

		private Color baseColor;

		private Alignment2 alignment;

		private Alignment endStyle;

		private double endAngle;

		private double depth2;

		private double height;

		private double angle;

		private double depth;

		private double lastDepth;

		private double cachedDepth;

		private double lastRatio;

		private double lineWidth;

		private double margin;

		private double cornerRadius;

		private double opacity;

		private double highlight;

		private int columnCount;

		private int rowCount;

		private bool cancelRequested;

		private bool isClosing;

		private bool isDirty;

		private bool dirty;

		private bool isHidden;

		private bool isLoaded;

		private bool isClosed;

		private bool enabled;

		public ChartSeries3D(VertexBufferManager scene) : base(scene)
		{
			features = new List<DrawingItem>();
			segments = new List<FaceGroup>();
			bars = new List<GridMesher>();
			cuts = new List<ShapeGroup2>();
			edges = new List<Contour>();
			model = OperationKind.ChartSeries3D;
			enabled = true;
			isDirty = true;
		}

		public void SetStyle(MillCutter style)
		{
			seriesStyle = style;
		}
	}
}
