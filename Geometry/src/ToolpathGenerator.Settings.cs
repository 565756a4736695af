/*
 * Applies indexed property edits to the toolpath generator and keeps its list of source layers in
 * step with the drawing. SetPropertyValue converts and checks each incoming value and stores it
 * only when it is valid and different. Changes that move geometry set closedPaths, enable the
 * shape and call Refresh. SetChildren registers the child items, subscribes once per layer group,
 * and picks Layers or Surface mode from whether any item has inputs. The group event handlers drop
 * removed layers, rebuild segments and lights from the layers that remain, and remove the
 * generator from its canvas once no layer is left.
 */
using System;
using System.Collections.Generic;

namespace Geometry
{
	public partial class ToolpathGenerator : Shape3D
	{
		public override bool SetPropertyValue(int index, object value)
		{
			bool result;
			// Indices 1, 3, 16 and 24 return true on every path. The other indices handled here
			// return false, and unknown indices return whatever the base class returns.
			switch (index)
			{
			case 0:
			{
				// The value is a string array, and only its first element selects the fill style.
				FillStyle fillStyle = this.TextToMode(((string[])value)[0]);
				if (fillStyle != this.mode)
				{
					this.mode = fillStyle;
					// Sections are cleared and rebuilt only when switching into Layers mode, but
					// UpdateLayout runs on any mode change.
					if (this.mode == FillStyle.Layers)
					{
						this.ClearSections();
						this.RebuildLayers();
					}
					this.UpdateLayout();
				}
				result = false;
				break;
			}
			case 1:
			{
				string text = (string)SplashWindow.GetElement((Array)value, 0, 46, 28);
				// A null selection leaves the method unchanged, yet the case still returns true.
				if (text == null)
				{
					result = true;
				}
				else if (!Gauge.NotEquals(text, StringDecoder.DecodeString(540082149), 43, 67))
				{
					result = true;
				}
				else
				{
					// Only text that passes the Gauge.NotEquals check against the resolved string
					// is mapped. An unchanged method causes no refresh.
					TORVITRO.Cam.Engrave3DMethod method = this.TextToMethod(text);
					if (method != this.engraveMethod)
					{
						this.engraveMethod = method;
						this.closedPaths = true;
						this.Refresh();
					}
					result = true;
				}
				break;
			}
			case 2:
				this.IsMirrored = (bool)value;
				result = false;
				break;
			case 3:
				this.IsInverted = (bool)value;
				result = true;
				break;
			case 4:
				this.IsFlipped = (bool)value;
				// Every stroke's solids are hidden while flipped and shown otherwise.
				this.IsEnabled = true;
				foreach (GridMesher step in this.Strokes)
				{
					step.SetSolidsVisible(!this.IsFlipped);
				}
				result = false;
				break;
			case 5:
			{
				double bias = DrillToolpath2.NormalizeValue(ValueConverter2.ToDouble(value, this.Bias), 724, 713);
				// Zero is accepted for Bias, unlike Pitch below, which must be positive. Negative
				// or unchanged values are dropped silently, and neither case refreshes.
				if (bias >= 0.0 && bias != this.Bias)
				{
					this.Bias = bias;
				}
				result = false;
				break;
			}
			case 6:
			{
				double pitch = DrillToolpath2.NormalizeValue(ValueConverter2.ToDouble(value, this.Pitch), 610, 639);
				if (pitch > 0.0 && pitch != this.Pitch)
				{
					this.Pitch = pitch;
				}
				result = false;
				break;
			}
			case 7:
			{
				double margin = DrillToolpath2.NormalizeValue(ModelBase.ToLength(value, this.Margin), 151, 138);
				// Margin, Offset and Density follow the same pattern. A new positive value marks
				// paths closed, enables the shape and refreshes, while zero or negative input is
				// ignored.
				if (margin > 0.0 && margin != this.Margin)
				{
					this.Margin = margin;
					this.closedPaths = true;
					this.IsEnabled = true;
					this.Refresh();
				}
				result = false;
				break;
			}
			case 8:
			{
				double offset = DrillToolpath2.NormalizeValue(ModelBase.ToLength(value, this.Offset), 233, 244);
				if (offset > 0.0 && offset != this.Offset)
				{
					this.Offset = offset;
					this.closedPaths = true;
					this.IsEnabled = true;
					this.Refresh();
				}
				result = false;
				break;
			}
			case 9:
			{
				double density = DrillToolpath2.NormalizeValue(ModelBase.ToLength(value, this.Density), 747, 758);
				if (density > 0.0 && density != this.Density)
				{
					this.Density = density;
					this.closedPaths = true;
					this.IsEnabled = true;
					this.Refresh();
				}
				result = false;
				break;
			}
			case 10:
			{
				// The current X is passed as the fallback for conversion. If X is 5 and the value
				// converts to 5, nothing is written or refreshed.
				double x = ModelBase.ToLength(value, CurvePath.ExtractX(ref this.origin, 258, 359));
				if (x != CurvePath.ExtractX(ref this.origin, 621, 520))
				{
					ChartSeries3D.SetAxis(ref this.origin, x, 577, 633);
					this.closedPaths = true;
					this.IsEnabled = true;
					this.Refresh();
				}
				result = false;
				break;
			}
			case 11:
			{
				double y = ModelBase.ToLength(value, ImageLibrary.GetY(ref this.origin, 479, 392));
				if (y != ImageLibrary.GetY(ref this.origin, 620, 571))
				{
					ChartSeries3D.SetAxis(ref this.origin, y, 583, 638);
					this.closedPaths = true;
					this.IsEnabled = true;
					this.Refresh();
				}
				result = false;
				break;
			}
			case 12:
			{
				double z = ModelBase.ToLength(value, PrintSettings.GetPointZ(ref this.origin, 907, 952));
				if (z != PrintSettings.GetPointZ(ref this.origin, 12, 63))
				{
					GradientSeries.SetPointZ(ref this.origin, z, 218, 164);
					this.closedPaths = true;
					this.IsEnabled = true;
					this.Refresh();
				}
				result = false;
				break;
			}
			case 13:
			{
				string text = (string)SplashWindow.GetElement((Array)value, 0, 305, 259);
				if (text == null)
				{
					result = false;
				}
				else if (!Gauge.NotEquals(text, StringDecoder.ResolveString(1017064632), 498, 410))
				{
					result = false;
				}
				else
				{
					Alignment2 edge = this.TextToPattern(text);
					if (edge != this.Edge)
					{
						this.Edge = edge;
						this.closedPaths = true;
						this.Refresh();
					}
					result = false;
				}
				break;
			}
			case 14:
			{
				// Thickness and rotation take any converted value, including zero or negatives.
				// Only an unchanged value is skipped.
				double thickness = ModelBase.ToLength(value, this.Thickness2);
				if (thickness != this.Thickness2)
				{
					this.Thickness2 = thickness;
					this.closedPaths = true;
					this.IsEnabled = true;
					this.Refresh();
				}
				result = false;
				break;
			}
			case 15:
			{
				double angle = ModelBase.ToLength(value, this.rotation);
				if (angle != this.rotation)
				{
					this.rotation = angle;
					this.closedPaths = true;
					this.IsEnabled = true;
					this.Refresh();
				}
				result = false;
				break;
			}
			case 16:
				this.IsClosed = (bool)value;
				result = true;
				break;
			case 17:
				this.IsVisible = (bool)value;
				this.UpdateLayout();
				result = false;
				break;
			case 18:
				this.IsLocked = (bool)value;
				this.UpdateLayout();
				result = false;
				break;
			case 19:
				this.IsSolid = (bool)value;
				this.UpdateLayout();
				result = false;
				break;
			case 20:
			{
				double weight = DrillToolpath2.NormalizeValue(ValueConverter2.ToDouble(value, this.Weight), 58, 39);
				// Weight must lie in (0, 100]. For example, 150 is discarded, though UpdateLayout
				// still runs.
				if (weight > 0.0 && weight <= 100.0)
				{
					this.Weight = weight;
				}
				this.UpdateLayout();
				result = false;
				break;
			}
			case 21:
			{
				int repeat = LineBundle.AbsoluteValueByMask(ValueConverter2.ToInt(value, this.Repeat), 598, 516);
				// Only a positive result replaces Repeat, so zero keeps the old count.
				if (repeat > 0)
				{
					this.Repeat = repeat;
				}
				result = false;
				break;
			}
			case 22:
			{
				// The sign is discarded, so -0.5 becomes 0.5. Only a zero result is rejected.
				double tol = Math.Abs(ValueConverter2.ToDouble(value, this.tolerance));
				if (tol > 0.0)
				{
					this.tolerance = tol;
				}
				result = false;
				break;
			}
			case 23:
			{
				string text = ((Array)value).GetValue(0).ToString();
				// The text is compared with translated labels, and anything that matches neither
				// label falls back to Mixed.
				if (text == Localizer.Creator.Translate(StringDecoder.ResolveString(1017064498)))
				{
					this.Travel = Alignment.Climb;
				}
				else if (text == Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660607)))
				{
					this.Travel = Alignment.Conventional;
				}
				else
				{
					this.Travel = Alignment.Mixed;
				}
				result = false;
				break;
			}
			case 24:
				this.hasCache = (bool)value;
				result = true;
				break;
			default:
				result = base.SetPropertyValue(index, value);
				break;
			}
			return result;
		}

		/// <summary>
		/// Handlers are detached first so that layers hooked again afterwards are not subscribed
		/// twice. The loop sets hasChanges itself because RegisterLayer skips items that are
		/// already in Layers.
		/// </summary>
		public override void SetChildren(List<DrawingItem> items)
		{
			this.DetachHandles();
			this.hasChanges = false;
			foreach (DrawingItem item in items)
			{
				this.RegisterLayer(item);
				if (item.GetInputs().Count > 0)
				{
					this.hasChanges = true;
				}
			}
			this.AttachLayers();
			if (this.hasChanges)
			{
				// Any item with inputs forces Layers mode; otherwise the mode becomes Surface.
				this.mode = FillStyle.Layers;
			}
			else
			{
				this.mode = FillStyle.Surface;
			}
			this.closedPaths = true;
		}

		/// <summary>
		/// Duplicate layers are ignored, so their segments are not added again.
		/// </summary>
		public void RegisterLayer(DrawingItem layer)
		{
			if (!this.Layers.Contains(layer))
			{
				this.Layers.Add(layer);
				this.SetSegments(layer.GetInputs());
				if (layer.GetInputs().Count > 0)
				{
					this.hasChanges = true;
				}
			}
		}

		private void AttachLayers()
		{
			foreach (DrawingItem layer in this.Layers)
			{
				this.HookLayer(layer);
			}
		}

		private void DetachHandles()
		{
			foreach (ShapeGroup2 handle in this.handles)
			{
				handle.RemoveItemRemovingHandler(new ChangeHandler(this.OnLayerRemoved));
				handle.RemoveItemReplacedHandler(new ChangeHandler(this.OnLayerSelected));
				handle.RemoveItemSortedHandler(new ChangeHandler(this.OnChildrenChanged));
			}
			this.handles.Clear();
		}

		private void HookLayer(DrawingItem layer)
		{
			// Null layers and layers without a group are skipped, and the handles list ensures
			// each group is hooked only once.
			if (layer != null)
			{
				if (layer.Layer == null || this.handles.Contains(layer.Layer))
				{
					return;
				}
				ShapeGroup2 group = layer.Layer;
				this.handles.Add(group);
				group.AddItemRemovingHandler(new ChangeHandler(this.OnLayerRemoved));
				group.AddItemReplacedHandler(new ChangeHandler(this.OnLayerSelected));
				group.AddItemSortedHandler(new ChangeHandler(this.OnChildrenChanged));
			}
		}

		private void OnLayerRemoved(object sender, ArcEventArgs e)
		{
			// Events for elements outside Layers are ignored. Otherwise lights are cleared and
			// segments are rebuilt from every remaining layer.
			if (!this.Layers.Contains(e.GetElement()))
			{
				return;
			}
			this.Layers.Remove(e.GetElement());
			this.lights.Clear();
			foreach (DrawingItem layer in this.Layers)
			{
				this.SetSegments(layer.GetInputs());
			}
			if (this.Layers.Count == 0)
			{
				// RebuildLayers still runs after the generator removes itself from an empty
				// canvas.
				base.GetCanvas().Remove(this);
			}
			this.RebuildLayers();
		}

		private void OnLayerSelected(object sender, ArcEventArgs e)
		{
			if (e.GetElement() != null)
			{
				this.Layers.Contains(e.GetElement());
			}
		}

		private void OnChildrenChanged(object sender, ArcEventArgs e)
		{
			// This is the batch form of OnLayerRemoved, and the rebuild happens only if at least
			// one listed item was one of our layers.
			if (e.GetElements() == null)
			{
				return;
			}
			bool removedAny = false;
			foreach (DrawingItem item in e.GetElements())
			{
				if (this.Layers.Contains(item))
				{
					this.Layers.Remove(item);
					removedAny = true;
				}
			}
			if (!removedAny)
			{
				return;
			}
			this.lights.Clear();
			foreach (DrawingItem layer in this.Layers)
			{
				this.SetSegments(layer.GetInputs());
			}
			if (this.Layers.Count == 0)
			{
				base.GetCanvas().Remove(this);
			}
			this.RebuildLayers();
		}

		public override void PositionLayers()
		{
			if (this.isVisible)
			{
				// Nothing is positioned until the shape is both visible and built.
				if (!this.isBuilt)
				{
					return;
				}
				double stackHeight = 0.0;
				// Strokes are stacked upward along Z. With sizes 2 and 3, they generate at Z 0 and
				// Z 2.
				foreach (GridMesher step in this.Strokes)
				{
					step.Generate(0.0, 0.0, stackHeight);
					stackHeight += step.SizeZ();
				}
				bool autoUpdate = this.scene.GetRenderer().IsAutoUpdate();
				// Auto-update is suspended while every fragment is moved to the default layer,
				// then restored to its earlier state rather than forced on.
				this.scene.GetRenderer().SetAutoUpdate(false);
				foreach (ResourceHandle fragment in this.Fragments)
				{
					this.scene.SetIndexRange(fragment, this.scene.GetRenderer().GetDefaultLayer());
				}
				this.scene.GetRenderer().SetAutoUpdate(autoUpdate);
			}
		}
	}
}
