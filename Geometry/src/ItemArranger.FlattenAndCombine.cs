/*
 * Turns drawing items into planar outlines and regroups surface contours. BuildFaces gathers the
 * edges of every item's output face groups, cuts them with a plane and chains the cut segments
 * into contours. SplitComposites and FlattenNodes replace each multi-contour surface with one
 * single-contour surface per contour. CombineFragments does the reverse: it joins open contours
 * end to end and replaces every input surface with one surface per resulting outline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Documents;
using Microsoft.Win32;
using f = System.Windows.Forms;
using System.Drawing;
using System.Xml.Serialization;
using System.Drawing.Printing;
using Forms=System.Windows.Forms;
using System.ComponentModel.Design;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Remoting.Messaging;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Metadata;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Lifetime;
using System.IO.Ports;
using System.IO.Compression;
using System.CodeDom.Compiler;
using IronRuby;
using Microsoft;
using Microsoft.Scripting.Hosting;
using System.Dynamic;
using System.Management;
using SlimDX.Direct3D9;
using PdfSharp.Drawing;
using ICSharpCode.AvalonEdit.Editing;
using Geometry;
namespace Geometry
{
	public partial class ItemArranger : ModelBase
	{
		public List<Contour> BuildFaces(List<DrawingItem> items, Point3D planePoint, Point3D direction)
		{
			List<Contour> list = new List<Contour>();
			List<Edge2> list2 = new List<Edge2>();
			foreach (DrawingItem item in items)
			{
				List<FaceGroup> list3 = item.GetOutputs();
				if (list3 == null || list3.Count <= 0)
				{
					continue;
				}
				foreach (FaceGroup item2 in list3)
				{
					list2.AddRange(item2);
				}
			}
			Contour contour = new Contour();
			// The plane origin has fixed X and Y of 10, so planePoint only sets the plane's Z.
			Point3D origin = new Point3D(10.0, 10.0, PrintSettings.GetPointZ(ref planePoint, 642, 689));
			Vector3D normal = VectorMath.ToVector(direction);
			foreach (Edge2 item3 in list2)
			{
				Point3D[] array = item3.IntersectPlane(origin, normal, VectorMath.Perpendicular(normal), true);
				// Edges the plane misses report null or empty hits and are skipped; otherwise the
				// first two points form one cut segment.
				if (item3.GetHits() == null)
				{
					continue;
				}
				if (item3.GetHits().Length <= 0)
				{
					continue;
				}
				contour.Add(new ArcEdge(array[0], array[1], null));
			}
			// Chained contours with fewer than three edges cannot enclose an area and are dropped
			// below, re-testing each slot after a removal.
			List<Contour> list4 = contour.ChainEdges();
			list.AddRange(list4);
			for (int index = 0; index < list.Count; index++)
			{
				if (list[index].Count >= 3)
				{
					continue;
				}
				list.RemoveAt(index--);
			}
			return list;
		}

		/// <summary>
		/// Parts take the current layer, not the source surface's layer, and the sources are
		/// removed only after the loop.
		/// </summary>
		public List<DrawingItem> SplitComposites()
		{
			List<DrawingItem> list = new List<DrawingItem>();
			List<DrawingItem> list2 = new List<DrawingItem>(items);
			for (int i = 0; i < list2.Count; i++)
			{
				if (list2[i].Transform == ElementKind.Surface)
				{
					continue;
				}
				list2.RemoveAt(i--);
			}
			List<DrawingItem> list3 = null;
			if (list2.Count > 0)
			{
				list3 = new List<DrawingItem>();
				foreach (DrawingItem item in list2)
				{
					SurfaceModel surface = (SurfaceModel)item;
					// A surface with zero or one contour is returned unchanged and is not removed.
					if (surface.Points.Count <= 1)
					{
						list.Add(surface);
						continue;
					}
					foreach (Contour item2 in surface.Points)
					{
						SurfaceModel part = new SurfaceModel(StringDecoder.DecodeString2(1906432652), document, true);
						part.Points.Add(item2);
						part.Color = GetCurrentLayer().GetColor();
						_ = part.Width;
						part.SetReady(true);
						part.Layer = GetCurrentLayer();
						list.Add(part);
					}
					list3.Add(surface);
				}
			}
			if (list3 != null)
			{
				RemoveItems(list3);
			}
			return list;
		}

		public List<DrawingItem> FlattenAll()
		{
			return FlattenNodes(items);
		}

		public List<DrawingItem> FlattenSingle(DrawingItem item)
		{
			List<DrawingItem> list = new List<DrawingItem>();
			list.Add(item);
			return FlattenNodes(list);
		}

		/// <summary>
		/// Non-surface nodes are ignored and not returned. For example, a surface with three
		/// contours yields three new surfaces on its own layer and is then removed.
		/// </summary>
		public List<DrawingItem> FlattenNodes(List<DrawingItem> nodes)
		{
			List<DrawingItem> list = new List<DrawingItem>();
			foreach (DrawingItem item in nodes)
			{
				if (item.Transform == ElementKind.Surface)
				{
					list.Add(item);
				}
			}
			List<DrawingItem> list2 = new List<DrawingItem>();
			foreach (DrawingItem item2 in list)
			{
				SurfaceModel surface = (SurfaceModel)item2;
				if (surface.Points.Count <= 1)
				{
					list2.Add(item2);
					continue;
				}
				foreach (Contour item3 in surface.Points)
				{
					SurfaceModel part = new SurfaceModel(StringDecoder.DecodeString(540082149), document, true);
					part.Points.Add(item3);
					part.Color = GetCurrentLayer().GetColor();
					_ = part.Width;
					part.SetReady(true);
					part.Layer = surface.Layer;
					list2.Add(part);
				}
				RemoveItem(surface);
			}
			return list2;
		}

		public List<DrawingItem> CombineAll()
		{
			return CombineFragments(items);
		}

		/// <summary>
		/// Merges the surface contours of the given items into connected outlines. Contours whose
		/// first start meets their last end, and lone large-arc contours, bypass joining and are
		/// emitted as they are. Every surface in the input is removed and one new surface per
		/// outline is returned.
		/// </summary>
		public List<DrawingItem> CombineFragments(List<DrawingItem> fragments)
		{
			List<Contour> list = new List<Contour>();
			List<Contour> list2 = new List<Contour>();
			List<DrawingItem> list3 = new List<DrawingItem>();
			foreach (DrawingItem item in fragments)
			{
				if (item.Transform == ElementKind.Surface)
				{
					list.AddRange(((SurfaceModel)item).Points);
					list3.Add(item);
				}
			}
			// Closed and lone large-arc contours are set aside in list2, so the joining pass only
			// sees open chains.
			for (int i = 0; i < list.Count; i++)
			{
				Contour contour = list[i];
				bool isSingleArc = contour.Count == 1 && contour[0].IsLargeArc;
				bool isClosed = contour.Count > 1 && PathBuilder2.PointsEqual(contour[0].StartPoint, contour[contour.Count - 1].EndPoint, 658, 750);
				if (!isSingleArc && !isClosed)
				{
					continue;
				}
				list2.Add(contour);
				list.RemoveAt(i--);
			}
			// Empty contours are dropped because the joining pass reads GetFirst and GetLast on
			// every contour.
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].Count == 0)
				{
					list.RemoveAt(i--);
				}
			}
			// Each pass merges the first pair whose endpoints meet within Tolerances.Epsilon, then
			// restarts from the first contour by setting j to -1. Every merge removes one contour,
			// so the loop ends once no pair touches.
			for (int j = 0; j < list.Count; j++)
			{
				for (int k = 0; k < list.Count; k++)
				{
					if (j == k)
					{
						continue;
					}
					if (VectorMath.Distance(list[j].GetLast().EndPoint(), list[k].GetFirst().StartPoint()) < Tolerances.Epsilon)
					{
						list[j].AddRange(list[k]);
						list.RemoveAt(k);
						j = -1;
						break;
					}
					// End meets end: k is reversed and appended. For example, j runs (0,0)→(1,0)
					// and k runs (2,0)→(1,0), which gives (0,0)→(2,0).
					if (VectorMath.Distance(list[j].GetLast().EndPoint(), list[k].GetLast().EndPoint()) < Tolerances.Epsilon)
					{
						list[k].ReverseDirection(true);
						list[j].AddRange(list[k]);
						list.RemoveAt(k);
						j = -1;
						break;
					}
					// Start meets end: j is appended to k, and k survives.
					if (VectorMath.Distance(list[j].GetFirst().StartPoint(), list[k].GetLast().EndPoint()) < Tolerances.Epsilon)
					{
						list[k].AddRange(list[j]);
						list.RemoveAt(j);
						j = -1;
						break;
					}
					// Start meets start: j is reversed so that its old start becomes its end, then
					// k follows.
					if (VectorMath.Distance(list[j].GetFirst().StartPoint(), list[k].GetFirst().StartPoint()) < Tolerances.Epsilon)
					{
						list[j].ReverseDirection(true);
						list[j].AddRange(list[k]);
						list.RemoveAt(k);
						j = -1;
						break;
					}
				}
			}
			// All source surfaces are removed, including those whose contours were only set aside.
			RemoveItems(list3);
			list2.AddRange(list);
			List<DrawingItem> list4 = new List<DrawingItem>();
			foreach (Contour contour in list2)
			{
				// Each edge's start is snapped to the previous edge's end, and the first edge's
				// start to the last edge's end. Consecutive edges then share exact points and the
				// outline is joined back to its start.
				if (contour.Count > 1)
				{
					for (int l = 0; l < contour.Count - 1; l++)
					{
						contour[l + 1].StartPoint(contour[l].EndPoint());
					}
					contour[0].StartPoint(contour.GetLast().EndPoint());
				}
				SurfaceModel model = new SurfaceModel(StringDecoder.DecodeString5(1434660460), document, true);
				model.Points.Add(contour);
				model.Color = GetCurrentLayer().GetColor();
				_ = model.Width;
				model.SetReady(true);
				// Outlines go on defaultLayer whatever their source layers were.
				model.Layer = defaultLayer;
				list4.Add(model);
			}
			return list4;
		}

		/// <summary>
		/// Passes the whole item collection and scale to BuildShapes.
		/// </summary>
		public List<DrawingItem> ApplyScale(double scale)
		{
			return BuildShapes(items, scale);
		}
	}
}
