using System;
using System.Collections.Generic;

namespace Geometry
{
    /// <summary>
    /// Builds a relief mesh from a height-map image under the names the relief import uses; the
    /// work is TerrainMeshBuilder's. IsInvalidValue is a helper the obfuscator moved here; its two
    /// trailing ints are ignored.
    /// </summary>
    public class HeightMapRenderer : TerrainMeshBuilder
    {
        /// <summary>
        /// TerrainMeshBuilder subscribes the column progress handler under the name
        /// RemoveColumnProgressed.
        /// </summary>
        public void AddColumnProgressed(EventHandler handler)
        {
            RemoveColumnProgressed(handler);
        }

        public void SetInvertShading(bool value)
        {
            SetInverted(value);
        }

        public bool TryLoadSurface(string path)
        {
            return LoadImage(path);
        }

        public List<Facet> GenerateTriangles(double baseZ, double maxZ, double width, double height, double resolution, int skip)
        {
            return BuildTriangles(baseZ, maxZ, width, height, resolution, skip);
        }

        internal static bool IsInvalidValue(double value, int key1, int key2)
        {
            return double.IsNaN(value);
        }
    }
}
