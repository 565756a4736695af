/*
 * Flattens a composite shape's nodes into selectedItems, recursing into INSERT-anchored nodes
 * rather than adding them, and adding every other node only once.
 */
namespace Geometry
{
    public partial class CameraController : BaseTool, CipherBase
    {
        private void CollectNodes(CompositeShape shape)
        {
            foreach (PathNode pathNode in shape.IsInitialized)
            {
                if (pathNode.GetAnchor() == ShapeKind.INSERT)
                {
                    CollectNodes(pathNode as CompositeShape);
                    continue;
                }
                // Skipping nodes already present keeps selectedItems free of duplicates, even when
                // a node is reached again through nested inserts.
                if (selectedItems.Contains(pathNode))
                {
                    continue;
                }
                selectedItems.Add(pathNode);
            }
        }
    }
}
