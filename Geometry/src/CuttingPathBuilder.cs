/*
 * Builds an angle dimension from picked drawing elements, and also holds small static wrappers
 * around WinForms, threading and date calls. AddPoint fills the arms of the current
 * AngleDimensionItem from line or arc picks and marks the tool complete on later empty or arc
 * picks. After the first arm is set, PaintPoint moves point 1 of the dimension to follow the
 * pointer. QuerySegments hands out a tinted, layered clone and then replaces the builder's own
 * dimension through ResetStepCounter, so the next use starts fresh.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Media.Media3D;

namespace Geometry
{
  public class CuttingPathBuilder : ToolPathBuilder
  {
    /// <summary>
    /// The dimension being built; owned here and disposed both in Dispose and each time
    /// ResetStepCounter replaces it.
    /// </summary>
    private AngleDimensionItem dimension;
    private ClusterBuilder cluster;

    /// <summary>
    /// Hides the base Points, so a caller holding a ToolPathBuilder reference still gets the
    /// PointList; this one stays null until Settings is assigned.
    /// </summary>
    public new ClusterBuilder Points
    {
      get { return this.cluster; }
    }

    public ClusterBuilder Settings
    {
      set { this.cluster = value; }
    }

    public CuttingPathBuilder(VertexBufferManager context)
      : base(context)
    {
      this.dimension = new AngleDimensionItem(StringDecoder.DecodeString3(1540053451), context, true);
    }

    public override void Dispose()
    {
      this.dimension.Dispose();
      base.Dispose();
    }

    /// <summary>
    /// The base Reset calls this override, so Reset also disposes and rebuilds the dimension before
    /// zeroing the step counter.
    /// </summary>
    protected override void ResetStepCounter()
    {
      this.dimension.Dispose();
      this.dimension = new AngleDimensionItem(StringDecoder.ResolveString(1017064632), this.Context, true);
      base.ResetStepCounter();
    }

    /// <summary>
    /// A pick on empty space or on an arc ends the tool once the first arm is set. A line adds an
    /// arm while the first or second arm is still unset. Picks on other kinds of element are ignored.
    /// </summary>
    public override void AddPoint(Point3D point, DrawingItem element)
    {
      // A pick on empty space before any arm exists does nothing.
      if (element == null)
      {
        if (this.dimension.GetFirstArm() != null)
          this.Completed = true;
        return;
      }
      if (element.Transform == ElementKind.Arc)
      {
        if (this.dimension.GetFirstArm() != null)
        {
          this.Completed = true;
          return;
        }
        // An arc is taken as the arm only when no first arm exists yet.
        this.dimension.SetArm(element, point);
        this.dimension.Finish();
        return;
      }
      if (element.Transform != ElementKind.Line)
        return;
      // Once both arms are set, a third line pick is ignored and does not complete the tool; only
      // an empty or arc pick completes it.
      if (this.dimension.GetFirstArm() == null || this.dimension.GetSecondArm() == null)
      {
        this.dimension.SetArm(element, point);
        this.dimension.Finish();
      }
    }

    /// <summary>
    /// Nothing moves until the first arm is set.
    /// </summary>
    public override void PaintPoint(Point3D point, System.Windows.Media.Color color, DrawingItem element)
    {
      if (this.dimension.GetFirstArm() == null)
        return;
      // Refresh2 runs after Reset2, once point 1 has moved.
      this.dimension.MovePoint(1, point);
      this.dimension.Reset2();
      this.dimension.Refresh2();
    }

    public override List<DrawingItem> QuerySegments(ShapeGroup2 group)
    {
      List<DrawingItem> result = new List<DrawingItem>();
      // The returned item is the clone, because the very next step disposes and replaces
      // this.dimension.
      AngleDimensionItem copy = (AngleDimensionItem) this.dimension.Clone();
      copy.Color = group.GetTint();
      copy.Layer = group;
      this.ResetStepCounter();
      result.Add(copy);
      return result;
    }

    internal static int GetRectangleHeight(ref Rectangle rectangle, int key1, int key2)
    {
      return rectangle.Height;
    }

    internal static void SetControlHeight(Control control, int height, int key1, int key2)
    {
      control.Height = height;
    }

    internal static void SetKeyPreview(Form form, bool value, int key1, int key2)
    {
      form.KeyPreview = value;
    }

    internal static void AddScrollHandler(ScrollBar scrollBar, ScrollEventHandler handler, int key1, int key2)
    {
      scrollBar.Scroll += handler;
    }

    internal static void StartThread(Thread thread, int key1, int key2)
    {
      thread.Start();
    }

    /// <summary>
    /// Strictly later: equal times give false.
    /// </summary>
    internal static bool IsAfter(DateTime first, DateTime second, int key1, int key2)
    {
      return first > second;
    }
  }
}
