/*
 * Turns mesh shapes into contour bodies and reshapes those contours. Slice cuts every face of the
 * given shapes and chains the resulting two-point segments into paths. SplitFaces and
 * MergeContours break each multi-path mesh body into one body per path, and they remove the
 * original bodies from the model. ResolveContours joins open paths whose ends meet within
 * CurveMath.Tolerance, snaps the segment endpoints together and wraps each path in a new body. All
 * of these read this.items and this.owner, and they change the model through RemoveItem and
 * RemoveItems, so results depend on the order in which they are called.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry
{
public partial class AssimpModel : LayoutBase
{
   #region ContourConverter
    public List<SegmentPath> Slice(List<Shape2> shapes, Point3D origin, Point3D direction)
    {
        var batches = new List<RenderBatch>();
        var list = new List<MeshFace>();
        Rect3D bounds = default(Rect3D);
        // Faces from every shape are gathered into one flat list before any cutting happens, and
        // shapes whose GetHoles result is null or empty add nothing.
        foreach (Shape2 objectMakers in shapes)
        {
            batches = objectMakers.GetHoles();
            if (batches == null || batches.Count <= 0)
                continue;
            bounds = batches[0].ComputeBounds();
            foreach (RenderBatch i in batches)
            {
                list.AddRange(i);
                TrueTypeInterop.UnionInto(ref bounds, i.ComputeBounds(), 771, 840);
            }
        }
        var listL = new List<SegmentPath>();
        var path = new SegmentPath();
        // Only the Z of origin is taken from the caller; X and Y of the cut point are fixed at 10.
        var point = new Point3D(10, 10, ArcShape3.ExtractZ(ref origin, 416, 449));
        var vector3d = PointMath.ToVector(direction);
        foreach (MeshFace face in list)
        {
            Point3D[] cutPoints = face.Subdivide(point, vector3d, PointMath.Length(vector3d), true);
            // A face contributes a segment only when the cut crosses it. The segment runs between
            // the two points returned by Subdivide.
            if (cutPoints.Length > 1)
            {
                path.Add(new Arc2(cutPoints[0], cutPoints[1], null));
            }
        }

        // Subpaths with fewer than three segments are dropped; decrementing i after RemoveAt keeps
        // the next element from being skipped. For counts [5,2,1,4], index 1 is removed and i
        // returns to 1, where the 1 is then removed, leaving [5,4].
        listL.AddRange(path.SplitIntoSubpaths());

        for (int i = 0; i < listL.Count; i++)
        {
            if (listL[i].Count < 3)
            {
                listL.RemoveAt(i--);
            }
        }
        return listL;
    }

    public List<Shape2> SplitFaces()
    {
        // Filtering a copy keeps this.items unchanged until RemoveItems runs.
        List<Shape2> contours = new List<Shape2>(this.items);
        for (int i = 0; i < contours.Count; i++)
        {
            if (contours[i].Layout() != ShapeKind.Mesh)
            {
                contours.RemoveAt(i--);
            }
        }
        List<Shape2> list = new List<Shape2>();
        if (contours.Count > 0)
        {
            List<Shape2> splitBodies = new List<Shape2>();
            // The originals are gathered in splitBodies and removed after the loop. This copy of items
            // is what is being enumerated.
            foreach (Shape2 shape in contours)
            {
                MeshBody body = (MeshBody)shape;
                // A body with zero or one path is passed through as is; only bodies with more than
                // one path are split.
                if (body.Points2().Count > 1)
                {
                    using (List<SegmentPath>.Enumerator enumerator2 = body.Points2().GetEnumerator())
                    {
                        while (enumerator2.MoveNext())
                        {
                            SegmentPath item = enumerator2.Current;
                            // Each new body holds exactly one path and takes its colour and
                            // renderer from the model's renderer.
                            MeshBody contour = new MeshBody(StringDecoder.DecodeString3(1419167300), this.owner, true);
                            contour.Points2().Add(item);
                            contour.Color(this.GetRenderer().GetColor());
                            contour.Opacity();
                            contour.SetLoaded(true);
                            contour.Renderer(this.GetRenderer());
                            list.Add(contour);
                        }
                    }
                    splitBodies.Add(body);
                    continue;
                }
                list.Add(body);
            }
            this.RemoveItems(splitBodies);
        }
        return list;
    }

    public List<Shape2> MergeAll()
    {
        // MergeContours first copies the mesh shapes into its own list, so removing bodies from
        // this.items inside its loop doesn't disturb the enumeration.
        return MergeContours(this.items);
    }

    public List<Shape2> MergeSingle(Shape2 shape)
    {
        List<Shape2> list = new List<Shape2>();
        list.Add(shape);
        return MergeContours(list);
    }

    public List<Shape2> MergeContours(List<Shape2> shapes)
    {
        List<Shape2> list = new List<Shape2>();
        foreach (Shape2 shape in shapes)
        {
            if (shape.Layout() == ShapeKind.Mesh)
            {
                list.Add(shape);
            }
        }
        List<Shape2> splitContours = new List<Shape2>();
        foreach (Shape2 shape2 in list)
        {
            MeshBody body = (MeshBody)shape2;
            if (body.Points2().Count > 1)
            {
                using (List<SegmentPath>.Enumerator enumerator2 = body.Points2().GetEnumerator())
                {
                    while (enumerator2.MoveNext())
                    {
                        SegmentPath segments = enumerator2.Current;
                        MeshBody contour = new MeshBody(StringDecoder.ResolveString2(2082973737), this.owner, true);
                        contour.Points2().Add(segments);
                        contour.Color(this.GetRenderer().GetColor());
                        contour.Opacity();
                        contour.SetLoaded(true);
                        // Unlike SplitFaces, the renderer comes from the source body rather than
                        // from the model.
                        contour.Renderer(body.Renderer());
                        splitContours.Add(contour);
                    }
                }
                // The original body is removed as soon as its paths are split, not after the loop.
                this.RemoveItem(body);
                continue;
            }
            splitContours.Add(shape2);
        }
        return splitContours;
    }

    public List<Shape2> ResolveAll()
    {
        return ResolveContours(this.items);
    }

    public List<Shape2> ResolveContours(List<Shape2> paths)
    {
        List<SegmentPath> list = new List<SegmentPath>();
        List<SegmentPath> closed = new List<SegmentPath>();
        List<Shape2> sourceBodies = new List<Shape2>();
        foreach (Shape2 objectMaker in paths)
        {
            if (objectMaker.Layout() == ShapeKind.Mesh)
            {
                MeshBody body = (MeshBody)objectMaker;
                list.AddRange(body.Points2());
                sourceBodies.Add(body);
            }
        }
        for (int i = 0; i < list.Count; i++)
        {
            SegmentPath path = list[i];
            // A path counts as closed if it is a single closed segment, or if ArePointsEqual holds
            // for its first start and last end. Closed paths are set aside untouched, and empty
            // paths are discarded.
            if ((path.Count == 1 && path[0].IsClosed)
                || (path.Count > 1 && ScriptEditorControl.ArePointsEqual(path[0].StartPoint, path[path.Count - 1].EndPoint, 966, 938)))
            {
                closed.Add(path);
                list.RemoveAt(i--);
            }
            else if (path.Count == 0)
            {
                list.RemoveAt(i--);
            }
        }
        int k = 0;
        // Each successful join sets k to -1, so the following k++ restarts the scan from 0. The
        // loop ends only when no two open paths have ends within tolerance. For A (P→Q) and B
        // (R→Q), the second case reverses B to Q→R and A becomes P→Q→R.
        while (k < list.Count)
        {
            int j = 0;
            while (j < list.Count)
            {
                if (j == k)
                {
                    j++;
                    continue;
                }
                if (PointMath.Distance(list[k].GetLast().EndPoint, list[j].GetFirst().StartPoint) < CurveMath.Tolerance)
                {
                    list[k].AddRange(list[j]);
                    list.RemoveAt(j);
                    k = -1;
                    break;
                }
                else if (PointMath.Distance(list[k].GetLast().EndPoint, list[j].GetLast().EndPoint) < CurveMath.Tolerance)
                {
                    list[j].ReverseSegments(true);
                    list[k].AddRange(list[j]);
                    list.RemoveAt(j);
                    k = -1;
                    break;
                }
                else if (PointMath.Distance(list[k].GetFirst().StartPoint, list[j].GetLast().EndPoint) < CurveMath.Tolerance)
                {
                    // Here k's start meets j's end, so k is appended to j and k is the one
                    // removed.
                    list[j].AddRange(list[k]);
                    list.RemoveAt(k);
                    k = -1;
                    break;
                }
                else if (PointMath.Distance(list[k].GetFirst().StartPoint, list[j].GetFirst().StartPoint) < CurveMath.Tolerance)
                {
                    // Both paths start at the same point, so k is reversed to make its start its
                    // end before j is appended.
                    list[k].ReverseSegments(true);
                    list[k].AddRange(list[j]);
                    list.RemoveAt(j);
                    k = -1;
                    break;
                }
                j++;
            }
            k++;
        }
        this.RemoveItems(sourceBodies);
        // Joined chains are not tested for closure again; they are output alongside the paths that
        // were closed from the start.
        closed.AddRange(list);
        List<Shape2> joinedContours = new List<Shape2>();
        foreach (SegmentPath path5 in closed)
        {
            if (path5.Count > 1)
            {
                // Each segment's start is set to the previous segment's end, and the first start
                // is set to the last end. This closes every multi-segment path, even one that
                // stayed open after joining.
                for (int l = 1; l < path5.Count; l++)
                {
                    path5[l].StartPoint = path5[l - 1].EndPoint;
                }
                path5[0].StartPoint = path5.GetLast().EndPoint;
            }
            MeshBody contour = new MeshBody(StringDecoder.DecryptString(65597238), this.owner, true);
            contour.Points2().Add(path5);
            contour.Color(this.GetRenderer().GetColor());
            contour.Opacity();
            contour.SetLoaded(true);
            // These bodies use defaultRenderer, while their colour still comes from the model's
            // renderer.
            contour.Renderer(this.defaultRenderer);
            joinedContours.Add(contour);
        }
        return joinedContours;
    }

    public List<Shape2> ClipToDepth(double depth)
    {
        // Passes every item and the given depth to SliceContours.
        return SliceContours(this.items, depth);
    }
    #endregion
}
}
