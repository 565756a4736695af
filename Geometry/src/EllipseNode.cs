/*
 * Models an ellipse or elliptical arc as a centre point (Points[0]), two diameters, a rotation
 * Angle in degrees and start/end angles in radians, and samples these into a Polyline3D outline.
 * Setters and Invalidate raise IsDirty, and UpdateLayout then calls RefreshGeometry, which
 * rebuilds the outline through BuildOutline, uploads it as a coloured vertex mesh and sums its
 * segment lengths into Opacity. The outline then drives bounds, hit tests, splitting into line
 * pieces and PDF output. OnReset adds ShapeMarker children tagged 0–6, and OnPointChanged reads
 * those tags back to change the size, rotation or position. Values travel through eight indexed
 * slots (GetValue, Invalidate, GetLabel) and through two persistence formats: a tagged store and
 * named binary fields.
 */
namespace Geometry
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Windows;
	using System.Windows.Media.Media3D;
	using TORVITRO;
	using PdfSharp.Drawing;

	public class EllipseNode : PathNode
	{
		/// <summary>
		/// A full extent, halved before use. BuildOutline pairs it with the sine (Y) term, and
		/// OnDraw uses it as the drawn height.
		/// </summary>
		private double radiusX;

		/// <summary>
		/// A full extent, halved before use, paired with the cosine (X) term, and used by OnDraw as
		/// the drawn width.
		/// </summary>
		private double radiusY;

		/// <summary>
		/// Sampled outline points. BuildOutline clears and refills it, while CanAddPoint and
		/// CanTransform move the points in place without resampling.
		/// </summary>
		private Polyline3D outline;

		/// <summary>
		/// Stored in radians. GetValue and Invalidate expose it in degrees through slot 4.
		/// </summary>
		private double startAngle;

		private double endAngle;

		public double RadiusX
		{
			get
			{
				return radiusX;
			}
			set
			{
				// The field changes and IsDirty is raised only for a different value, so assigning
				// the same value does not force a rebuild.
				if (radiusX != value)
				{
					radiusX = value;
					IsDirty = true;
				}
			}
		}

		public double RadiusY
		{
			get
			{
				return radiusY;
			}
			set
			{
				if (radiusY != value)
				{
					radiusY = value;
					IsDirty = true;
				}
			}
		}

		/// <summary>
		/// Write-only. Reads go through GetValue(4), which returns degrees.
		/// </summary>
		public double StartAngle
		{
			set
			{
				if (startAngle != value)
				{
					startAngle = value;
					IsDirty = true;
				}
			}
		}

		public double EndAngle
		{
			set
			{
				if (endAngle != value)
				{
					endAngle = value;
					IsDirty = true;
				}
			}
		}

		/// <summary>
		/// Converts both angles to degrees, subtracts 360 from each until it is below 360, and then
		/// compares exactly. For example, 390° and 30° both become 30 and match. Negative angles
		/// are left as they are.
		/// </summary>
		public bool AnglesEqual()
		{
			double a = CurveGeometry.ToDegrees(startAngle);
			double b = CurveGeometry.ToDegrees(endAngle);
			while (a >= 360.0)
			{
				a -= 360.0;
			}
			while (b >= 360.0)
			{
				b -= 360.0;
			}
			return a == b;
		}

		/// <summary>
		/// Takes the minimum and maximum of X and Y over the outline points. Z is ignored, so the
		/// result is the XY footprint of the sampled curve.
		/// </summary>
		public override Rect ComputeBounds()
		{
			double a = double.MaxValue;
			double b = double.MaxValue;
			double c = double.MinValue;
			double d = double.MinValue;
			foreach (Point3D e in outline)
			{
				if (e.X < a)
				{
					a = e.X;
				}
				if (e.X > c)
				{
					c = e.X;
				}
				if (e.Y < b)
				{
					b = e.Y;
				}
				if (e.Y > d)
				{
					d = e.Y;
				}
			}
			return new Rect(a, b, c - a, d - b);
		}

		/// <summary>
		/// Sets defaults before any geometry exists: diameters of 10 and 20 and a sweep of 0 to 2π.
		/// When the given name equals one particular decoded string, the name is replaced by a
		/// catalogue text plus CadObject's incremented live count. Hit testing stays off until
		/// RefreshGeometry sets CanHitTest.
		/// </summary>
		public EllipseNode(string name, BufferManager style, bool initialize = true)
			: base(name, style, initialize)
		{
			Index = style.Device2().NextIndex();
			Anchor = ShapeKind.Ellipse;
			outline = new Polyline3D();
			radiusX = 10.0;
			radiusY = 20.0;
			startAngle = 0.0;
			endAngle = Math.PI * 2.0;
			if (Name == StringDecoder.DecodeString3(1596659218))
			{
				Name = DocumentManager.Catalog.GetString(StringDecoder.DecodeString2(417595673)) + StringDecoder.DecodeString2(417595543) + CadObject.IncrementLiveCount().ToString();
			}
			CanHitTest = false;
		}

		/// <summary>
		/// Copies the diameters, rotation and arc angles straight into the new node's fields, so
		/// the setters' IsDirty handling is not triggered by these assignments.
		/// </summary>
		protected override object CreateInstance(bool initialize = true)
		{
			EllipseNode copy = new EllipseNode(StringDecoder.DecryptString(428062858), Style, initialize);
			copy.radiusX = radiusX;
			copy.radiusY = radiusY;
			copy.Angle = Angle;
			copy.startAngle = startAngle;
			copy.endAngle = endAngle;
			return copy;
		}

		/// <summary>
		/// Only an EllipseNode source is copied from. For any other PathNode these fields keep
		/// their current values.
		/// </summary>
		protected override void OnCopied(PathNode source)
		{
			if (source is EllipseNode)
			{
				EllipseNode other = (EllipseNode)source;
				radiusX = other.radiusX;
				radiusY = other.radiusY;
				Angle = other.Angle;
				startAngle = other.startAngle;
				endAngle = other.endAngle;
			}
		}

		protected override PathNode CreateEmpty()
		{
			return new EllipseNode(StringDecoder.DecodeText(1401822842), Style, true);
		}

		/// <summary>
		/// Slot map: 0 centre, 1 and 2 diameters, 3 rotation in degrees, 4 and 5 arc angles in
		/// degrees, 6 enabled flag, 7 colour. Every slot except 6 ends by setting IsDirty, calling
		/// base.Invalidate and returning true.
		/// </summary>
		public override bool Invalidate(int index, object value)
		{
			switch (index)
			{
			case 0:
				Points[0] = ValueConverter.ToPoint3DOrDefault(value, Points[0]);
				break;
			case 1:
			{
				double previous = radiusX;
				// The absolute value is stored, so −8 becomes 8. A result of 0 restores the
				// previous diameter, so a diameter can never be set to zero here.
				radiusX = Math.Abs(CadObject.EvaluateOrDefault(value, radiusX));
				if (radiusX == 0.0)
				{
					radiusX = previous;
				}
				break;
			}
			case 2:
			{
				double previous = radiusY;
				radiusY = Math.Abs(CadObject.EvaluateOrDefault(value, radiusY));
				if (radiusY == 0.0)
				{
					radiusY = previous;
				}
				break;
			}
			case 3:
			{
				double newAngle = CadObject.EvaluateOrDefault(value, Angle);
				// Subtracts 360 while the value is above 360, and then maps exactly 360 to 0. For
				// example, 725 becomes 365 and then 5. Negative values pass unchanged.
				while (newAngle > 360.0)
				{
					newAngle -= 360.0;
				}
				if (newAngle == 360.0)
				{
					newAngle = 0.0;
				}
				if (Angle != newAngle)
				{
					// NotifyRedrawn runs before the change and NotifyChanged runs after it, so
					// listeners see both the old state and the new state.
					NotifyRedrawn();
					Angle = newAngle;
					NotifyChanged();
					IsDirty = true;
					UpdateLayout();
				}
				break;
			}
			case 4:
			{
				// The current angle in degrees is the fallback, so an input that does not evaluate
				// leaves the value as it is. The degree value is converted to radians before the
				// comparison.
				double newStartAngle = CadObject.EvaluateOrDefault(value, CurveGeometry.ToDegrees(startAngle));
				newStartAngle = CurveGeometry.ToRadians(newStartAngle);
				if (newStartAngle != startAngle)
				{
					NotifyRedrawn();
					startAngle = newStartAngle;
					NotifyChanged();
				}
				break;
			}
			case 5:
			{
				double newEndAngle = CadObject.EvaluateOrDefault(value, CurveGeometry.ToDegrees(endAngle));
				newEndAngle = CurveGeometry.ToRadians(newEndAngle);
				if (newEndAngle != endAngle)
				{
					NotifyRedrawn();
					endAngle = newEndAngle;
					NotifyChanged();
				}
				break;
			}
			case 6:
				// The value must be a boxed bool, because the cast throws otherwise. This slot
				// returns false and skips the shared IsDirty and base.Invalidate tail below.
				if (IsEnabled != (bool)value)
				{
					if (Initialized)
					{
						NotifyRedrawn();
					}
					IsEnabled = (bool)value;
					if (GetHostCanvas() != null)
					{
						FillColor = GetHostCanvas().FillColor;
					}
					if (Initialized)
					{
						OnChanged(EventArgs.Empty);
					}
				}
				return false;
			case 7:
				// Notifications and the layout update happen only after initialization, so setting
				// the colour during construction just stores it.
				if (AlignmentHelper.ToColor(value) != FillColor)
				{
					if (Initialized)
					{
						NotifyRedrawn();
					}
					FillColor = AlignmentHelper.ToColor(value);
					if (Initialized)
					{
						OnChanged(EventArgs.Empty);
						UpdateLayout();
					}
				}
				break;
			}
			IsDirty = true;
			base.Invalidate(index, value);
			return true;
		}

		/// <summary>
		/// Mirrors the Invalidate slots. The arc angles are converted back from radians to degrees,
		/// and unknown slots return null.
		/// </summary>
		public override object GetValue(int index)
		{
			switch (index)
			{
			case 0:
				return Points.First();
			case 1:
				return radiusX;
			case 2:
				return radiusY;
			case 3:
				return Angle;
			case 4:
				return CurveGeometry.ToDegrees(startAngle);
			case 5:
				return CurveGeometry.ToDegrees(endAngle);
			case 6:
				return IsEnabled;
			case 7:
				return FillColor;
			default:
				return null;
			}
		}

		public override string GetLabel(int index)
		{
			switch (index)
			{
			case 0:
				return StringDecoder.DecodeString2(417595672);
			case 1:
				return StringDecoder.ResolveCachedString(1265196632);
			case 2:
				return StringDecoder.DecodeString3(1596659639);
			case 3:
				return StringDecoder.DecodeString4(978986579);
			case 4:
				return StringDecoder.DecryptString4(1188681448);
			case 5:
				return StringDecoder.DecodeString2(417595675);
			case 6:
				return StringDecoder.ResolveCachedString(1265196995);
			case 7:
				return StringDecoder.DecodeString3(1596659243);
			default:
				return StringDecoder.DecodeString4(978986909);
			}
		}

		/// <summary>
		/// Matches the eight slots, 0 to 7, handled by GetValue, GetLabel and Invalidate.
		/// </summary>
		public override int GetCount()
		{
			return 8;
		}

		/// <summary>
		/// Complements GetFlags: slot 7 is returned here when the node is enabled, and by GetFlags
		/// when it is not. Otherwise the base result is used.
		/// </summary>
		public override int[] GetIndices()
		{
			if (IsEnabled)
			{
				int[] indices = new int[1];
				indices[0] = 7;
				return indices;
			}
			return base.GetIndices();
		}

		public override int[] GetFlags()
		{
			if (!IsEnabled)
			{
				int[] flags = new int[1];
				flags[0] = 7;
				return flags;
			}
			return base.GetFlags();
		}

		/// <summary>
		/// Builds the outline on demand only when it is empty, and returns the outline's DeepCopy
		/// as the single entry of the list.
		/// </summary>
		public override List<Polyline3D> GetSegments()
		{
			List<Polyline3D> list = new List<Polyline3D>();
			if (outline.Count == 0)
			{
				BuildOutline();
			}
			list.Add(outline.DeepCopy());
			return list;
		}

		/// <summary>
		/// Produces one group of straight segments between consecutive outline points, so n points
		/// give n−1 segments. Unlike GetSegments, this does not build an empty outline.
		/// </summary>
		public override List<List<CurveSegment>> GetSegmentGroups()
		{
			List<List<CurveSegment>> list = new List<List<CurveSegment>>();
			List<CurveSegment> segments = new List<CurveSegment>();
			list.Add(segments);
			for (int i = 0; i < outline.Count - 1; i++)
			{
				segments.Add(new CurveSegment(Point3DExtensions.ToPoint(outline[i]), Point3DExtensions.ToPoint(outline[i + 1])));
			}
			return list;
		}

		protected override void RefreshGeometry()
		{
			// IsDirty2 makes BuildVertices recompute the bounds from the new outline.
			IsDirty2 = true;
			BuildOutline();
			// The old mesh is released before a new one is allocated. A new mesh is allocated only
			// when there are at least two vertices.
			Style.ReleaseMesh(Key);
			ColoredVertex[] vertices = BuildVertices();
			if (vertices.Length > 1)
			{
				Key = Style.AllocateMesh(vertices.Length, Style.Device2().GetVertexFormat(), true);
				Style.UploadData(Key, vertices);
				// Opacity is reset and then accumulates the polyline's total length. For example,
				// points (0,0), (3,4) and (3,10) give 5 + 6 = 11.
				Opacity = 0.0;
				for (int i = 0; i < outline.Count - 1; i++)
				{
					Opacity += Point3DExtensions.Distance3D(outline[i], outline[i + 1]);
				}
			}
			CanHitTest = !AnglesEqual();
			base.RefreshGeometry();
		}

		/// <summary>
		/// A full rebuild runs when the node is dirty or has no mesh yet. Otherwise only the vertex
		/// data is re-uploaded, for example after a colour change, and a failed upload falls back
		/// to a full rebuild. base.UpdateLayout runs in every case.
		/// </summary>
		protected override void UpdateLayout()
		{
			if (Initialized)
			{
				if (IsDirty)
				{
					RefreshGeometry();
				}
				else if (Key.IsEmpty)
				{
					RefreshGeometry();
				}
				else
				{
					try
					{
						Style.UploadIndexData(Key, BuildVertices());
					}
					catch
					{
						RefreshGeometry();
					}
				}
			}
			base.UpdateLayout();
		}

		private void BuildOutline()
		{
			// A non-positive diameter leaves the outline empty and returns before OnReset runs and
			// before IsDirty is cleared.
			outline.Clear();
			Point3D center = Points[0];
			if (radiusX <= 0.0 || radiusY <= 0.0)
			{
				return;
			}
			double halfX = radiusY / 2.0;
			double halfY = radiusX / 2.0;
			// The fine step is one third of the shared scale and the coarse step equals it. The
			// loop below switches between the two after each point.
			double fineStep = PathNode.GetSharedScale() / 3.0;
			double coarseStep = PathNode.GetSharedScale();
			double step = fineStep;
			double end = endAngle;
			// Moves the end forward by whole turns until it is not below the start, so an arc that
			// crosses zero is still swept forward. For example, start 5.5 and end 0.5 give an end
			// of 2π + 0.5 ≈ 6.78.
			while (startAngle > end)
			{
				end += Math.PI * 2.0;
			}
			for (double angle = startAngle; angle <= end; angle += step)
			{
				Point3D point = new Point3D(center.X + halfX * Math.Cos(angle), center.Y + halfY * Math.Sin(angle), 0.0);
				// A non-zero rotation places each sample through OffsetAlongRay about the centre.
				// With zero rotation the point is added unchanged.
				if (Angle != 0.0)
				{
					outline.Add(Point3DExtensions.OffsetAlongRay(center, Angle, point));
				}
				else
				{
					outline.Add(point);
				}
				if ((angle > 0.0 && angle < 30.0) || angle > 330.0 || (angle > 150.0 && angle < 210.0))
				{
					step = fineStep;
				}
				else
				{
					step = coarseStep;
				}
			}
			// The loop can stop short of the end angle by up to one step, so the exact end point
			// is appended.
			Point3D endPoint = new Point3D(center.X + halfX * Math.Cos(endAngle), center.Y + halfY * Math.Sin(endAngle), 0.0);
			outline.Add(Point3DExtensions.OffsetAlongRay(center, Angle, endPoint));
			// When startAngle is zero and endAngle equals the literal tested here, the first point
			// is appended again so the first and last points coincide. OnDraw detects that case
			// and draws a closed polygon.
			if (startAngle == 0.0 && endAngle == 6.2831854820251465)
			{
				outline.Add(outline.First());
			}
			OnReset();
			IsDirty = false;
		}

		/// <summary>
		/// Produces one vertex per outline point in ActiveColor. Bounds are recomputed first
		/// whenever IsDirty2 is set.
		/// </summary>
		private ColoredVertex[] BuildVertices()
		{
			if (IsDirty2)
			{
				ComputeBoundsFor(outline);
			}
			ColoredVertex[] vertices = new ColoredVertex[outline.Count];
			for (int i = 0; i < outline.Count; i++)
			{
				vertices[i] = new ColoredVertex(outline[i], ActiveColor);
			}
			return vertices;
		}

		/// <summary>
		/// Markers are created only when there are no children; otherwise the existing markers are
		/// refreshed when the zoom has changed or the node is dirty. Because markers 0–3, 5 and 6
		/// are conditional, a child's list position can differ from its tag, which is why
		/// OnPointChanged reads the tag. For example, an arc from 0° to 200° gets tags 2 and 3
		/// (180° and 90° fall inside it), tag 4 at the centre and tag 6 at the end.
		/// </summary>
		protected override void OnReset()
		{
			if (Children.Count == 0)
			{
				bool isFull = startAngle == 0.0 && endAngle == Math.PI * 2.0;
				double startDegrees = CurveGeometry.ToDegrees(startAngle);
				double endDegrees = CurveGeometry.ToDegrees(endAngle);
				// Tags 0 and 2 lie half of radiusY from the centre, and tags 1 and 3 lie half of
				// radiusX from it. Each is placed at −Angle plus a multiple of 90°.
				Point3D point3D = Point3DExtensions.OffsetByPolar(Points.First(), 0.0 - Angle + 0.0, radiusY / 2.0);
				if (isFull || (startDegrees <= 360.0 && endDegrees >= 360.0))
				{
					Children.Add(new ShapeMarker(point3D, Style, 0));
				}
				point3D = Point3DExtensions.OffsetByPolar(Points.First(), 0.0 - Angle + 90.0, radiusX / 2.0);
				if (isFull || (startDegrees <= 270.0 && endDegrees >= 270.0))
				{
					Children.Add(new ShapeMarker(point3D, Style, 1));
				}
				point3D = Point3DExtensions.OffsetByPolar(Points.First(), 0.0 - Angle + 180.0, radiusY / 2.0);
				if (isFull || (startDegrees <= 180.0 && endDegrees >= 180.0))
				{
					Children.Add(new ShapeMarker(point3D, Style, 2));
				}
				point3D = Point3DExtensions.OffsetByPolar(Points.First(), 0.0 - Angle + 270.0, radiusX / 2.0);
				if (isFull || (startDegrees <= 90.0 && endDegrees >= 90.0))
				{
					Children.Add(new ShapeMarker(point3D, Style, 3));
				}
				Children.Add(new ShapeMarker(Points.First(), Style, 4));
				if (startAngle != 0.0)
				{
					Children.Add(new ShapeMarker(outline.First(), Style, 5));
				}
				if (endAngle != Math.PI * 2.0)
				{
					Children.Add(new ShapeMarker(outline.Last(), Style, 6));
				}
				return;
			}
			// The current zoom is stored in Scale, so an unchanged zoom on a clean node skips the
			// marker refresh.
			if (Scale != Style.Device2().GetView().GetZoom() || IsDirty)
			{
				Scale = Style.Device2().GetView().GetZoom();
				foreach (ShapeMarker marker in Children)
				{
					marker.Refresh();
				}
			}
		}

		protected override void ComputeBounds2()
		{
			ComputeBoundsFor(outline);
			ClipBounds = Rect.Empty;
			UpdateBounds();
		}

		/// <summary>
		/// Walks consecutive outline pairs. For a pair whose box (padded by DefaultScale) holds the
		/// point, the value from ParabolaCoefficient is logged and compared with DefaultHeight. An
		/// empty outline gives false.
		/// </summary>
		public override bool ContainsPoint(Point3D point)
		{
			if (outline.Count <= 0)
			{
				return false;
			}
			Point3D start = outline.First();
			for (int i = 1; i < outline.Count; i++)
			{
				Point3D current = outline[i];
				if (CurveGeometry.IsWithinBoundingBox(start, current, point, PathNode.DefaultScale))
				{
					double distance = CurveGeometry.ParabolaCoefficient(point, start, current);
					FileLogger.LogAll(new object[] { distance, PathNode.DefaultHeight });
					if (distance < PathNode.DefaultHeight)
					{
						return true;
					}
				}
				start = current;
			}
			return false;
		}

		/// <summary>
		/// Returns the positions of all markers except the one at list position index. An index
		/// outside the list returns every marker's position.
		/// </summary>
		public override List<Point3D> GetPoints(int index)
		{
			List<Point3D> list = new List<Point3D>();
			int childIndex = 0;
			foreach (ShapeMarker current in Children)
			{
				if (childIndex != index)
				{
					list.Add(current.GetPosition());
				}
				childIndex++;
			}
			return list;
		}

		public override void OnPointChanged(int index, Point3D point)
		{
			base.OnPointChanged(index, point);
			ShapeMarker marker = Children[index];
			// The marker's tag, not its list position, decides the edit: 4 moves the node, 0–3
			// resize and rotate, and 5 and 6 change no shape values.
			int kind = (int)marker.GetTag();
			if (kind == 4)
			{
				Rebuild(point, true);
				return;
			}
			if (kind < 4)
			{
				// The point is added to the marker's position to give the handle's new location.
				// The new diameter is twice its distance from the centre. For example, tag 1
				// dragged to 15 units away sets radiusX to 30 and Angle to 90 minus the bearing.
				Point3D vector = Point3DExtensions.Add(Children[index].GetPosition(), point);
				double bearing = Point3DExtensions.Bearing(Points.First(), vector);
				double centerDistance = Point3DExtensions.Distance3D(Points.First(), vector);
				switch (kind)
				{
				case 0:
					Angle = 0.0 - bearing;
					radiusY = 2.0 * centerDistance;
					break;
				case 1:
					Angle = 0.0 - bearing + 90.0;
					radiusX = 2.0 * centerDistance;
					break;
				case 2:
					Angle = 0.0 - bearing + 180.0;
					radiusY = 2.0 * centerDistance;
					break;
				case 3:
					Angle = 0.0 - bearing + 270.0;
					radiusX = 2.0 * centerDistance;
					break;
				}
			}
			// The markers are recreated from the new values, and IsDirty is set explicitly because
			// the diameters were written to the fields directly.
			Children.Clear();
			OnReset();
			IsDirty = true;
			UpdateLayout();
		}

		/// <summary>
		/// Reads entries until the store's depth drops below the depth at entry. Named entries of
		/// value kind 0 set the centre, the diameters or the rotation, and null or unrecognised
		/// names go to ReadIdentity. The arc angles are not part of this format, so they keep
		/// whatever the node already holds.
		/// </summary>
		protected override void LoadFromRecord(TaggedBinaryStore store)
		{
			int depth = store.GetDepth();
			do
			{
				store.ReadNext();
				if (store.GetValueKind() == 0)
				{
					string text = store.GetCurrentName();
					if (text == null)
					{
						ReadIdentity(store);
					}
					else if (text == StringDecoder.DecryptString2(920046961))
					{
						Points.Add(store.ReadPoint3D());
					}
					else if (text == StringDecoder.DecodeString3(1596659624))
					{
						radiusX = store.ReadDouble();
					}
					else if (text == StringDecoder.DecodeText(1401823146))
					{
						radiusY = store.ReadDouble();
					}
					else if (text == StringDecoder.DecodeString4(978986800))
					{
						Angle = store.ReadDouble();
					}
					else
					{
						ReadIdentity(store);
					}
				}
			}
			while (store.GetDepth() >= depth);
		}

		/// <summary>
		/// Writes to the store the centre, both diameters and the rotation, which are the four
		/// values LoadFromRecord reads back. The arc angles are not written.
		/// </summary>
		protected override void ReadExtra(TaggedBinaryStore store)
		{
			store.WriteNamedValue(StringDecoder.DecodeText(1401823147), Points.First());
			store.WriteNamedValue(StringDecoder.DecodeString3(1596659624), radiusX);
			store.WriteNamedValue(StringDecoder.DecryptString4(1188681451), radiusY);
			store.WriteNamedValue(StringDecoder.ResolveCachedString(1265196893), Angle);
		}

		/// <summary>
		/// Matches one named field and reads exactly that field's value from the reader. One
		/// recognised name has its boolean read and discarded, which still advances the stream. A
		/// null or unrecognised name reads nothing.
		/// </summary>
		protected override void ReadCustomProperty(BinaryReader reader, string name, Document2 document)
		{
			string text = name;
			if (text == null)
			{
				return;
			}
			if (text == StringDecoder.DecryptString2(920046961))
			{
				Points.Add(BinaryExtensions.ReadPoint3D(reader));
			}
			else if (text == StringDecoder.DecryptString3(871139947))
			{
				radiusX = reader.ReadDouble();
			}
			else if (text == StringDecoder.DecryptString(428063064))
			{
				radiusY = reader.ReadDouble();
			}
			else if (text == StringDecoder.DecodeText(1401822808))
			{
				Angle = reader.ReadDouble();
			}
			else if (text == StringDecoder.DecodeString(1390533229))
			{
				startAngle = reader.ReadDouble();
			}
			else if (text == StringDecoder.DecryptString2(920046821))
			{
				endAngle = reader.ReadDouble();
			}
			else if (text == StringDecoder.DecryptString3(871140351))
			{
				reader.ReadBoolean();
			}
		}

		/// <summary>
		/// Writes six named fields: the centre, both diameters, the rotation, and the start and end
		/// angles in radians as stored.
		/// </summary>
		protected override void WriteExtra(BinaryWriter writer)
		{
			BinaryExtensions.WriteNamedPoint3D(writer, StringDecoder.DecodeString(1390533526), Points[0]);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString2(417595674), radiusX);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString(1390533521), radiusY);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString4(1188681450), Angle);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecryptString3(871140307), startAngle);
			BinaryExtensions.WriteNamedDouble(writer, StringDecoder.DecodeString4(978986578), endAngle);
		}

		/// <summary>
		/// Translates the sampled outline in place by the offset and recomputes the bounds. It
		/// returns true in every case.
		/// </summary>
		protected override bool CanAddPoint(Point3D offset)
		{
			for (int i = 0; i < outline.Count; i++)
			{
				Point3D point3D = outline[i];
				outline[i] = new Point3D(point3D.X + offset.X, point3D.Y + offset.Y, point3D.Z + offset.Z);
			}
			ClipBounds = Rect.Empty;
			ComputeBoundsFor(outline);
			return true;
		}

		protected override bool CanTransform(Matrix3D matrix)
		{
			for (int i = 0; i < outline.Count; i++)
			{
				outline[i] = matrix.Transform(outline[i]);
			}
			// The new rotation is found by transforming the centre and a point half of radiusY
			// along the current Angle, then taking the bearing between the two transformed points.
			Point3D source = Point3DExtensions.Copy(Points.First());
			Point3D point = Point3DExtensions.OffsetByPolar(Points.First(), Angle, radiusY / 2.0);
			source = matrix.Transform(source);
			point = matrix.Transform(point);
			Angle = Point3DExtensions.Bearing(source, point);
			ClipBounds = Rect.Empty;
			ComputeBoundsFor(outline);
			return true;
		}

		public override PathNode CloneWithTransform(SlopeLine line, bool mirror)
		{
			double start = startAngle;
			EllipseNode clone = (EllipseNode)base.CloneWithTransform(line, mirror);
			// Mirroring reflects the rotation about the line's angle and the arc angles, swapping start and end.
			clone.Angle = 2.0 * (line.IsDefined ? 90.0 : CurveGeometry.ToDegrees(Math.Atan(line.Slope))) - clone.Angle;
			// The arc angles are reflected across a full turn. For example, an arc from 0 to π/2
			// becomes one from 3π/2 to 2π. On the line above, a slope of 1 gives an axis of 45°,
			// so a rotation of 30 becomes 60.
			clone.startAngle = Math.PI * 2.0 - endAngle;
			clone.endAngle = Math.PI * 2.0 - start;
			clone.Invalidate();
			return clone;
		}

		/// <summary>
		/// Uses the DefaultRotation tolerance against each outline segment. A point is a hit if it
		/// is near either endpoint, or if its distances to the two ends add up to almost the
		/// segment length. For example, a point 0.1 off the middle of a segment of length 10 gives
		/// 10.002, a difference of 0.002. A final test accepts a point whose perpendicular
		/// projection is close and which lies inside the padded box.
		/// </summary>
		public override bool HitTest(Point3D point)
		{
			foreach (Polyline3D current in GetSegments())
			{
				for (int i = 0; i < current.Count - 1; i++)
				{
					if (Point3DExtensions.Distance3D(current[i], point) < PathNode.DefaultRotation)
					{
						return true;
					}
					if (Point3DExtensions.Distance3D(current[i + 1], point) < PathNode.DefaultRotation)
					{
						return true;
					}
					if (Math.Abs(Point3DExtensions.Distance3D(current[i], current[i + 1]) - (Point3DExtensions.Distance3D(point, current[i]) + Point3DExtensions.Distance3D(point, current[i + 1]))) < PathNode.DefaultRotation)
					{
						return true;
					}
					if (Point3DExtensions.Distance3D(new SlopeLine(current[i], current[i + 1]).ProjectPoint(point), point) < PathNode.DefaultRotation && CurveGeometry.IsWithinBoundingBox(current[i], current[i + 1], point, PathNode.DefaultRotation))
					{
						return true;
					}
				}
			}
			return false;
		}

		public override List<Point3D> GetIntersectionPoints(PathNode other)
		{
			// Candidates come from each split piece. A candidate is kept only when both this
			// node's HitTest and the other node's HitTest accept it.
			List<PathNode> list = SplitIntoSegments();
			List<Point3D> intersections = new List<Point3D>();
			foreach (PathNode current in list)
			{
				foreach (Point3D current2 in current.GetIntersectionPoints(other))
				{
					if (HitTest(current2) && other.HitTest(current2))
					{
						intersections.Add(current2);
					}
				}
			}
			return intersections;
		}

		public override List<PathNode> FindNeighbors(Point3D point, bool recursive = true)
		{
			// A point off this outline is passed to the base search with recursive set to true.
			// Otherwise the pieces are searched non-recursively and their results are combined.
			if (!ContainsPoint(point))
			{
				return base.FindNeighbors(point, true);
			}
			List<PathNode> list = SplitIntoSegments();
			List<PathNode> neighbors = new List<PathNode>();
			foreach (PathNode current in list)
			{
				neighbors.AddRange(current.FindNeighbors(point, false));
			}
			return neighbors;
		}

		/// <summary>
		/// Produces one two-point SweepShape per consecutive outline pair, so n points give n−1
		/// pieces. When any pieces exist, this node is detached from its host canvas, and each
		/// piece is attached to that canvas and finished.
		/// </summary>
		public override List<PathNode> AsList()
		{
			List<PathNode> list = new List<PathNode>();
			List<Polyline3D> segments = GetSegments();
			foreach (Polyline3D current in segments)
			{
				for (int i = 0; i < current.Count - 1; i++)
				{
					SweepShape piece = new SweepShape(StringDecoder.DecodeString4(978986909), Style, true);
					piece.AddPoint2(current[i]);
					piece.AddPoint2(current[i + 1]);
					list.Add(piece);
				}
			}
			if (list.Count > 0)
			{
				Layer3 host = GetHostCanvas();
				host.Detach(this);
				foreach (PathNode node in list)
				{
					node.ApplyHostCanvas(host);
					node.Finish();
				}
			}
			return list;
		}

		protected override void OnDraw(XGraphics gfx, double width, GraphicsUnit unit, double scale, Rect clip)
		{
			// Skips drawing when the bounds are neither inside the clip nor overlapping it.
			if (!clip.Contains(Bounds) && !clip.IntersectsWith(Bounds))
			{
				return;
			}
			XPen xPen = new XPen(XColor.FromArgb(FillColor.A, FillColor.R, FillColor.G, FillColor.B), width);
			// A full ellipse is drawn natively. It is rotated by −Angle about the centre, with Y
			// flipped against the page height converted to drawing units. The width is radiusY and
			// the height is radiusX, both as full extents.
			if (startAngle == 0.0 && endAngle == Math.PI * 2.0)
			{
				Point3D center = Points[0];
				XSize pageSize = gfx.PageSize;
				double pageHeight = ConvertFromPoints(pageSize.Height / scale, unit);
				Point3D origin = new Point3D(center.X, pageHeight - Points[0].Y, 0.0);
				XGraphicsState state = gfx.Save();
				gfx.RotateAtTransform(0.0 - Angle, ToPdfPointFromXY(Points[0].X, Points[0].Y, unit, scale));
				gfx.DrawEllipse(xPen, ConvertToPoints(origin.X - radiusY / 2.0, unit), ConvertToPoints(origin.Y - radiusX / 2.0, unit), ConvertToPoints(radiusY, unit), ConvertToPoints(radiusX, unit));
				gfx.Restore(state);
				return;
			}
			// An arc is drawn from its sampled outline. A polyline whose first and last points are
			// equal is drawn as a closed polygon, and any other polyline as open lines.
			List<Polyline3D> segments = GetSegments();
			if (segments.Count <= 0)
			{
				return;
			}
			foreach (Polyline3D item in segments)
			{
				XPoint[] pdfPoints = new XPoint[item.Count];
				int pointIndex = 0;
				foreach (Point3D current in item)
				{
					pdfPoints[pointIndex++] = ToPdfPointFromXY(current.X, current.Y, unit, scale);
				}
				if (pdfPoints[0] == pdfPoints[pdfPoints.Length - 1])
				{
					gfx.DrawPolygon(xPen, pdfPoints);
				}
				else
				{
					gfx.DrawLines(xPen, pdfPoints);
				}
			}
		}
	}
}
