/*
 * Nests outlines into a tree. When one node Matches another, the second is moved into the first's
 * Children. The pass then recurses into each remaining node's children.
 */
namespace Geometry {
    using System.Collections.Generic;
    public static class NodeMerger {
        public static bool Changed = false;
        public static void MergeNodes(this List<OutlineNode> nodes) {
            Changed = false;
            if (nodes.Count < 1) {
                return;
            }
            for (int i = 0; i < nodes.Count - 1 && !Changed; i++) {
                for (int j = i + 1; j < nodes.Count && !Changed; j++) {
                    if (nodes[i].Matches(nodes[j])) {
                        nodes[i].Children.Add(nodes[j]);
                        // Decrementing j makes the loop recheck the element that slid into slot j.
                        nodes.RemoveAt(j--);
                    }
                    else if (nodes[j].Matches(nodes[i])) {
                        nodes[j].Children.Add(nodes[i]);
                        nodes.RemoveAt(i);
                        // After the loop increment i becomes 0, so scanning restarts on the
                        // shifted list.
                        i = -1;
                        break;
                    }
                    ControlHelpers.Initialize();
                }
            }
            foreach (var node in nodes) {
                node.Children.MergeNodes();
            }
        }
    }
}
