/*
 * Operations on the current selection, refreshed once when empty and skipped if it stays empty.
 * The arrange methods translate by a vector of negated values read from the selection's bounds.
 * UpdateLayoutCentered and SplitByKind derive one origin point from the bounds and apply it to
 * every node in every layer of Parts, then recompute bounds and raise change events. The three
 * Filter overrides gather contour outlines, run one OutlineClipper operation, wrap each result in
 * a new ContourSet on ActiveChild, and remove the source contours.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using PririTra.Script;

namespace Geometry
{
	public partial class PanelBuilder : CadObject
	{
		public void ArrangeLeading()
		{
			// Selection is refreshed only when empty; the second check then skips all work if
			// refreshing found nothing.
			if (Selected.Count == 0)
			{
				RefreshSelection();
			}
			if (Selected.Count != 0)
			{
				Rect3D rect3D = GetBounds(Selected);
				// Each component is the negation of a value read from the selection bounds; for Z
				// the bounds size is added to that value first.
				Vector3D vector3D = new Vector3D(-ChartPanel.SelectAxis(ref rect3D, 48, 12), -ChartPanel.SelectAxis(ref rect3D, 369, 332), -(ChartPanel.SelectAxis(ref rect3D, 899, 957) + Shape.GetSizeZ(ref rect3D, 463, 454)));
				TranslateBy(vector3D);
				ClearSelection();
			}
		}

		public void ArrangeTrailing()
		{
			if (Selected.Count == 0)
			{
				RefreshSelection();
			}
			if (Selected.Count != 0)
			{
				Rect3D rect3D = GetBounds(Selected);
				// For Z, rect3D.Z + SizeZ is the far Z face of the bounds; with Z = 2 and SizeZ =
				// 3 the vector's Z component is -5.
				Vector3D vector3D = new Vector3D(-(ChartPanel.SelectAxis(ref rect3D, 90, 102) + ValueConverter.GetSizeX(ref rect3D, 65, 73)), -(ChartPanel.SelectAxis(ref rect3D, 853, 872) + ScriptWindow.GetSizeY(ref rect3D, 152, 200)), -(rect3D.Z + rect3D.SizeZ));
				TranslateBy(vector3D);
				ClearSelection();
			}
		}

		public void RefreshBounds()
		{
			if (Selected.Count == 0)
			{
				RefreshSelection();
			}
			if (Selected.Count != 0)
			{
				UpdateLayoutCentered(Selected);
			}
		}

		/// <summary>
		/// Only the items' bounds feed the origin; the point is then applied to every node in
		/// Parts, not just the items.
		/// </summary>
		public void UpdateLayoutCentered(List<PathNode> items)
		{
			OnRendered();
			Rect3D rect3D = GetBounds(items);
			// Z is a bounds value plus half the Z size; a value of 4 with size 6 gives an origin Z
			// of 7.
			Point3D origin = new Point3D(0.0, 0.0, ChartPanel.SelectAxis(ref rect3D, 285, 291) + Shape.GetSizeZ(ref rect3D, 737, 744) / 2.0);
			foreach (Layer3 layer in Parts)
			{
				foreach (PathNode item in layer)
				{
					item.AddPoint(origin);
					item.Invalidate();
				}
			}
			// Bounds are recomputed after all nodes change, so the cached bounds field matches
			// Parts before listeners are notified.
			Parts.UpdateBounds();
			bounds = Parts.GetBounds3D();
			OnChanged(EventArgs.Empty);
			OnMeasured();
		}

		public void ScheduleUpdate()
		{
			if (Selected.Count == 0)
			{
				RefreshSelection();
			}
			if (Selected.Count != 0)
			{
				SplitByKind(Selected);
			}
		}

		/// <summary>
		/// Same flow as UpdateLayoutCentered, but the origin sits on X and each node gets SetPoint
		/// rather than AddPoint.
		/// </summary>
		public void SplitByKind(List<PathNode> items)
		{
			OnRendered();
			Rect3D rect3D = GetBounds(items);
			// A value of 10 with an X size of 4 gives an origin X of 12.
			Point3D origin = new Point3D(ChartPanel.SelectAxis(ref rect3D, 937, 917) + ValueConverter.GetSizeX(ref rect3D, 233, 225) / 2.0, 0.0, 0.0);
			foreach (Layer3 layer in Parts)
			{
				foreach (PathNode item in layer)
				{
					item.SetPoint(origin);
					item.Invalidate();
				}
			}
			Parts.UpdateBounds();
			bounds = Parts.GetBounds3D();
			OnChanged(EventArgs.Empty);
			OnMeasured();
		}

		/// <summary>
		/// Same path as ScheduleUpdate: both run SplitByKind on the selection.
		/// </summary>
		public void ReflowItems()
		{
			if (Selected.Count == 0)
			{
				RefreshSelection();
			}
			if (Selected.Count != 0)
			{
				SplitByKind(Selected);
			}
		}

		public override List<PathNode> FilterNodes(List<PathNode> items)
		{
			OnRendered();
			List<PathNode> list = new List<PathNode>();
			List<PathNode> createdNodes = new List<PathNode>();
			List<Polygon2> outlines = new List<Polygon2>();
			double z = 0.0;
			// Only contour nodes contribute outlines, and only they are queued for removal; other
			// kinds are left alone.
			foreach (PathNode node in items)
			{
				if (node.GetAnchor() == ShapeKind.Contour)
				{
					outlines.AddRange(MeshExtensions.ProjectItems((node as ContourSet).GetViewBounds()));
					list.Add(node);
				}
			}
			// With no contours an empty list is returned and nothing is removed.
			if (outlines.Count == 0)
			{
				return createdNodes;
			}
			// One z value, read from the start point of the first outline's first segment, is
			// later given to every result.
			Point3D start = outlines[0][0].GetStartPoint();
			z = PageSummaryComparer.GetZ(ref start, 873, 772);
			// Outlines get 0.0 before clipping, and each result gets z afterwards.
			MeshExtensions.ApplyValueToAll(outlines, 0.0);
			outlines = OutlineClipper.CollectSegments(outlines);
			if (outlines.Count > 0)
			{
				foreach (Polygon2 item in outlines)
				{
					item.TransformSegments(z);
					// Each result polygon becomes its own ContourSet with the builder's Style and
					// the active child's fill color.
					ContourSet assembly = new ContourSet(StringDecoder.DecodeString4(978986909), Style, true);
					assembly.GetViewBounds().Add(item);
					assembly.SetFillColor(ActiveChild.FillColor);
					assembly.GetAnchor();
					assembly.SetLoaded(true);
					assembly.ApplyHostCanvas(ActiveChild);
					createdNodes.Add(assembly);
				}
			}
			// Source contours are removed only after all replacements are built; the new nodes are
			// returned to the caller.
			ClearSelection();
			RemoveItemsFrom(list);
			OnMeasured();
			return createdNodes;
		}

		public override List<PathNode> FilterPrimitives(List<PathNode> items)
		{
			OnRendered();
			List<PathNode> list = new List<PathNode>();
			List<PathNode> createdNodes = new List<PathNode>();
			List<Polygon2> outlines = new List<Polygon2>();
			List<Polygon2> baseOutlines = new List<Polygon2>();
			double z = 0.0;
			foreach (PathNode node in items)
			{
				if (node.GetAnchor() == ShapeKind.Contour)
				{
					outlines.AddRange(MeshExtensions.ProjectItems((node as ContourSet).GetViewBounds()));
					list.Add(node);
				}
			}
			if (outlines.Count == 0)
			{
				return createdNodes;
			}
			Point3D start = outlines[0][0].GetStartPoint();
			z = PageSummaryComparer.GetZ(ref start, 521, 612);
			MeshExtensions.ApplyValueToAll(outlines, 0.0);
			// The first outline is the base and all others are subtracted from it; for outlines A,
			// B and C the call is SubtractPolygons([A], [B, C]).
			baseOutlines.Add(outlines[0]);
			outlines.RemoveAt(0);
			outlines = OutlineClipper.SubtractPolygons(baseOutlines, outlines);
			if (outlines.Count > 0)
			{
				foreach (Polygon2 item in outlines)
				{
					item.TransformSegments(z);
					ContourSet assembly = new ContourSet(StringDecoder.DecryptString2(920046895), Style, true);
					assembly.GetViewBounds().Add(item);
					assembly.SetFillColor(ActiveChild.FillColor);
					assembly.GetAnchor();
					assembly.SetLoaded(true);
					assembly.ApplyHostCanvas(ActiveChild);
					createdNodes.Add(assembly);
				}
			}
			ClearSelection();
			RemoveItemsFrom(list);
			OnMeasured();
			return createdNodes;
		}

		public override List<PathNode> FilterGroups(List<PathNode> items)
		{
			OnRendered();
			List<PathNode> list = new List<PathNode>();
			List<PathNode> createdNodes = new List<PathNode>();
			List<Polygon2> outlines = new List<Polygon2>();
			double z = 0.0;
			foreach (PathNode node in items)
			{
				if (node.GetAnchor() == ShapeKind.Contour)
				{
					outlines.AddRange(MeshExtensions.ProjectItems((node as ContourSet).GetViewBounds()));
					list.Add(node);
				}
			}
			if (outlines.Count == 0)
			{
				return createdNodes;
			}
			Point3D start = outlines[0][0].GetStartPoint();
			z = PageSummaryComparer.GetZ(ref start, 397, 480);
			MeshExtensions.ApplyValueToAll(outlines, 0.0);
			// Here all outlines go through Simplify as one group.
			outlines = OutlineClipper.Simplify(outlines);
			if (outlines.Count > 0)
			{
				foreach (Polygon2 item in outlines)
				{
					item.TransformSegments(z);
					ContourSet assembly = new ContourSet(StringDecoder.DecodeString2(417595552), Style, true);
					assembly.GetViewBounds().Add(item);
					assembly.SetFillColor(ActiveChild.FillColor);
					assembly.GetAnchor();
					assembly.SetLoaded(true);
					assembly.ApplyHostCanvas(ActiveChild);
					createdNodes.Add(assembly);
				}
			}
			ClearSelection();
			RemoveItemsFrom(list);
			OnMeasured();
			return createdNodes;
		}
	}
}
