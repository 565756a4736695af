/*
 * Rebuilds the selection from a diagram document's shapes, either layer by layer or as one
 * composite at the camera position, inside one Utilities change. A prompt picks the branch. It is
 * skipped when the document holds one shape that matches the active child. The static helpers pass
 * straight to library calls, and only GetBackBufferDimension reads its int arguments.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class CameraController : BaseTool, CipherBase
    {
        /// <summary>
        /// Each source node takes the selection's style before it is cloned, so the document's own
        /// nodes change too. Only the rebuilt clones are added.
        /// </summary>
        public void Rebuild(DiagramDocument document)
        {			
            Utilities.BeginChange();
            var nodes = new List<PathNode>();

            bool askUser = true;
            if (!document.IsEditable)
            {
                document.ReloadFromFile();
            }

            // Skip the prompt only for a single shape whose opacity equals the active child's and
            // whose Frame is the same object, not merely an equal one.
            if (document.Shapes.Count == 1)
            {
                if (document.Shapes[0].Opacity == selection.ActiveChild.Opacity)
                {
                    if (ReferenceEquals(document.Shapes[0].Frame, selection.ActiveChild.Frame))
                    {
                        askUser = false;
                    }
                }
            }

            // Yes keeps layers separate. No, or a skipped prompt, goes to the composite branch.
            if (askUser && UiHelpers.ShowMessage(DocumentManager.Catalog.GetString(StringDecoder.DecodeText(1401823186))
                    , StringDecoder.DecodeText(1401822842),
                    MessageBoxButton.YesNo, MessageBoxImage.Question, 978, 900) == MessageBoxResult.Yes)
            {
                foreach (var layer in document.Shapes)
                {
                    // Layers are matched by name. A missing one is created from a clone, so the
                    // document's layer is never attached.
                    var target = elements.FindElement(layer.Name);
                    if (target == null)
                        target = Utilities.AddLayer((Layer3)layer.Clone());

                    foreach (var node in layer)
                    {
                        node.SetStyle(selection.Style);
                        var copy = (PathNode)node.Clone();
                        copy.Rebuild(cameraPosition, true);
                        copy.ApplyHostCanvas(target);

                        copy.Finish();
                        nodes.Add(copy);
                    }
                }
            }
            else
            {
                // Nodes from all layers go into one composite. It is finished before it is offset
                // to the camera and hosted in the active child.
                var composite = new CompositeShape(
                        StringDecoder.DecryptString2(920046895),
                    owner,
                    true);

                foreach (var layer in document.Shapes)
                {
                    foreach (var node in layer)
                    {
                        node.SetStyle(selection.Style);

                        var copy = (PathNode)node.Clone();
                        copy.Rebuild(cameraPosition, true);
                        composite.IsInitialized.Add(copy);
                    }
                }

                composite.Finish();
                composite.SetOffset(cameraPosition);
                composite.ApplyHostCanvas(selection.ActiveChild);
                nodes.Add((PathNode)composite);
            }

            Utilities.AddItems(nodes);
            Complete();

            Utilities.EndChange();

        }

        internal static bool ParseBool(string value, int key1, int key2)
        {
            return bool.Parse(value);
        }

        internal static bool MatricesEqual(Matrix3D first, Matrix3D second, int key1, int key2)
        {
            return first == second;
        }

        internal static string ReadTextFile(string path, Encoding encoding, int key1, int key2)
        {
            return File.ReadAllText(path, encoding);
        }

        internal static int GetBackBufferDimension(SlimDX.Direct3D9.PresentParameters parameters, int key1, int key2)
        {
            // The keys XOR to 121 only for pairs like 100 and 29, which give the width; any other
            // pair gives the height.
            return (key1 ^ key2) == 121 ? parameters.BackBufferWidth : parameters.BackBufferHeight;
        }
    }
}
