using System;
using System.Collections.Generic;
using SlimDX;

namespace Geometry
{
    public static class PathGrouper
    {
        /// <summary>
        /// The stroke paths of all items, in item order.
        /// </summary>
        public static List<List<Edge>> GroupPaths(List<DrawingItem> items)
        {
            List<List<Edge>> paths = new List<List<Edge>>();
            foreach (DrawingItem item in items)
            {
                paths.AddRange(item.GetStrokeGroups());
            }
            return paths;
        }

        internal static Matrix ToTranslationMatrix(Vector3 offset, int key1, int key2)
        {
            return Matrix.Translation(offset);
        }

        internal static string GetSpecialFolderPath(Environment.SpecialFolder folder, int key1, int key2)
        {
            return Environment.GetFolderPath(folder);
        }
    }
}
