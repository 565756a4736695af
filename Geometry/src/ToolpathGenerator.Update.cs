/*
 * Builds and refreshes the toolpath for a set of face groups. SetSegments and UpdateBoundsFromRect
 * set the stock box: origin plus the sizes Margin, Offset and Density. ComputeOffsets pushes that
 * box and the cutter-side offset into every GridMesher in Strokes. RenderFrame then picks a
 * generation routine by fill mode, cutter shape and engrave method while holding the object lock.
 * StopAnimation takes the same lock, recolors meshers and fragments, and holds isDirty while it
 * works; RenderFrame waits on that flag. UpdateToolState takes the cutter from the catalog and
 * derives Pitch from it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using TORVITRO;
using TORVITRO.Cam;

namespace Geometry
{
    public partial class ToolpathGenerator : Shape3D
    {
        /// <summary>
        /// Adds each face group once, keeping the first-seen order, then recomputes the bounds and
        /// resets the origin and stock size from them unless isLoading is set.
        /// </summary>
        public void SetSegments(List<FaceGroup> faces)
        {
            if (lights == null)
                lights = new List<FaceGroup>();
            // Contains uses the list's equality check, so a group already present, or repeated
            // within faces, is skipped and keeps its first position.
            foreach (FaceGroup face in faces)
            {
                if (!lights.Contains(face))
                    lights.Add(face);
            }
            // Passing true lets the new bounds reset origin and stock sizes; with an empty list
            // RebuildBounds returns early and nothing is refreshed.
            RebuildBounds(true);
            IsEnabled = true;
        }

        public override void UpdateBoundsFromRect(Rect3D rect)
        {
            // Each part of the origin is updated only when its check on the rectangle is positive,
            // so a flat rectangle leaves that part as it was.
            if (rect.SizeX > 0)
                ChartSeries3D.SetAxis(ref origin, rect.X, 465, 489);
            if (rect.SizeY > 0)
                ChartSeries3D.SetAxis(ref origin, Win32Api.Gdi.Ⴃ(ref rect, 860, 823), 689, 648);
            if (Win32Api.Gdi.Ⴃ(ref rect, 491, 391) > 0)
                origin.Z = rect.Z;

            // Sizes follow the same rule: a zero or negative extent keeps the previous Margin,
            // Offset or Density.
            if (rect.SizeX > 0)
                Margin = rect.SizeX;
            if (rect.SizeY > 0)
                Offset = rect.SizeY;
            if (rect.SizeZ > 0)
                Density = rect.SizeZ;
            closedPaths = true;
            IsEnabled = true;
            Refresh();

        }

        protected override void ResetAxes()
        {
            planner.Flush();
        }

        protected override void ApplyUnitSettings()
        {
            // UpdateToolState runs before the base call, so the base logic sees the cutter and
            // Pitch for the current catalog index.
            UpdateToolState();
            base.ApplyUnitSettings();
            // Tolerance is reset to the stored default when isLoading is off or the current value is
            // zero, so a zero tolerance never survives a unit change. The default is 0.1 in
            // millimetre units and 0.004 otherwise, which is roughly the same length in inches.
            if (!isLoading || tolerance == 0)
            {
                if (canvas.GetMachine().GetLengthUnit() == GraphicsUnit.Millimeter)
                    tolerance = SettingsStore2.FieldAccessor.GetNumber(StringDecoder.DecodeString5(1434660354), 0.1);
                else
                    tolerance = SettingsStore2.FieldAccessor.GetNumber(StringDecoder.DecodeString(540082044), 0.004);

                // The cut direction is reset to climb in the same cases that reset the tolerance.
                Travel = CutMode.Climb;
            }
        }

        protected override void ReloadModel()
        {
            // Only outline mode regenerates here; StopAnimation runs in every mode.
            if (mode == FillStyle.Outline)
                RenderFrame();
            StopAnimation();
        }

        protected override void RenderFrame()
        {
            DateTime started;
            TimeSpan elapsed;
            // A non-null KeyIds short-circuits generation. It is cleared along with closedPaths,
            // outline mode is activated, and StopAnimation refreshes the display, with no progress
            // or timing logged.
            if (KeyIds != null)
            {
                KeyIds = null;
                closedPaths = false;
                if (mode == FillStyle.Outline)
                    Activate();
                StopAnimation();
                return;
            }

            Logger2.WriteLog(new object[] { SplineShape.SelectString(StringDecoder.DecodeString6(224054101), name, StringDecoder.Decrypt(957506099), 32, 91) });
            started = CrossMarker.CurrentTime(151, 211);
            canvas.GetProjectDocument().StartProgress(name);
            // Pumps queued events until isDirty is false. StopAnimation holds that flag for the
            // length of its locked block, so planning does not start while that update is running.
            while (isDirty)
                ThreadHelper.ProcessQueuedEvents();
            planner.ClearAll();
            if (canvas != null)
                canvas.GetProjectDocument().ClearProgressText();

            // This is the lock StopAnimation takes, so the two do not rebuild offsets and meshers
            // at the same time.
            lock (this)
            {
                ComputeOffsets();
                // ComputeOffsets sets isBuilt when lights is not null; with a null list,
                // generation is skipped unless isBuilt was already set.
                if (isBuilt)
                {
                    if (mode == FillStyle.Outline)
                    {
                        GetSegmentGroups();
                    }
                    else if (lights.Count > 0 && cutter != null)
                    {
                        // With no meshers yet, RebuildLayers runs instead of generating. Ball,
                        // triangle, rounded and the default cutter shape use the segment or
                        // toolpath routines, and any other shape uses the hatch routines. An
                        // engrave method other than Horizontal or the default generates nothing.
                        if (Strokes.Count == 0)
                        {
                            RebuildLayers();
                        }
                        else if (cutter.GetShapeType() == MillType.Ball
                            || cutter.GetShapeType() == default(MillType)
                            || cutter.GetShapeType() == MillType.Triangle
                            || cutter.GetShapeType() == MillType.Rounded)
                        {
                            if (engraveMethod == Engrave3DMethod.Horizontal)
                                GenerateSegments();
                            if (engraveMethod == default(Engrave3DMethod))
                                GenerateToolpaths();
                        }
                        else
                        {
                            if (engraveMethod == Engrave3DMethod.Horizontal)
                                DrawHatch();
                            if (engraveMethod == default(Engrave3DMethod))
                                BuildHatchPattern();
                        }
                    }
                    // Runs after whichever branch was taken, outline mode included.
                    ComputeNearestDistance();
                }
            }

            // Elapsed time is measured from the mark taken before the wait loop, so the logged
            // time includes the wait on isDirty.
            elapsed = PathHelper.ElapsedSince(CrossMarker.CurrentTime(737, 677), started, 689, 743);
            Logger2.WriteLog(new object[]
            {
                string.Concat(new object[]
                {
                    StringDecoder.DecryptString2(687115691),
                    SecondSampleEntries.GetTimeComponent(ref elapsed, 686, 751),
                    StringDecoder.DecodeString3(1540053429),
                    elapsed.Minutes,
                    StringDecoder.DecryptString2(687115586),
                    elapsed.Seconds,
                    StringDecoder.DecodeString3(1540053429),
                    elapsed.Milliseconds
                })
            });
            canvas.GetProjectDocument().EndProgress();
        }

        /// <summary>
        /// Unions the 3D bounds of every face group into bounds, starting from the first group. A
        /// null or empty list returns before Refresh.
        /// </summary>
        private void RebuildBounds(bool resetOrigin)
        {
            if (lights == null)
            {
                return;
            }
            if ((lights.Count <= 0))
            {
                return;
            }
            bounds = lights[0].GetBounds3D();
            for (var i = 1; (i < lights.Count); i++)
            {
                DrillToolpath2.ExpandBounds(ref bounds, lights[i].GetBounds3D(), 670, 643);
            }
            // The origin and sizes are taken from the faces only when asked and when isLoading is not
            // set, so a stock placed by hand is kept.
            if (resetOrigin && !isLoading)
            {
                origin = new System.Windows.Media.Media3D.Point3D(bounds.X, Win32Api.Gdi.Ⴃ(ref bounds, 15, 100), bounds.Z);
                Margin = bounds.SizeX;
                Offset = bounds.SizeY;
                Density = bounds.SizeZ;
            }
            Refresh();
        }

        private void ComputeOffsets()
        {
            if (lights == null)
                return;
            isBuilt = true;
            Height = Density;
            if (cutter != null)
            {
                // The offset is half of the cutter tolerance, negative for Inside and positive for
                // Outside: a tolerance of 6 gives -3 or 3. Any other Edge value keeps the previous
                // Thickness2 and rotation.
                switch (Edge)
                {
                    case (Alignment2.Inside):
                        Thickness2 = -cutter.GetTolerance() / 2;
                        rotation = -cutter.GetTolerance() / 2;
                        break;
                    case (Alignment2.Outside):
                        Thickness2 = cutter.GetTolerance() / 2;
                        rotation = cutter.GetTolerance() / 2;
                        break;
                    case (Alignment2.Center):
                        Thickness2 = 0;
                        rotation = 0;
                        break;
                }
            }
            // Each mesher gets the stock box. It is marked open as soon as one layer item is an
            // OpenPath; otherwise it stays closed.
            foreach (GridMesher mesher in Strokes)
            {
                mesher.OriginX(origin.X);
                mesher.OriginY(origin.Y);
                mesher.OriginZ(origin.Z);
                mesher.SizeX(Margin);
                mesher.SizeY(Offset);
                mesher.SizeZ(Density);
                mesher.IsClosed(true);
                foreach (DrawingItem item in Layers)
                {
                    if (item.Transform == ShapeKind.OpenPath)
                    {
                        mesher.IsClosed(false);
                        break;
                    }

                }
            }
        }

        public override void UpdateToolState()
        {
            CamOperation operation;
            double pitch;
            if (canvas == null)
            {
                return;
            }
            operation = ItemCollection2.Instance.ToolAt(canvas.GetCatalogIndex());
            if (!ReferenceEquals(cutter, operation))
            {
                cutter = ((MillCutter)(operation));
                // Pitch is a quarter of the cutter tolerance, so 6 gives 1.5, and closedPaths is
                // set only when that differs from the old Pitch. This block runs only when the
                // catalog returns a different object from the current cutter.
                pitch = (cutter.GetTolerance() * 0.25);
                closedPaths = !((pitch == Pitch));
                Pitch = pitch;
                // IsInverted is cleared for an enabled VBit or a disabled Flat cutter; every other
                // case leaves it unchanged.
                switch (cutter.GetExtraSize())
                {
                    case (CutterShape.VBit):
                        if (cutter.GetEnabled())
                        {
                            IsInverted = false;
                        }
                        break;
                    case (CutterShape.Flat):
                        if (!cutter.GetEnabled())
                        {
                            IsInverted = false;
                        }
                        break;
                }
            }
        }

        protected override void StopAnimation()
        {
            // When invertAxis is set, the whole update is skipped, including the device refresh.
            if (invertAxis)
                return;
            lock (this)
            {
                isDirty = true;
                ComputeOffsets();
                if (lights != null)
                {
                    if (lights.Count > 0)
                    {
                        // color follows the first face group only; with no groups it keeps its old
                        // value.
                        color = lights[0].Color;
                    }
                }
                foreach (GridMesher mesher in Strokes)
                {
                    // Meshers are recolored only when their fill differs from displayColor.
                    if (mesher.FillColor() != displayColor)
                    {
                        mesher.FillColor(displayColor);
                    }
                }

                if (IsEnabled)
                    RebuildLayers();

                foreach (ResourceHandle fragment in Fragments)
                {
                    scene.Recolor(fragment, displayColor);
                }

                // Clearing isDirty releases RenderFrame's wait loop.
                isDirty = false;
            }

            // The refresh request is made after the lock is released.
            scene.GetDevice().RequestRefresh();
        }
    }
}
