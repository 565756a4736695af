/*
 * BranchGenerator is a shape element whose settings are edited through thirteen index-based
 * properties, and whose cut mode decides whether it counts as closed, movable and finishable. A
 * property editor reads GetPropertyCount, GetPropertyName and GetPropertyValue, then writes values
 * back through SetProperty. SetProperty parses each value, and edits that change geometry set
 * OffsetChanged and NeedsRefresh before calling RefreshPanels. The element owns lists of contour
 * meshes and scene panels. ResetSegments hands the meshes back to the buffer manager and empties
 * both lists; Dispose calls it after detaching from the slices' change events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class BranchGenerator : ShapeElement
	{
		/// <summary>
		/// Only stores the tool in Source; no visibility flag is changed here.
		/// </summary>
		public void SetVisibility(MillTool tool)
		{
			Source = tool;
		}

		/// <summary>
		/// MinimumDistance is recomputed on every call before it is returned, so the extent follows
		/// the current state.
		/// </summary>
		public override double GetExtent()
		{
			this.ComputeMinimumDistance();
			return this.MinimumDistance;
		}

		/// <summary>
		/// Every mode except EndHorizontal reports closed; StartVertical and StartRight both return
		/// true. The isClosed field edited as property 7 is not read here.
		/// </summary>
		public override bool IsClosed()
		{
			if (mode == CutModeKind.EndHorizontal)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Uses the same mode test as IsClosed: only EndHorizontal blocks moving.
		/// </summary>
		public override bool CanMove()
		{
			if (mode == CutModeKind.EndHorizontal)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Only EndHorizontal blocks finishing, matching IsClosed and CanMove.
		/// </summary>
		public override bool CanFinish()
		{
			if (mode == CutModeKind.EndHorizontal)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// The spacing reported is PreviousOffset, the value edited as property 4.
		/// </summary>
		public override double GetSpacing()
		{
			return PreviousOffset;
		}

		/// <summary>
		/// Starts in StartVertical mode at half opacity, with OffsetChanged and NeedsRefresh set so
		/// the first refresh rebuilds. The slice, frame, panel and contour lists start empty, so
		/// Dispose and ResetSegments can iterate them at once. The display name joins a translated
		/// prefix, a separator and the next workbook id.
		/// </summary>
		public BranchGenerator(BufferManager manager) : base(manager)
		{
			chartState = ChartState.Branch;
			isVisible = true;
			opacity = 0.5;
			OffsetChanged = true;
			handleIds = null;
			isSelectable = true;
			parent = manager;
			displayName = ShapeBody.JoinThree(DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140342)), StringDecoder.DecryptString3(871140317), Workbook.NextId().ToString(), 5, 125);
			isLoading = true;
			pendingDistance = 0.0;
			firstIndex = 0;
			lastIndex = 0;
			this.StoredDepth = 0.0;
			Panels = new List<SceneModel>();
			NeedsRefresh = true;
			this.Gap = 0.0;
			this.Slices = new List<PathNode>();
			frames = new List<Layer3>();
			mode = CutModeKind.StartVertical;
			Contours = new List<BufferSlice>();
			primaryLabel = new PolygonClipper();
			secondaryLabel = new PolygonClipper();
			isHidden = true;
			isRoot = true;
		}

		public override void Dispose()
		{
			// Detaching OnRebuildRequested from each slice stops the slices from calling back into
			// this element once it is disposed.
			foreach (PathNode element in this.Slices)
			{
				element.UnsubscribeChanged(new EventHandler(OnRebuildRequested));
			}
			this.ResetHandles();
			this.ResetSegments();
			base.Dispose();
		}

		/// <summary>
		/// Each contour mesh is passed to ReleaseMesh before the list drops its reference, and each
		/// panel flushes its pending shapes before the panel list is cleared. The base reset runs
		/// last.
		/// </summary>
		public override void ResetSegments()
		{
			foreach (BufferSlice slice in this.Contours)
			{
				base.bufferManager.ReleaseMesh(slice);
			}
			this.Contours.Clear();
			foreach (SceneModel panel in this.Panels)
			{
				panel.FlushPendingShapes();
			}
			this.Panels.Clear();
			base.ResetSegments();
		}

		public override BufferManager GetOwner()
		{
			return base.GetOwner();
		}

		/// <summary>
		/// After the base attach, every panel's Renderer is pointed at the new manager, so the
		/// panels and the element share one owner.
		/// </summary>
		public override void AttachOwner(BufferManager manager)
		{
			base.AttachOwner(manager);
			foreach (SceneModel panel in this.Panels)
			{
				panel.Renderer = manager;
			}
		}

		/// <summary>
		/// The copy is a fresh generator with constructor defaults on the same buffer manager; no
		/// property values are carried over here.
		/// </summary>
		protected override ShapeElement CreateCopy()
		{
			return new BranchGenerator(base.bufferManager);
		}

		/// <summary>
		/// Any mode other than EndHorizontal and StartVertical, such as StartRight, falls to the
		/// default label.
		/// </summary>
		private string ModeToName(CutModeKind kind)
		{
			switch (kind)
			{
			case CutModeKind.EndHorizontal:
				return DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140341));
			case CutModeKind.StartVertical:
				return DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533168));
			default:
				return DocumentManager.Instance.Translate(StringDecoder.DecryptString(428062958));
			}
		}

		/// <summary>
		/// Inverse of ModeToName: text that matches neither label becomes StartRight.
		/// </summary>
		private CutModeKind ParseMode(string text)
		{
			if (PolylineVisual3D.StringEquals(text, DocumentManager.Instance.Translate(StringDecoder.DecryptString(428062959)), 150, 252))
			{
				return CutModeKind.EndHorizontal;
			}
			if (PolylineVisual3D.StringEquals(text, DocumentManager.Instance.Translate(StringDecoder.DecodeString4(978986982)), 805, 847))
			{
				return CutModeKind.StartVertical;
			}
			return CutModeKind.StartRight;
		}

		/// <summary>
		/// Returns an untranslated key; GetPropertyValue translates it. An anchor matching none of
		/// the four tests gets the final key.
		/// </summary>
		private string GetKeyName()
		{
			if (this.Anchor == AnchorMode.Outside)
			{
				return StringDecoder.ResolveCachedString(1265197032);
			}
			if (this.Anchor == AnchorMode.Inside)
			{
				return StringDecoder.DecryptString3(871140340);
			}
			if (this.Anchor == AnchorMode.Left)
			{
				return StringDecoder.ResolveCachedString(1265197033);
			}
			if (this.Anchor == AnchorMode.Right)
			{
				return StringDecoder.DecryptString3(871140107);
			}
			return StringDecoder.DecodeString(1390533207);
		}

		/// <summary>
		/// The first two checks use StringEquals and the third uses plain ==. Unmatched text yields
		/// Outside.
		/// </summary>
		private AnchorMode ParseKind(string text)
		{
			if (PolylineVisual3D.StringEquals(text, DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401822744)), 858, 816))
			{
				return AnchorMode.Inside;
			}
			if (PolylineVisual3D.StringEquals(text, DocumentManager.Instance.Translate(StringDecoder.DecodeString2(417595608)), 907, 993))
			{
				return AnchorMode.Left;
			}
			if (text == DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401822745)))
			{
				return AnchorMode.Right;
			}
			return AnchorMode.Outside;
		}

		/// <summary>
		/// Indices 0 to 12 are handled here and any other index goes to the base. The choice
		/// properties 0, 8 and 11 return string arrays: element 0 is the current choice and the
		/// rest are the options offered. SetProperty reads element 0 back.
		/// </summary>
		public override object GetPropertyValue(int index)
		{
			switch (index)
			{
			case 0:
				return new string[]
				{
					this.ModeToName(this.mode),
					this.ModeToName(CutModeKind.EndHorizontal),
					this.ModeToName(CutModeKind.StartVertical)
				};
			case 1:
				return this.isVisible;
			case 2:
				return this.isHidden;
			case 3:
				return this.Gap;
			case 4:
				return this.PreviousOffset;
			case 5:
				return this.BoundsDepth;
			case 6:
				return PageSummaryComparer.GetZ(ref this.origin, 187, 214);
			case 7:
				return this.isClosed;
			case 8:
				return new string[]
				{
					DocumentManager.Instance.Translate(this.GetKeyName()),
					DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140106)),
					DocumentManager.Instance.Translate(StringDecoder.DecryptString2(920046921)),
					DocumentManager.Instance.Translate(StringDecoder.DecodeString(1390533171)),
					DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401822745))
				};
			case 9:
				return this.OffsetX;
			case 10:
				return this.Pitch;
			case 11:
				{
					// If anchor is none of Left, Center or Right, element 0 stays null.
					string[] array = new string[4];
					switch (this.anchor)
					{
					case Mode.Left:
						array[0] = DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401822747));
						break;
					case Mode.Center:
						array[0] = DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401822746));
						break;
					case Mode.Right:
						array[0] = DocumentManager.Instance.Translate(StringDecoder.DecodeText(1401822748));
						break;
					}
					array[1] = DocumentManager.Instance.Translate(StringDecoder.DecryptString(428062956));
					array[2] = DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140105));
					array[3] = DocumentManager.Instance.Translate(StringDecoder.DecryptString2(920046920));
					return array;
				}
			case 12:
				return this.isRoot;
			}
			return base.GetPropertyValue(index);
		}

		/// <summary>
		/// Each name must stay at the same index as its value in GetPropertyValue and its handler
		/// in SetProperty.
		/// </summary>
		public override string GetPropertyName(int index)
		{
			switch (index)
			{
			case 0:
				return StringDecoder.DecryptString(428062957);
			case 1:
				return StringDecoder.DecryptString2(920046923);
			case 2:
				return StringDecoder.DecodeText(1401822749);
			case 3:
				return StringDecoder.DecryptString3(871140104);
			case 4:
				return StringDecoder.DecodeString(1390533170);
			case 5:
				return StringDecoder.DecryptString(428062946);
			case 6:
				return StringDecoder.DecryptString2(920046922);
			case 7:
				return StringDecoder.DecodeText(1401822750);
			case 8:
				return StringDecoder.DecryptString3(871140111);
			case 9:
				return StringDecoder.DecodeString(1390533165);
			case 10:
				return StringDecoder.DecryptString(428062947);
			case 11:
				return StringDecoder.DecryptString2(920046933);
			case 12:
				return StringDecoder.DecodeText(1401822751);
			default:
				return base.GetPropertyName(index);
			}
		}

		public override int GetPropertyCount()
		{
			// Matches the cases 0 to 12 handled by the three property methods.
			return 13;
		}

		public override bool SetProperty(int index, object value)
		{
			// Returns true only for the plain flags 1, 2 and 12. Every other handled index returns
			// false, even after a change.
			switch (index)
			{
			case 0:
			{
				CutModeKind newMode = this.ParseMode(((string[])value)[0]);
				// Nothing happens unless the mode actually changes. Switching into StartVertical
				// clears the segments and rebuilds the contours before OnModeChanged runs.
				if (newMode != this.mode)
				{
					this.mode = newMode;
					if (this.mode == CutModeKind.StartVertical)
					{
						this.ResetSegments();
						this.BuildContours2();
					}
					this.OnModeChanged();
				}
				return false;
			}
			case 1:
				this.isVisible = (bool)value;
				return true;
			case 2:
				this.isHidden = (bool)value;
				this.NeedsRefresh = true;
				return true;
			case 3:
			{
				double num = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.opacity), 445, 489);
				// Zero is accepted and negatives are ignored. For example, -1 leaves Gap
				// unchanged.
				if (num >= 0.0 && num != this.Gap)
				{
					this.Gap = num;
				}
				return false;
			}
			case 4:
			{
				double num2 = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.PreviousOffset), 245, 161);
				// The offset must be strictly positive, so 0 is rejected here, unlike Gap.
				if (num2 > 0.0 && num2 != this.PreviousOffset)
				{
					this.PreviousOffset = num2;
				}
				return false;
			}
			case 5:
			{
				double num3 = ArcSegment.ApplyTrig(CadObject.EvaluateOrDefault(value, this.BoundsDepth), 556, 632);
				// Only a positive value that differs from the current depth marks the offsets
				// dirty and refreshes the panels.
				if (!(num3 > 0.0) || num3 == this.BoundsDepth)
				{
					return false;
				}
				this.BoundsDepth = num3;
				this.OffsetChanged = true;
				this.NeedsRefresh = true;
				this.RefreshPanels();
				return false;
			}
			case 6:
			{
				double num4 = CadObject.EvaluateOrDefault(value, PageSummaryComparer.GetZ(ref this.origin, 1, 108));
				// The origin's Z is written only when the new value differs from the current one.
				if (num4 != PageSummaryComparer.GetZ(ref this.origin, 37, 72))
				{
					PendingSplit.SetZ(ref this.origin, num4, 522, 609);
					this.OffsetChanged = true;
					this.NeedsRefresh = true;
					this.RefreshPanels();
				}
				return false;
			}
			case 7:
				// Even setting the same value marks the element dirty, sets isLoading and
				// refreshes the panels.
				this.isClosed = (bool)value;
				this.OffsetChanged = true;
				this.NeedsRefresh = true;
				this.isLoading = true;
				this.RefreshPanels();
				return false;
			case 8:
			{
				string text = (string)ApplicationHelpers.GetArrayValue((Array)value, 0, 542, 528);
				// Element 0 is used only when it is non-null and passes the IsDifferent check.
				if (text != null && CrossShape.IsDifferent(text, StringDecoder.DecryptString4(1188681552), 188, 218))
				{
					AnchorMode anchorMode = this.ParseKind(text);
					// A refresh happens only when the parsed anchor really changes.
					if (anchorMode != this.Anchor)
					{
						this.Anchor = anchorMode;
						this.OffsetChanged = true;
						this.RefreshPanels();
					}
				}
				return false;
			}
			case 9:
			{
				double num6 = CadObject.EvaluateOrDefault(value, this.OffsetX);
				if (num6 == this.OffsetX)
				{
					return false;
				}
				this.OffsetX = num6;
				this.OffsetChanged = true;
				this.NeedsRefresh = true;
				this.RefreshPanels();
				return false;
			}
			case 10:
			{
				double num5 = ArcSegment.ApplyTrig(ValueConverter.ToDouble(value, this.Pitch), 497, 421);
				// A positive pitch is stored without marking anything dirty or refreshing.
				if (num5 > 0.0)
				{
					this.Pitch = num5;
				}
				return false;
			}
			case 11:
			{
				string text2 = ChangeNotifyingCollection.ItemToString(ApplicationHelpers.GetArrayValue((Array)value, 0, 508, 498), 417, 475);
				// Text matching neither translated label, including null, sets Right.
				if (text2 == DocumentManager.Instance.Translate(StringDecoder.DecryptString3(871140110)))
				{
					this.anchor = Mode.Center;
				}
				else if (text2 == DocumentManager.Instance.Translate(StringDecoder.DecryptString4(1188681515)))
				{
					this.anchor = Mode.Left;
				}
				else
				{
					this.anchor = Mode.Right;
				}
				return false;
			}
			case 12:
				this.isRoot = (bool)value;
				return true;
			}
			return base.SetProperty(index, value);
		}

		/// <summary>
		/// Returns [9], the OffsetX index, only when Anchor is Right; otherwise it returns an empty
		/// array.
		/// </summary>
		public override int[] GetExtendedOrder()
		{
			List<int> list = new List<int>();
			if (this.Anchor == AnchorMode.Right)
			{
				list.Add(9);
			}
			return list.ToArray();
		}

		/// <summary>
		/// Path nodes whose change events are detached in Dispose.
		/// </summary>
		private List<PathNode> Slices;

		private List<Layer3> frames;

		private List<Layer2> segments;

		private List<SceneModel> Panels;

		private List<List<List<Polygon2>>> contourGroups;

		private List<Polygon2> vertices;

		private CutModeKind mode;

		private Point3D origin;

		private Rect3D bounds;

		private System.Windows.Media.Color Tint;

		private double PreviousOffset;

		private double BoundsWidth;

		private double BoundsHeight;

		private double BoundsDepth;

		private double opacity;

		private bool isVisible;

		private MillTool Source;

		/// <summary>
		/// Set by every edit that moves the geometry, together with NeedsRefresh.
		/// </summary>
		private bool OffsetChanged;

		private bool IsSuspended;

		private List<long> handleIds;

		private BufferManager parent;

		private bool IsRebuilding;

		private bool isLoading;

		private double pendingDistance;

		private int firstIndex;

		private int lastIndex;

		private double StoredDepth;

		private bool NeedsRefresh;

		private double Gap;

		private double MinimumDistance;

		/// <summary>
		/// Edited as property 8. It is separate from the lowercase anchor field used by property
		/// 11.
		/// </summary>
		private AnchorMode Anchor;

		private double OffsetX;

		private double OriginZ;

		private bool isClosed;

		/// <summary>
		/// Meshes owned through the buffer manager and released in ResetSegments.
		/// </summary>
		private List<BufferSlice> Contours;

		private bool isUpdating;

		private double Pitch;

		/// <summary>
		/// Edited as property 11; any unrecognised label sets it to Right.
		/// </summary>
		private Mode anchor;

		private PolygonClipper primaryLabel;

		private PolygonClipper secondaryLabel;

		private bool isHidden;

		private bool isRoot;
	}
}
