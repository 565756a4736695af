using System.Collections.Generic;

namespace Geometry
{
    /// <summary>
    /// The names the G-code writer and the toolpath list call the operation's members by; each
    /// hands on to the member that does the work.
    /// </summary>
    public partial class Shape3D
    {
        public bool HasLayers()
        {
            return UsesTabs();
        }

        public int GetFinishLayerCount()
        {
            return GetPassCount();
        }

        public List<Contour> CreateFinishLayers(int count, double first, double second, double third, double fourth)
        {
            return CreateOffsetLayers(count, first, second, third, fourth);
        }

        public bool UsesRampEntry()
        {
            return IsEnabled();
        }

        public void ResetToolpath()
        {
            ResetState();
        }

        public void GenerateToolpaths()
        {
            Refresh();
        }
    }
}
