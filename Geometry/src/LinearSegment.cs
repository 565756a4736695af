/*
 * Models a flat-ended cylinder whose edge is rounded with corner radius Height. halfSpan = radius
 * − Height is the flat part, and margin = Height is the fillet. GetEntryDistance and
 * GetExitDistance describe the fillet profile as circular arcs. SolveRoots finds contact for a
 * moving line through CurveIntersector, except when the line is level in Z, where GetEntryDistance
 * answers directly.
 */
#pragma warning disable
using System;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public class LinearSegment : Quadric
    {
        public double Height;

        public LinearSegment(double radius, double height, double length) : base(radius, length) 
        {
            this.Height = height;
            halfHeight = length;
            // For example, radius 5 and height 1 give halfSpan 4, margin 1 and offsetZ 1.
            halfSpan = radius - height;
            this.margin = height;
            halfDepth = halfSpan;
            halfWidth = this.margin;
            this.offsetZ = this.margin;
        }

        protected override double[] SolveRoots(Vector3D start, Vector3D end)
        {
            double cornerRadius, slope, reach;
            Vector3D centre;
            CurveIntersector intersector;
            Vector3D result;
            Vector3D projected;
            double[] roots;
 
            // When the transformed Z difference is within Tolerance, the move is treated as level.
            // Depth is start.Z minus the fillet rise at start.Y, and X is 0.
            if (ArcSegment.ApplyTrig(start.Z - end.Z, 863, 779) < CurveGeometry.Tolerance)
            {
                return new double[2]{ 0, start.Z - GetEntryDistance(start.Y)};
            }

             cornerRadius = margin;
             slope = ElementSection.ArcTangent((end.Z - start.Z) / (end.X - start.X), 681, 693);
   
             reach = ArcSegment.ApplyTrig(margin / ArcSegment.ApplyTrig(slope, 815, 890), 568, 620);
             centre = new Vector3D(0, start.Y, 0);
             // The intersector must be built, then Run, then bracketed to the segment before the
             // result is read.
             intersector = new CurveIntersector(centre, reach, cornerRadius, halfSpan);
             intersector.Run();
             intersector.UpdateBracket(start, end);
             result = intersector.GetResultPosition();

             projected = Vector3DExtensions.ProjectOntoLine(result, start, end);             
             // The result X is projected onto the segment, and depth is taken from the intersector
             // position less the corner radius.
             roots = new double[2]{ projected.X, intersector.Position.Z - this.margin };

             return roots;
        }
  ///convexity radius as a function of position on z
  public override double GetEntryDistance(double z)
  {
    // With halfSpan 4 and margin 1, z = 4.5 gives 1 − √0.75 ≈ 0.134, and z = 5 gives 1. Beyond
    // radius, −1 is returned.
    if (z<=halfSpan)
    {
      return 0;
    }
    else if (z<=radius)
    {
         return this.margin - Math.Sqrt(margin*margin - (z - halfSpan) * (z - halfSpan));
    }
    //should never get here
    return -1;
  }

    public override double GetExitDistance(double z)
  {
      // With halfSpan 4 and margin 1, z = 0 gives 4 and z = 0.5 gives about 4.866. From z = margin
      // upward, radius is returned.
      if (z >= this.margin)
        return radius; //effectively "outside" the part
      else
        return halfSpan + System.Math.Sqrt(this.margin * this.margin - (this.margin - z) * (this.margin-z));
  }
    }
}
