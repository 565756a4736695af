/*
 * Keeps a set of drawing items and the face groups they supply, derives a bounding box and layer
 * sizes from those faces, and rebuilds geometry when the items change. AddFeature records an item
 * and merges its inputs into segments. Handlers on each item's layer drop removed items, collect
 * segments again from the remaining features, delete the shape from the canvas once none remain,
 * and rebuild faces. RenderFrame sizes the bars from the shared origin and sizes under a lock,
 * then builds a toolpath or contours depending on the current cutter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using TORVITRO.Cam;

namespace Geometry {
	public partial class ChartSeries3D : Shape3D {
		/// <summary>
		/// An item already in features is ignored, so its inputs are merged only once; AddSegments
		/// also skips face groups already present.
		/// </summary>
		public void AddFeature(DrawingItem item) {
			if (this.features.Contains(item)) {
				return;
			}
			
			this.features.Add(item);			
			this.AddSegments(item.GetInputs());
		}
		
		/// <summary>
		/// Runs SubscribeFeature on every current feature; a layer already in cuts gets no second
		/// set of handlers.
		/// </summary>
		private void DetachFeatures() {
			foreach (DrawingItem feature in this.features) {
				this.SubscribeFeature(feature);
			}
		}
		
		/// <summary>
		/// Unhooks the three layer handlers from every layer in cuts and then empties the list, so
		/// each layer can be registered again later.
		/// </summary>
		private void ClearCuts() {
			foreach (ShapeGroup2 layer in cuts) {
				layer.RemoveItemRemovingHandler(new ChangeHandler(this.OnFeatureRemoved));
				layer.RemoveItemReplacedHandler(new ChangeHandler(this.OnFeatureChanged));
				layer.RemoveItemSortedHandler(new ChangeHandler(this.OnToolChanged));
			}
			
			cuts.Clear();
		}
		
		/// <summary>
		/// Hooks the item's Changed event, then registers layer handlers only when the layer exists
		/// and is not yet in cuts.
		/// </summary>
		private void SubscribeFeature(DrawingItem item) {
			ShapeGroup2 layer;
			
			item.Changed += new EventHandler(this.OnRefreshRequested);

			if (item == null) {
				return;
			}
			
			if (item.Layer == null) {
				return;
			}

			if (cuts.Contains(item.Layer)) {
				return;
			}
			
			layer = item.Layer;
			cuts.Add(layer);
			layer.AddItemRemovingHandler(new ChangeHandler(this.OnFeatureRemoved));
			layer.AddItemReplacedHandler(new ChangeHandler(this.OnFeatureChanged));
			layer.AddItemSortedHandler(new ChangeHandler(this.OnToolChanged));
		}
		
		/// <summary>
		/// Items not in features are ignored. Segments are rebuilt from scratch because segments
		/// keeps no record of which feature supplied each face group. When the last feature leaves,
		/// the shape is deleted from the canvas, and RebuildFaces still runs afterwards.
		/// </summary>
		private void OnFeatureRemoved(object sender, ArcEventArgs e) {
			if (!this.features.Contains(e.GetElement())) {
				return;
			}
			
			e.GetElement().Changed -= new EventHandler(this.OnRefreshRequested);
			
			this.features.Remove(e.GetElement());
			segments.Clear();
			
			foreach (DrawingItem feature in this.features) {
				this.AddSegments(feature.GetInputs());
			}

			if (this.features.Count == 0) {
				base.GetCanvas().DeleteShape(this);
			}
			
			this.RebuildFaces();
		}
		
		private void OnFeatureChanged(object sender, ArcEventArgs e) {
			if (e.GetElement() == null) {
				return;
			}
			
			this.features.Contains(e.GetElement());
		}
		
		/// <summary>
		/// Works like removal but on a batch of elements; nothing is rebuilt unless at least one
		/// element belonged to this shape.
		/// </summary>
		private void OnToolChanged(object sender, ArcEventArgs e) {
			if (e.GetElements() == null) {
				return;
			}

			bool removed = false;
			
			foreach (DrawingItem element in e.GetElements()) {
				if (!this.features.Contains(element)) {
					continue;
				}
			
				element.Changed -= new EventHandler(this.OnRefreshRequested);
				this.features.Remove(element);
				removed = true;
			}

			if (!removed) {
				return;
			}
			
			segments.Clear();
			
			foreach (DrawingItem feature in this.features) {
				this.AddSegments(feature.GetInputs());
			}

			if (this.features.Count == 0) {
				base.GetCanvas().DeleteShape(this);
			}
			
			this.RebuildFaces();
		}
		
		private void OnRefreshRequested(object sender, EventArgs e) {
			this.RebuildFaces();
		}
		
		/// <summary>
		/// Stacks bars along Z at a running offset, so bars sized 2 and 3 start at 0 and 2.
		/// </summary>
		public override void PositionLayers() {
			if (!isVisible || !isBuilt) {
				return;
			}
			
			double offset = 0.0;
			
			foreach (GridMesher bar in bars) {
				bar.Generate(0.0, 0.0, offset);
				offset += bar.SizeZ();
			}
		}

		/// <summary>
		/// Creates segments on first use; isDirty marks the shape for the next render.
		/// </summary>
		public void AddSegments(List<FaceGroup> items) {
			if (segments == null) {
				segments = new List<FaceGroup>();
			}
			
			foreach (FaceGroup item in items) {
				if (segments.Contains(item)) {
					continue;
				}
				
				segments.Add(item);
			}
			
			// Bounds are recomputed with the origin reset, unless isLoading is set.
			this.UpdateBounds(true);
			isDirty = true;
		}
		
		/// <summary>
		/// Only axes with a positive size are copied, so a rect with SizeY 0 keeps origin.Y and
		/// depth2. The X size goes into endAngle.
		/// </summary>
		public override void UpdateBoundsFromRect(Rect3D rect) {
			if (rect.SizeX > 0.0) {
				origin.X = rect.X;
			}
			
			if (rect.SizeY > 0.0) {
				origin.Y = rect.Y;
			}
			
			if (rect.SizeZ > 0.0) {
				origin.Z = rect.Z;
			}
			
			if (rect.SizeX > 0.0) {
				endAngle = rect.SizeX;
			}

			if (rect.SizeY > 0.0) {
				this.depth2 = rect.SizeY;
			}

			if (rect.SizeZ > 0.0) {
				this.height = rect.SizeZ;
			}
			
			dirty = true;
			isDirty = true;
			this.ResetClock();
		}
		
		protected override void ApplyUnitSettings() {
			this.UpdateToolState();
			
			// A unit-based default is chosen only when isLoading is off or no ratio exists yet. Each key
			// is read with a fallback value.
			if (!isLoading || lastRatio == 0.0) {
				if (canvas.GetMachine().GetLengthUnit() == TORVITRO.GraphicsUnit.Millimeter) {
					lastRatio = SettingsStore2.FieldAccessor.GetNumber("1e-2", 0.1);
				} else {
					lastRatio = SettingsStore2.FieldAccessor.GetNumber("1.0e-5", 0.004);
				}
				
				endStyle = Alignment.Center;
			}

			base.ApplyUnitSettings();
		}
		
		protected override void ReloadModel() {
			this.StopAnimation();
		}
		
		/// <summary>
		/// A set ids is cleared together with dirty, and the method returns without building.
		/// Otherwise queued events are processed while isClosing holds, and the elapsed time is
		/// logged as hours:minutes:seconds:milliseconds.
		/// </summary>
		protected override void RenderFrame() {
			if (ids != null) {
				ids = null;
				dirty = false;
				this.StopAnimation();
				return;
			}
			
			object[] message = new object[1] {
				"Unable to complete load '" + name + "'. No geometries were specified."
			};
			
			Logger2.WriteLog(message);
			DateTime start = DateTime.Now;
			canvas.GetProjectDocument().StartProgress(name);
			
			while (isClosing) {
				ThreadHelper.ProcessQueuedEvents();
			}
			
			if (canvas != null) {
				canvas.GetProjectDocument().ClearProgressText();
			}
			
			lock (this) {
				this.RebuildContours();
				
				if (isBuilt && segments.Count > 0 && seriesStyle != null) {
					// Ball and flat (square) cutters get a toolpath. Any other cutter type gets contours.
					if (seriesStyle.GetShapeType() == MillType.Ball || seriesStyle.GetShapeType() == MillType.Flat) {
						this.BuildToolpath();
					} else {
						this.BuildContours();
					}
				}
			}
			
			TimeSpan elapsed = DateTime.Now - start;
			object[] timing = new object[1] {
				"Elapsed: " + elapsed.Hours + ":" + elapsed.Minutes + ":" + elapsed.Seconds + ":" + elapsed.Milliseconds
			};
			
			Logger2.WriteLog(timing);
			canvas.GetProjectDocument().EndProgress();
		}

		/// <summary>
		/// Bounds start from the first segment and grow by Union; a null or empty list leaves them
		/// unchanged. highlight is half the smaller of the X and Y sizes, so 10 by 4 gives 2.
		/// </summary>
		private void UpdateBounds(bool resetOrigin) {
			int index;
			
			if (segments == null) {
				return;
			}
			
			if (segments.Count <= 0) {
				return;
			}
			
			bounds = segments[0].GetBounds3D();
			
			for (index = 1; index < segments.Count; index++) {
				bounds.Union(segments[index].GetBounds3D());
			}
			
			if (resetOrigin && !isLoading) {
				origin = new Point3D(bounds.X, bounds.Y, bounds.Z);
				endAngle = bounds.SizeX;
				this.depth2 = bounds.SizeY;
				this.height = bounds.SizeZ;
				highlight = Math.Min(endAngle, this.depth2)/2.0;
				this.lineWidth = bounds.Z;
			}
			
			this.ResetClock();
		}
		
		/// <summary>
		/// Marks the shape as built, then copies the origin and sizes into each bar. margin follows
		/// alignment: with tolerance 0.2, Top gives 0, Bottom gives -0.1 and Middle gives 0.1.
		/// </summary>
		private void RebuildContours() {
			if (segments == null) {
				return;
			}
			
			isBuilt = true;
			
			foreach (GridMesher bar in bars) {
				bar.OriginX(origin.X);
				bar.OriginY(origin.Y);
				bar.OriginZ(origin.Z);
				bar.SizeX(endAngle);
				bar.SizeY(this.depth2);
				bar.SizeZ(this.height);
				this.angle = this.height;
				
				if (seriesStyle != null) {
					switch (alignment) {
						case Alignment2.Top:
							this.margin = 0.0;
							break;
						case Alignment2.Bottom:
							this.margin = -seriesStyle.GetTolerance()/2.0;
							break;
						case Alignment2.Middle:
							this.margin = seriesStyle.GetTolerance()/2.0;
							break;
					}
				}
				
				bar.IsClosed(true);
			}
		}
		
		/// <summary>
		/// Fetches the tool at the canvas catalog index and returns if it is already current. The
		/// cast requires a MillCutter, or it throws. dirty is set when a quarter of the tolerance
		/// changes; tolerance 0.4 gives 0.1. isClosed becomes false for an enabled Tip cutter or a
		/// disabled Center cutter; any other case leaves it unchanged.
		/// </summary>
		public override void UpdateToolState() {
			CamOperation operation;
			double depth;
			
			if (canvas == null) {
				return;
			}
			
			operation = ItemCollection2.Instance.ToolAt(canvas.GetCatalogIndex());
			
			if (seriesStyle == operation) {
				return;
			}
			
			seriesStyle = (MillCutter)operation;
			depth = seriesStyle.GetTolerance()*0.25;
			dirty = depth != lastDepth;
			lastDepth = depth;
			
			if (seriesStyle.GetExtraSize() == CutterShape.Tip && seriesStyle.GetEnabled()) {
				isClosed = false;
			} else if (seriesStyle.GetExtraSize() == CutterShape.Center && !seriesStyle.GetEnabled()) {
				isClosed = false;
			}
		}

		/// <summary>
		/// Writes the text form of b to a.
		/// </summary>
		internal static void WriteValue(System.IO.TextWriter a, object b, int c, int d)
		{
			a.Write(b);
		}
	}
}
