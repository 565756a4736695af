using System.Xml;

namespace Geometry
{
    internal static class ReaderState
    {
        /// <summary>
        /// key1 and key2 are ignored, as in the other moved helpers.
        /// </summary>
        internal static XmlNodeType GetNodeType(XmlReader reader, int key1, int key2)
        {
            return reader.NodeType;
        }
    }
}
