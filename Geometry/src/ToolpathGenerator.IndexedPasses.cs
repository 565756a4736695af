/*
 * Builds the toolpath contour for one indexed cell at a given depth. It takes the contour from
 * Cells, then either offsets it and adds a ramp (outline mode) or clamps it to the offset. It then
 * sets its direction from the IsMirrored, IsInverted and NeedsRebuild flags, and returns it whole
 * or split at the level. The remaining methods are thin wrappers over Windows Forms, WPF and
 * reflection calls.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Geometry
{
    public partial class ToolpathGenerator : Shape3D
    {
        public override List<Contour> CreateLayersByCount(int index, double z, double offset, double step, double finish)
        {
            // When the contour is not mirrored and NeedsRebuild is set, cells are read back to
            // front: with five cells, index 0 reads Cells[4].
            Contour source = Cells[!IsMirrored && NeedsRebuild ? Cells.Count - index - 1 : index];
            Contour contour = null;
            if (mode == FillStyle.Outline)
            {
                // An offset below the tool radius leaves contour null, so the method returns an
                // empty list.
                if (offset >= canvas.GetToolRadius())
                {
                    contour = source.Clone();
                    contour.OffsetAll(offset);
                    contour = AddRamp(contour, z, offset, step, finish);
                }
            }
            else contour = ClampToDepth(source.Clone(), offset);
            // This check and the next can never both apply, because one needs IsMirrored false and
            // the other needs it true.
            if (contour != null && !IsMirrored && NeedsRebuild)
            {
                contour.ReverseDirection(true);
            }
            if (contour != null && IsMirrored && !IsInverted)
            {
                contour.ReverseDirection(true);
            }
            if (contour != null && contour.Count > 1)
            {
                // Orientation is enforced only when the first and last points match, meaning the
                // contour is closed.
                if (PathBuilder2.PointsEqual(contour[0].GetFirst(), contour[contour.Count - 1].EndPoint(), 972, 944))
                {
                    contour.EnsureOrientation(!IsInverted);
                }
            }
            if (index == Cells.Count - 1)
            {
                // A zero step on the last cell toggles NeedsRebuild, which flips the cell order
                // that the next pass chooses.
                if (step == 0) NeedsRebuild = !NeedsRebuild;
            }
            if (contour == null) return new List<Contour>();
            List<Contour> result = null;
            if (hasCache)
            {
                // Splitting just above z keeps segments lying exactly at that depth from being
                // cut.
                result = SplitAboveLevel(contour, z + Tolerances.Epsilon * 0.1, Pitch * 1.5);
            }
            else
            {
                result = new List<Contour>();
                result.Add(contour);
            }
            return result;
        }

        public override List<Contour> Tessellate(double x, double y, double width, double height)
        {
            List<Contour> segments = new List<Contour>();
            return segments;
        }

        internal static Graphics CreateControlGraphics(Control control, int key1, int key2)
        {
            return control.CreateGraphics();
        }

        internal static System.Windows.WindowState GetWindowState(System.Windows.Window window, int key1, int key2)
        {
            return window.WindowState;
        }

        internal static int RunApplication(System.Windows.Application application, int key1, int key2)
        {
            return application.Run();
        }


        internal static Cursor GetArrowCursor(int key1, int key2)
        {
            return Cursors.Arrow;
        }

        internal static System.Reflection.Assembly GetProgramAssembly(int key1, int key2)
        {
            return System.Reflection.Assembly.GetExecutingAssembly();
        }
    }
}
