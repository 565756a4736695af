using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// Контур, состоящий из соединенных между собой отрезков и дуг ArcEdge.
    /// </summary>
    public class Outline : LinkedList<ArcEdge>
    {
        /// <summary>
        /// Флаг замкнутости контура
        /// </summary>
        protected bool Closed;

        /// <summary>
        /// Вспомогательный объект-контейнер для доп. параметров.
        /// </summary>
        protected object TagValue;

        /// <summary>
        /// возвращает флаг замкнутости контура
        /// </summary>
        /// <returns></returns>
        public bool ReadClosed()
        {
            return Closed;
        }

        /// <summary>
        /// устанавливает флаг замкнутости контура
        /// </summary>
        /// <returns></returns>
        public void WriteClosed(bool closed)
        {
            this.Closed = closed;
        }

        /// <summary>
        /// Возвращает объект-контейнер для доп. параметров
        /// </summary>
        /// <returns></returns>
        public object ReadTag()
        {
            return this.TagValue;
        }

        /// <summary>
        /// Устанавливает объект-контейнер для доп. параметров
        /// </summary>
        /// <returns></returns>
        public void WriteTag( object tag)
        {
            this.TagValue = tag;
        }

        /// <summary>
        /// Свойство области охвата.
        /// Прямоугольник, ограничивающий весь contour
        /// </summary>
        private Rect coverLine;

        public Outline()
        {
            coverLine = Rect.Empty;
        }

        /// <summary>
        /// Свойство области охвата.
        /// Прямоугольник, ограничивающий весь contour
        /// </summary>
        /// <returns>Rect</returns>
        public Rect ReadBounds()
        {
            // Bounds are computed lazily and cached; after a segment is added, removed or changed,
            // UpdateBounds must be called or the old rectangle is returned. An empty outline
            // returns Rect.Empty.
            if (coverLine.IsEmpty && this.Count > 0)
            {
                // Seeding from the first segment instead of unioning into Rect.Empty keeps the
                // loop to Count - 1 unions.
                coverLine = this.First.Value.Bounds();
                for (LinkedListNode<ArcEdge> node = this.First.Next; node != null; node = node.Next)
                {
                    coverLine.Union(node.Value.Bounds());
                }
            }
            return coverLine;
        }

        /// <summary>
        /// Создает копию контура с копиями всех участков
        /// </summary>
        /// <returns>копия контура</returns>
        public Outline CloneOutline()
        {
            Outline copy = new Outline();
            copy.WriteClosed(this.ReadClosed());
            // The tag object is shared by reference with the copy, while each segment is cloned.
            copy.WriteTag(TagValue);
            foreach (ArcEdge item in this)
            {
                copy.AddLast(item.Clone());
            }
            return copy;
        }

        /// <summary>
        /// Преобразует контур в список участков Contour
        /// </summary>
        /// <returns>Contour</returns>
        public Contour ToContour()
        {
            // Unlike CloneOutline, the Contour holds the same ArcEdge instances, so edits to its
            // segments show up in this outline.
            Contour contour = new Contour(Count);
            contour.IsClosed = this.ReadClosed();
            contour.Tag = TagValue;
            for (LinkedListNode<ArcEdge> node = First; node != null; node = node.Next)
            {
                contour.Add(node.Value);
            }
            return contour;
        }

        /// <summary>
        /// Возвращает True, если обход контура осуществляется по часовой стрелке
        /// </summary>
        /// <returns></returns>
        public bool ReadClockwise()
        {
            // A single full-circle arc has coincident start and end points, so the shoelace sum
            // would be zero; its own direction flag is used instead.
            if (this.Count == 1 && this.First.Value.IsLargeArc)
                return (this.First.Value.IsClockwise);
            // Negative area means clockwise, so a zero-area outline reports counter-clockwise.
            return (ComputeSignedArea() < 0);
        }

        /// <summary>
        /// Меняет направление обхода контура, если оно не совпадает с заданным.
        /// </summary>
        /// <returns></returns>
        public void WriteClockwise(bool flag)
        {
            if (ReadClockwise() != flag)
            {
                Reverse(true);
            }
        }

        /// <summary>
        /// Вычисляет ориентированную площадь контура.
        /// <para> Если значение отрицательное, то обход контура идет по часовой стрелке.</para>
        /// </summary>
        /// <returns>значение площади контура</returns>
        public double ComputeSignedArea()
        {
            // This branch always returns a positive value, whatever the circle's direction;
            // callers must not read its sign as a winding.
            if (this.Count == 1 && this.First.Value.IsLargeArc)
                return First.Value.Radius * First.Value.Radius * Math.PI;

            double area = 0.0;
            for (LinkedListNode<ArcEdge> node = this.First; node != null; node = node.Next)
            {
                ArcEdge item = node.Value;
                if (item.IsLine())
                {
                    area += item.StartPoint().X * item.EndPoint().Y;
                    area -= item.EndPoint().X * item.StartPoint().Y;
                }
                else
                {
                    // An arc contributes as two chords through the point from Bounds2, so the area
                    // is approximate. For a line from (0,0) to (2,0) then (2,0) to (2,2), the
                    // terms give 0 and 4.
                    Point3D mid = item.Bounds2();
                    area += item.StartPoint().X * mid.Y;
                    area -= mid.X * item.StartPoint().Y;
                    area += mid.X * item.EndPoint().Y;
                    area -= item.EndPoint().X * mid.Y;
                }
            }
            // The shoelace sum is twice the signed area, so it is halved.
            return area / 2.0;
        }

        /// <summary>
        /// Меняет порядок участков контура на обратный.
        /// </summary>
        public void Reverse(bool reverseEdges = true)
        {
            // Nodes cannot be moved back into this list while they still belong to it, so the
            // values are collected into a temporary list first and the outline is then refilled.
            Outline reversed = new Outline();
            for (LinkedListNode<ArcEdge> node = Last; node != null; node = node.Previous)
            {
                // Each segment object is reversed in place, so any other holder of these segments,
                // such as a Contour made by ToContour, sees them reversed as well.
                node.Value.Reverse(reverseEdges);
                reversed.AddLast(node.Value);
            }
            Clear();
            for (LinkedListNode<ArcEdge> node = reversed.First; node != null; node = node.Next)
            {
                AddLast(node.Value);
            }
        }

        /// <summary>
        /// Проверяет, лежит ли точка внутри контура или на одной из его дуг
        /// </summary>
        /// <param name="point"></param>
        /// <returns>true or false</returns>
        public bool SplitAt(Point3D point)
        {
            foreach (ArcEdge item in this)
            {
                // A full-circle arc counts any point within its radius, including its boundary, as
                // inside.
                if (item.IsLargeArc && VectorMath.Distance(item.Center(), point) <= item.Radius)
                    return true;

                // For a partial arc, a point inside the sector between its start and end angles
                // counts as inside. The angle tests depend on the direction, and the wrap-around
                // case covers a sweep through angle zero.
                if (item.IsArc && VectorMath.Distance(item.Center(), point) <= item.Radius
                    && VectorMath.Contains(item.Bounds(), point))
                {
                    double angle = VectorMath.Angle(item.Center(), point);
                    double angleStart = VectorMath.Angle(item.Center(), item.StartPoint());
                    double angleEnd = VectorMath.Angle(item.Center(), item.EndPoint());
                    if (item.IsClockwise)
                    {
                        if (angleStart < angleEnd && angle > angleStart && angle < angleEnd)
                            return true;
                        if (angleStart > angleEnd && (angle < angleEnd || angle > angleStart))
                            return true;
                    }
                    else
                    {
                        if (angleStart > angleEnd && angle < angleStart && angle > angleEnd)
                            return true;
                        if (angleStart < angleEnd && (angle < angleStart || angle > angleEnd))
                            return true;
                    }
                }
            }

            // проверка методом луча по вершинам контура
            bool inside = false;
            // A temporary closing segment makes the ray test also see the edge from the last end
            // point back to the first start point. It is removed before returning, so the list is
            // changed for the duration of the call, and the call needs at least one segment.
            AddLast(new ArcEdge(Last.Value.EndPoint(), First.Value.StartPoint(), null));
            LinkedListNode<ArcEdge> current = First;
            LinkedListNode<ArcEdge> previous = Last;
            while (current != null)
            {
                Point3D pc = current.Value.StartPoint();
                Point3D pp = previous.Value.StartPoint();
                // Ray test over the start points only, so arc bulges are ignored here. Edges with
                // exactly one end above the point's Y are counted, which keeps pp.Y - pc.Y nonzero
                // in the division.
                if ((pc.Y > point.Y) != (pp.Y > point.Y)
                    && point.X < (pp.X - pc.X) * (point.Y - pc.Y) / (pp.Y - pc.Y) + pc.X)
                {
                    inside = !inside;
                }
                previous = current;
                current = current.Next;
            }
            RemoveLast();
            return inside;
        }

        public bool OverlapsWith(Outline other)
        {
            return BoundsMerger.Merge(this, other);
        }

        /// <summary>
        /// Проверяет, лежит ли другой контур внутри этого
        /// </summary>
        public bool IsInside(Outline other)
        {
            if (Count == 0 || other.Count == 0)
                return false;
            // Only the first start point of the other outline is tested, so an outline that
            // crosses this one can still be reported as inside.
            return this.SplitAt(other.First.Value.StartPoint());
        }

        /// <summary>
        /// Преобразует контур в список точек
        /// </summary>
        public PointList ToPointList()
        {
            PointList points = new PointList();
            if (Count == 0)
                return points;
            // The first point is added once here, and each segment's polyline then skips its own
            // first point, which repeats the previous segment's end.
            points.Add(First.Value.StartPoint());
            foreach (ArcEdge item in this)
            {
                PointList polyline = item.ToPolyline();
                for (int i = 1; i < polyline.Count; i++)
                {
                    points.Add(polyline[i]);
                }
            }
            return points;
        }

        /// <summary>
        /// Сбрасывает область охвата контура и его участков
        /// </summary>
        public void UpdateBounds()
        {
            coverLine = Rect.Empty;
            foreach (ArcEdge item in this)
            {
                item.ResetBounds();
            }
        }

        public List<Outline> GroupOutlines(Outline other)
        {
            return new List<Outline>();
        }

        /// <summary>
        /// The slab cutter asks whether a corner lies in the slab box, faces included.
        /// </summary>
        internal static bool BoxContains(ref Rect3D box, Point3D point, int key1, int key2)
        {
            return box.Contains(point);
        }
    }
}
