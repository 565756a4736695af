using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// The names the drawing builders call the layer by. A shape that is finished is handed on
    /// as AddElement does, a shape that changed as CreateElement does.
    /// </summary>
    public partial class Layer3
    {
        public Color GetColor()
        {
            return this.FillColor;
        }

        public Color GetDefaultColor()
        {
            return this.FillColor;
        }

        public Color NextColor()
        {
            return this.FillColor;
        }

        public Color Color
        {
            get { return this.FillColor; }
        }

        public void CommitShape(PathNode node)
        {
            this.AddElement(node);
        }

        public void RefreshShape(PathNode node)
        {
            this.CreateElement(node);
        }

        /// <summary>The empty rectangle bounds start from before anything is measured.</summary>
        internal static System.Windows.Rect ComputeBounds(int key1, int key2)
        {
            return System.Windows.Rect.Empty;
        }
    }
}
