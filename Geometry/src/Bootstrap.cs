using System;
using System.Windows.Media.Media3D;
using static System.Math;

namespace Geometry
{
  public class Bootstrap : ProfileBase
  {
    public Bootstrap(double radius, double spacing) : base(radius, spacing)
    {
      this.Spacing = spacing;
      this.Height = 0;
      this.OffsetX = radius;
      this.OffsetY = radius;
    }
    protected override double[] SolveRoots(Vector3D start, Vector3D end)
    {
      double reach;
      Vector3D normal;
      Vector3D contact;
      double depth;
      // Only valid for |start.Y| <= Radius; beyond that the square root is NaN.
      reach = Sqrt(this.Radius * this.Radius - start.Y * start.Y);
      normal = new Vector3D(end.Z - start.Z, -(end.X - start.X), 0);
      normal = VectorGeometry.Normalized2D(normal);
      // Flip the normal so it points upward, letting the ball sit on top of the segment.
      if (normal.Y < 0)
      {
        normal = -1 * normal;
      }
      contact = new Vector3D(-reach * normal.X, start.Y, 0);
      contact = VectorGeometry.ClipToPlane(contact, start, end);
      // Height of the tip: sphere centre on the line plus reach along the normal, minus Radius.
      depth = contact.Z + reach * normal.Y - this.Radius;
      return new Double[] { contact.X, depth };
    }
    public override double ComputeOffset(double distance)
    {
      // Sphere lift at distance d from axis. Radius 5, d 3: 5 - 4 = 1.
      return this.Radius - Sqrt(this.Radius * this.Radius - distance * distance);
    }
    public override double ComputeRadius(double height)
    {
      return height < this.Radius ? Sqrt(this.Radius * this.Radius - (this.Radius - height) * (this.Radius - height)) : this.Radius;
    }

    // Start-up hook of the obfuscated program, called from the static constructors. The string
    // decoders here are stand-ins that need no table, so there is nothing to set up; the other two
    // names pass on to it.
    internal static void Initialize()
    {
    }

    internal static void Init()
    {
      Initialize();
    }

    internal static void EnsureInitialized()
    {
      Initialize();
    }
  }
}
