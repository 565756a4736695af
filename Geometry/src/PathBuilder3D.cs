/*
 * Builds a 3D toolpath drawing from a stream of pointer hit points, turning each move into a
 * cylinder mesh segment. ProcessPointerHit takes each point and either lengthens the last segment,
 * when the new point keeps its heading and height, or appends a new one through AddSegment. The
 * segment list is shared with ProcessUpdates, which refreshes every segment. List changes, buffer
 * updates and refreshes all take a Monitor lock on this instance. Dispose releases the segments
 * first, then the two device resources, then the base.
 */
namespace Geometry;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Media.Media3D;

public class PathBuilder3D : MillToolpath {
    
    private VertexBufferManager vertexBuffers;
    
    private BufferManager bufferManager;

    /// <summary>
    /// AddSegment adds only OrientedPoint instances, and ProcessPointerHit relies on this when it
    /// casts the last entry.
    /// </summary>
    private List<MeshBuilder3> segments;
    
    /// <summary>
    /// Holds the point from the most recent ProcessPointerHit call and serves as the start of the
    /// next new segment.
    /// </summary>
    private Point3D lastPoint;

    private Point3D previousPoint;

    public PathBuilder3D(D3DFontHost host) : 
        base(host) {
        this.segments = new List<MeshBuilder3>();
        this.vertexBuffers = host.CreateRenderTarget();
        this.bufferManager = host.CreateDeviceTexture();
    }
    
    /// <summary>
    /// The null checks and nulling let a second Dispose call skip the two device resources.
    /// </summary>
    public override void Dispose() {
        foreach (MeshBuilder3 entity in this.segments) {
            entity.Dispose();
        }
        if (this.vertexBuffers != null) {
            this.vertexBuffers.Dispose();
            this.vertexBuffers = null;
        }
        if (this.bufferManager != null) {
            this.bufferManager.DisposeAll();
            this.bufferManager = null;
        }
        base.Dispose();
    }
    
	public override void ApplyOffset(double x, double y, double z, double w) {
        base.ApplyOffset(x, y, z, w);
    }
    
    /// <summary>
    /// Refreshes segments under the same lock that AddSegment uses, so the list cannot grow during
    /// the loop; the base update runs only after the lock is released.
    /// </summary>
    protected override void ProcessUpdates() {
        bool lockTaken = false;
        try {
            Monitor.Enter(this, ref lockTaken);
            for (int i = 0; i < this.segments.Count; i++) {
                this.segments[i].Refresh();
            }
        }
        finally {
            if (lockTaken) {
                Monitor.Exit(this);
            }
        }
        base.ProcessUpdates();
    }
    
    protected override void ProcessPointerHit(Point3D point, bool skip) {
        OrientedPoint line;
        double a;
        double b;
        Vector3D direction;
        base.ProcessPointerHit(point, skip);
        if (!skip) {
            if (this.segments.Count <= 0) {
                // With no segments yet, a segment is added only if the point moves in X or Y, so a
                // change in Z alone draws nothing.
                if (this.lastPoint.X != point.X || this.lastPoint.Y != point.Y) {
                    this.AddSegment(this.lastPoint, point);
                }
            }
            else {
                line = (OrientedPoint)this.segments[this.segments.Count - 1];
                if (line.Position != point) {
                    double num = VectorMath.GetAngle(line.Position, VectorMath.ToPoint(line.Direction));
                    // A result of 360 is folded to 0, so headings of 360 and 0 compare as equal.
                    if (num == 360.0) {
                        a = 0.0;
                    }
                    else {
                        a = num;
                    }
                    double num2 = VectorMath.GetAngle(line.Position, point);
                    if (num2 == 360.0) {
                        b = 0.0;
                    }
                    else {
                        b = num2;
                    }
                    // The same heading with an unchanged Z means the move continues the last
                    // segment, so that segment is stretched to reach the new point instead of a
                    // new one being added.
                    if (a == b && this.lastPoint.Z == point.Z) {
                        line.Direction = VectorMath.ToVector(point);
                        direction = line.Direction;
                        direction.Normalize();
                        line.Configure(1, 1, VectorMath.GetDistance(line.Position, point), false);
                        line.MarkDirty();
                        // The buffer rebuild is locked so that it cannot overlap ProcessUpdates
                        // refreshing the same segment.
                        bool lockTaken = false;
                        try {
                            Monitor.Enter(this, ref lockTaken);
                            line.UpdateBuffers();
                        }
                        finally {
                            if (lockTaken) {
                                Monitor.Exit(this);
                            }
                        }
                    }
                    else if (this.lastPoint.X != point.X || this.lastPoint.Y != point.Y) {
                        this.AddSegment(this.lastPoint, point);
                    }
                }
            }
        }
        // Both stored points shift on every call, including calls where skip is true.
        this.previousPoint = this.lastPoint;
        this.lastPoint = point;
    }
    
    /// <summary>
    /// Sizes a cylinder segment from start to its distance from end and fills its buffers outside
    /// the lock. It then appends the segment under the lock, so ProcessUpdates never sees a segment
    /// that is not yet built.
    /// </summary>
    private void AddSegment(Point3D start, Point3D end) {
        OrientedPoint segment;
        segment = new OrientedPoint(this.vertexBuffers);
        segment.Position = start;
        segment.Direction = VectorMath.ToVector(end);
        Vector3D direction = segment.Direction;
        direction.Normalize();
        ((MeshBuilder3)(segment)).SetColor(MotionBridge.ResolveColor(239, 150));
        ((CylinderMeshBuilder)(segment)).SideCount = 1;
        ((CylinderMeshBuilder)(segment)).SegmentCount = 16;
        segment.Configure(1, 1, VectorMath.GetDistance(start, end), false);
        segment.MarkDirty();
        segment.UpdateBuffers();
        bool lockTaken = false;
        try {
            Monitor.Enter(this, ref lockTaken);
            this.segments.Add(segment);
        }
        finally {
            if (lockTaken) {
                Monitor.Exit(this);
            }
        }
    }
}
