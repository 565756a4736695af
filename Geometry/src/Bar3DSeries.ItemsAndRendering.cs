/*
 * Keeps a set of child drawing items and a deduplicated list of the face groups (contours) taken
 * from their inputs. The series uses that list to derive its bounds and rebuild its geometry.
 * SetChildren adds the items and subscribes to each item's Changed event and, once per distinct
 * layer, to that layer's removal and sort notifications. When a layer reports removed items, the
 * contour list is rebuilt from the remaining children, the series leaves the canvas once no
 * children remain, and surfaces are rebuilt. RenderFrame runs the build under a lock, chooses
 * hatch or contour work by mode, and logs the elapsed time.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class Bar3DSeries : Shape3D
    {
        /// <summary>
        /// Children are not cleared here, so AddItem's duplicate check keeps repeated items out.
        /// The mode becomes Contour if any item has inputs, and Hatch otherwise. For example, items
        /// with 0 and 3 inputs give Contour.
        /// </summary>
        public override void SetChildren(List<DrawingItem> items)
        {
            // Every layer subscription is dropped and the surfaces list emptied first, so
            // TrackAllItems can register each child's layer again exactly once.
            UntrackAll();
            collapsed = false;
            foreach (DrawingItem item in items)
            {
                AddItem(item);
                if (item.GetInputs().Count > 0)
                    collapsed = true;
            }
            TrackAllItems();
            if (collapsed)
                mode = FillStyle.Contour;
            else
                mode = FillStyle.Hatch;
            needsRedraw = true;
        }

        /// <summary>
        /// Each new child merges its inputs into the contour list, and AddContours then
        /// recalculates the bounds.
        /// </summary>
        public void AddItem(DrawingItem item)
        {
            if (children.Contains(item))
                return;
            children.Add(item);
            AddContours(item.GetInputs());
            if (item.GetInputs().Count > 0)
                collapsed = true;
        }

        private void TrackAllItems()
        {
            foreach (DrawingItem item in children)
                TrackItem(item);
        }

        private void UntrackAll()
        {
            foreach (ShapeGroup2 surface in surfaces)
            {
                surface.RemoveItemRemovingHandler(new ChangeHandler(OnItemRemoved));
                surface.RemoveItemReplacedHandler(new ChangeHandler(OnItemChecked));
                surface.RemoveItemSortedHandler(new ChangeHandler(OnChildrenChanged));
            }
            surfaces.Clear();
        }

        /// <summary>
        /// The Changed handler is removed before it is added, so tracking the same item again
        /// leaves a single subscription. The surfaces list ensures each layer gets its three
        /// handlers only once.
        /// </summary>
        private void TrackItem(DrawingItem item)
        {
            item.Changed -= OnItemDisposed;
            item.Changed += OnItemDisposed;
            if (item == null || item.Layer == null || surfaces.Contains(item.Layer))
                return;
            ShapeGroup2 layer = item.Layer;
            surfaces.Add(layer);
            layer.AddItemRemovingHandler(new ChangeHandler(OnItemRemoved));
            layer.AddItemReplacedHandler(new ChangeHandler(OnItemChecked));
            layer.AddItemSortedHandler(new ChangeHandler(OnChildrenChanged));
        }

        private void OnItemRemoved(object sender, ArcEventArgs e)
        {
            if (!children.Contains(e.GetElement()))
                return;
            e.GetElement().Changed -= OnItemDisposed;
            children.Remove(e.GetElement());
            // The contour list is rebuilt from the remaining children rather than trimmed. Since
            // contours are deduplicated, a face group still used by another child must stay in the
            // list.
            contours.Clear();
            foreach (DrawingItem child in children)
                AddContours(child.GetInputs());
            // When the last child is removed, the series removes itself from its canvas.
            // RebuildSurfaces still runs afterwards.
            if (children.Count == 0)
                base.GetCanvas().RemoveShape(this);
            RebuildSurfaces();
        }

        private void OnItemChecked(object sender, ArcEventArgs e)
        {
        }

        /// <summary>
        /// Handles a batch of elements. The contour list is rebuilt only if at least one element
        /// was a child of this series.
        /// </summary>
        private void OnChildrenChanged(object sender, ArcEventArgs e)
        {
            if (e.GetElements() == null)
                return;
            bool changed = false;
            foreach (DrawingItem item in e.GetElements())
            {
                if (children.Contains(item))
                {
                    item.Changed -= OnItemDisposed;
                    children.Remove(item);
                    changed = true;
                }
            }
            if (!changed)
                return;
            contours.Clear();
            foreach (DrawingItem child in children)
                AddContours(child.GetInputs());
            if (children.Count == 0)
                base.GetCanvas().RemoveShape(this);
            RebuildSurfaces();
        }

        private void OnItemDisposed(object sender, EventArgs e)
        {
            RebuildSurfaces();
        }

        public override void PositionLayers()
        {
            if (!isVisible || !isBuilt)
                return;
            // Segments are stacked along Z, each generated at the sum of the sizes of the segments
            // before it. For example, sizes 2 and 3 give offsets 0 and 2.
            double offset = 0d;
            foreach (GridMesher segment in segments)
            {
                segment.Generate(0d, 0d, offset);
                offset += segment.SizeZ();
            }
            // Auto-update is turned off while every hatch line gets its index range, then restored
            // to its earlier value.
            bool autoRefresh = scene.GetRenderer().IsAutoUpdate();
            scene.GetRenderer().SetAutoUpdate(false);
            foreach (ResourceHandle hatch in hatchLines)
                scene.SetIndexRange(hatch, scene.GetRenderer().GetDefaultLayer());
            scene.GetRenderer().SetAutoUpdate(autoRefresh);
        }

        public void AddContours(List<FaceGroup> items)
        {
            // The list is created on first use. Contains keeps each face group in it only once.
            if (contours == null)
                contours = new List<FaceGroup>();
            foreach (FaceGroup item in items)
            {
                if (!contours.Contains(item))
                    contours.Add(item);
            }
            // Passing true lets the origin and extents be reset from the new bounds unless loading
            // is in progress.
            RecalculateBounds(true);
            isDirty = true;
        }

        public override void UpdateBoundsFromRect(Rect3D rect)
        {
            // Each component only overwrites the stored value when it is positive, so zero or
            // negative parts of the rect leave the previous setting in place.
            if (RouteGenerator.ReadSizeX(ref rect, 684, 712) > 0d)
                ChartSeries3D.SetAxis(ref origin, SceneLayer2.GetRectX(ref rect, 865, 869), 778, 818);
            if (SubmitEventArgs.GetRectHeight(ref rect, 702, 731) > 0d)
                ChartSeries3D.SetAxis(ref origin, Win32Api.Gdi.GetRectComponent(ref rect, 885, 798), 285, 292);
            if (Win32Api.Gdi.GetRectComponent(ref rect, 248, 148) > 0d)
                GradientSeries.SetPointZ(ref origin, BinaryHelpers.GetRect3DZ(ref rect, 626, 575), 241, 143);
            if (RouteGenerator.ReadSizeX(ref rect, 354, 262) > 0d)
                scale = rect.SizeX;
            if (rect.SizeY > 0d)
                lineWidth = rect.SizeY;
            if (rect.SizeZ > 0d)
                height = rect.SizeZ;
            boundsChanged = true;
            isDirty = true;
            ResetLayout();
        }

        protected override void ResetAxes()
        {
            contourBuilder.Flush();
        }

        protected override void ApplyUnitSettings()
        {
            UpdateToolState();
            // Defaults are set when not loading, or when the thickness is still zero. The stored
            // setting supplies the value, with a fallback of 0.1 for millimeters and 0.004 for
            // other units.
            if (!isLoading || thickness == 0d)
            {
                if (canvas.GetSettings().GetUnits() == TORVITRO.GraphicsUnit.Millimeter)
                    thickness = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString(540082068), 0.1);
                else
                    thickness = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.Decrypt(957506132), 0.004);
                alignment2 = Alignment.Center;
            }
            base.ApplyUnitSettings();
        }

        protected override void ReloadModel()
        {
            // Only Hatch mode renders immediately. The animation is stopped in either mode.
            if (mode == FillStyle.Hatch)
                RenderFrame();
            StopAnimation();
        }

        protected override void RenderFrame()
        {
            // When element ids are pending, they are consumed in a short pass: the ids are
            // cleared, boundsChanged is reset and hatch lines are rebuilt in Hatch mode. The
            // method returns without the full build, progress or timing log.
            if (elementIds != null)
            {
                elementIds = null;
                boundsChanged = false;
                if (mode == FillStyle.Hatch)
                    BuildHatchLines();
                StopAnimation();
                return;
            }

            Logger2.Log(new object[] { SplineShape.SelectString(StringDecoder.DecodeString3(1540053408), name, StringDecoder.DecodeString(540082148), 662, 749) });
            DateTime started = CrossMarker.GetCurrentTime(906, 974);
            canvas.GetProgress().Begin(name);
            // Blocks here for as long as isCancelled stays true.
            while (isCancelled)
                ThreadHelper.Wait();
            contourBuilder.ClearAll();
            fillBuilder.ClearAll();
            if (canvas != null)
                canvas.GetProgress().Reset();

            lock (this)
            {
                UpdateCenterOffset();
                // A built series either animates in Hatch mode or needs contours and clip
                // settings. With no segments yet, surfaces are rebuilt. Otherwise a Ball or
                // default mill type produces a toolpath, and any other type plots the drawing.
                // ComputeBounds runs afterwards in each case.
                if (isBuilt)
                {
                    if (mode == FillStyle.Hatch)
                    {
                        RunAnimation();
                    }
                    else if (contours.Count > 0 && clipSettings != null)
                    {
                        if (segments.Count == 0)
                            RebuildSurfaces();
                        else if (clipSettings.GetShapeType() == TORVITRO.Cam.MillType.Ball || clipSettings.GetShapeType() == default(TORVITRO.Cam.MillType))
                            GenerateToolpath();
                        else
                            PlotDrawing();
                    }
                    ComputeBounds();
                }
            }

            // The elapsed time since the start is split into parts joined into one log line, then
            // the progress display is closed.
            TimeSpan elapsed = PathHelper.Elapsed(CrossMarker.GetCurrentTime(250, 190), started, 186, 236);
            object[] parts = new object[8];
            parts[0] = StringDecoder.DecodeString2(1906432739);
            parts[1] = SecondSampleEntries.GetTimeComponent(ref elapsed, 161, 224);
            parts[2] = StringDecoder.Decrypt(957506151);
            parts[3] = ImageAsset.GetMinutes(ref elapsed, 334, 363);
            parts[4] = StringDecoder.DecodeString2(1906432656);
            parts[5] = elapsed.Seconds;
            parts[6] = StringDecoder.Decrypt(957506151);
            parts[7] = elapsed.Milliseconds;
            Logger2.Log(new object[] { string.Concat(parts) });
            canvas.GetProgress().End();
        }

        private void RecalculateBounds(bool updateOrigin)
        {
            // With no contours, the method returns before ResetLayout, so the layout keeps its
            // earlier state.
            if (contours == null || contours.Count <= 0)
                return;
            // The bounds are the union of the first contour's box with each following contour's
            // box.
            bounds = contours[0].GetBounds3D();
            for (int i = 1; i < contours.Count; i++)
                DrillToolpath2.UnionRect(ref bounds, contours[i].GetBounds3D(), 961, 988);
            if (updateOrigin && !isLoading)
            {
                // The origin is built from coordinates of the combined bounds. Scale, line width
                // and height come from its sizes, and originZ from its Z.
                origin = new Point3D(SceneLayer2.GetRectX(ref bounds, 238, 234), Win32Api.Gdi.GetRectComponent(ref bounds, 466, 441), BinaryHelpers.GetRect3DZ(ref bounds, 829, 880));
                scale = RouteGenerator.ReadSizeX(ref bounds, 849, 821);
                lineWidth = bounds.SizeY;
                height = bounds.SizeZ;
                originZ = bounds.Z;
            }
            ResetLayout();
        }
    }
}
