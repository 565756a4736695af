/*
 * Edits the selected drawing items inside one BeginChange/EndChange bracket per call. The edits
 * are: joining two curves with a short connecting segment at their shared corner, moving an item
 * to a fixed distance from a guide line, pulling one end of an item onto the nearest edge point of
 * another item, and splitting the items under a point. The methods read the selectedItems and
 * layers state of the partial class, and they call RefreshLayers or UpdateItem before closing the
 * bracket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class ClusterBuilder : ModelBase
    {
		/// <summary>
		/// Only the first two selected items are used; with fewer than two, an empty list is
		/// returned and no change bracket is opened.
		/// </summary>
		public List<DrawingItem> GetRoute( double radius )
		{
			// Check if there are two curves
			Boolean yes = true;
			if( selectedItems.Count < 2 )
				{ yes &= false; }

			if( yes == true )
			{
				return BuildRoute( selectedItems[0], selectedItems[1], radius );
			}

			return new List<DrawingItem>();
		}
		
		public List<DrawingItem> BuildRoute( DrawingItem first, DrawingItem second, double radius )
		{
			this.BeginChange();
			
			// First is the head only when its Anchor is the second item; otherwise second is the
			// head and the tail is whichever item remains.
			DrawingItem head, tail;
			if( first.Anchor == second )
				{ head = first; }
			else
				{ head = second; }
			
			if( head == first )
				{ tail = second; }
			else
				{ tail = first; }
			
			// When neither item points at the other, matching endpoints decide instead: equal
			// MaxCorners first flip the second item, then a first.Max to second.Min meeting makes
			// first the head and a first.Min to second.Max meeting makes second the head.
			if( first.Anchor != second && first.Parent != second )
			{
				if( first.MaxCorner == second.MaxCorner )
					{ second.Flip(); }
				
				if( first.MaxCorner == second.MinCorner )
					{ head = first; tail = second; }
				
				if( first.MinCorner == second.MaxCorner )
					{ head = second; tail = first; }
			}
			
			// The corner is the head's last point; the tail's last point gives the direction
			// leaving the corner.
			Point3D start = head.Points.First();
			Point3D corner = head.Points.Last();
			Point3D end = tail.Points.Last();
			// The old head/tail links are cleared here so that the new segment can be linked
			// between them below.
			head.Anchor = null;
			tail.Parent = null;
			
			List<DrawingItem> ix2 = new List<DrawingItem>();
			ix2.Add( head );
			// For two lines, p1 and p2 lie radius back from the corner toward start and toward
			// end, e.g. corner (0,0), start (10,0), end (0,10), radius 2 gives (2,0) and (0,2).
			// Other pairs come back as head and tail with no new segment.
			if( first.Transform == ElementKind.Line && second.Transform == ElementKind.Line )
			{
				Point3D p1 = VectorMath.Offset( corner, VectorMath.Direction( corner, start ), radius );
				Point3D p2 = VectorMath.Offset( corner, VectorMath.Direction( corner, end ), radius );
				head.MovePoint( 1, p1 );
				tail.MovePoint( 0, p2 );
				
				// The segment joins p1 to p2, takes the head's layer and is linked to both
				// neighbours, so the returned order is head, segment, tail.
				LineItem arc = new LineItem( StringDecoder.DecodeString3(1540053451), viewPort, true );
				arc.AddPoint( p1 );
				arc.AddPoint( p2 );
				arc.Finish();
				arc.Layer = head.Layer;
				arc.Relink( head );
				arc.Relink( tail );
				ix2.Add( arc );
			}
			ix2.Add( tail );
			
			this.RefreshLayers();
			
			this.EndChange();
			
			return ix2;
		}
		
		/// <summary>
		/// Angle 0 or 90 sets the guide direction through the reference's first point; the length
		/// of 10 only fixes that direction. Each moved point goes to its foot on the guide, then
		/// distance along foot-to-point, e.g. a horizontal guide through (0,0), point (5,3),
		/// distance 2 gives (5,2).
		/// </summary>
		public void SmoothPoints( Double distance, Boolean vertical )
		{
			Double angle = 0;
			if( vertical == true )
				{ angle = 90; }
			
			DrawingItem reference = this.selectedItems[0];
			DrawingItem target = this.selectedItems[1];
			this.BeginChange();
			
			Line2 guide = null;
			
			if( target is LineEntity || target is ArcShape4 )
			{
				guide = new Line2( reference.Points[0], VectorMath.Offset(reference.Points[0], angle, 10) );
				Line2 perpendicular = guide.PerpendicularThrough(target.Points[0]);
				Point3D foot = guide.IntersectWith(perpendicular);
				target.MovePoint(0, VectorMath.Offset(foot, VectorMath.Direction(foot, target.Points[0]), distance));
			}
			else if( target is CircleShape )
			{
				Line2 perpendicular;
				Point3D foot;

				// The radius is read before the move and written back afterward, so the circle
				// keeps its size.
				Double radius = (target as CircleShape).Radius;
				guide = new Line2( reference.Points[0], VectorMath.Offset(reference.Points[0], angle, 10) );
				perpendicular = guide.PerpendicularThrough(target.Points[0]);
				foot = guide.IntersectWith(perpendicular);
				target.MovePoint(0, VectorMath.Offset(foot, VectorMath.Direction(foot, target.Points[0]), distance));
				DrawingItem circle = target;
				
				if( circle is CircleShape )
				{
					(circle as CircleShape).Radius = radius;
				}
			}
			else if( target is ItemGroup )
			{
				// A group is placed by its bounds centre, and only its last vertex is moved to the
				// computed position.
				Rect bounds = target.ComputeBounds2();
				
				Point3D center = new Point3D(
					bounds.X + bounds.Width/2,
					bounds.Y + bounds.Height/2,
					0 );
				
				guide = new Line2( reference.Points[0], VectorMath.Offset(reference.Points[0], angle, 10) );
				Line2 perpendicular = guide.PerpendicularThrough(center);
				Point3D foot = guide.IntersectWith(perpendicular);
				target.MovePoint( target.VertexCount()-1, VectorMath.Offset(foot, VectorMath.Direction(foot, center), distance) );
			}
			else
			{
				// Any other item type has every point projected and offset separately, keeping
				// each on its own side of the guide.
				guide = new Line2( reference.Points[0], VectorMath.Offset(reference.Points[0], angle, 10) );
				Int32 index = 0;
				for( index = 0; index < target.Points.Count ; index++ )
				{
					Line2 perpendicular = guide.PerpendicularThrough(target.Points[index]);
					Point3D foot = guide.IntersectWith(perpendicular);
					target.MovePoint( index, VectorMath.Offset(foot, VectorMath.Direction(foot, target.Points[index]), distance) );
				}
			}
			
			this.UpdateItem(target);
			
			this.EndChange();
		}
		
		/// <summary>
		/// Returns null for a null or unchanged item. The chosen end is index 0 unless point is
		/// strictly nearer MaxCorner, in which case it is the last point.
		/// </summary>
		public DrawingItem FindClosestNode( DrawingItem item, Point3D point, Boolean split = false )
		{
			if( item == null ) { return null; }
			if( item.HasChanged == false ) { return null; }
			
			this.BeginChange();
			
			DrawingItem closest = null;
			Int32 index = 0;
			if( (VectorMath.Distance( point, item.MinCorner ) > VectorMath.Distance( point, item.MaxCorner )) )
				{ index = item.Points.Count-1; }
			
			Point3D nearest = new Point3D();
			Point3D end = item.Points[index];
			
			// Calc closest curve point and curve
			foreach( ShapeGroup2 layer in this.layers )
			{
				foreach( DrawingItem other in layer )
				{
					if( item == other ) { continue; }
					// These tests check item's own kind, so for an item of these kinds every other
					// item is skipped and the result is null.
					if( item.Transform == ElementKind.Dimension ) { continue; }
					if( item.Transform == ElementKind.Label ) { continue; }
					if( item.Transform == ElementKind.Hatch ) { continue; }
					if( item.Transform == ElementKind.Image ) { continue; }
					if( item.Transform == ElementKind.Text ) { continue; }
					if( item.Transform == ElementKind.Marker ) { continue; }
					if( item.Transform == ElementKind.Reference ) { continue; }
					
					List<Point3D> points = item.GetEdgePoints( other, index );
					foreach( Point3D candidate in points )
					{
						// A candidate counts only when item.BinaryIO is false and other.BinaryIO
						// is true for it. The first such candidate is always taken, and later ones
						// only when nearer to the chosen end.
						if( item.BinaryIO(candidate) == true )
						{
						}
						else if( other.BinaryIO(candidate) == false )
						{
						}
						else if( closest == null || (VectorMath.Distance( candidate, end ) < VectorMath.Distance( nearest, end )) )
						{
							nearest = candidate;
							closest = other;
						}
					}
				}
			}
			
			if( closest == null )
			{
				this.EndChange();
				return null;
			}
			
			// When split is true, the item itself is unlinked and its end is moved; for an arc,
			// point 1 is reset to the centre saved before the move. The method then returns null
			// even though the edit succeeded.
			if( split == true )
			{
				this.Unlink( item );
				Point3D center = new Point3D();
				
				if( item.Transform != ElementKind.Arc )
				{
				}
				else
				{
					center = (item as ArcItem).Center;
				}
				
				item.MovePoint( index, nearest );
				if( item.Transform == ElementKind.Arc )
				{
					item.MovePoint( 1, center );
				}
				
				this.UpdateItem(item);
				this.EndChange();
				return null;
			}
			
			// Otherwise the original stays untouched and a moved clone is returned; this method
			// does not put the clone in a layer.
			DrawingItem copy = (DrawingItem) item.Clone();
			
			this.Unlink( copy );
			
			Point3D copyCenter = new Point3D();
			
			if( copy.Transform != ElementKind.Arc )
			{
			}
			else
			{
				copyCenter = (copy as ArcItem).Center;
			}
			
			copy.MovePoint( index, nearest );
			if( copy.Transform == ElementKind.Arc )
			{
				copy.MovePoint( 1, copyCenter );
			}
			
			this.EndChange();
			
			return copy;
		}
		
		public void SplitEdges( Point3D point )
		{
			this.BeginChange();
			
			// Collect the curves under the point
			List<DrawingItem> hits = new List<DrawingItem>();
			// Only layers that are visible and whose GetEnabled is false are searched.
			foreach( ShapeGroup2 layer in this.layers )
			{
				if( layer.GetVisible() == false ) { continue; }
				if( layer.GetEnabled() == true ) { continue; }
				
				foreach( DrawingItem item in layer )
				{
					if( item.HitTest(point) == false ) { continue; }
					if( item.Transform == ElementKind.Dimension ) { continue; }
					if( item.Transform == ElementKind.Label ) { continue; }
					if( item.Transform == ElementKind.Hatch ) { continue; }
					if( item.Transform == ElementKind.Image ) { continue; }
					if( item.Transform == ElementKind.Text ) { continue; }
					if( item.Transform == ElementKind.Marker ) { continue; }
					if( item.Transform == ElementKind.Reference ) { continue; }
					
					hits.Add(item);
				}
			}
			
			Point3D splitPoint = point;
			// With two or more hits, the split point is the crossing of the first two hits that
			// lies nearest the point, e.g. crossings (0,0) and (4,0) against (3,1) pick (4,0).
			// Otherwise the point itself is used.
			if( hits.Count > 1 )
			{
				DrawingItem firstHit = hits[0];
				DrawingItem secondHit = hits[1];
				List<Point3D> crossings = firstHit.GetIntersectionPoints( secondHit );
				
				if( crossings.Count > 0 )
				{
					splitPoint = crossings[0];
					for( Int32 i = 1; i < crossings.Count ; i++ )
					{
						// Find closest new point
						if( VectorMath.Distance( crossings[i], point ) < VectorMath.Distance( splitPoint, point ) )
						{
							splitPoint = crossings[i];
						}
					}
				}
			}
			
			for( Int32 i = 0; i < hits.Count ; i++ )
			{
				// Split the curve in two at the new point
				DrawingItem hit = hits[i];
				// A hit that yields pieces leaves its layer and the pieces join that layer. The
				// hit is removed from the list, and i = -1 restarts the scan from the shortened
				// list; pieces are not added, so they are never split again here.
				List<DrawingItem> parts = hit.SplitAt( splitPoint, true );
				
				if( parts.Count > 0 )
				{
					// Remove the curve and add new ones
					ShapeGroup2 owner = hit.Layer;
					hit.Layer = null;
					
					hits.Remove(hit);
					
					foreach( DrawingItem part in parts )
					{
						part.Layer = owner;
					}
					i = -1;
				}
			}
			this.RefreshLayers();
			
			this.EndChange();
		}
	}
}
