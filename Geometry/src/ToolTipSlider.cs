/*
 * Extends the WPF Slider so that starting or moving a thumb drag refreshes the slider's tooltip.
 * When an expression is present, the expression and the current tooltip content are formatted by
 * script helpers and set as the new content. Otherwise ValueChanged subscribers may rewrite the
 * content carried in a ContentEventArgs. Both classes also hold static one-line wrappers around
 * library calls, and all of them ignore their trailing two int arguments except FindOrAppend.
 */
namespace Geometry
{
  using SlimDX.Direct3D9;
  using SlimDX;
  using System;
  using PdfSharp.Drawing;
  using System.Runtime.CompilerServices;
  using System.Collections;
  using System.Text;
  using System.Xml;
  using System.Windows.Interop;
  using System.Reflection;

  /// <summary>
  /// Mutable carrier that handlers use to read the tooltip content and hand a replacement back to
  /// the slider.
  /// </summary>
  public class ContentEventArgs : EventArgs
  {
    private object content;

    [
    SpecialName]
    public object GetContent()
    {
      return this.content;
    }

    [
    SpecialName]
    public void SetContent(
      object content)
    {
      this.content = content;
    }

    internal static void DrawFilledPolygon(XGraphics graphics, XBrush brush, XPoint[] points, XFillMode fillMode, int key1, int key2)
    {
      graphics.DrawPolygon(brush, points, fillMode);
    }

    internal static void SetCapacity(StringBuilder builder, int capacity, int key1, int key2)
    {
      builder.Capacity = capacity;
    }

    /// <summary>
    /// The ref argument is passed on as out, so CheckDeviceType always overwrites the caller's
    /// result value.
    /// </summary>
    internal static bool IsDeviceTypeSupported(Direct3D direct3D, int adapter, DeviceType deviceType, Format adapterFormat, Format backBufferFormat, bool windowed, ref
      Result result, int key1, int key2)
    {
      return direct3D.CheckDeviceType(adapter, deviceType, adapterFormat, backBufferFormat, windowed, out result);
    }

    /// <summary>
    /// An index outside the string throws IndexOutOfRangeException rather than returning a default
    /// char.
    /// </summary>
    internal static char GetCharAt(string text, int index, int key1, int key2)
    {
      return text[index];
    }
  }

  public class ToolTipSlider : System.Windows.Controls.Slider
  {
    private System.Windows.Controls.ToolTip toolTip;

    private string expression;

    /// <summary>
    /// Delegate chain behind ValueChanged, changed only through the lock-free accessors below.
    /// </summary>
    private ContentEventHandler valueChanged;

    public event ContentEventHandler ValueChanged
    {
      add
      {
        // Retries until CompareExchange finds the field still equal to the snapshot, so a handler
        // added concurrently on another thread is not lost.
        ContentEventHandler current = this.valueChanged;
        ContentEventHandler previous;
        do
        {
          previous = current;
          ContentEventHandler combined = (ContentEventHandler)System.Delegate.Combine(previous, value);
          current = System.Threading.Interlocked.CompareExchange(ref this.valueChanged, combined,
            previous);
        } while (current != previous);
      }
      remove
      {
        ContentEventHandler current = this.valueChanged;
        ContentEventHandler previous;
        do
        {
          previous = current;
          ContentEventHandler combined = (ContentEventHandler)System.Delegate.Remove(previous, value);
          current = System.Threading.Interlocked.CompareExchange(ref this.valueChanged, combined,
            previous);
        } while (current != previous);
      }
    }

    protected void RaiseValueChanged(ContentEventArgs e)
    {
      if (this.valueChanged != null)
        this.valueChanged.Invoke(this, e);
    }

    [
    SpecialName]
    public string GetExpression()
    {
      return this.expression;
    }

    /// <summary>
    /// Updating at drag start means the tooltip is correct before the first move.
    /// </summary>
    protected override void OnThumbDragStarted(
      System.Windows.Controls.Primitives.DragStartedEventArgs e)
    {
      base.OnThumbDragStarted(e);
      this.UpdateToolTip();
    }

    protected override void OnThumbDragDelta(
      System.Windows.Controls.Primitives.DragDeltaEventArgs e)
    {
      base.OnThumbDragDelta(e);
      this.UpdateToolTip();
    }

    private void UpdateToolTip()
    {
      // BufferBase.IsEmpty selects the path: a non-empty expression formats the text, and
      // otherwise the handlers are asked.
      if (!BufferBase.IsEmpty(this.GetExpression(), 923, 979))
      {
        ShapeGroup.SetContent(this.GetToolTip(),
          PririTra.Script.CadScriptInterface.FormatText(this.GetExpression(),
            PririTra.Script.Arc.GetContent(this.GetToolTip(), 768, 837), 599, 602),
          521, 603);
      }
      else
      {
        ContentEventArgs args = new ContentEventArgs();
        if (this.GetToolTip() != null)
        {
          // Handlers see the current content and may replace it with SetContent. Whatever the args
          // hold afterwards, even unchanged, is written back.
          args.SetContent(this.GetToolTip().Content);
          this.RaiseValueChanged(args);
          this.GetToolTip().Content = args.GetContent();
        }
      }
    }

    /// <summary>
    /// Reads a non-public Slider instance field by reflection. The as cast gives null for any other
    /// type, and a null result is not cached, so the lookup repeats on the next call.
    /// </summary>
    [
    SpecialName]
    private System.Windows.Controls.ToolTip GetToolTip()
    {
        if (this.toolTip == null)
          this.toolTip = typeof(System.Windows.Controls.Slider).GetField(
            StringDecoder.DecryptString2(920046901), BindingFlags.Instance | BindingFlags.NonPublic).
            GetValue(this) as
            System.Windows.Controls.ToolTip;
        return this.toolTip;
    }

    internal static int FindOrAppend(ArrayList list, object item, int key1, int key2)
    {
      // With key1 = 100 and key2 = 16, 100 ^ 16 = 116, so the item is appended and its new index
      // returned. Otherwise only an existing match is searched, giving -1 when absent.
      if ((key2 ^ key1) == 116)
        return list.Add(item);
      return list.IndexOf(item);
    }

    internal static Encoding GetUtf8Encoding(int key1, int key2)
    {
      return Encoding.UTF8;
    }

    internal static string FormatText(string format, object[] args, int key1, int key2)
    {
      return string.Format(format, args);
    }

    internal static bool ReadNext(XmlReader reader, int key1, int key2)
    {
      return reader.Read();
    }

    internal static Vector3 Subtract(Vector3 left, Vector3 right, int key1, int key2)
    {
      return left - right;
    }

    internal static void SetHeader(TORVITRO.Script.Script script, string header, int key1, int key2)
    {
      script.Entete = header;
    }

    internal static int GetPixelWidth(D3DImage image, int key1, int key2)
    {
      return image.PixelWidth;
    }
  }
}
