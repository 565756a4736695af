/*
 * Turns surface items into merged surfaces and moves or rotates the current items. CreateElements
 * collects contours from source items whose Transform is Surface and merges them with
 * BoundsMerger.CollapseGroups. It then rebuilds one surface per resulting contour on the active
 * layer and removes the source surfaces. Translate and every Rotate variant build a Matrix3D and
 * hand it to ApplyTransform. The RotateAbout methods pivot on the bounding-box centre of `items`,
 * selecting everything first when nothing is selected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
	public partial class ItemArranger : ModelBase
	{
		/// <summary>
		/// Returns an empty list, with nothing removed, when no source item is a surface.
		/// </summary>
		public override List<DrawingItem> CreateElements(List<DrawingItem> source)
		{
			List<DrawingItem> result = new List<DrawingItem>();
			SurfaceModel surface = null;
			BeginChange();
			List<Contour> contours = new List<Contour>();
			List<DrawingItem> sourceSurfaces = new List<DrawingItem>();
			double offset = 0;
			Point3D firstPoint;
			foreach (DrawingItem item in source)
			{
				if (item.Transform != ElementKind.Surface)
					continue;

				contours.AddRange(MeshExtensions.ToAlternateList(((SurfaceModel)item).Points));

				sourceSurfaces.Add(item);
			}

			if (contours.Count == 0)
				return result;

			// The Z of the very first contour point is saved before the contours are processed and
			// is added back to every merged contour through OffsetAll.
			firstPoint = contours[0][0].GetFirst();
			offset = firstPoint.Z;
			MeshExtensions.ApplyScaleToAll(contours, 0);

			contours = BoundsMerger.CollapseGroups(contours);

			ClearSelection();

			if (contours.Count > 0)
			{
				// Each merged contour becomes its own surface, colored and layered from the active
				// layer.
				foreach (Contour contour in contours)
				{
					contour.OffsetAll(offset);
					surface = new SurfaceModel(StringDecoder.Decrypt(957506102), document, true);
					surface.Points.Add(contour);
					surface.Color = GetActiveLayer().GetColor();
					double width = surface.Width;
					surface.SetReady(true);
					surface.Layer = GetActiveLayer();
					result.Add(surface);
				}
			}

			ClearSelection();
			// Source surfaces are removed only after all replacements are built, so a failure
			// earlier leaves them in place.
			RemoveItems(sourceSurfaces);
			RefreshView();

			return result;
		}

		public void Translate(double x, double y, double z)
		{
			TranslateBy(new Vector3D(x, y, z));
		}

		/// <summary>
		/// Starts from an identity matrix, folds the offset vector into it, and applies the result
		/// once.
		/// </summary>
		public void TranslateBy(Vector3D offset)
		{
			Matrix3D matrix = ViewportController.GetIdentityMatrix(173, 157);
			PathTrace.ScaleMatrix(ref matrix, offset, 965, 992);
			ApplyTransform(matrix);
		}

		/// <summary>
		/// Brings the angle into the range 0 to 360 inclusive, so -30 becomes 330 and 750 becomes
		/// 30, while 360 stays 360.
		/// </summary>
		private double NormalizeAngle(double angle)
		{
			while (true)
			{
				if (angle >= 0)
					break;

				angle += 360;
			}

			while (true)
			{
				if (angle <= 360)
					break;

				angle -= 360;
			}

			return angle;
		}

		/// <summary>
		/// The angle is normalised and then used with the axis to build a quaternion that turns the
		/// matrix about `center`.
		/// </summary>
		public void Rotate(Vector3D center, Vector3D axis, double angle)
		{
			Matrix3D matrix = ViewportController.GetIdentityMatrix(205, 253);

			angle = NormalizeAngle(angle);

			Quaternion rotation = new Quaternion(axis, angle);
			LabelShape.RotateMatrix(ref matrix, rotation, (Point3D)center, 996, 1005);

			ApplyTransform(matrix);
		}

		public void RotateAboutZ(double angle)
		{
			angle = NormalizeAngle(angle);

			// An empty selection is replaced by everything; if the document is still empty there
			// is nothing to rotate.
			if (items.Count == 0)
				SelectAll();

			if (items.Count == 0)
				return;

			Rect3D bounds = GetBounds(items);

			// The pivot is the box midpoint, so bounds X=0 with SizeX=10 gives x=5.
			Vector3D center = new Vector3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);
			Rotate(center, new Vector3D(0, 0, 1), angle);
		}

		public void RotateAboutX(double angle)
		{
			angle = NormalizeAngle(angle);

			if (items.Count == 0)
				SelectAll();

			if (items.Count == 0)
				return;

			Rect3D bounds = GetBounds(items);

			Vector3D center = new Vector3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);

			Rotate(center, new Vector3D(1, 0, 0), angle);
		}

		public void RotateAboutY(double angle)
		{
			angle = NormalizeAngle(angle);

			if (items.Count == 0)
				SelectAll();

			if (items.Count == 0)
				return;

			Rect3D bounds = GetBounds(items);

			Vector3D center = new Vector3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);
			Rotate(center, new Vector3D(0, 1, 0), angle);
		}

		public void AddSampleShapes()
		{
			WindowHost line = new WindowHost(StringDecoder.DecodeString5(1434660390), document);
			line.Points.Add(new Point3D(10, 10, 10));
			line.Points.Add(new Point3D(20, 20, 10));
			line.Points.Add(new Point3D(20, 15, 40));
			line.Color = GradientSeries.GetPaletteColor(930, 974);
			line.Finish();
			GetActiveLayer().AddLast(line);

			SceneModel plane = new SceneModel(StringDecoder.ResolveString(1017064676), document);
			plane.Points.Add(new Point3D(-100, -100, 20));
			plane.Points.Add(new Point3D(100, -100, 20));
			plane.Points.Add(new Point3D(100, 100, 20));
			plane.Points.Add(new Point3D(-100, 100, 20));
			plane.Points.Add(new Point3D(-100, -100, 20));
			plane.Color = WindowLayoutSettings.MakeColor(128, 0, 255, 0, 175, 188);
			plane.SetReady(true);
			plane.Finish();

			GetActiveLayer().AddLast(plane);

			// Only the plane's first three corners form the triangle tested against the line's
			// three points.
			Point3D[] intersections = GeometryUtils.TriangleIntersections(plane.Points[0], plane.Points[1], plane.Points[2], line.Points[0], line.Points[1], line.Points[2]);

			// A segment is drawn only when exactly two intersection points come back.
			if (intersections.Length == 2)
			{
				SceneRenderer segment = new SceneRenderer(StringDecoder.DecodeString6(224054153), document);
				segment.Points.Add(intersections[0]);
				segment.Points.Add(intersections[1]);
				segment.Color = GradientSeries.GetPaletteColor(932, 966);
				segment.Finish();

				GetActiveLayer().AddLast(segment);
			}

			object[] message = { StringDecoder.DecryptString(1890623741) + GeometryUtils.SegmentPairIntersects(plane.Points[0], plane.Points[1], plane.Points[2], line.Points[0], line.Points[1], line.Points[2]) };
			Logger2.Write(message);
		}

		/// <summary>
		/// Expects at least one element, since it starts from elements[0]; every element's box, the
		/// first included, is then unioned in.
		/// </summary>
		public Rect3D GetBounds(List<DrawingItem> elements)
		{
			Rect3D bounds = elements[0].GetBounds3D2();

			foreach (DrawingItem element in elements)
				bounds.Union(element.GetBounds3D2());

			return bounds;
		}

		/// <summary>
		/// Forwards to SliceIntoLayers using the current `items`, passing every flag unchanged.
		/// </summary>
		public List<DrawingItem> AddSegment(Point3D start, Point3D end, double step, bool first, bool second, bool third = true)
		{
			return SliceIntoLayers(items, start, end, step, first, second, third);
		}
	}
}
