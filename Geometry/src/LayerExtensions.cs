/*
 * Helpers over lists of Layer2: a facet total, binary reading and writing of a whole list, and a
 * cut of every facet by a point and normal whose segments are joined into chains. The list format
 * is an Int32 layer count followed by each layer's own tagged record, and ReadLayers and
 * WriteLayers read and write it in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public static class LayerExtensions
    {
        /// <summary>
        /// Sums facets across all layers; an empty list gives 0.
        /// </summary>
        public static int TotalCount(this List<Layer2> sceneCollection)
        {
            int count = 0;
            foreach (Layer2 sc in sceneCollection)
                count += sc.Count;
            return count;
        }

        #region Binary Operations

        public static List<Layer2> ReadLayers(this BinaryReader Reader)
        {
            List<Layer2> collectionScene = new List<Layer2>();
            int numberOfScenes;
            Layer2 newScene;
            // The count written by WriteLayers comes first; each layer then reads its fields up to
            // its own closing tag.
            numberOfScenes = Reader.ReadInt32();
            for (int i = 0; i < numberOfScenes; i++)
            {
                newScene = new Layer2();
                newScene.Read(Reader);
                collectionScene.Add(newScene);
            }
            return collectionScene;
        }
        public static void WriteLayers(this BinaryWriter Writer, List<Layer2> collectionScene)
        {
            Writer.Write(collectionScene.Count);
            foreach (Layer2 sc in collectionScene)
                sc.Write(Writer);
        }
        public static void WriteNamedLayers(this BinaryWriter Writer, string tagWriteCollectionScene, List<Layer2> collectionScene)
        {
            // The caller's tag is written ahead of the count, and ReadLayers does not consume it,
            // so the reader must read the tag first.
            Writer.Write(tagWriteCollectionScene);
            WriteLayers(Writer, collectionScene);
        }

        #endregion

        public static List<Polygon2> ProjectSegments(this List<Layer2> collectionScene, Point3D point, Vector3D normal)
        {
            Polygon2 builderLines = new Polygon2();
            foreach (Layer2 scene in collectionScene)
            {
                foreach (Facet figure in scene)
                {
                    // The normal's length is passed along with the normal itself.
                    Point3D[] oPoints = figure.Split(point, normal, Point3DExtensions.VectorLength(normal), true);
                    // A facet adds a segment only when it has near facets and the split returns at
                    // least two points; only the first two points are used.
                    if (figure.GetNearFacets().Length > 0 && oPoints.Length >= 2)
                    {
                        builderLines.Add(
                            new ArcSegment(
                                oPoints[0],
                                oPoints[1],
                                null
                            )
                        );
                    }
                }
            }
            // All segments from every layer go into one builder, so the returned chains can span
            // layers.
            return builderLines.BuildChains();
        }
    }
}
