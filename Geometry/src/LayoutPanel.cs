/*
 * Keeps pages of operation elements for a model-backed layout: it creates new elements from a
 * layout's shapes, reapplies the template to existing elements, and reads or writes the pages as
 * binary data. Every Build method follows the same order: insert the element into the selected
 * page, bind it to the MillTool found at that page's selected index in ToolLibrary, apply the
 * layout's shapes as handles, select it, update links, add it, and notify the page. ReadFrom
 * replaces the pages, then selects the first page if there is one.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
namespace Geometry
{
	public class LayoutPanel:PageManager,IDisposable
	{
		/// <summary>
		/// The same model is stored both as the base Catalog and in the private field.
		/// </summary>
		public LayoutPanel(AssimpModel model):base()
		{
			this.Catalog=model;
			this.model=model;
		}
		private AssimpModel model;
		/// <summary>
		/// Once the base class has loaded the template, every element on every page gets the
		/// template's material and copies its own page's visibility.
		/// </summary>
		public override void LoadTemplate(D3DViewportBase viewport)
		{
			base.LoadTemplate(viewport);
			foreach(DrillOperationList page in this.Pages){
				foreach(SketchElement element in page)
				{
					element.Material2(this.Template);
					element.IsVisible2(page.IsVisible());
				}
			}
		}
		public SketchElement BuildColumn(LayoutBase layout)
		{
			ToolpathBuilder builder=new ToolpathBuilder(this.Template);
			this.GetSelectedPage().InsertOperation(builder,false);
			// The cast throws InvalidCastException if the library entry at the page's selected
			// index is not a MillTool.
			builder.SetOwner2((MillTool)ToolLibrary.Instance[this.GetSelectedPage().SelectedIndex()]);
			builder.ApplyHandles(layout.GetShapes());
			this.SetSelectedElement(builder);
			builder.UpdateLinks();
			this.AddElement(builder);
			this.GetSelectedPage().AddOperationNotify(builder);
			return builder;
		}
		public SketchElement BuildRow(LayoutBase layout)
		{
			ColorSchemeUpdater updater=new ColorSchemeUpdater(this.Template);
			this.GetSelectedPage().InsertOperation(updater,false);
			updater.SetTransform((MillTool)ToolLibrary.Instance[this.GetSelectedPage().SelectedIndex()]);
			updater.ApplyHandles(layout.GetShapes());
			this.SetSelectedElement(updater);
			updater.UpdateLinks();
			this.AddElement(updater);
			this.GetSelectedPage().AddOperationNotify(updater);
			return updater;
		}
		public SketchElement BuildText(LayoutBase layout)
		{
			ToolpathLayer toolpathLayer=new ToolpathLayer(this.Template);
			this.GetSelectedPage().InsertOperation(toolpathLayer,false);
			toolpathLayer.SetScale((MillTool)ToolLibrary.Instance[this.GetSelectedPage().SelectedIndex()]);
			toolpathLayer.ApplyHandles(layout.GetShapes());
			this.SetSelectedElement(toolpathLayer);
			toolpathLayer.UpdateLinks();
			this.AddElement(toolpathLayer);
			this.GetSelectedPage().AddOperationNotify(toolpathLayer);
			return toolpathLayer;
		}
		/// <summary>
		/// Builds an element only if at least one shape is a Drawing, and returns as soon as it
		/// finds the first one. The new element still receives every shape in the layout, not only
		/// the matching one.
		/// </summary>
		public SketchElement BuildButtons(LayoutBase layout)
		{
			DrawingShape drawing=null;
			foreach(Shape2 shape in layout.GetShapes()){
				if(shape.Layout()==ShapeKind.Drawing){
					drawing=new DrawingShape(this.Template);
					this.GetSelectedPage().InsertOperation(drawing,false);
					drawing.SetCamera((MillTool)ToolLibrary.Instance[this.GetSelectedPage().SelectedIndex()]);
					drawing.ApplyHandles(layout.GetShapes());
					this.SetSelectedElement(drawing);
					drawing.UpdateLinks();
					this.AddElement(drawing);
					this.GetSelectedPage().AddOperationNotify(drawing);
					return drawing;
				}
			}
			// Returns null when the layout has no Drawing shape, so callers must check for null.
			return null;
		}
		public SketchElement BuildLabel(LayoutBase layout)
		{
			ContourMapView contourMap=new ContourMapView(this.Template);
			this.GetSelectedPage().InsertOperation(contourMap,false);
			contourMap.SetTransform((MillTool)ToolLibrary.Instance[this.GetSelectedPage().SelectedIndex()]);
			contourMap.ApplyHandles(layout.GetShapes());
			this.SetSelectedElement(contourMap);
			contourMap.UpdateLinks();
			this.AddElement(contourMap);
			this.GetSelectedPage().AddOperationNotify(contourMap);
			return contourMap;
		}
		/// <summary>
		/// Clears the selection before the pages are replaced, and resets ChildCount to zero. The
		/// selected page changes only when at least one page was loaded.
		/// </summary>
		public void ReadFrom(BinaryReader reader,DrillDocument document)
		{
			this.SelectedElement=null;
			this.Pages.Load(reader,document);
			this.ChildCount=0;
			if(this.Pages.Count>0){
				this.SetSelectedPage(this.Pages[0]);
			}
		}
		/// <summary>
		/// Saves only the pages; the selection and ChildCount are rebuilt by ReadFrom.
		/// </summary>
		public void WriteTo(BinaryWriter writer)
		{
			this.Pages.Save(writer);
		}
		/// <summary>
		/// Sets the border style once the loop exits; first and second are used only in the loop's
		/// test.
		/// </summary>
		internal static void SetBorderStyle(System.Windows.Forms.Form form, System.Windows.Forms.FormBorderStyle style, Int32 first, Int32 second)
		{
			while((second^first)!=40){
			}
			form.FormBorderStyle = style;
		}
		/// <summary>
		/// Sets the height once the loop exits; first and second are used only in the loop's test.
		/// </summary>
		internal static void SetHeight(System.Windows.Forms.Control control, Int32 height, Int32 first, Int32 second)
		{
			while((second^first)!=40){
			}
			control.Height = height;
		}
	}
}
