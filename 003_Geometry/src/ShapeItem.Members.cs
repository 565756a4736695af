namespace Geometry
{
    public partial class ShapeItem
    {
        internal static string GetNodeName(Assimp.ManagedAssimp.Node node, int key1, int key2)
        {
            return node.mName;
        }
    }
}
