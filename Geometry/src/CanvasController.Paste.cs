/*
 * Pastes a document's shapes at the 3D cursor position, with all changes inside one undo
 * collection, and then selects them. The user may be asked whether to keep the document's groups.
 * If so, each shape is copied into the canvas group of the same name. Otherwise all copies are
 * merged into one composite shape in the current group. Static helpers each run one graphics call
 * only when their two integer keys XOR to a set value.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PdfSharp.Drawing;

namespace Geometry
{
    public partial class CanvasController : ColorPickerBase, IViewportHost
    {
        /// <summary>
        /// Shapes are cloned before placement, so the document's own shapes are not inserted into
        /// the canvas.
        /// </summary>
        public void DuplicateSelection(Document3 document)
        {
            Target.BeginUndoCollection();
            List<Shape2> pastedShapes = new List<Shape2>();
            if (!document.IsNew)
                document.Reload();

            // keepGroups is false only when the document has exactly one group and that group's
            // line width and anchor equal the current group's. In that case the question is
            // skipped and the composite branch runs. With two groups, the user is always asked.
            bool keepGroups = true;
            if (document.Items.Count == 1
                && document.Items[0].GetLineWidth() == canvasModel.GetCurrentGroup().GetLineWidth()
                && document.Items[0].GetAnchor() == canvasModel.GetCurrentGroup().GetAnchor())
                keepGroups = false;

            // A No answer also falls through to the composite branch.
            if (keepGroups && ArcShape2.ShowMessage(Localizer.ResourceLookup.GetString(StringDecoder.DecodeString2(673209631)), StringDecoder.DecodeString2(673209530), MessageBoxButton.YesNo, MessageBoxImage.Question, 479, 409) == MessageBoxResult.Yes)
            {
                foreach (ElementGroup group in document.Items)
                {
                    // Groups are matched by name, and a missing group is added as a clone. A
                    // second paste of the same document therefore finds the group added by the
                    // first.
                    ElementGroup targetGroup = eventSource.FindByName(group.GetName());
                    if (targetGroup == null)
                        targetGroup = Target.AddGroup((ElementGroup)group.Clone());

                    foreach (Shape2 shape in group)
                    {
                        // Canvas settings are applied to the source shape before cloning, so each
                        // copy is made after those settings are set.
                        shape.Settings(canvasModel.GetSettings());
                        Shape2 copy = (Shape2)shape.Clone();
                        copy.Reset(cursorPosition3D, true);
                        copy.Renderer(targetGroup);
                        copy.Commit();
                        pastedShapes.Add(copy);
                    }
                }
            }
            else
            {
                // The copies are reset to the cursor, then put in the composite, which is
                // committed and moved to the cursor itself. It is then added to the current group
                // as a single shape.
                CompositeShape composite = new CompositeShape(StringDecoder.ResolveString3(1195819591), PointerStart, true);
                foreach (ElementGroup group in document.Items)
                {
                    foreach (Shape2 shape in group)
                    {
                        shape.Settings(canvasModel.GetSettings());
                        Shape2 copy = (Shape2)shape.Clone();
                        copy.Reset(cursorPosition3D, true);
                        composite.NeedsRedraw().Add(copy);
                    }
                }

                composite.Commit();
                composite.SetPosition(cursorPosition3D);
                composite.Renderer(canvasModel.GetCurrentGroup());
                pastedShapes.Add(composite);
            }

            // The pasted shapes, added above inside the undo collection so a single undo removes
            // the whole paste, are selected in one call.
            Target.AddShapes(pastedShapes);
            RaiseFromKeyboard();
            Target.EndCollection();
        }
        /// <summary>
        /// Bootstrap.Init runs once, before the first use of any CanvasController member.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        static CanvasController()
        {
            Bootstrap.Init();
        }
        /// <summary>
        /// Returns Pbgra32 when key1 XOR key2 is 69. For example, key1 3 and key2 70 give 69.
        /// </summary>
        internal static PixelFormat 
            GetPixelFormat(int key1, int key2)
        {
            while (true)
            {
                switch (key2 ^ key1)
                {
                    case 69:
                        return PixelFormats.Pbgra32;
                }
            }
        }
        /// <summary>
        /// Sets the path's fill mode when key1 XOR key2 is 87.
        /// </summary>
        internal static void ApplyFillMode(XGraphicsPath path, 
            XFillMode fillMode, int key1, int key2)
        {
            while (true)
            {
                switch (key2 ^ key1)
                {
                    case 87:
                        path.FillMode = fillMode;
                        return;
                }
            }
        }
        /// <summary>
        /// Removes every child element when key1 XOR key2 is 57.
        /// </summary>
        internal static void ClearElements(UIElementCollection elements, 
            int key1, int key2)
        {
            while (true)
            {
                switch (key2 ^ key1)
                {
                    case 57:
                        elements.Clear();
                        return;
                }
            }
        }
    }




}
