/*
 * Builds a toolpath contour one XY position at a time. For each probe point the cutter returns
 * around (X, Y), a vertical segment is tested against the edges stored in nearby grid cells, the
 * highest intersection per probe point is kept, and one of those results becomes the next contour
 * vertex. TraceContours updates the caller's startPos, contour, hits and lastUpdate through its
 * parameters, so successive calls must share that state. When the vertical jump from startPos is
 * too large, it calls itself along subdivided XY steps. SimplifyPath works on its own: it returns
 * a copy of a point list with extra points inserted so that no gap between neighbours exceeds a
 * tolerance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ToolpathGenerator : Shape3D
    {
        /// <summary>
        /// Returns ok, which starts true and turns false only when a non-interpolating call ends on
        /// a vertex away from zSafe, or when a recursive step returns false.
        /// </summary>
        private bool TraceContours(double X, double Y, System.Windows.Rect bbox,
            List<Point3D[]> hits, GridMesher mesher, ref Point3D startPos,
            double zSafe, ref Contour contour, double stepSize,
            ref int lastUpdate, double progress, double total, int updateInterval,
            bool interpolate = true)
        {
            List<Point3D> probePoints;
            List<double[]> steps;

            int minx;
            int miny;
            int maxx;
            int maxy;

            bool ok;
            bool found;
            bool allFilled;
            bool hit;

            Point3D sstart;
            Point3D above;
            Point3D below;
            Point3D top;
            Point3D bestStart;
            Point3D bestEnd;
            System.Windows.Rect lbbox;

            ok = true;
            found = false;
            bestStart = default(Point3D);
            bestEnd = default(Point3D);

            // hits is a shared buffer that is cleared on every call, recursive ones included, so
            // afterwards it holds only this position's results as [probe point, highest
            // intersection] pairs.
            hits.Clear();

            probePoints = cutter.GetProbePoints(new Point3D(X, Y, 0d));
            // sstart is scratch storage that Intersect overwrites through ref, so its starting
            // value is replaced whenever an edge is hit.
            sstart = new Point3D(X, Y, PrintSettings.GetPointZ(ref startPos, 544, 531));

            foreach (Point3D probePoint in probePoints)
            {
                Point3D apaPath = probePoint;

                // The segment runs from 10 units above the mesher's top to 10 units below its
                // origin, so it crosses the whole Z range of the mesh.
                above = new Point3D(CurvePath.ExtractX(ref apaPath, 787, 886), ImageLibrary.GetY(ref apaPath, 371, 292), mesher.OriginZ() + mesher.SizeZ() + 10d);
                below = new Point3D(CurvePath.ExtractX(ref apaPath, 156, 249), ImageLibrary.GetY(ref apaPath, 428, 507), mesher.OriginZ() - 10d);

                // The start cell index is the probe's offset from a bounds2 edge divided by
                // cellSize and truncated. For example, an offset of 2.7 with a cellSize of 0.5
                // gives 5. This value is passed through Larger together with 0.
                minx = SphereMeshBuilder.Larger(0, (int)((CurvePath.ExtractX(ref apaPath, 814, 843) - SerialController.SelectRectEdge(ref bounds2, 368, 278)) / cellSize), 254, 255);
                miny = SphereMeshBuilder.Larger(0, (int)((ImageLibrary.GetY(ref apaPath, 663, 704) - ItemComparer.GetRectTop(ref bounds2, 241, 245)) / cellSize), 542, 543);

                // The end indices are exclusive. They come from one past the start index, passed
                // through SmallerOf with columnCount and currentPass.
                maxx = SegmentList.SmallerOf(columnCount, minx + 1, 677, 718);
                maxy = SegmentList.SmallerOf(currentPass, miny + 1, 981, 958);

                // allFilled stays true only if every cell in the range is flagged filled. The
                // break below leaves only the row loop, which is enough because the flag cannot
                // turn back to true.
                allFilled = true;

                for (int col = minx; col < maxx; col++)
                {
                    for (int row = miny; row < maxy; row++)
                    {
                        if (!mesher.CellFilled()[col][row])
                        {
                            allFilled = false;
                            break;
                        }
                    }
                }

                for (int col = minx; col < maxx; col++)
                {
                    for (int row = miny; row < maxy; row++)
                    {
                        // A column or cell that has no edge list is skipped. The progress check
                        // below still runs for it.
                        if (gridCells[col] != null && gridCells[col][row] != null)
                        {
                            hit = false;
                            top = default(Point3D);

                            foreach (Edge2 cline in gridCells[col][row])
                            {
                                lbbox = cline.GetBounds();

                                // An edge is skipped when the probe's X or Y lies exactly on one
                                // of the values read from its bounds. It is also skipped when its
                                // bounds do not contain the probe.
                                if (CurvePath.ExtractX(ref apaPath, 961, 932) == PolygonShape.RectValue(ref lbbox, 265, 297)
                                    || CurvePath.ExtractX(ref apaPath, 228, 129) == SerialController.SelectRectEdge(ref lbbox, 745, 654)
                                    || ImageLibrary.GetY(ref apaPath, 597, 514) == StringSplitter.GetRectEdge(ref lbbox, 759, 689)
                                    || ImageLibrary.GetY(ref apaPath, 587, 540) == StringSplitter.GetRectEdge(ref lbbox, 696, 767))
                                {
                                    continue;
                                }

                                if (!LabelShape.ContainsPoint(ref lbbox, CurvePath.ExtractX(ref apaPath, 227, 134), ImageLibrary.GetY(ref apaPath, 103, 48), 777, 775))
                                {
                                    continue;
                                }

                                if (!cline.Intersect(above, below, ref sstart))
                                {
                                    continue;
                                }

                                // Among the edges that intersect, top keeps the point with the
                                // largest GetPointZ value.
                                if (!hit || PrintSettings.GetPointZ(ref top, 498, 449) < PrintSettings.GetPointZ(ref sstart, 704, 755))
                                {
                                    top = sstart;
                                }

                                hit = true;

                                // In a filled cell, the first intersecting edge is accepted and
                                // the remaining edges in that cell are not tested.
                                if (mesher.CellFilled()[col][row])
                                {
                                    break;
                                }
                            }

                            if (hit)
                            {
                                hits.Add(new Point3D[] { apaPath, top });
                            }
                        }

                        // Progress reports are throttled, so one is sent only when more than
                        // updateInterval ticks have passed. The percentage is truncated; for
                        // example, progress 37 of total 200 gives 18.
                        if (Win32Api.Gdi.GetTickCount(690, 686) - lastUpdate > updateInterval)
                        {
                            canvas.GetActiveDocument().NotifyNamedChange(PririTra.Script.Dot.Concat(new object[]
                            {
                                StringDecoder.DecodeString3(1540053436),
                                name,
                                StringDecoder.DecodeString5(1434660363),
                                Localizer.Creator.Translate(StringDecoder.Decrypt(957506231)),
                                StringDecoder.DecryptString(1890623622),
                                (int)(progress / total * 100d),
                                StringDecoder.DecodeString(540082038)
                            }, 986, 993));

                            // ProcessEvents lets pending events run during this long loop before
                            // the timestamp is reset.
                            Diagnostics2.ProcessEvents();
                            lastUpdate = Win32Api.Gdi.GetTickCount(695, 683);
                        }

                        // If every cell in the range is filled, one hit is enough, so the row and
                        // column loops stop.
                        if (allFilled && hits.Count > 0)
                        {
                            break;
                        }
                    }

                    if (allFilled && hits.Count > 0)
                    {
                        break;
                    }
                }
            }

            // The first hit is the initial choice, and bestEnd is placed at (X, Y) with that hit's
            // height. A later hit replaces it only if its top is higher and either its probe point
            // is not higher or its probe rise is no larger than its top rise. For example, with
            // bestStart at 0 and bestEnd at 5, a hit with probe 1 and top 7 rises 1 against 2, so
            // it replaces them.
            if (hits.Count > 0)
            {
                found = true;
                bestStart = hits[0][0];
                bestEnd = new Point3D(X, Y, PrintSettings.GetPointZ(ref hits[0][1], 681, 666));

                for (int i = 1; i < hits.Count; i++)
                {
                    if (PrintSettings.GetPointZ(ref hits[i][1], 656, 675) > PrintSettings.GetPointZ(ref bestEnd, 212, 231))
                    {
                        if (!(PrintSettings.GetPointZ(ref hits[i][0], 561, 514) > PrintSettings.GetPointZ(ref bestStart, 3, 48))
                            || PrintSettings.GetPointZ(ref hits[i][0], 829, 782) - PrintSettings.GetPointZ(ref bestStart, 459, 504) <= PrintSettings.GetPointZ(ref hits[i][1], 15, 60) - PrintSettings.GetPointZ(ref bestEnd, 330, 377))
                        {
                            bestEnd = new Point3D(X, Y, PrintSettings.GetPointZ(ref hits[i][1], 822, 773));
                            bestStart = hits[i][0];
                        }
                    }
                }
            }

            // With no hit, an IsFlipped generator adds an edge at origin's height and moves
            // startPos there. Otherwise, a contour that is not empty is replaced by the result of
            // AppendSegment.
            if (!found)
            {
                if (IsFlipped)
                {
                    if (contour.Count == 0)
                    {
                        contour.Add(new ArcEdge(new Point3D(X, Y, PrintSettings.GetPointZ(ref origin, 284, 303)), new Point3D(X, Y, PrintSettings.GetPointZ(ref origin, 186, 137)), null));
                    }
                    else
                    {
                        contour.Add(new ArcEdge(startPos, new Point3D(X, Y, PrintSettings.GetPointZ(ref origin, 337, 354)), null));
                    }

                    startPos = new Point3D(X, Y, PrintSettings.GetPointZ(ref origin, 968, 1019));
                }
                else if (contour.Count > 0)
                {
                    contour = mesher.AppendSegment(contour);
                }

                return ok;
            }

            // The first vertex of a contour is stored as a zero-length edge so that later edges
            // have a start point.
            if (contour.Count == 0)
            {
                contour.Add(new ArcEdge(bestEnd, bestEnd, null));
                startPos = bestEnd;

                return ok;
            }

            // If the height change exceeds twice the cutter tolerance, the XY line from startPos
            // to (X, Y) is split at stepSize/10 and each point is traced without further
            // interpolation. steps[0] is skipped, and the loop stops at the first false.
            if (interpolate && Math.Abs(startPos.Z - bestEnd.Z) > cutter.GetTolerance() * 2d)
            {
                steps = Tolerances.Subdivide(new double[] { startPos.X, startPos.Y, 0d }, new double[] { X, Y, 0d }, stepSize / 10d);

                for (int i = 1; i < steps.Count && ok; i++)
                {
                    ok = TraceContours(steps[i][0], steps[i][1], bbox, hits, mesher, ref startPos, zSafe, ref contour, stepSize, ref lastUpdate, progress, total, updateInterval, false);
                }

                return ok;
            }

            // An edge is added only when the chosen vertex differs from startPos, so repeated
            // positions add nothing.
            if (startPos != bestEnd)
            {
                contour.Add(new ArcEdge(startPos, bestEnd, null));
                startPos = bestEnd;

                // startPos has just been set to bestEnd, so the Z equality always holds here. In a
                // recursive call, any vertex whose Z is not zSafe returns false and stops the
                // caller's step loop.
                if (!interpolate && bestEnd.Z != zSafe && bestEnd.Z == startPos.Z)
                {
                    ok = false;
                }
            }

            return ok;
        }

        /// <summary>
        /// The input list is left unchanged. An empty input is returned as the same instance, and
        /// any other input yields a new list.
        /// </summary>
        private List<Point3D> SimplifyPath(List<Point3D> cPaths, double tolerance)
        {
            Point3D startPoint;
            Point3D oldPoint;
            Point3D endPoint;

            double lastDist;

            List<Point3D> resPaths;

            resPaths = new List<Point3D>();

            if (cPaths.Count == 0)
            {
                return cPaths;
            }

            resPaths.Add(cPaths[0]);
            oldPoint = cPaths[0];

            for (int cPath = 1; cPath < cPaths.Count; cPath++)
            {
                startPoint = cPaths[cPath];
                lastDist = VectorMath.Distance(oldPoint, startPoint);

                // A point within tolerance of the previous one is copied with nothing inserted
                // before it.
                if (lastDist <= tolerance)
                {
                    oldPoint = startPoint;
                    resPaths.Add(oldPoint);
                    continue;
                }

                // Subdivide interpolates X, Y and Z at spacing tolerance. The original point is
                // then appended explicitly after the interpolated points.
                foreach (double[] point in Tolerances.Subdivide(
                    new double[] { CurvePath.ExtractX(ref oldPoint, 588, 553), ImageLibrary.GetY(ref oldPoint, 636, 555), PrintSettings.GetPointZ(ref oldPoint, 950, 901) },
                    new double[] { CurvePath.ExtractX(ref startPoint, 907, 1006), ImageLibrary.GetY(ref startPoint, 281, 334), PrintSettings.GetPointZ(ref startPoint, 512, 563) },
                    tolerance))
                {
                    resPaths.Add(new Point3D(point[0], point[1], point[2]));
                }

                resPaths.Add(startPoint);
                oldPoint = startPoint;
            }

            // When the first and last points satisfy PointsEqual, a closing leg from the last
            // point back to the first is appended. It is subdivided like the other legs when its
            // length exceeds tolerance.
            if (cPaths.Count > 1 && PathBuilder2.PointsEqual(cPaths[0], cPaths[cPaths.Count - 1], 949, 969))
            {
                endPoint = cPaths[cPaths.Count - 1];
                startPoint = cPaths[0];
                lastDist = VectorMath.Distance(endPoint, startPoint);

                if (lastDist <= tolerance)
                {
                    resPaths.Add(endPoint);
                }
                else
                {
                    foreach (double[] point in Tolerances.Subdivide(
                        new double[] { CurvePath.ExtractX(ref endPoint, 341, 304), ImageLibrary.GetY(ref endPoint, 536, 591), PrintSettings.GetPointZ(ref endPoint, 317, 270) },
                        new double[] { CurvePath.ExtractX(ref startPoint, 683, 718), ImageLibrary.GetY(ref startPoint, 618, 573), PrintSettings.GetPointZ(ref startPoint, 681, 666) },
                        tolerance))
                    {
                        resPaths.Add(new Point3D(point[0], point[1], point[2]));
                    }

                    resPaths.Add(startPoint);
                }
            }

            return resPaths;
        }
    }
}
