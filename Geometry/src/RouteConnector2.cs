/*
 * Keeps a marker anchored on a path of arcs and lines (segments) and keeps its vertex buffers in
 * step with it. Points[0] is the anchor. BuildOutline walks half of width + handleSize back and
 * forward along the path from it to find startPoint and endPoint, then spans a closed rectangle
 * between them, offset width + handleSize to each side. Four buffers are filled from that outline
 * and the anchor: the outline line strip, an X cross at the anchor, a translucent fill quad, and a
 * box around the outline grown by handleSize, which is also the hit area. OnPointerMove snaps the
 * anchor to the nearest path point and rebuilds every buffer, while Refresh and Invalidate rewrite
 * the existing buffers once isBuilt is set.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class RouteConnector2 : ViewBase2
	{
		private int anchorIndex;
		private double handleSize;
		private double width;
		/// <summary>
		/// Closed rectangle around the path stretch: five points, the fifth repeating the first.
		/// BuildFillVertices reads its first four, and OnInvalidated takes the bounds from it.
		/// </summary>
		private PointList outline;
		private SegmentPath segments;
		private bool isBuilt;
		/// <summary>
		/// Segment indices where the outline starts and ends, set by BuildOutline; 0 when no
		/// segment qualifies.
		/// </summary>
		private int startIndex;
		private int endIndex;
		/// <summary>
		/// Path points half of width + handleSize before and after the anchor. They keep their
		/// previous value when the Find methods match no segment.
		/// </summary>
		private Point3D startPoint;
		private Point3D endPoint;
		private BufferSlot crossSlot;
		private BufferSlot fillSlot;
		private BufferSlot boxSlot;
		/// <summary>
		/// Outline bounds grown by handleSize on each side. It is drawn as the box and used by
		/// HitTest.
		/// </summary>
		private Rect handleBounds;

		public bool GetTint()
		{
			return isBuilt;
		}

		public SegmentPath GetIsClosed()
		{
			return segments;
		}

		public void SetSegments(SegmentPath value)
		{
			segments = value;
		}

		public Point3D GetIsVisible()
		{
			return startPoint;
		}

		public Point3D GetTag()
		{
			return endPoint;
		}

		public int Measure()
		{
			return startIndex;
		}

		public int Close()
		{
			return endIndex;
		}

		public Point3D GetAnchorPoint()
		{
			return Points[0];
		}

		public int GetAnchorIndex()
		{
			return anchorIndex;
		}

		public void SetAnchorIndex(int value)
		{
			anchorIndex = value;
		}

		public RouteConnector2(GeometryManager context)
			: base(context)
		{
			// Created here so OnInvalidated and GetOutlineVertices can read an empty outline
			// before anything is built.
			outline = new PointList();
			IsLocked = true;
		}

		/// <summary>
		/// SetSegments must be called first, because OnStateChanged reaches BuildOutline, which
		/// reads segments.Count.
		/// </summary>
		public void Configure(Point3D point, double width, double size)
		{
			AddPoint(point);
			handleSize = size;
			this.width = width;
			OnStateChanged();
			isBuilt = true;
		}

		public void Resize(double width, double size)
		{
			handleSize = size;
			this.width = width;
			if (Points.Count > 0 && segments.Count > 0)
			{
				Point3D point3D = Points[0];
				// Resets the anchor to an end of the first segment: to its StartPoint when
				// ArePointsEqual matches it, else to its EndPoint. OnPointerMove then re-snaps the
				// saved old anchor onto the path, and the segment end stays if no candidate is
				// closer.
				if (!ScriptEditorControl.ArePointsEqual(Points[0], segments.GetFirst().StartPoint, 482, 399))
				{
					Points[0] = segments.GetFirst().EndPoint;
				}
				else
				{
					Points[0] = segments.GetFirst().StartPoint;
				}
				OnPointerMove(point3D);
			}
			else
			{
				OnStateChanged();
			}
			isBuilt = true;
		}

		public override void Dispose()
		{
			Context.ReleaseSegment(crossSlot);
			Context.ReleaseSegment(fillSlot);
			Context.ReleaseSegment(boxSlot);
			base.Dispose();
		}

		protected override void OnStateChanged()
		{
			base.OnStateChanged();
			Context.ReleaseSegment(Resources);
			Context.ReleaseSegment(crossSlot);
			Context.ReleaseSegment(fillSlot);
			Context.ReleaseSegment(boxSlot);
			// BuildOutlineVertices also rebuilds outline, and with it startPoint, endPoint and the
			// segment indices; the fill step below reads that outline.
			ColoredVertex[] vertices = BuildOutlineVertices();
			Resources = Context.CreateVertexSegment(vertices.Length, Context.Device().VertexFormat(), false);
			Context.UploadData(Resources, vertices);
			vertices = BuildCrossVertices();
			crossSlot = Context.CreateVertexSegment(vertices.Length, Context.Device().VertexFormat(), false);
			Context.UploadData(crossSlot, vertices);
			vertices = BuildFillVertices();
			fillSlot = Context.CreateVertexSegment(vertices.Length, Context.Device().VertexFormat(), false);
			Context.UploadData(fillSlot, vertices);
			// This must run before BuildBoxVertices. It recomputes handleBounds from the new
			// outline, and the box is built from handleBounds.
			OnInvalidated();
			vertices = BuildBoxVertices();
			boxSlot = Context.CreateVertexSegment(vertices.Length, Context.Device().VertexFormat(), false);
			Context.UploadData(boxSlot, vertices);
		}

		/// <summary>
		/// Same sequence as OnStateChanged, except that outline is not rebuilt from the path. The
		/// vertices come from its current points, such as those loaded by ReadState.
		/// </summary>
		public void RefreshHandles()
		{
			base.OnStateChanged();
			Context.ReleaseSegment(Resources);
			Context.ReleaseSegment(crossSlot);
			Context.ReleaseSegment(fillSlot);
			Context.ReleaseSegment(boxSlot);
			ColoredVertex[] vertices = GetOutlineVertices();
			Resources = Context.CreateVertexSegment(vertices.Length, Context.Device().VertexFormat(), false);
			Context.UploadData(Resources, vertices);
			vertices = BuildCrossVertices();
			crossSlot = Context.CreateVertexSegment(vertices.Length, Context.Device().VertexFormat(), false);
			Context.UploadData(crossSlot, vertices);
			vertices = BuildFillVertices();
			fillSlot = Context.CreateVertexSegment(vertices.Length, Context.Device().VertexFormat(), false);
			Context.UploadData(fillSlot, vertices);
			OnInvalidated();
			vertices = BuildBoxVertices();
			boxSlot = Context.CreateVertexSegment(vertices.Length, Context.Device().VertexFormat(), false);
			Context.UploadData(boxSlot, vertices);
		}

		public override void Refresh()
		{
			if (!isBuilt)
			{
				return;
			}
			// Rewrites the existing buffers in place and rebuilds the outline from the current
			// anchor and path. OnInvalidated again runs before the box is built.
			Context.UploadNonEmpty(Resources, BuildOutlineVertices());
			Context.UploadNonEmpty(crossSlot, BuildCrossVertices());
			Context.UploadNonEmpty(fillSlot, BuildFillVertices());
			OnInvalidated();
			Context.UploadNonEmpty(boxSlot, BuildBoxVertices());
			base.Refresh();
		}

		public override void Invalidate()
		{
			if (!isBuilt)
			{
				return;
			}
			// Uses the current outline without rebuilding it. The box here is built before
			// OnInvalidated runs, so it reflects handleBounds as last computed.
			Context.UploadNonEmpty(Resources, GetOutlineVertices());
			Context.UploadNonEmpty(crossSlot, BuildCrossVertices());
			Context.UploadNonEmpty(fillSlot, BuildFillVertices());
			Context.UploadNonEmpty(boxSlot, BuildBoxVertices());
			OnInvalidated();
		}

		protected override void OnInvalidated()
		{
			// An empty outline leaves Bounds and handleBounds as they were.
			if (outline.Count <= 0)
			{
				return;
			}
			double minX = double.MaxValue;
			double minY = double.MaxValue;
			double maxX = double.MinValue;
			double maxY = double.MinValue;
			foreach (Point3D item in outline)
			{
				if (item.X < minX)
				{
					minX = item.X;
				}
				if (item.Y < minY)
				{
					minY = item.Y;
				}
				if (item.X > maxX)
				{
					maxX = item.X;
				}
				if (item.Y > maxY)
				{
					maxY = item.Y;
				}
			}
			// Only X and Y count. Example: an outline spanning X 0..10 and Y 0..4 with handleSize
			// 2 gives Bounds (0,0,10,4) and handleBounds (-2,-2,14,8).
			Bounds = new Rect(minX, minY, maxX - minX, maxY - minY);
			handleBounds = new Rect(Bounds.Location, Bounds.Size);
			handleBounds.Inflate(handleSize, handleSize);
		}

		private ColoredVertex[] BuildOutlineVertices()
		{
			outline.Clear();
			BuildOutline();
			ColoredVertex[] vertices = new ColoredVertex[outline.Count];
			for (int i = 0; i < outline.Count; i++)
			{
				vertices[i] = new ColoredVertex(outline[i], Tint);
			}
			return vertices;
		}

		private ColoredVertex[] GetOutlineVertices()
		{
			ColoredVertex[] vertices = new ColoredVertex[outline.Count];
			for (int i = 0; i < outline.Count; i++)
			{
				vertices[i] = new ColoredVertex(outline[i], Tint);
			}
			return vertices;
		}

		private ColoredVertex[] BuildCrossVertices()
		{
			// Gives the two diagonals of a square of side handleSize centred on the anchor at Z 0,
			// drawn as a line list to make an X. Example: anchor (10,10) with handleSize 4 gives
			// (8,8)-(12,12) and (8,12)-(12,8).
			double crossSize = handleSize;
			return new ColoredVertex[4]
			{
				new ColoredVertex(new Point3D(Points[0].X - crossSize / 2.0, Points[0].Y - crossSize / 2.0, 0.0), Tint),
				new ColoredVertex(new Point3D(Points[0].X + crossSize / 2.0, Points[0].Y + crossSize / 2.0, 0.0), Tint),
				new ColoredVertex(new Point3D(Points[0].X - crossSize / 2.0, Points[0].Y + crossSize / 2.0, 0.0), Tint),
				new ColoredVertex(new Point3D(Points[0].X + crossSize / 2.0, Points[0].Y - crossSize / 2.0, 0.0), Tint)
			};
		}

		private ColoredVertex[] BuildBoxVertices()
		{
			// The first four vertices are the corners in triangle-strip order with 0.2 alpha, for
			// the fill. The last five trace TL, TR, BR, BL and back to TL in Tint, for the border.
			ColoredVertex[] vertices = new ColoredVertex[9];
			Color fill = Color.FromScRgb(0.2f, Tint.ScR, Tint.ScG, Tint.ScB);
			vertices[0] = new ColoredVertex(PointMath2.ToPoint3D(handleBounds.TopLeft), fill);
			vertices[1] = new ColoredVertex(PointMath2.ToPoint3D(handleBounds.TopRight), fill);
			vertices[2] = new ColoredVertex(PointMath2.ToPoint3D(handleBounds.BottomLeft), fill);
			vertices[3] = new ColoredVertex(PointMath2.ToPoint3D(handleBounds.BottomRight), fill);
			vertices[4] = new ColoredVertex(PointMath2.ToPoint3D(handleBounds.TopLeft), Tint);
			vertices[5] = new ColoredVertex(PointMath2.ToPoint3D(handleBounds.TopRight), Tint);
			vertices[6] = new ColoredVertex(PointMath2.ToPoint3D(handleBounds.BottomRight), Tint);
			vertices[7] = new ColoredVertex(PointMath2.ToPoint3D(handleBounds.BottomLeft), Tint);
			vertices[8] = new ColoredVertex(PointMath2.ToPoint3D(handleBounds.TopLeft), Tint);
			return vertices;
		}

		private ColoredVertex[] BuildFillVertices()
		{
			// Takes outline corners 0, 1, 3, 2: start +90, start −90, end +90, end −90. This is
			// the order a triangle strip needs to cover the quad without crossing, and it needs at
			// least four outline points.
			ColoredVertex[] vertices = new ColoredVertex[4];
			Color fill = Color.FromScRgb(0.2f, Tint.ScR, Tint.ScG, Tint.ScB);
			vertices[0] = new ColoredVertex(outline[0], fill);
			vertices[1] = new ColoredVertex(outline[1], fill);
			vertices[2] = new ColoredVertex(outline[3], fill);
			vertices[3] = new ColoredVertex(outline[2], fill);
			return vertices;
		}

		protected override void OnUpdated()
		{
			if (outline.Count > 1)
			{
				Context.SetTopology(fillSlot, Context.Device().TriangleStrip());
				Context.SetTopology(Resources, Context.Device().LineStrip());
			}
			Context.SetTopology(crossSlot, Context.Device().LineList());
			// The box ranges are set only while the connector is active or highlighted.
			if (IsActive || IsHighlighted)
			{
				Context.SetOffsetRange(boxSlot, Context.Device().TriangleStrip(), 0, 2);
				Context.SetOffsetRange(boxSlot, Context.Device().LineStrip(), 4, 4);
			}
		}

		public override bool HitTest(Point3D point)
		{
			// Also sets IsActive, so a miss deactivates it. Only X and Y are checked.
			return IsActive = handleBounds.Contains(point.X, point.Y);
		}

		public override PointList CreatePoints()
		{
			// Collects the midpoint and end of each segment longer than ten camera pixel sizes. An
			// empty path gives an empty list.
			PointList pointList = new PointList();
			if (segments.Count <= 0)
			{
				return pointList;
			}
			foreach (Arc2 item in segments)
			{
				if (item.Length <= Context.Device().Camera().PixelSize() * 10.0)
				{
					continue;
				}
				pointList.Add(item.ArcMidpoint);
				pointList.Add(item.EndPoint);
			}
			if (segments.Count > 1)
			{
				// When the first start matches the last end, that end is added again; it may
				// already be in the list from the loop.
				if (ScriptEditorControl.ArePointsEqual(segments.GetFirst().StartPoint, segments.GetLast().EndPoint, 878, 771))
				{
					pointList.Add(segments.GetLast().EndPoint);
				}
			}
			return pointList;
		}

		private void BuildOutline()
		{
			Point3D point3D = Points[0];
			startIndex = FindStartIndex(point3D);
			endIndex = FindEndIndex(point3D);
			outline.Clear();
			// Each corner lies width + handleSize from startPoint or endPoint, at the start-to-end
			// angle plus or minus 90. The first corner is repeated to close the loop.
			double angle = PointMath.Angle(startPoint, endPoint);
			Point3D point3D2 = PointMath.Polar(startPoint, angle + 90.0, width + handleSize);
			Point3D point3D3 = PointMath.Polar(startPoint, angle - 90.0, width + handleSize);
			Point3D point3D4 = PointMath.Polar(endPoint, angle - 90.0, width + handleSize);
			Point3D point3D5 = PointMath.Polar(endPoint, angle + 90.0, width + handleSize);
			outline.Add(point3D2);
			outline.Add(point3D3);
			outline.Add(point3D4);
			outline.Add(point3D5);
			outline.Add(point3D2);
		}

		private int FindEndIndex(Point3D point)
		{
			double halfLength = (width + handleSize) / 2.0;
			for (int i = 0; i < segments.Count; i++)
			{
				if (!segments[i].ContainsPoint(point))
				{
					continue;
				}
				// A containing segment is split only when it is closed or ArePointsEqual matches
				// the point with its EndPoint; others are passed over.
				if (!ScriptEditorControl.ArePointsEqual(point, segments[i].EndPoint, 611, 526) && !segments[i].IsClosed)
				{
					continue;
				}
				// The last split piece is the part after the point. The loop steps forward and
				// wraps to index 0, so it ends only once the path's length reaches halfLength.
				// Example: halfLength 5, 2 left after the point and a next segment 10 long make
				// remainingLength 3, so endPoint lands 3 into that segment.
				SegmentPath segmentPath = segments[i].SplitAt(point);
				double coveredLength = segmentPath.GetLast().Length;
				Arc2 arc = segmentPath.GetLast();
				double remainingLength = halfLength;
				int j = i;
				while (coveredLength < halfLength)
				{
					remainingLength -= arc.Length;
					j++;
					if (j == segments.Count)
					{
						j = 0;
					}
					coveredLength += segments[j].Length;
					arc = segments[j];
				}
				if (j == i)
				{
					// Still on segment i, the after-piece alone is long enough, so it is split
					// halfLength from the point.
					segmentPath = segmentPath.GetLast().SplitByLength(remainingLength);
				}
				else
				{
					segmentPath = segments[j].SplitByLength(remainingLength);
				}
				endPoint = segmentPath[0].EndPoint;
				return j;
			}
			return 0;
		}

		private int FindStartIndex(Point3D point)
		{
			double halfLength = (width + handleSize) / 2.0;
			for (int i = 0; i < segments.Count; i++)
			{
				if (!segments[i].ContainsPoint(point))
				{
					continue;
				}
				// Mirrors FindEndIndex, matching on StartPoint instead. The walk goes backwards
				// and wraps from index 0 to the last segment.
				if (!ScriptEditorControl.ArePointsEqual(point, segments[i].StartPoint, 391, 490) && !segments[i].IsClosed)
				{
					continue;
				}
				SegmentPath segmentPath = segments[i].SplitAt(point);
				double coveredLength = segmentPath[0].Length;
				Arc2 arc = segmentPath[0];
				double remainingLength = halfLength;
				int j = i;
				// remainingLength ends as the length still owed inside segment j. Example: half-length 5, 2
				// left before the point on segment i, next segment back 10 long: remainingLength becomes 3
				// and the split lands 10 - 3 = 7 along that segment, 3 before its end.
				while (coveredLength < halfLength)
				{
					remainingLength -= arc.Length;
					j--;
					if (j == -1)
					{
						j = segments.Count - 1;
					}
					coveredLength += segments[j].Length;
					arc = segments[j];
				}
				if (j == i)
				{
					// The split length is measured from the segment start, so length minus
					// remainingLength puts startPoint remainingLength before the piece's end.
					segmentPath = segmentPath[0].SplitByLength(segmentPath[0].Length - remainingLength);
				}
				else
				{
					segmentPath = segments[j].SplitByLength(segments[j].Length - remainingLength);
				}
				startPoint = segmentPath[0].EndPoint;
				return j;
			}
			return 0;
		}

		public override void OnPointerMove(Point3D point)
		{
			Point3D a = point;
			if (segments.Count > 0)
			{
				// A candidate must be strictly nearer the pointer than the current anchor, so the
				// anchor only moves to a closer path point.
				Point3D nearest = Points.LastPoint();
				double nearestDistance = PointMath.Distance(nearest, a);
				for (int i = 0; i < segments.Count; i++)
				{
					Point3D point3D = default(Point3D);
					bool hasCandidate = false;
					if (segments[i].IsClosed)
					{
						// The line from the pointer through the centre meets the circle at its
						// nearest and farthest points; the nearer is kept.
						Point3D[] circleHits = new Line2(a, segments[i].CenterPoint).IntersectCircle(segments[i].CenterPoint, segments[i].Radius);
						if (circleHits.Length == 1)
						{
							point3D = circleHits[0];
							hasCandidate = true;
						}
						else if (circleHits.Length == 2)
						{
							if (PointMath.Distance(circleHits[0], a) < PointMath.Distance(circleHits[1], a))
							{
								point3D = circleHits[0];
							}
							else
							{
								point3D = circleHits[1];
							}
							hasCandidate = true;
						}
					}
					else if (segments[i].IsCurved)
					{
						// An arc uses the same construction but keeps only hits that lie on the
						// arc, the nearer one if both do.
						Point3D[] arcHits = new Line2(a, segments[i].CenterPoint).IntersectCircle(segments[i].CenterPoint, segments[i].Radius);
						if (arcHits.Length == 1)
						{
							if (segments[i].ContainsPoint(arcHits[0]))
							{
								point3D = arcHits[0];
								hasCandidate = true;
							}
						}
						else if (arcHits.Length == 2)
						{
							PointList pointList = new PointList();
							if (segments[i].ContainsPoint(arcHits[0]))
							{
								pointList.Add(arcHits[0]);
							}
							if (segments[i].ContainsPoint(arcHits[1]))
							{
								pointList.Add(arcHits[1]);
							}
							if (pointList.Count == 1)
							{
								point3D = pointList[0];
								hasCandidate = true;
							}
							else if (pointList.Count == 2)
							{
								if (PointMath.Distance(pointList[0], a) < PointMath.Distance(pointList[1], a))
								{
									point3D = pointList[0];
								}
								else
								{
									point3D = pointList[1];
								}
								hasCandidate = true;
							}
						}
					}
					else
					{
						// A straight segment projects the pointer onto its line, and the result
						// counts only if it falls within the segment.
						point3D = new Line2(segments[i].StartPoint, segments[i].EndPoint).ProjectPoint(a);
						hasCandidate = segments[i].ContainsPoint(point3D);
					}
					double distance = PointMath.Distance(point3D, a);
					if (hasCandidate && distance < nearestDistance)
					{
						nearest = point3D;
						nearestDistance = distance;
					}
				}
				Points[0] = nearest;
			}
			OnStateChanged();
		}

		public void ReadState(BinaryReader reader)
		{
			// Older files store fields in a fixed, untagged order: width, handleSize, anchor,
			// anchorIndex, then the outline points.
			if (DrillDocument.VersionNumber < 2007)
			{
				outline = new PointList();
				width = reader.ReadDouble();
				handleSize = reader.ReadDouble();
				AddPoint(PointSerializer.ReadPoint(reader));
				anchorIndex = reader.ReadInt32();
				ClickBinder2.ReadPoints(outline, reader);
				isBuilt = true;
				return;
			}
			// Newer files are string tags, each followed by its value, up to a closing tag. Fields
			// may come in any order, and a tag that matches no key has no value read.
			string a = reader.ReadString();
			while (a != StringDecoder.ResolveString3(1195819641))
			{
				if (a == StringDecoder.DecodeString2(673209488))
				{
					width = reader.ReadDouble();
				}
				else if (a == StringDecoder.ResolveString(1296867031))
				{
					handleSize = reader.ReadDouble();
				}
				else if (a == StringDecoder.DecodeString4(877434001))
				{
					AddPoint(PointSerializer.ReadPoint(reader));
				}
				else if (a == StringDecoder.DecryptString(65597213))
				{
					anchorIndex = reader.ReadInt32();
				}
				else if (a == StringDecoder.DecodeString5(1122166616))
				{
					// This field's value is read and discarded.
					reader.ReadInt32();
				}
				else if (a == StringDecoder.DecodeString(1266591366))
				{
					ClickBinder2.ReadPoints(outline, reader);
				}
				a = reader.ReadString();
			}
			isBuilt = true;
		}

		public void WriteState(BinaryWriter writer)
		{
			// Writes each field with its tag, then the outline under its own tag, and ends with a
			// closing tag.
			PointSerializer.WriteDouble(writer, StringDecoder.ResolveString(1296867026), width);
			PointSerializer.WriteDouble(writer, StringDecoder.DecodeString2(673209491), handleSize);
			PointSerializer.WritePoint(writer, StringDecoder.Decode(1825513487), Points[0]);
			PointSerializer.WriteInt(writer, StringDecoder.DecodeString2(673209490), anchorIndex);
			writer.Write(StringDecoder.Decode(1825513486));
			ClickBinder2.WritePoints(outline, writer);
			writer.Write(StringDecoder.DecodeString2(673209485));
		}
	}
}
