/*
 * Repositions the model's shapes against their combined bounds, and merges mesh outlines into new
 * mesh bodies. Each Split method loads shapes only when none are held. It then either translates
 * the whole model so a chosen corner of the bounding box lands on the origin, or calls an arrange
 * helper. The arrange helpers recentre the model, send every shape in every group to a point taken
 * from the bounds, refresh the bounds, raise the bounds-changed event and redraw. The three
 * Subdivide variants share one pipeline: gather the outlines of the mesh shapes, combine them
 * through a PolygonClipper routine, wrap each result in a new MeshBody, and remove the source
 * shapes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
namespace Geometry
{
    public partial class AssimpModel : LayoutBase
    {
        public void SplitFront()
        {
            // The second check covers a load that still yields nothing, so ComputeBounds is never
            // handed an empty list.
            if (shapes.Count == 0)
            {
                LoadShapes();
            }
            if (shapes.Count != 0)
            {
                Rect3D rect3D = ComputeBounds(shapes);
                // Negating the minimum X and Y and the maximum Z puts that corner of the box on
                // the origin; bounds X=2, Y=3, Z=1, SizeZ=4 give a shift of (-2, -3, -5).
                Vector3D translateVect = new Vector3D(-rect3D.X, -rect3D.Y, -(rect3D.Z + rect3D.SizeZ));
                TranslateBy(translateVect);
                UpdateShape();
            }
        }
        public void SplitBack()
        {
            if (shapes.Count == 0)
            {
                LoadShapes();
            }
            if (shapes.Count != 0)
            {
                Rect3D rect3D = ComputeBounds(shapes);
                // All three maxima are negated here, so the far corner lands on the origin; X=2
                // with SizeX=6 gives an X shift of -8.
                Vector3D translateVect = new Vector3D(-(rect3D.X + rect3D.SizeX), -(rect3D.Y + rect3D.SizeY), -(rect3D.Z + rect3D.SizeZ));
                TranslateBy(translateVect);
                UpdateShape();
            }
        }
        public void SplitLeft()
        {
            if (shapes.Count == 0)
            {
                LoadShapes();
            }
            if (shapes.Count != 0)
            {
                ArrangeCentered(shapes);
            }
        }
        public void ArrangeCentered(List<Shape2> items)
        {
            // Recentring runs before the bounds are read, so the target point comes from the
            // recentred shapes.
            CenterShape();
            Rect3D rect3D = ComputeBounds(items);
            // X and Y stay at 0 and Z is the middle of the bounds; Z=1 with SizeZ=4 gives the
            // point (0, 0, 3).
            Point3D position = new Point3D(0.0, 0.0, rect3D.Z + rect3D.SizeZ / 2.0);
            // The loop walks groups rather than items, so every shape in every group is moved, not
            // only those passed in.
            foreach (ElementGroup current in groups)
            {
                foreach (Shape2 current2 in current)
                {
                    current2.MoveTo(position);
                    current2.Invalidate();
                }
            }
            // Group bounds are recomputed only after all moves, then stored before listeners are
            // told and the view redrawn; notifying first would publish the old bounds.
            groups.UpdateBounds();
            bounds = groups.GetBounds();
            OnBoundsChanged(EventArgs.Empty);
            Redraw();
        }
        public void SplitRight()
        {
            if (shapes.Count == 0)
            {
                LoadShapes();
            }
            if (shapes.Count != 0)
            {
                ArrangeOffset(shapes);
            }
        }
        public void ArrangeOffset(List<Shape2> items)
        {
            CenterShape();
            Rect3D rect3D = ComputeBounds(items);
            // The target is the middle X of the bounds with Y and Z at 0; X=1 with SizeX=4 gives
            // (3, 0, 0).
            Point3D position = new Point3D(rect3D.X + rect3D.SizeX / 2.0, 0.0, 0.0);
            foreach (ElementGroup current in groups)
            {
                foreach (Shape2 current2 in current)
                {
                    // Unlike ArrangeCentered, each shape gets LineTo instead of MoveTo.
                    current2.LineTo(position);
                    current2.Invalidate();
                }
            }
            groups.UpdateBounds();
            bounds = groups.GetBounds();
            OnBoundsChanged(EventArgs.Empty);
            Redraw();
        }
        public void SplitTop()
        {
            if (shapes.Count == 0)
            {
                LoadShapes();
            }
            if (shapes.Count != 0)
            {
                // Takes the same path as SplitRight.
                ArrangeOffset(shapes);
            }
        }
        /// <summary>
        /// When no mesh shape is among items, an empty list is returned and nothing but the
        /// recentring has happened.
        /// </summary>
        public override List<Shape2> Subdivide(List<Shape2> items)
        {
            CenterShape();
            List<Shape2> sourceBodies = new List<Shape2>();
            List<Shape2> newBodies = new List<Shape2>();
            List<SegmentPath> contours = new List<SegmentPath>();
            double contourZ = 0.0;
            foreach (Shape2 current in items)
            {
                // Shapes that are not meshes are skipped, so they are neither merged nor removed
                // later.
                if (current.Layout() != ShapeKind.Mesh)
                {
                    continue;
                }
                contours.AddRange(PanelExtensions.CopyPanels(((MeshBody)current).Points2()));
                sourceBodies.Add(current);
            }
            if (contours.Count == 0)
            {
                return newBodies;
            }
            // The first outline's first segment start supplies the Z for every result, so outlines
            // from other heights come back at this one Z.
            Point3D point3D = contours[0][0].GetStart();
            contourZ = point3D.Z;
            // The Z is saved before ScaleAll alters the outlines, because ScaleSegments needs it
            // for each result afterwards.
            PanelExtensions.ScaleAll(contours, 0.0);
            // The clipper's output replaces the gathered outlines; each returned path becomes one
            // new body.
            contours = PolygonClipper.BuildGroups(contours);
            foreach (SegmentPath current2 in contours)
            {
                current2.ScaleSegments(contourZ);
                // Each new body takes its colour and renderer from the same group as the model.
                MeshBody meshBody = new MeshBody(StringDecoder.ResolveString3(1195819591), this.document, true);
                meshBody.Points2().Add(current2);
                meshBody.Color(GetGroup().GetColor());
                meshBody.Opacity();
                meshBody.SetLoaded(true);
                meshBody.Renderer(GetGroup());
                newBodies.Add(meshBody);
            }
            // The model is updated before the source bodies are removed and the view is redrawn.
            UpdateShape();
            RemoveShapes(sourceBodies);
            Redraw();
            return newBodies;
        }
        public override List<Shape2> SubdivideDeep(List<Shape2> items)
        {
            CenterShape();
            List<Shape2> sourceBodies = new List<Shape2>();
            List<Shape2> newBodies = new List<Shape2>();
            List<SegmentPath> contours = new List<SegmentPath>();
            List<SegmentPath> subject = new List<SegmentPath>();
            double contourZ = 0.0;
            foreach (Shape2 current in items)
            {
                if (current.Layout() != ShapeKind.Mesh)
                {
                    continue;
                }
                contours.AddRange(PanelExtensions.CopyPanels(((MeshBody)current).Points2()));
                sourceBodies.Add(current);
            }
            if (contours.Count == 0)
            {
                return newBodies;
            }
            Point3D point3D = contours[0][0].GetStart();
            contourZ = point3D.Z;
            PanelExtensions.ScaleAll(contours, 0.0);
            // The first outline becomes the subject and the rest the clip set; removing it from
            // contours keeps it off both sides of the union.
            subject.Add(contours[0]);
            contours.RemoveAt(0);
            contours = PolygonClipper.UnionShapes(subject, contours);
            foreach (SegmentPath current2 in contours)
            {
                current2.ScaleSegments(contourZ);
                MeshBody meshBody = new MeshBody(StringDecoder.DecodeString(1266591437), this.document, true);
                meshBody.Points2().Add(current2);
                meshBody.Color(GetGroup().GetColor());
                meshBody.Opacity();
                meshBody.SetLoaded(true);
                meshBody.Renderer(GetGroup());
                newBodies.Add(meshBody);
            }
            UpdateShape();
            RemoveShapes(sourceBodies);
            Redraw();
            return newBodies;
        }
        public override List<Shape2> SubdivideFlat(List<Shape2> items)
        {
            CenterShape();
            List<Shape2> sourceBodies = new List<Shape2>();
            List<Shape2> newBodies = new List<Shape2>();
            List<SegmentPath> contours = new List<SegmentPath>();
            double contourZ = 0.0;
            foreach (Shape2 current in items)
            {
                if (current.Layout() != ShapeKind.Mesh)
                {
                    continue;
                }
                contours.AddRange(PanelExtensions.CopyPanels(((MeshBody)current).Points2()));
                sourceBodies.Add(current);
            }
            if (contours.Count == 0)
            {
                return newBodies;
            }
            Point3D point3D = contours[0][0].GetStart();
            contourZ = point3D.Z;
            PanelExtensions.ScaleAll(contours, 0.0);
            // SimplifyShapes takes all outlines as one set, unlike the subject and clip split in
            // SubdivideDeep.
            contours = PolygonClipper.SimplifyShapes(contours);
            foreach (SegmentPath current2 in contours)
            {
                current2.ScaleSegments(contourZ);
                MeshBody meshBody = new MeshBody(StringDecoder.DecodeString4(877434034), this.document, true);
                meshBody.Points2().Add(current2);
                meshBody.Color(GetGroup().GetColor());
                meshBody.Opacity();
                meshBody.SetLoaded(true);
                meshBody.Renderer(GetGroup());
                newBodies.Add(meshBody);
            }
            UpdateShape();
            RemoveShapes(sourceBodies);
            Redraw();
            return newBodies;
        }
    }
}
