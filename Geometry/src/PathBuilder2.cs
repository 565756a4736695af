/*
 * Holds the settings of an engraving shape and exposes them through an indexed property interface.
 * GetPropertyCount, GetPropertyName and GetPropertyValue share one index space, 0 to 24, and any
 * other index is passed to the base class. Choice settings (cut mode, direction, fill style,
 * quality) are returned as string arrays whose first element is the current choice and whose
 * remaining elements are the options; the private Parse helpers map localized text back to enum
 * values. ResetSegments releases the mesh slices and layers the shape owns, and Dispose runs
 * ConnectHandles and then ResetSegments before the base cleanup.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class PathBuilder2 : ShapeElement
	{
		private List<PathNode> pathSegments;
		private List<Layer3> connectedNodes;
		private List<Layer2> Nodes;
		/// <summary>
		/// Each layer is flushed in ResetSegments, and AttachOwner points every layer's Renderer at
		/// the new owner.
		/// </summary>
		private List<SceneModel> Layers;
		private List<List<List<Polygon2>>> Paths;
		private List<Polygon2> Entries;
		private TORVITRO.Cam.Engrave3DMethod engraveMethod;
		/// <summary>
		/// Open makes IsClosed, CanMove and CanFinish return false; Closed and any other value make
		/// them return true.
		/// </summary>
		private CutModeKind fillMode;
		private Point3D origin;
		private global::System.Windows.Media.Media3D.Rect3D bounds;
		private global::System.Windows.Media.Color color;
		private double Thickness;
		private double OffsetX;
		private double OffsetY;
		private double Width;
		private double offsetX;
		private bool IsVisible;
		private MillTool Probe;
		private bool IsHidden;
		private bool IsClosed3;
		private bool isLocked;
		private bool IsHidden2;
		private List<long> Ids;
		private BufferManager document;
		private bool IsBusy;
		private bool Segments;
		private global::System.Windows.Media.Media3D.Rect3D boundsCache;
		private double offsetX2;
		private int startIndex;
		private int endIndex;
		private double Spacing;
		private bool IsClosed2;
		private double Resolution;
		private double MinDistance;
		private bool isAlternating;
		private AnchorMode Profile;
		private double Scale;
		private double Step;
		private bool IsEnabled;
		private bool IsRounded;
		private bool IsEnabled2;
		private bool IsInverted;
		private double cornerRadius;
		/// <summary>
		/// Mesh slices handed back to bufferManager.ReleaseMesh in ResetSegments.
		/// </summary>
		private List<BufferSlice> Commands;
		private bool isFrozen;
		private int Version;
		private double tolerance;
		private Mode Quality;
		private PolygonClipper offsetBuilder;
		private bool isActive;
		
			/// <summary>
			/// Stores the given tool in Probe.
			/// </summary>
			public void SetProfile (MillTool profile)
			{
				this.Probe = profile;
			}
		
		/// <summary>
		/// ComputeMinDistance runs before the read, so the returned value is whatever that call
		/// leaves in MinDistance, not a stale field.
		/// </summary>
		public override double GetExtent()
		{
			this.ComputeMinDistance ();
			return this.MinDistance;
		}
		
		/// <summary>
		/// Reports IsEnabled (property index 16), not the isActive field, which is index 24.
		/// </summary>
		public override bool IsActive()
		{
			return this.IsEnabled;
		}
		
		public override bool IsClosed()
		{
			return this.fillMode != CutModeKind.Open;
		}
		
		public override bool CanMove()
		{
			return this.fillMode != CutModeKind.Open;
		}
		
		public override bool CanFinish()
		{
			return this.fillMode != CutModeKind.Open;
		}
		
		/// <summary>
		/// Returns Thickness (property index 6); the Spacing field is not used here.
		/// </summary>
		public override double GetSpacing()
		{
			return this.Thickness;
		}
		
		/// <summary>
		/// Sets the defaults; Thickness, OffsetX, OffsetY, Width, origin, Scale, Step and tolerance
		/// are not assigned, so they keep their type defaults.
		/// </summary>
		public PathBuilder2 (BufferManager manager) : base (manager)
		{
			this.State = ChartState.Engraving;
			this.engraveMethod = TORVITRO.Cam.Engrave3DMethod.Vertical;
			this.fillMode = CutModeKind.Closed;
			this.IsVisible = true;
			this.offsetX = 0.5;
			this.IsClosed3 = true;
			this.IsHidden = false;
			this.isLocked = true;
			this.Ids = null;
			this.IsEditable = true;
			this.document = manager;
			// The label joins a catalog string, a second string and the value from
			// Workbook.NextId, so it carries an id taken when the instance is built.
			this.Label = ShapeBody.JoinThree (DocumentManager.Catalog.GetString (StringDecoder.DecodeString2 (417595434)), StringDecoder.DecodeString2 (417595543), Workbook.NextId ().ToString (), 226, 154);
			this.Segments = true;
			this.offsetX2 = 0.0;
			this.startIndex = 0;
			this.endIndex = 0;
			this.Spacing = 0;
			this.Layers = new List<SceneModel> ();
			this.IsClosed2 = true;
			this.Resolution = 0.0;
			this.pathSegments = new List<PathNode> ();
			this.connectedNodes = new List<Layer3> ();
			this.IsEnabled2 = false;
			this.IsInverted = false;
			this.IsRounded = true;
			this.cornerRadius = 100;
			this.Commands = new List<BufferSlice> ();
			this.Version = 10;
			this.offsetBuilder = new PolygonClipper ();
			this.isActive = true;
		}
		
		/// <summary>
		/// The order matters: ResetSegments must release the slices while bufferManager is still
		/// usable, and base.Dispose runs last.
		/// </summary>
		public override void Dispose ()
		{
			this.ConnectHandles ();
			this.ResetSegments ();
			base.Dispose ();
		}
		
		/// <summary>
		/// Each slice is released before the list is cleared, and each layer is flushed before
		/// Layers is emptied. A second call finds both lists empty, so this class releases nothing
		/// twice and only the base reset runs.
		/// </summary>
		public override void ResetSegments ()
		{
			foreach (var slice in this.Commands) {
				this.bufferManager.ReleaseMesh (slice);
			}
			this.Commands.Clear ();
			foreach (var layer in this.Layers) {
				layer.FlushPendingShapes ();
			}
			this.Layers.Clear ();
			base.ResetSegments ();
		}
		
		public override BufferManager GetOwner ()
		{
			return base.GetOwner ();
		}
		
		/// <summary>
		/// The base is attached first, then every layer already in Layers gets the new owner as
		/// Renderer; layers added later are not touched here.
		/// </summary>
		public override void AttachOwner (BufferManager owner)
		{
			base.AttachOwner (owner);
			foreach (var layer in this.Layers) {
				layer.Renderer = owner;
			}
		}
		
		/// <summary>
		/// Returns a new instance with the constructor defaults on the same bufferManager; no
		/// setting of this instance is carried over here.
		/// </summary>
		protected override ShapeElement CreateCopy ()
		{
			return new PathBuilder2 (this.bufferManager);
		}
		
		/// <summary>
		/// Open and Closed each have their own catalog entry, and every other value, such as None,
		/// shares the default one.
		/// </summary>
		private string CutModeName (CutModeKind mode)
		{
			switch (mode) {
			case CutModeKind.Open:
				return DocumentManager.Catalog.GetString (StringDecoder.DecodeString3 (1596659311));
			
			case CutModeKind.Closed:
				return DocumentManager.Catalog.GetString (StringDecoder.DecodeString4 (978986982));
			
			default:
				return DocumentManager.Catalog.GetString (StringDecoder.DecryptString4 (1188681506));
			
			}
		}
		
		/// <summary>
		/// Text that matches neither localized name yields None, which IsClosed treats as closed.
		/// </summary>
		private CutModeKind ParseCutMode (string text)
		{
			if (text == DocumentManager.Catalog.GetString (StringDecoder.DecryptString4 (1188681509))) {
				return CutModeKind.Open;
			}
			
			if (text == DocumentManager.Catalog.GetString (StringDecoder.DecryptString2 (920047009))) {
				return CutModeKind.Closed;
			}
			
			return CutModeKind.None;
		}
		
		/// <summary>
		/// Returns an untranslated key; case 1 of GetPropertyValue passes it through
		/// Catalog.GetString.
		/// </summary>
		private string GetDirectionName ()
		{
			switch (this.engraveMethod) {
			case TORVITRO.Cam.Engrave3DMethod.Horizontal:
				return StringDecoder.DecodeString4 (978986768);
			
			case TORVITRO.Cam.Engrave3DMethod.Vertical:
				return StringDecoder.DecodeString3 (1596659356);
			
			default:
				return StringDecoder.DecodeString4 (978986909);
			
			}
		}
		
		/// <summary>
		/// Text that matches neither name falls back to Horizontal, so bad input and a Horizontal
		/// match give the same result.
		/// </summary>
		private TORVITRO.Cam.Engrave3DMethod ParseDirection (string text)
		{
			if (text == DocumentManager.Catalog.GetString (StringDecoder.ResolveCachedString (1265196831))) {
				return TORVITRO.Cam.Engrave3DMethod.Horizontal;
			}
			
			if (text == DocumentManager.Catalog.GetString (StringDecoder.DecryptString3 (871140114))) {
				return TORVITRO.Cam.Engrave3DMethod.Vertical;
			}
			
			return TORVITRO.Cam.Engrave3DMethod.Horizontal;
		}
		
		/// <summary>
		/// Returns untranslated keys that case 13 of GetPropertyValue localizes. The key for Center
		/// is the same one used for the first option in that array.
		/// </summary>
		private string GetFillStyleName ()
		{
			switch (this.Profile) {
			case AnchorMode.Center:
				return StringDecoder.DecryptString2 (920047008);
			
			case AnchorMode.Left:
				return StringDecoder.DecryptString4 (1188681508);
			
			case AnchorMode.Right:
				return StringDecoder.DecryptString2 (920047011);
			
			case AnchorMode.Custom:
				return StringDecoder.DecryptString4 (1188681511);
			
			default:
				return StringDecoder.DecodeString2 (417595552);
			
			}
		}
		
		/// <summary>
		/// Text that matches no entry falls back to Center.
		/// </summary>
		private AnchorMode ParseFillStyle (string text)
		{
			if (text == DocumentManager.Catalog.GetString (StringDecoder.DecodeString4 (978986775))) {
				return AnchorMode.Left;
			}
			
			if (text == DocumentManager.Catalog.GetString (StringDecoder.DecryptString (428062750))) {
				return AnchorMode.Right;
			}
			
			if (text == DocumentManager.Catalog.GetString (StringDecoder.DecodeString4 (978986774))) {
				return AnchorMode.Custom;
			}
			
			return AnchorMode.Center;
		}
		
		/// <summary>
		/// Adds property indices depending on the current settings and puts them before the base
		/// order. For example, with IsHidden false, Profile Custom and IsInverted true, the result
		/// starts 14, 15, 20 (Scale, Step, cornerRadius), followed by the base indices.
		/// </summary>
		public override int[] GetExtendedOrder ()
		{
			List<int> order = new List<int> ();
			if (this.IsHidden) {
				order.Add (3);
			}
			if (this.Profile == AnchorMode.Custom) {
				order.Add (14);
				order.Add (15);
			}
			if (this.IsInverted) {
				order.Add (20);
			}
			order.AddRange (base.GetExtendedOrder ());
			return order.ToArray ();
		}
		
		/// <summary>
		/// Plain settings are returned boxed, and choice settings are returned as string arrays
		/// with the current choice in element 0.
		/// </summary>
		public override object GetPropertyValue (int index)
		{
			switch (index) {
			case 0:
				{
					// Element 0 repeats the current mode's name, and elements 1 and 2 list Open
					// and Closed.
					string[] names = new string[3];
					names [0] = this.CutModeName (this.fillMode);
					names [1] = this.CutModeName (CutModeKind.Open);
					names [2] = this.CutModeName (CutModeKind.Closed);
					return names;
				}

			
			case 1:
				{
					string[] names = new string[3];
					// The current direction comes first, followed by the two fixed direction
					// options.
					names [0] = DocumentManager.Catalog.GetString (this.GetDirectionName ());
					names [1] = DocumentManager.Catalog.GetString (StringDecoder.DecodeText (1401822959));
					names [2] = DocumentManager.Catalog.GetString (StringDecoder.DecryptString (428062743));
					return names;
				}

			
			case 2:
				return this.IsHidden;
			
			case 3:
				return this.IsVisible;
			
			case 4:
				return this.IsClosed3;
			
			case 5:
				return this.Resolution;
			
			case 6:
				return this.Thickness;
			
			case 7:
				return this.OffsetX;
			
			case 8:
				return this.OffsetY;
			
			case 9:
				return this.Width;
			
			case 10:
				return this.origin.X;
			
			case 11:
				return this.origin.Y;
			
			case 12:
				return this.origin.Z;
			
			// Five entries: the current fill style and then four fixed options.
			case 13:
				{
					string[] names = new string[5];
					names [0] = DocumentManager.Catalog.GetString (this.GetFillStyleName ());
					names [1] = DocumentManager.Catalog.GetString (StringDecoder.DecryptString2 (920047008));
					names [2] = DocumentManager.Catalog.GetString (StringDecoder.DecodeString4 (978986775));
					names [3] = DocumentManager.Catalog.GetString (StringDecoder.DecodeString (1390533171));
					names [4] = DocumentManager.Catalog.GetString (StringDecoder.ResolveCachedString (1265196826));
					return names;
				}

			
			case 14:
				return this.Scale;
			
			case 15:
				return this.Step;
			
			case 16:
				return this.IsEnabled;
			
			case 17:
				return this.IsRounded;
			
			case 18:
				return this.IsEnabled2;
			
			case 19:
				return this.IsInverted;
			
			case 20:
				return this.cornerRadius;
			
			case 21:
				return this.Version;
			
			case 22:
				return this.tolerance;
			
			// Only Low, Medium and High fill element 0; any other Quality leaves it null.
			case 23:
				{
					string[] names = new string[4];
					switch (this.Quality) {
					case Mode.Low:
						names [0] = DocumentManager.Catalog.GetString (StringDecoder.DecryptString3 (871140105));
						break;
					
					case Mode.Medium:
						names [0] = DocumentManager.Catalog.GetString (StringDecoder.DecryptString3 (871140110));
						break;
					
					case Mode.High:
						names [0] = DocumentManager.Catalog.GetString (StringDecoder.DecryptString3 (871140113));
						break;
					}
					names [1] = DocumentManager.Catalog.GetString (StringDecoder.DecryptString2 (920047010));
					names [2] = DocumentManager.Catalog.GetString (StringDecoder.DecodeString (1390533343));
					names [3] = DocumentManager.Catalog.GetString (StringDecoder.DecodeText (1401822748));
					return names;
				}

			
			case 24:
				return this.isActive;
			
			// Indices outside 0 to 24 are handled by the base class.
			default:
				return base.GetPropertyValue (index);
			
			}
		}
		
		/// <summary>
		/// Returns the untranslated key for each index from 0 to 24, matching the indices that
		/// GetPropertyValue handles.
		/// </summary>
		public override string GetPropertyName (int index)
		{
			switch (index) {
			case 0:
				return StringDecoder.DecryptString2 (920047021);
			
			case 1:
				return StringDecoder.DecodeText (1401822944);
			
			case 2:
				return StringDecoder.DecryptString3 (871140112);
			
			case 3:
				return StringDecoder.DecodeString (1390533155);
			
			case 4:
				return StringDecoder.DecryptString (428062749);
			
			case 5:
				return StringDecoder.DecryptString2 (920046939);
			
			case 6:
				return StringDecoder.DecodeText (1401822954);
			
			case 7:
				return StringDecoder.DecryptString3 (871140120);
			
			case 8:
				return StringDecoder.DecodeString (1390533154);
			
			case 9:
				return StringDecoder.DecryptString (428062946);
			
			case 10:
				return StringDecoder.DecryptString2 (920046938);
			
			case 11:
				return StringDecoder.DecodeText (1401822955);
			
			case 12:
				return StringDecoder.DecryptString3 (871140127);
			
			case 13:
				return StringDecoder.DecodeString (1390533341);
			
			case 14:
				return StringDecoder.DecryptString (428062738);
			
			case 15:
				return StringDecoder.DecryptString2 (920047020);
			
			case 16:
				return StringDecoder.DecodeText (1401822945);
			
			case 17:
				return StringDecoder.DecryptString3 (871140119);
			
			case 18:
				return StringDecoder.DecodeString (1390533332);
			
			case 19:
				return StringDecoder.DecryptString (428062740);
			
			case 20:
				return StringDecoder.DecryptString2 (920047023);
			
			case 21:
				return StringDecoder.DecodeText (1401822946);
			
			case 22:
				return StringDecoder.DecryptString3 (871140126);
			
			case 23:
				return StringDecoder.DecodeString (1390533340);
			
			case 24:
				return StringDecoder.DecryptString (428062739);
			
			default:
				return base.GetPropertyName (index);
			
			}
		}
		
		/// <summary>
		/// Must stay in step with the 0 to 24 cases in GetPropertyName and GetPropertyValue; adding
		/// an index means changing all three.
		/// </summary>
		public override int GetPropertyCount ()
		{
			return 25;
		}
	}
}
