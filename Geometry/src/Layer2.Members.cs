using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// The names the shapes that own a facet layer call its colour and its two flags by. The
    /// flag set before the vertices are built is the visibility that Render checks; the one set
    /// after them is the selection flag.
    /// </summary>
    public partial class Layer2
    {
        public Color GetColor()
        {
            return ShapeColor;
        }

        public Color GetShapeColor()
        {
            return ShapeColor;
        }

        public void SetColor(Color value)
        {
            ShapeColor = value;
        }

        public void SetDoubleSided(bool value)
        {
            Visible = value;
        }

        public void SetIsFilled(bool value)
        {
            Visible = value;
        }

        public void SetIsDirty(bool value)
        {
            Selected = value;
        }

        public void SetIsReady(bool value)
        {
            Selected = value;
        }
    }
}
