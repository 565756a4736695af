/*
 * Reads and writes a layout as a binary stream of tagged sections, and recomputes values derived
 * from its shapes. Load clears shared and page state, then reads one tag per loop pass and
 * dispatches on it to read the mode, element groups, view state or pages, until a tag fails either
 * name check. Afterwards it resolves shape links and recomputes Bounds. Save writes view state,
 * groups, pages and mode in a fixed order, then a closing string. Recalculate commits shapes,
 * counts them and tracks the highest z-index in the shared LayoutBase.NextZIndex.
 */
using System.Windows;
namespace Geometry
{
    public partial class LayoutState : LayoutBase
    {
        public void Load(System.IO.BinaryReader reader, DrillDocument document)
        {
            LayoutBase.ResetShared();
            // IsDirty is cleared around the version 2002 group read and then taken from WasDirty,
            // not from whatever the read left.
            IsDirty = false;
            if (DrillDocument.VersionNumber == 2002)
                Groups().Read(reader, document);
            IsDirty = WasDirty;
            // Old pages are released and removed, so the Pages section below fills an empty list.
            ShapeCount = 0;
            foreach (PrintSettings page in Pages)
                page.ReleaseVisual();
            Pages.Clear();
            // Reads the first tag. Each later tag is read at the end of a loop pass.
            string section = Position3D.ReadText(reader, 138, 142);
            while (Drill2.MatchesName(section, StringDecoder.ResolveString2(2082973699), 278, 305)
                && Drill2.MatchesName(section, StringDecoder.ResolveString3(1195820021), 8, 47))
            {
                // A null tag reads no payload and moves on to the next tag.
                if (section != null)
                {
                    // An unrecognised tag matches no branch, so none of its payload is read.
                    if (MeshBuilder.StringEquals(section, StringDecoder.DecodeString3(1419167234), 535, 572))
                        LayoutBase.Mode = SmoothingFilter.ReadInt(reader, 819, 849);
                    else if (MeshBuilder.StringEquals(section, StringDecoder.DecodeString5(1122166581), 521, 546))
                    {
                        Groups().Read(reader, document);
                        // Reading groups here sets Mode to 1. A mode section that comes later in
                        // the stream overrides it.
                        LayoutBase.Mode = 1;
                    }
                    else if (MeshBuilder.StringEquals(section, StringDecoder.DecodeString4(877434327), 674, 649))
                    {
                        if (ViewHost != null)
                            ViewHost.GetView().LoadState(reader);
                        else
                        {
                            // With no view host, a throwaway PlotView still consumes the view
                            // state, so the reader stays aligned for the next tag.
                            ViewportBase view = new PlotView(null);
                            view.LoadState(reader);
                        }
                    }
                    else if (MeshBuilder.StringEquals(section, StringDecoder.DecodeString2(673209635), 729, 754))
                        Pages.Read(reader);
                }
                section = Position3D.ReadText(reader, 803, 807);
            }
            // Runs only after every section is read, so all groups are present before links are
            // resolved.
            foreach (ElementGroup group in Groups())
                foreach (Shape2 shape in group)
                {
                    shape.ResolveLinks();
                    shape.IsInitialized2(false);
                }
            Bounds = Groups().GetBounds2D();
        }
        public override void Recalculate()
        {
            ShapeCount = 0;
            // Seeding at 256 means NextZIndex never ends below 257.
            LayoutBase.NextZIndex = 256;
            foreach (ElementGroup group in Groups())
            {
                foreach (Shape2 shape in group)
                {
                    // These six kinds skip Commit here. Pending ones are committed in the loop
                    // below.
                    if (shape.Layout() != ShapeKind.Hatch
                        && shape.Layout() != ShapeKind.Group
                        && shape.Layout() != ShapeKind.Text
                        && shape.Layout() != ShapeKind.Dimension
                        && shape.Layout() != ShapeKind.Label
                        && shape.Layout() != ShapeKind.Image)
                        shape.Commit();
                    // Example: z-indices 100, 300 and 280 leave 300 here, and the increment below
                    // makes it 301.
                    if (LayoutBase.NextZIndex < shape.ZIndex())
                        LayoutBase.NextZIndex = shape.ZIndex();
                    ShapeCount++;
                }
            }
            LayoutBase.NextZIndex++;
            // Each item is cast to Drill2, so any other Shape2 type throws InvalidCastException.
            foreach (Shape2 item in Items)
                if (((Drill2)item).NeedsRefresh())
                    item.Invalidate();
            // Text, Group, Hatch and Dimension are committed and invalidated. Label and Image are
            // only committed.
            foreach (Shape2 pending in PendingItems)
            {
                if (pending.Layout() == ShapeKind.Text)
                {
                    pending.Commit();
                    pending.Invalidate();
                }
                if (pending.Layout() == ShapeKind.Group)
                {
                    pending.Commit();
                    pending.Invalidate();
                }
                if (pending.Layout() == ShapeKind.Hatch)
                {
                    pending.Commit();
                    pending.Invalidate();
                }
                if (pending.Layout() == ShapeKind.Dimension)
                {
                    pending.Commit();
                    pending.Invalidate();
                }
                if (pending.Layout() == ShapeKind.Label)
                    pending.Commit();
                if (pending.Layout() == ShapeKind.Image)
                    pending.Commit();
            }
            Bounds = Groups().GetBounds2D();
        }
        public void Save(System.IO.BinaryWriter writer)
        {
            // Each payload follows its tag, in the same form Load dispatches on.
            PageSettings2.WriteString(writer, StringDecoder.Decode(1825513982), 205, 129);
            if (ViewHost != null)
                ViewHost.GetView().SaveState(writer);
            else
            {
                // With no host, a default PlotView's state is written, so this section always has
                // a payload.
                ViewportBase view = new PlotView(null);
                view.SaveState(writer);
            }
            PageSettings2.WriteString(writer, StringDecoder.DecodeString(1266591580), 584, 516);
            Groups().Write(writer);
            PageSettings2.WriteString(writer, StringDecoder.DecodeString3(1419167710), 100, 40);
            Pages.Write(writer);
            PointSerializer.WriteValue(writer, StringDecoder.ResolveString2(2082974110), LayoutBase.Mode);
            // Written directly rather than through WriteString like the tags above.
            writer.Write(StringDecoder.Decode(1825513981));
        }
    }
}
