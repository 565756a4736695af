/*
 * Answers geometric questions about a contour stored as an ordered list of edges: whether a point
 * lies in it, which edge holds a point or a travelled distance, and what remains after trimming a
 * length from either end. It also handles bounds, rotation and binary round-tripping.
 * FindIndexAtDistance and the two Take methods walk the edges in order, summing each Length()
 * until the target falls inside one edge, then split that edge with DivideByLength. ContainsPoint
 * first tests each edge's own arc region and only then falls back to an even-odd ray test over
 * edge start points.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry{
    public partial class Contour : List<ArcEdge>{
        public bool ContainsPoint(Point3D point){
            foreach(var edge in this){
                // A point equal to either endpoint of any edge counts as contained, before any
                // area test runs.
                if(point==edge.StartPoint()||point==edge.EndPoint())return true;
                if(edge.IsLargeArc&&VectorMath.Distance(edge.Center(),point)<=edge.Radius)return true;
                if(!edge.IsArc)continue;
                if(!(VectorMath.Distance(edge.Center(),point)<=edge.Radius))continue;

                // The point counts as contained if its angle from the centre lies strictly between
                // the start and end angles in the edge's direction. Each direction has two cases,
                // depending on whether the angular range wraps past the zero angle.
                double angle = VectorMath.Angle(edge.Center(),point);
                double startAngle = VectorMath.Angle(edge.Center(),edge.StartPoint());
                double endAngle = VectorMath.Angle(edge.Center(),edge.EndPoint());
                if(edge.IsClockwise){
                    if(startAngle<endAngle&&angle>startAngle&&angle<endAngle)return true;
                    if(startAngle>endAngle&&(angle<endAngle||angle>startAngle))return true;
                } else {
                    if(startAngle>endAngle&&startAngle>angle&&endAngle<angle)return true;
                    if(startAngle<endAngle&&(angle<startAngle||angle>endAngle))return true;
                }

                // Barycentric test against the triangle formed by the centre, start and end,
                // flattened to the XY plane. The point is inside when u>=0, v>=0 and u+v<1.
                Vector3D toStart = new Vector3D(edge.StartPoint().X-edge.Center().X,edge.StartPoint().Y-edge.Center().Y,0);
                Vector3D toEnd = new Vector3D(edge.EndPoint().X-edge.Center().X,edge.EndPoint().Y-edge.Center().Y,0);
                Vector3D toPoint = new Vector3D(point.X-edge.Center().X,point.Y-edge.Center().Y,0);

                double startStart = Vector3D.DotProduct(toStart,toStart);
                double startEnd = Vector3D.DotProduct(toStart,toEnd);
                double startPoint = Vector3D.DotProduct(toStart,toPoint);

                double endEnd = Vector3D.DotProduct(toEnd,toEnd);
                double endPoint = Vector3D.DotProduct(toEnd,toPoint);

                double inverse = 1.0/(startStart*endEnd-startEnd*startEnd);

                double u = (endEnd*startPoint-startEnd*endPoint)*inverse;
                double v = (startStart*endPoint-startEnd*startPoint)*inverse;

                if(u>=0&&v>=0&&u+v<1)return true;
            }

            // Even-odd ray casting over the start points of the edges. The temporary closing edge
            // adds the last edge's end point as a polygon vertex.
            bool inside = false;
            Add(new ArcEdge(GetLast().EndPoint(),GetFirst().StartPoint(),null));
            for(int i=0,j=Count-1;i<Count;j=i++){
                Point3D current = base[i].StartPoint();
                Point3D previous = base[j].StartPoint();
                // Toggles when a horizontal ray to the right of the point crosses the segment.
                // Example: point (0,0) with current (1,-1) and previous (1,1) gives a crossing at
                // x=1, and 0<1 flips inside.
                if((current.Y>point.Y)!=(previous.Y>point.Y)&&
                    point.X<(previous.X-current.X)*(point.Y-current.Y)/(previous.Y-current.Y)+current.X){
                    inside=!inside;
                }
            }
            // Drops the temporary closing edge so the contour's edges are unchanged for callers.
            RemoveAt(Count-1);
            return inside;
        }
        public int FindContainingIndex(Point3D point){
            for(int i=0;i<Count;i++){
                if(base[i].ContainsPoint(point))return i;
            }
            return -1;
        }
        /// <summary>
        /// Example: edge lengths 3 and 4 with distance 5 skip edge 0 (3 is not greater than 5),
        /// split edge 1 at 2, set point to that split and return 1. A distance at or beyond the
        /// total length returns -1 and leaves point unchanged.
        /// </summary>
        public int FindIndexAtDistance(double distance,ref Point3D point){
            if(Count==0)return -1;
            double covered=0;
            for(int i=0;i<Count;i++){
                if(covered+base[i].Length()>distance){
                    Contour parts = base[i].DivideByLength(distance-covered);
                    point=parts[0].EndPoint();
                    return i;
                }
                covered+=base[i].Length();
            }
            return -1;
        }
        public void OffsetAll(double elevation){
            foreach(ArcEdge edge in this){
                edge.SetElevation(elevation);
            }
        }
        /// <summary>
        /// Expects an Int32 edge count followed by that many edges, matching WriteTo. Edges are
        /// appended to any the contour already holds.
        /// </summary>
        public void ReadFrom(BinaryReader reader){
            int count = reader.ReadInt32();
            for(int i=0;i<count;i++){
                var edge = new ArcEdge();
                edge.ReadFrom(reader);
                Add(edge);
            }
        }
        public void WriteTo(BinaryWriter writer){
            writer.Write(Count);
            foreach(ArcEdge edge in this){
                edge.WriteTo(writer);
            }
        }

        public void Reset(){
            bounds = Rect.Empty;
            foreach(ArcEdge edge in this){
                edge.ResetBounds();
            }
        }
        public List<Contour> SplitFront(double length)
        {
            BoundsMerger merger = new BoundsMerger();
            merger.ProcessSegment(this, length);
            return merger.Kept();
        }
        public List<Contour> SplitBack(double length) {
            BoundsMerger merger = new BoundsMerger();
            merger.ProcessSegmentReverse(this, length);
            return merger.Discarded();
        }
        public Outline ToChain(){
            Outline outline = new Outline();

            outline.WriteClosed(IsClosed);
            outline.WriteTag(tag);

            foreach(ArcEdge edge in this){
                outline.AddLast(edge);
            }

            return outline;
        }
        public void Rotate(double angle){
            Matrix3D matrix = Matrix3D.Identity;
            // The rotation is about the Z axis, and the WPF Quaternion constructor takes the angle
            // in degrees.
            matrix.Rotate(new Quaternion(new Vector3D(0, 0, 1),angle));
            foreach(ArcEdge edge in this){
                edge.Transform(matrix);
            }
        }
        public Rect ReadBounds(){
            return this.GetBounds();
        }
        /// <summary>
        /// Requires at least one edge, since the first edge's bounds seed the union.
        /// </summary>
        public Rect GetBounds(){
            Rect result = this[0].Bounds();
            bool first = false;
            foreach(ArcEdge edge in this){
                if(!first){ first = true; continue;}
                result.Union(edge.ComputeBounds());
            }
            return result;
        }
        /// <summary>
        /// Returns what remains after removing the first length units. Example: lengths 3 and 4
        /// with length 5 skip edge 0, split edge 1 at 2 and keep its second part, leaving 2 units.
        /// A length at or beyond the total copies every edge into a new contour.
        /// </summary>
        public Contour TakeLength(double length){
            Contour result = new Contour();
            if(length<TotalLength()){
                int index=0;
                ArcEdge edge = null;
                double covered=0;
                for(;index<Count&&covered<length;index++){
                    edge = this[index];
                    if(edge.Length()>length-covered){
                        Contour parts = edge.DivideByLength(length-covered);
                        if(parts.Count>1)result.Add(parts[1]);
                        // break skips the loop's own increment, so index is advanced here to avoid
                        // re-adding the split edge whole.
                        index++;
                        break;
                    }
                    covered+=edge.Length();
                }
                for(;index<Count;index++){
                    result.Add(this[index]);
                }
                return result;
            }
            result.AddRange(this);
            return result;
        }
        /// <summary>
        /// Returns what remains after removing the last length units, built back to front with
        /// AddFirst. Example: lengths 3 and 4 with length 5 consume edge 1, then split edge 0 at
        /// 3-1=2 and keep its first part. A length at or beyond the total returns this same
        /// contour, not a copy.
        /// </summary>
        public Contour TakeLengthFromEnd(double length){
            Outline result = new Outline();
            if(length<TotalLength()){
                int index = Count-1;
                ArcEdge edge = null;
                double covered=0;
                for(;index>=0&&covered<length;index--){
                    edge=this[index];
                    if(edge.Length()>length-covered){
                        Contour parts = edge.DivideByLength(edge.Length()-(length-covered));
                        if(parts.Count>0)result.AddFirst(parts[0]);
                        // Mirrors TakeLength: break skips the decrement, so the split edge is
                        // stepped past here.
                        index--;
                        break;
                    }
                    covered+=edge.Length();
                }
                for(;index>=0;index--){
                    result.AddFirst(this[index]);
                }
                return result.ToContour();
            }
            return this;
        }
    }
}
