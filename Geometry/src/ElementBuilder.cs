/*
 * Adds shape elements to a workbook's sheets and restores them after loading. Each Create method
 * builds one element on the shared filter and adds it to the active sheet. It then gives the
 * element the sheet's tool, feeds it the source's selection and initializes it between the
 * CurrentCell and SetCurrentCell calls. Last, it notifies the sheet.
 */
using System;

namespace Geometry {
   public class ElementBuilder:Workbook,System.IDisposable {
      private PanelBuilder panelBuilder;
      public ElementBuilder(PanelBuilder panelBuilder) {
         // Stores the builder both in the inherited layout field and in this class's own field.
         layout = panelBuilder;
         this.panelBuilder = panelBuilder;
      }

      public override void LoadFrom(SceneRenderer renderer) {
         base.LoadFrom(renderer);
         // After the base load, every element is reattached to the filter and takes its sheet's
         // selection state.
         foreach (OperationList sheet in Sheets) {
            foreach (ShapeElement element in sheet) {
               element.AttachOwner(filter);
               element.SetSelected(sheet.Selected());
            }
         }
      }
      public ShapeElement CreateSection(CadObject source) {
         PathBuilder2 item = new PathBuilder2(filter);
         ActiveSheet().AddOperation(item, false);
         // The cast needs the active sheet's tool to be a MillTool, and the item is already added
         // to the sheet by this point.
         item.SetProfile((MillTool)ActiveSheet().Tool());
         item.LoadSources(source.Selected);
         CurrentCell(item);
         item.Initialize();
         SetCurrentCell(item);
         ActiveSheet().NotifyItemAdded(item);
         return item;
      }

      public ShapeElement CreateParagraph(CadObject source) {
         ShapeBody item = new ShapeBody(filter);
         ActiveSheet().AddOperation(item, false);
         item.SetSolid((MillTool)ActiveSheet().Tool());
         item.LoadSources(source.Selected);
         CurrentCell(item);
         item.Initialize();
         SetCurrentCell(item);
         ActiveSheet().NotifyItemAdded(item);
         return item;
      }

      public ShapeElement CreateRun(CadObject source) {
         HatchPattern item = new HatchPattern(filter);
         ActiveSheet().AddOperation(item, false);
         item.SetSweeper((MillTool)ActiveSheet().Tool());
         item.LoadSources(source.Selected);
         CurrentCell(item);
         item.Initialize();
         SetCurrentCell(item);
         ActiveSheet().NotifyItemAdded(item);
         return item;
      }

      /// <summary>
      /// Builds at most one element, only when some selected node is anchored as Branch, and
      /// returns null otherwise. It still loads the whole selection, not just that node.
      /// </summary>
      public ShapeElement CreateRows(CadObject source) {
         BranchGenerator item=null;
         foreach (PathNode node in source.Selected) {
            if (node.GetAnchor() == ShapeKind.Branch) {
               item = new BranchGenerator(filter);
               ActiveSheet().AddOperation(item, false);
               item.SetVisibility((MillTool)ActiveSheet().Tool());
               item.LoadSources(source.Selected);
               CurrentCell(item);
               item.Initialize();
               SetCurrentCell(item);
               ActiveSheet().NotifyItemAdded(item);
               break;
            }
         }
         return item;
      }
      public ShapeElement CreateImage(CadObject source) {
         HatchEntity item = new HatchEntity(filter);
         ActiveSheet().AddOperation(item, false);
         item.SetSurface((MillTool)ActiveSheet().Tool());
         item.LoadSources(source.Selected);
         CurrentCell(item);
         item.Initialize();
         SetCurrentCell(item);
         ActiveSheet().NotifyItemAdded(item);
         return item;
      }

      public void ReadFrom(System.IO.BinaryReader reader, Document2 document) {
         // Clears the current cell and the sheet counter around the read. The first sheet becomes
         // active, and with zero sheets none is set.
         currentCell = null;
         Sheets.Read(reader, document);
         sheetCount = 0;
         if (Sheets.Count > 0) {
            ActiveSheet(Sheets[0]);
         }
      }

      /// <summary>
      /// Only the sheets are written, so ReadFrom has to rebuild the current cell and active sheet.
      /// </summary>
      public void WriteTo(System.IO.BinaryWriter writer) {
         Sheets.Write(writer);
      }
   }
}
