/*
 * Describes a circular profile of the given radius with a flat centre out to radius minus
 * cornerRadius and a rim that is a circular arc of radius cornerRadius. ComputeOffset gives the
 * drop below the flat at a horizontal distance, ComputeRadius gives the width at a height, and
 * SolveRoots finds where a segment touches the profile. The constructor must fill Tolerance and
 * Clearance before any override runs. The class also packs colours into ARGB values and picks
 * colours from two integer keys.
 */
using PririTra.Script;
using System;
using orig = global::System.Double;
using System.Windows.Media.Media3D;
using static System.Math;

namespace Geometry
{
  public class ColorConverter : ProfileBase
  {
    public orig CornerRadius;
    
    public ColorConverter(orig radius, orig cornerRadius, orig spacing) : base(radius, spacing)
    {
      this.CornerRadius = cornerRadius;
      this.Spacing = spacing;
      // Tolerance is the flat radius and Clearance the arc radius: radius 5 with cornerRadius 1
      // gives 4 and 1, and Height becomes 4.
      this.Tolerance = radius - cornerRadius;
      this.Clearance = cornerRadius;
      this.Height = this.Tolerance;
      this.OffsetX = this.Clearance;
      this.OffsetY = this.Clearance;
    }
    
    protected override orig[] SolveRoots(Vector3D start, Vector3D end)
    {
      orig corner, slope, reach;
      Vector3D center, contact, projected;
      RootFinder finder;
      
      // A level segment needs no root search; the result pairs x 0 with start.Z lowered by the
      // offset at start.Y.
      if (Abs(start.Z - end.Z) < AngleMath.LevelTolerance)
      {
        return new orig[] { 0, start.Z - this.ComputeOffset(start.Y) };
      }
      corner = this.Clearance;
      slope = AlternateItemSet.ApplyMathFunction((end.Z - start.Z) / (end.X - start.X), 797, 832);
      reach = Abs(this.Clearance / PririTra.Script.Layer.SineOf(slope, 279, 276));
      center = new Vector3D(0, start.Y, 0);
      // The finder is solved and one of its solutions is chosen against the segment ends. The
      // chosen point is then projected onto the segment's line to give the returned x.
      finder = new RootFinder(center, reach, corner, this.Tolerance);
      finder.Solve();
      finder.SelectBetter(start, end);
      contact = finder.GetChosenPosition();
      projected = VectorGeometry.ClosestPointOnLine(contact, start, end);
      return new orig[] { projected.X, finder.Origin.Z - this.Clearance };
      
    }
    
    public override orig ComputeOffset(orig distance)
    {
      
      // Inside the flat the offset is 0, and beyond Radius it is -1. With radius 5 and corner 1,
      // distance 4.6 gives 1 - sqrt(1 - 0.36) = 0.2.
      if (distance <= this.Tolerance)
      {
        return 0;
      }
      
      if (distance <= this.Radius)
      {
        return this.Clearance - Sqrt(this.Clearance * this.Clearance - (distance - this.Tolerance) * (distance - this.Tolerance));
      }
      
      return -1;
      
    }
    
    public override orig ComputeRadius(orig height)
    {
      
      // This is the inverse of the arc branch: height 0.2 gives 4 + sqrt(1 - 0.64) = 4.6.
      if (height < this.Clearance)
      {
        return this.Tolerance + Sqrt(this.Clearance * this.Clearance - (this.Clearance - height) * (this.Clearance - height));
      }
      
      return this.Radius;
      
    }
    

    /// <summary>
    /// Both keys are ignored here and in GetZ.
    /// </summary>
    internal static bool AreSameType(Type first, Type second, int key1, int key2)
    {
      return first == second;
    }

    internal static double GetZ(ref Vector3D vector, int key1, int key2)
    {
      return vector.Z;
    }

    /// <summary>
    /// Packs the colour as one ARGB value, alpha in the top byte.
    /// </summary>
    internal static int ToArgb(System.Windows.Media.Color color)
    {
      // An opaque colour sets bit 31, so the result is negative.
      return (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
    }

    // The colour helpers below choose from one table by their keys. Yellow (105) is DXF colour 2,
    // which DrawingImporter and CadScriptWriter read it as; the other two are not told by the
    // code: 99 (marquee, adorner, guide and frame tint) is taken as blue and 100 (default layer
    // and tool holder colour) as black.
    private static System.Windows.Media.Color PickFromTable(int key1, int key2)
    {
      switch (key1 ^ key2)
      {
        case 105:
          return System.Windows.Media.Colors.Yellow;
        case 100:
          return System.Windows.Media.Colors.Black;
        default:
          return System.Windows.Media.Colors.Blue;
      }
    }

    /// <summary>
    /// All six wrappers give the same result for the same keys.
    /// </summary>
    internal static System.Windows.Media.Color GetColor(int key1, int key2)
    {
      return PickFromTable(key1, key2);
    }

    internal static System.Windows.Media.Color DefaultColor(int key1, int key2)
    {
      return PickFromTable(key1, key2);
    }

    internal static System.Windows.Media.Color PickColor(int key1, int key2)
    {
      return PickFromTable(key1, key2);
    }

    internal static System.Windows.Media.Color GetGuideColor(int key1, int key2)
    {
      return PickFromTable(key1, key2);
    }

    internal static System.Windows.Media.Color GetNamedColor(int key1, int key2)
    {
      return PickFromTable(key1, key2);
    }

    internal static System.Windows.Media.Color ColorFromTable(int key1, int key2)
    {
      return PickFromTable(key1, key2);
    }
  }
}
