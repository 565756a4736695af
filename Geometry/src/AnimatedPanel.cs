/*
 * Defines a 3D shape that exposes seventeen indexed properties to an editor through GetItem,
 * GetLabel and SetPropertyValue, and passes any other index to the base shape. Setters that change
 * geometry, such as the maximum, the Y offset, the extent, the origin coordinates, the mode, line
 * width, label size and base level, set hasChanged and isDirty and then call Refresh4. Some other
 * setters only store their value. The panel also owns a list of GridMesher layers. These follow
 * the scene on SetScene and are committed and dropped in ClearSections. Children come in through
 * SetChildren, which resets the parts, adds each item once, attaches the nodes and marks the panel
 * for rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class AnimatedPanel : Shape3D
	{
		private List<long> all;
		private bool canRebuild;
		private bool needsRebuild;

		private List<DrawingItem> attachedNodes;
		private List<ShapeGroup2> markers;
		private List<FaceGroup> colorSources;
		private List<GridMesher> layers;
		private List<List<List<Contour>>> gridCells;
		private List<Contour> facets;
		private Point3D origin;
		private Rect3D bounds;
		private Color baseColor;
		private double minimum;
		private double maximum;
		private double offsetY;
		private double extent;
		private double ratio;
		private bool isClosed;
		private MillCutter theme;
		private LinkedList<Edge2>[][] segmentLinks;
		private bool isEnabled;
		private bool hasChanged;
		private bool isBusy;
		private List<long> selectedIds;
		private VertexBufferManager context;
		private bool isPaused;
		private bool isLoaded;
		private double offset;
		private int startIndex;
		private int endIndex;
		private double depth2;
		private bool isDirty;
		private double currentValue;
		private double depth;
		/// <summary>
		/// Chosen by property 10. It decides whether property 11 is listed by GetIndices or by
		/// GetExtendedOrder.
		/// </summary>
		private Alignment2 alignment;
		private double lineWidth;
		private double baseLevel;
		private double labelSize;
		private double halfExtent;
		private double elevation;
		/// <summary>
		/// Chosen by property 15. Any text that matches neither of the first two options falls back
		/// to OnLine.
		/// </summary>
		private Alignment alignment2;
		private bool isMirrored;

		public void SetStyle(MillCutter style)
		{
			this.theme = style;
		}

		public override bool CanRender()
		{
			return true;
		}

		public override double GetDepth()
		{
			return this.depth;
		}

		/// <summary>
		/// Returns the field that property index 3 reads and writes.
		/// </summary>
		public override double GetMaxValue()
		{
			return this.minimum;
		}

		/// <summary>
		/// Starts with surface mode, closed, enabled and mirrored, with changed and dirty flags
		/// set, and with empty layer, child and marker lists. Numeric properties not set here stay
		/// at zero.
		/// </summary>
		public AnimatedPanel(VertexBufferManager scene) : base(scene)
		{
			this.model = OperationKind.Surface;
			this.isClosed = true;
			this.ratio = 0.5;
			this.isEnabled = true;
			this.hasChanged = true;
			this.selectedIds = null;
			this.canRebuild = true;
			this.context = scene;
			// The display name joins a translated label with a fresh instance id, so each new
			// panel gets its own name.
			this.name = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecodeString6(224054105)), StringDecoder.DecodeString6(224054225), Document2.NextInstanceId().ToString(), 514, 633);
			this.isLoaded = true;
			this.offset = 0.0;
			this.startIndex = 0;
			this.endIndex = 0;
			this.depth2 = 0.0;
			this.layers = new List<GridMesher>();
			this.isDirty = true;
			this.currentValue = 0.0;
			this.attachedNodes = new List<DrawingItem>();
			this.markers = new List<ShapeGroup2>();
			this.isMirrored = true;
		}

		/// <summary>
		/// Calls AttachAllParts before ClearSections, so parts are handled while the layers still
		/// exist. Base disposal runs last.
		/// </summary>
		public override void Dispose()
		{
			this.AttachAllParts();
			this.ClearSections();
			base.Dispose();
		}

		public override void ClearSections()
		{
			// Each layer commits its patches before the list is cleared, so no layer is dropped
			// before it has committed.
			foreach (GridMesher gridMesher in this.layers)
			{
				gridMesher.CommitPatches();
			}
			this.layers.Clear();
			base.ClearSections();
		}

		public override VertexBufferManager GetScene()
		{
			return base.GetScene();
		}

		public override void SetScene(VertexBufferManager scene)
		{
			// The base scene is updated first, and then every existing layer is handed the same
			// scene through Tessellator.
			base.SetScene(scene);
			foreach (GridMesher gridMesher in this.layers)
			{
				gridMesher.Tessellator(scene);
			}
		}

		protected override Shape3D Clone()
		{
			// Makes a new panel on the same scene with constructor defaults. None of this panel's
			// property values or children are copied.
			return new AnimatedPanel(base.scene);
		}

		/// <summary>
		/// Maps the current mode to an untranslated key. GetItem translates it for the first slot
		/// of the property 10 option list. Any value outside the four cases gets a separate
		/// fallback key.
		/// </summary>
		private string GetModeName()
		{
			switch (this.alignment)
			{
				case Alignment2.Start:
					return StringDecoder.DecodeString2(1906432752);
				case Alignment2.Middle:
					return StringDecoder.Decrypt(957506236);
				case Alignment2.End:
					return StringDecoder.DecodeString2(1906432755);
				case Alignment2.None:
					return StringDecoder.Decrypt(957506239);
			}
			return StringDecoder.DecodeString5(1434660460);
		}

		/// <summary>
		/// Matches translated text against the mode names in order: Middle, then End, then None.
		/// Any unmatched text, including an unknown label, gives Start.
		/// </summary>
		private Alignment2 ParseViewMode(string text)
		{
			if (ArcSegment.StringsEqual(text, Localizer.Creator.Translate(StringDecoder.DecryptString(1890623712)), 604, 558))
			{
				return Alignment2.Middle;
			}
			if (ArcSegment.StringsEqual(text, Localizer.Creator.Translate(StringDecoder.DecodeString6(224054186)), 24, 106))
			{
				return Alignment2.End;
			}
			if (text == Localizer.Creator.Translate(StringDecoder.DecryptString(1890623713)))
			{
				return Alignment2.None;
			}
			return Alignment2.Start;
		}

		public override int[] GetIndices()
		{
			// Index 13 is always listed. Index 11 is added only when the mode is not None, so a
			// None mode returns just {13}.
			List<int> list = new List<int>();
			list.Add(13);
			if (this.alignment != Alignment2.None)
			{
				list.Add(11);
			}
			return list.ToArray();
		}

		public override int[] GetExtendedOrder()
		{
			List<int> list = new List<int>();
			// In None mode, index 11 moves here, ahead of the base order. So for any mode it
			// appears in exactly one of the two lists.
			if (this.alignment == Alignment2.None)
			{
				list.Add(11);
			}
			list.AddRange(base.GetExtendedOrder());
			return list.ToArray();
		}

		public override object GetItem(int index)
		{
			switch (index)
			{
				case 0:
					return this.isClosed;
				case 1:
					return this.isEnabled;
				case 2:
					return this.currentValue;
				case 3:
					return this.minimum;
				case 4:
					return this.maximum;
				case 5:
					return this.offsetY;
				case 6:
					return this.extent;
				case 7:
					// The X, Y and Z of the origin are exposed as three separate scalar
					// properties, 7 to 9.
					return CurvePath.ExtractX(ref this.origin, 68, 33);
				case 8:
					return ImageLibrary.GetY(ref this.origin, 880, 807);
				case 9:
					return PrintSettings.GetPointZ(ref this.origin, 253, 206);
				case 10:
					// The first entry shows the current mode, followed by four fixed translated
					// choices. The setter for index 10 reads only element 0 of the array it gets
					// back.
					return new string[]
					{
						Localizer.Creator.Translate(this.GetModeName()),
						Localizer.Creator.Translate(StringDecoder.Decrypt(957506238)),
						Localizer.Creator.Translate(StringDecoder.DecodeString(540082075)),
						Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660606)),
						Localizer.Creator.Translate(StringDecoder.DecryptString(1890623713))
					};
				case 11:
					return this.lineWidth;
				case 12:
					return this.labelSize;
				case 13:
					return this.baseLevel;
				case 14:
					return this.elevation;
				case 15:
					{
						// Slot 0 holds the current side. If alignment2 is not one of the three
						// listed values, slot 0 stays null.
						string[] alignmentOptions = new string[4];
						switch (this.alignment2)
						{
							case Alignment.Outside:
								alignmentOptions[0] = Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660367));
								break;
							case Alignment.Inside:
								alignmentOptions[0] = Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660607));
								break;
							case Alignment.OnLine:
								alignmentOptions[0] = Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660600));
								break;
						}
						alignmentOptions[1] = Localizer.Creator.Translate(StringDecoder.DecryptString(1890623514));
						alignmentOptions[2] = Localizer.Creator.Translate(StringDecoder.DecryptString2(687115694));
						alignmentOptions[3] = Localizer.Creator.Translate(StringDecoder.Decrypt(957506233));
						return alignmentOptions;
					}
				case 16:
					return this.isMirrored;
				default:
					return base.GetItem(index);
			}
		}

		public override string GetLabel(int index)
		{
			switch (index)
			{
				case 0:
					return StringDecoder.Decrypt(957506232);
				case 1:
					return StringDecoder.DecodeString5(1434660601);
				case 2:
					return StringDecoder.DecryptString2(687115681);
				case 3:
					return StringDecoder.DecodeString(540082057);
				case 4:
					return StringDecoder.DecryptString(1890623502);
				case 5:
					return StringDecoder.Decrypt(957506235);
				case 6:
					return StringDecoder.DecodeString5(1434660361);
				case 7:
					return StringDecoder.DecryptString2(687115680);
				case 8:
					return StringDecoder.DecodeString(540082056);
				case 9:
					return StringDecoder.DecryptString(1890623503);
				case 10:
					return StringDecoder.Decrypt(957506234);
				case 11:
					return StringDecoder.DecodeString5(1434660602);
				case 12:
					return StringDecoder.DecryptString2(687115683);
				case 13:
					return StringDecoder.DecodeString(540082039);
				case 14:
					return StringDecoder.DecryptString(1890623500);
				case 15:
					return StringDecoder.Decrypt(957506229);
				case 16:
					return StringDecoder.DecodeString5(1434660603);
				default:
					return base.GetLabel(index);
			}
		}

		/// <summary>
		/// Must match the highest index handled in GetItem, GetLabel and SetPropertyValue plus one:
		/// indices 0 to 16.
		/// </summary>
		public override int GetPropertyCount()
		{
			return 17;
		}

		public override bool SetPropertyValue(int index, object value)
		{
			switch (index)
			{
				// Only the boolean properties 0, 1 and 16 return true. Every other handled index
				// returns false, whether or not the value changed.
				case 0:
					this.isClosed = (bool)value;
					return true;
				case 1:
					this.isEnabled = (bool)value;
					this.isDirty = true;
					return true;
				case 2:
					{
						// Negative results are rejected, but zero is accepted. The new value is
						// stored without setting any flag or refreshing.
						double newCurrentValue = DrillToolpath2.NormalizeValue(ValueConverter2.ConvertValue(value, this.ratio), 765, 736);
						if (newCurrentValue < 0.0)
						{
							return false;
						}
						if (newCurrentValue != this.currentValue)
						{
							this.currentValue = newCurrentValue;
						}
						return false;
					}
				case 3:
					{
						double newMinimum = DrillToolpath2.NormalizeValue(ValueConverter2.ConvertValue(value, this.minimum), 962, 991);
						// Zero and negative values are rejected. For example, with a current value
						// of 4, an input of 0 leaves it at 4.
						if (newMinimum <= 0.0)
						{
							return false;
						}
						if (newMinimum != this.minimum)
						{
							this.minimum = newMinimum;
						}
						return false;
					}
				case 4:
					{
						double newMaximum = DrillToolpath2.NormalizeValue(ModelBase.ConvertLength(value, this.maximum), 854, 843);
						// Values that are zero or below are ignored. A changed value marks the
						// panel changed and dirty, then refreshes it. Properties 5 and 6 follow
						// the same pattern.
						if (newMaximum <= 0.0)
						{
							return false;
						}
						if (newMaximum != this.maximum)
						{
							this.maximum = newMaximum;
							this.hasChanged = true;
							this.isDirty = true;
							this.Refresh4();
						}
						return false;
					}
				case 5:
					{
						double newOffsetY = DrillToolpath2.NormalizeValue(ModelBase.ConvertLength(value, this.offsetY), 3, 30);
						if (newOffsetY <= 0.0)
						{
							return false;
						}
						if (newOffsetY != this.offsetY)
						{
							this.offsetY = newOffsetY;
							this.hasChanged = true;
							this.isDirty = true;
							this.Refresh4();
						}
						return false;
					}
				case 6:
					{
						double newExtent = DrillToolpath2.NormalizeValue(ModelBase.ConvertLength(value, this.extent), 648, 661);
						if (newExtent <= 0.0)
						{
							return false;
						}
						if (newExtent != this.extent)
						{
							this.extent = newExtent;
							this.hasChanged = true;
							this.isDirty = true;
							this.Refresh4();
						}
						return false;
					}
				case 7:
					{
						// The current coordinate is passed to ConvertLength as the fallback. The
						// refresh runs only when the converted value differs from the stored one,
						// so setting the same X again does nothing. There is no range check for
						// coordinates.
						double coordinate = ModelBase.ConvertLength(value, CurvePath.ExtractX(ref this.origin, 791, 882));
						if (coordinate != CurvePath.ExtractX(ref this.origin, 46, 75))
						{
							ChartSeries3D.SetAxis(ref this.origin, coordinate, 43, 19);
							this.hasChanged = true;
							this.isDirty = true;
							this.Refresh4();
						}
						return false;
					}
				case 8:
					{
						double coordinate = ModelBase.ConvertLength(value, ImageLibrary.GetY(ref this.origin, 724, 643));
						if (coordinate != ImageLibrary.GetY(ref this.origin, 610, 565))
						{
							ChartSeries3D.SetAxis(ref this.origin, coordinate, 151, 174);
							this.hasChanged = true;
							this.isDirty = true;
							this.Refresh4();
						}
						return false;
					}
				case 9:
					{
						double coordinate = ModelBase.ConvertLength(value, PrintSettings.GetPointZ(ref this.origin, 233, 218));
						if (coordinate != PrintSettings.GetPointZ(ref this.origin, 747, 728))
						{
							GradientSeries.SetPointZ(ref this.origin, coordinate, 258, 380);
							this.hasChanged = true;
							this.isDirty = true;
							this.Refresh4();
						}
						return false;
					}
				case 10:
					{
						// Only element 0 of the array is used. A null value, or one that equals a
						// fixed marker string, leaves the mode as it is. A new mode does not set
						// isDirty, unlike the length properties.
						string text = (string)SplashWindow.GetElement((Array)value, 0, 621, 607);
						if (text != null && Gauge.NotEquals(text, StringDecoder.DecodeString(540082149), 577, 553))
						{
							Alignment2 mode = this.ParseViewMode(text);
							if (mode != this.alignment)
							{
								this.alignment = mode;
								this.hasChanged = true;
								this.Refresh4();
							}
						}
						return false;
					}
				case 11:
					{
						// Line width and label size accept any converted value, including zero or
						// negative, and refresh only when the value changes.
						double newLineWidth = ModelBase.ConvertLength(value, this.lineWidth);
						if (newLineWidth != this.lineWidth)
						{
							this.lineWidth = newLineWidth;
							this.hasChanged = true;
							this.isDirty = true;
							this.Refresh4();
						}
						return false;
					}
				case 12:
					{
						double newLabelSize = ModelBase.ConvertLength(value, this.labelSize);
						if (newLabelSize != this.labelSize)
						{
							this.labelSize = newLabelSize;
							this.hasChanged = true;
							this.isDirty = true;
							// Label size and base level (property 13) also set isLoaded, which the
							// other setters do not.
							this.isLoaded = true;
							this.Refresh4();
						}
						return false;
					}
				case 13:
					{
						double newBaseLevel = ModelBase.ConvertLength(value, this.baseLevel);
						if (newBaseLevel != this.baseLevel)
						{
							this.baseLevel = newBaseLevel;
							this.hasChanged = true;
							this.isDirty = true;
							this.isLoaded = true;
							this.Refresh4();
						}
						return false;
					}
				case 14:
					{
						// Rejects values of zero or below. Any accepted value is stored directly,
						// with no change check and no refresh.
						double newElevation = DrillToolpath2.NormalizeValue(ValueConverter2.ConvertValue(value, this.elevation), 479, 450);
						if (newElevation <= 0.0)
						{
							return false;
						}
						this.elevation = newElevation;
						return false;
					}
				case 15:
					{
						// Unlike property 10, the element is converted with ToString and compared
						// with plain equality. Anything that is neither of the first two options
						// selects OnLine.
						string text = ((Array)value).GetValue(0).ToString();
						if (text == Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053430)))
						{
							this.alignment2 = Alignment.Outside;
						}
						else if (text == Localizer.Creator.Translate(StringDecoder.Decrypt(957506228)))
						{
							this.alignment2 = Alignment.Inside;
						}
						else
						{
							this.alignment2 = Alignment.OnLine;
						}
						return false;
					}
				case 16:
					this.isMirrored = (bool)value;
					return true;
				default:
					return base.SetPropertyValue(index, value);
			}
		}

		public override void SetChildren(List<DrawingItem> items)
		{
			// The existing parts are handled before the new items are added. AttachAllNodes then
			// runs once over the full list, and needsRebuild defers the rebuild rather than
			// starting it here.
			this.AttachAllParts();
			foreach (DrawingItem drawingItem in items)
			{
				this.AddChild(drawingItem);
			}
			this.AttachAllNodes();
			this.needsRebuild = true;
		}

		public void AddChild(DrawingItem item)
		{
			// An item that is already attached is skipped, so its inputs are added to the bounds
			// only once, even if SetChildren passes it more than once.
			if (this.attachedNodes.Contains(item))
			{
				return;
			}
			this.attachedNodes.Add(item);
			this.CollectBounds(item.GetInputs());
		}
	}
}
