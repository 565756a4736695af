/*
 * Turns a layout's items into a new shape on the active page of a multi-page document, and reads
 * and writes those pages with binary streams. Each creation method follows the same order: build
 * the shape on dataSource, add it to the active page, apply the MillCutter stored in
 * ItemCollection2.Instance at the page's CatalogIndex, hand it the layout's items, select it,
 * update its layout, and notify the page. BindTo reconnects every stored item to the scene after
 * the base binding.
 */
using System;
using System.IO;

namespace Geometry
{
    public partial class DocumentExporter : Document2, IDisposable
    {
        private ItemArranger arranger;

        public DocumentExporter(ItemArranger arranger)
        {
            // The inherited model field and arranger both end up holding the same object.
            model = arranger;
            this.arranger = arranger;
        }

        public override void BindTo(D3DFontHost host)
        {
            base.BindTo(host);
            foreach (Toolpath page in this.sheets)
            {
                foreach (Shape3D item in page)
                {
                    item.SetScene(dataSource);
                    // Items on the active page get true and items on every other page get false.
                    item.SetLocked(page.IsActive);
                }
            }
        }

        public Shape3D CreateElement(LayoutBase layout)
        {
            ToolpathGenerator generator = new ToolpathGenerator(dataSource);
            this.GetActivePage().AddItem(generator, false);
            // The cast throws InvalidCastException if the catalog entry at CatalogIndex is not a
            // MillCutter.
            generator.SetProfile((MillCutter)ItemCollection2.Instance[this.GetActivePage().CatalogIndex]);
            generator.SetLayers(layout.GetItems());
            this.SetSelectedItem(generator);
            generator.UpdateLayout();
            this.SelectItem(generator);
            this.GetActivePage().NotifyItemAdded(generator);
            return generator;
        }

        public Shape3D CreateBlock(LayoutBase layout)
        {
            AnimatedPanel panel = new AnimatedPanel(dataSource);
            this.GetActivePage().AddItem(panel, false);
            panel.SetStyle((MillCutter)ItemCollection2.Instance[this.GetActivePage().CatalogIndex]);
            panel.SetChildren(layout.GetItems());
            this.SetSelectedItem(panel);
            panel.UpdateLayout();
            this.SelectItem(panel);
            this.GetActivePage().NotifyItemAdded(panel);
            return panel;
        }

        public Shape3D CreateSection(LayoutBase layout)
        {
            SectionElement section = new SectionElement(dataSource);
            this.GetActivePage().AddItem(section, false);
            section.SetCutter((MillCutter)ItemCollection2.Instance[this.GetActivePage().CatalogIndex]);
            section.SetChildren(layout.GetItems());
            this.SetSelectedItem(section);
            section.UpdateLayout();
            this.SelectItem(section);
            this.GetActivePage().NotifyItemAdded(section);
            return section;
        }

        public Shape3D FindOrCreate(LayoutBase layout)
        {
            Bar3DSeries series = null;
            // A series is built only if some item's Transform is Polyline. It is built at the
            // first match, so every layout item becomes a child, not only the polylines. An empty
            // layout, or one with no match, returns null and adds nothing.
            foreach (DrawingItem item in layout.GetItems())
            {
                if (item.Transform == ElementKind.Polyline)
                {
                    series = new Bar3DSeries(dataSource);
                    this.GetActivePage().AddItem(series, false);
                    series.SetHandler((MillCutter)ItemCollection2.Instance[this.GetActivePage().CatalogIndex]);
                    series.SetChildren(layout.GetItems());
                    this.SetSelectedItem(series);
                    series.UpdateLayout();
                    this.SelectItem(series);
                    this.GetActivePage().NotifyItemAdded(series);
                    return series;
                }
            }
            return null;
        }

        public Shape3D CreateText(LayoutBase layout)
        {
            ChartSeries3D chart = new ChartSeries3D(dataSource);
            this.GetActivePage().AddItem(chart, false);
            chart.SetStyle((MillCutter)ItemCollection2.Instance[this.GetActivePage().CatalogIndex]);
            chart.SetChildren(layout.GetItems());
            this.SetSelectedItem(chart);
            chart.UpdateLayout();
            this.SelectItem(chart);
            this.GetActivePage().NotifyItemAdded(chart);
            return chart;
        }

        // 從檔案讀出
        public void ReadFrom(BinaryReader reader, DrawingDocument document)
        {
            // The selection is cleared before the pages are replaced.
            this.selectedItem = null;
            this.sheets.Read(reader, document);
            this.pageOffset = 0;
            if (this.sheets.Count > 0)
            {
                // If the stream holds no pages, the active page is not changed.
                this.SetActivePage(this.sheets[0]);
            }
        }

        // 寫入檔案
        public void WriteTo(BinaryWriter writer)
        {
            // Only the pages are written, so ReadFrom falls back to the first page and an empty
            // selection.
            this.sheets.Write(writer);
        }
    }
}
