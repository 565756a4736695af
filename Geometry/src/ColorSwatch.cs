/*
 * Path node with a tint color and an enabled flag whose false-to-true switch calls an overridable
 * hook.
 */
using System.Windows.Media;

namespace Geometry
{
  public partial class ColorSwatch : PathNode
  {
    protected bool isEnabled;
    protected BufferSlice context;
    protected Color tintColor;

    public ColorSwatch(string name, BufferManager bufferManager)
      : base(name, bufferManager, true)
    {
      tintColor = StrokeRenderer.SelectNamedColor(436, 391);
    }

    public void SetEnabled2(bool value)
    {
      ApplyState(value);
    }

    protected void ApplyState(bool value)
    {
      // Disabling or setting true twice skips the hook; the flag is stored after it runs.
      if (value != isEnabled && value)
      {
        OnStateChanged();
      }
      isEnabled = value;
    }

    protected virtual void OnStateChanged()
    {
    }
  }
}
