/*
 * Base class for interactive tools that take picked points, with virtual hooks for adding,
 * previewing and producing results. The default AddPoint appends every pick to PointBuffer.
 * Completed marks a finished tool, and StepCounter tracks progress. Reset clears the points and
 * Completed and then calls the virtual ResetStepCounter, so subclass state is rebuilt as well. The
 * Get* methods and CreateRequest forward to the matching properties and virtual members, and
 * static helpers wrap Color, Assimp and PdfSharp calls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using PdfSharp.Drawing;

namespace Geometry
{
  public class ToolPathBuilder : IDisposable
  {
    protected PointList PointBuffer;
    protected VertexBufferManager Context;
    protected ResourceHandle Options;
    protected int StepCounter;
    /// <summary>
    /// Set by subclasses or through IsDone; cleared only by Reset or IsDone.
    /// </summary>
    protected bool Completed;
    protected bool Aborted;

    public PointList Points
    {
      get { return this.PointBuffer; }
    }

    public int CurrentStep
    {
      get { return this.StepCounter; }
    }

    public bool IsDone
    {
      get { return this.Completed; }
      set { this.Completed = value; }
    }

    public bool IsAborted
    {
      get { return this.Aborted; }
    }

    public virtual List<Point3D> GetPointSamples()
    {
      return new List<Point3D>();
    }

    public ToolPathBuilder(VertexBufferManager context)
    {
      this.PointBuffer = new PointList();
      this.Context = context;
    }

    public virtual void Dispose()
    {
    }

    /// <summary>
    /// Every point is appended, duplicates included; subclasses overriding this skip the buffer.
    /// </summary>
    public virtual void AddPoint(Point3D point, DrawingItem element)
    {
      this.PointBuffer.Add(point);
    }

    public virtual void PaintPoint(Point3D point, System.Windows.Media.Color color, DrawingItem element)
    {
    }

    /// <summary>
    /// The default result is null, not an empty list, so callers must check for it.
    /// </summary>
    public virtual List<DrawingItem> QuerySegments(ShapeGroup2 group)
    {
      return null;
    }

    protected virtual void ResetStepCounter()
    {
      this.StepCounter = 0;
    }

    public void Reset()
    {
      this.PointBuffer.Clear();
      this.Completed = false;
      this.ResetStepCounter();
    }

    /// <summary>
    /// Identical to Reset.
    /// </summary>
    public void Restart()
    {
      this.Reset();
    }

    public virtual EditRequestArgs GetResult()
    {
      return null;
    }

    public virtual EditRequestArgs ProcessPoint(Point3D point, DrawingItem element)
    {
      return null;
    }

    // The canvas reaches the step, the snap samples, the placed points and the point handler
    // under these names.
    public int GetCurrentStep()
    {
      return this.CurrentStep;
    }

    public List<Point3D> GetSamplePoints()
    {
      return this.GetPointSamples();
    }

    public PointList GetPoints()
    {
      return this.Points;
    }

    /// <summary>
    /// Goes through the virtual ProcessPoint, which yields null unless overridden.
    /// </summary>
    public EditRequestArgs CreateRequest(Point3D point, DrawingItem element)
    {
      return this.ProcessPoint(point, element);
    }

    internal static System.Drawing.Color MakeColor(int alpha, int red, int green, int blue, int key1, int key2)
    {
      // FromArgb throws ArgumentException when any component lies outside 0–255.
      return System.Drawing.Color.FromArgb(alpha, red, green, blue);
    }

    internal static Assimp.ManagedAssimp.Material[] GetMaterials(Assimp.ManagedAssimp.Scene scene, int key1, int key2)
    {
      return scene.getMaterials();
    }

    internal static XUnit ToPdfUnit(double value, int key1, int key2)
    {
      // When the two keys XOR to 24, the value is read as inches; otherwise it is cast to XUnit
      // directly.
      if ((key2 ^ key1) == 24)
        return XUnit.FromInch(value);
      return (XUnit) value;
    }
  }
}
