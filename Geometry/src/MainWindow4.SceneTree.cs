using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry {
    
    public partial class MainWindow4 : System.Windows.Window, System.Windows.Markup.IComponentConnector {
		private void OnSelectionChanged3(object sender, System.EventArgs e) {
			{
                foreach(ContainerNode node in this.drawing.GetNodes())
                {
                  node.RefreshSelection();
                }
                foreach(DrillOperationList page in ((PageManager)(this.drawingPages)).GetPages())
                {
    				
    				foreach(SketchElement element in page)
    				{
    					element.EndBatch();
    				}
    			}
    			
    			if(this.activeDocument.GetSelectedItems().Count==1)
    			{
    				this.ShowScriptTarget(this.activeDocument.GetSelectedItems()[0], false);
    			}
            }
		}
		
		public void ReloadScene() {
			if(!this.undoManager.CanUndo())
			{
				return;
			}
			this.isPreviewing = true;
			bool notifying = this.drawing.IsNotifying();
			this.drawing.SetNotifying(false);
			this.recentFiles.Clear();
			this.recentScripts.Clear();

			this.undoManager.Undo();
			this.UpdateButtonStates();
			this.activeDocument.BeginUndo();
			
			{
				foreach (Shape2 node in this.recentFiles)
				{
					this.ExpandNode(node);
				}
			}
			
			List<Shape2> visibleNodes = new List<Shape2>();
			{
				foreach (Shape2 node in this.recentScripts)
				{
					if (node == null)
					{
						continue;
					}
					if (node.IsVisible())
					{
						visibleNodes.Add(node);
					}

					node.IsVisible(false);
				}
			}
			
			this.activeDocument.ClearSelection();
			this.activeDocument.Select(visibleNodes);
			this.drawing.SetNotifying(notifying);
			this.activeDocument.RefreshLayout();
			this.activeDocument.GetView().Refresh(true);
			
			this.activeDocument.Redraw();
			this.drawing.NotifyChanged();

			this.isPreviewing = false;
			if(this.recentScripts.Count>0)
			{
				this.ShowScriptTarget(this.recentScripts[this.recentScripts.Count-1], false);
			}
		}
		
		public void RebuildScene() {
			if(!this.undoManager.CanRedo())
			{
				return;
			}
			this.isPreviewing = true;
			bool notifying = this.drawing.IsNotifying();
			this.drawing.SetNotifying(false);
			this.recentFiles.Clear();
			this.recentScripts.Clear();

			this.undoManager.Redo();
			
			this.UpdateButtonStates();
			this.activeDocument.BeginRedo();
			
			{
				foreach (Shape2 node in this.recentFiles)
				{
					this.ExpandNode(node);
				}
			}
			
			List<Shape2> visibleNodes = new List<Shape2>();

			{
				foreach (Shape2 node in this.recentScripts)
				{
					if (node == null)
					{
						continue;
					}
					if (node.IsVisible())
					{
						visibleNodes.Add(node);
					}

					node.IsVisible(false);
				}
			}
			
			this.activeDocument.ClearSelection();
			this.activeDocument.Select(visibleNodes);
			
			this.drawing.SetNotifying(notifying);
			this.activeDocument.RefreshLayout();
			this.activeDocument.GetView().Refresh(true);
			
			this.activeDocument.Redraw();
			this.drawing.NotifyChanged();
			this.isPreviewing = false;
			if(this.recentScripts.Count>0)
			{
				this.ShowScriptTarget(this.recentScripts[this.recentScripts.Count-1], false);
			}
		}
		
		private void BuildNodes(EditContext entry) {
			Shape2 node = default(Shape2);
			
			ElementGroup group = default(ElementGroup);
			
			try{
				switch(entry.GetAction())
				{
					case 0:
						group = (ElementGroup)entry.GetParent();
						node = group.FindElementById(entry.GetIndex(), true);
						if(node != null)
						{
							node.Renderer(null);
						}
							
						this.recentScripts.Add(node);

						break;
					
					case 1:
						this.activeDocument.RemoveGroup(((ElementGroup)entry.GetData()).GetName());
						break;
					
					case 2:
						node = (Shape2)entry.GetData();
						group = (ElementGroup)entry.GetParent();
						
						node.ZIndex(entry.GetIndex());
						node.Commit();
						
						bool notifying = this.drawing.IsNotifying();
							this.drawing.SetNotifying(false);
							node.Attach(group);
							node.Invalidate();
							this.drawing.SetNotifying(notifying);
							
							
						if(node.Layout() == ShapeKind.Group
							|| node.Layout() == ShapeKind.Block
							|| node.Layout() == ShapeKind.Layer)
						{
							this.recentFiles.Add(node);
						}
						
						this.recentScripts.Add(node);
						break;
					
					case 3:
						this.activeDocument.AddGroup((ElementGroup)entry.GetData());
						this.RebuildLayerTree();
						break;
					
					case 4:
						group = (ElementGroup)entry.GetParent();
						node = group.FindElementById(entry.GetIndex(), true);
						if(node == null)
						{
							break;
						}
						
						Shape2 previous = (Shape2)entry.GetData();
						RegisterNodeCopy(node);
						node.CopyFrom(previous);
						MoveNodeCopy(node, node.Renderer());
						if(node.Layout() == ShapeKind.Composite)
						{
							((CompositeShape)node).NeedsRedraw().Clear();
							((CompositeShape)node).NeedsRedraw().AddRange(((CompositeShape)previous).NeedsRedraw());
							node.Invalidate();
						}
						
						this.recentScripts.Add(node);
						break;
					
					case 5:
						group = (ElementGroup)entry.GetParent();
						node = group.FindElementById(entry.GetIndex(), true);
						
						if(node == null)
						{
							break;
						}
						
						Matrix3D transform = (Matrix3D)entry.GetData();
						MatrixStackHelper.InvertMatrix(ref transform, 975, 919);
						node.ApplyTransform(transform);
						break;
				}
			} catch {
			}
			
			BoundsMath.Reset();
		}
		
		private void BuildNodesAlternate(EditContext entry) {
			Shape2 node = default(Shape2);
			
			ElementGroup group = default(ElementGroup);
			
			try{
				switch(entry.GetAction())
				{
					case 0:
						group = (ElementGroup)entry.GetParent();
						node = group.FindElementById(entry.GetIndex(), true);
						if(node != null)
						{
							node.Renderer(null);
						}
						
						this.recentScripts.Add(node);
						break;
					
					case 1:
						this.activeDocument.AddGroup((ElementGroup)entry.GetData());
						this.RebuildLayerTree();
						break;
					
					case 2:
						node = (Shape2)entry.GetData();
						group = (ElementGroup)entry.GetParent();
						
						node.ZIndex(entry.GetIndex());
						node.Commit();
						
						bool notifying = this.drawing.IsNotifying();
							this.drawing.SetNotifying(false);
							node.Attach(group);
							node.Invalidate();
							this.drawing.SetNotifying(notifying);

						if(node.Layout() == ShapeKind.Group
							|| node.Layout() == ShapeKind.Block
							|| node.Layout() == ShapeKind.Layer)
						{
							this.recentFiles.Add(node);
						}
						
						this.recentScripts.Add(node);
						break;
					
					case 3:
						this.activeDocument.RemoveGroup(((ElementGroup)entry.GetData()).GetName());
						break;
					
					case 4:
						group = (ElementGroup)entry.GetParent();
						node = group.FindElementById(entry.GetIndex(), true);
						if(node == null)
						{
							break;
						}
						
						Shape2 previous = (Shape2)entry.GetData();
						RegisterNodeCopy(node);
						node.CopyFrom(previous);
						MoveNodeCopy(node, node.Renderer());

						this.recentScripts.Add(node);
						break;
					
					case 5:
						group = (ElementGroup)entry.GetParent();
						node = group.FindElementById(entry.GetIndex(), true);
						
						if(node == null)
						{
							break;
						}
						
						Matrix3D transform = (Matrix3D)entry.GetData();
						MatrixStackHelper.InvertMatrix(ref transform, 138, 210);
						node.ApplyTransform(transform);
						break;
				}
			} catch {
			}
			BoundsMath.Reset();
		}
		
		private void SubscribeNodeHandlers(object sender, ElementGroup group) {
			group.RemoveAddedHandler(RefreshPageList);
			group.RemoveModifiedHandler(OnNodeChanged);
			group.RemoveResizedHandler(RenderPageItems);
			group.RemoveMovedHandler(OnNodeMoved);
			group.RemoveRemovedHandler(OnNodeAdded);
			
			this.undoManager.BeginGroup();
			this.undoManager.RecordGroup(3, group);
			this.undoManager.SetDescription(null);
			this.undoManager.EndGroup();
			UpdateButtonStates();
		}
		
		private void UnsubscribeNodeHandlers(object sender, ElementGroup group) {
			group.AddAddedHandler(RefreshPageList);
			group.AddModifiedHandler(OnNodeChanged);
			group.AddResizedHandler(RenderPageItems);
			group.AddMovedHandler(OnNodeMoved);
			group.AddRemovedHandler(OnNodeAdded);
			
			this.undoManager.BeginGroup();
			this.undoManager.RecordGroup(1, group);
			this.undoManager.SetDescription(null);
			this.undoManager.EndGroup();
			UpdateButtonStates();
		}
		
		private void OnNodeAdded(object sender, EntityEventArgs e) {
			this.RegisterNodeCopy(e.Target());
		}
		
		private void RegisterNodeCopy(Shape2 node) {
			if(node == null)
				return;
			if(this.itemLookup.ContainsKey(node))
				return;
				
			this.itemLookup[node] = (Shape2)node.Clone2();
		}
		
		private void OnNodeMoved(object sender, EntityEventArgs e) {
			this.MoveNodeCopy(e.Target(), e.Placement());
		}
		
		private void MoveNodeCopy(Shape2 node, ElementGroup group) {
			if(!this.itemLookup.ContainsKey(node))
				return;
				
				
			this.undoManager.BeginGroup();
			this.undoManager.RecordShape(4, this.itemLookup[node], group, node.ZIndex());
			this.undoManager.SetDescription(null);
			this.undoManager.EndGroup();
			UpdateButtonStates();
			
			this.itemLookup.Remove(node);
		}
		
		private void OnNodeChanged(object sender, EntityEventArgs e) {
			this.undoManager.BeginGroup();
			this.undoManager.RecordShape(2, e.Target(), e.Placement(), e.Target().ZIndex());
			this.undoManager.SetDescription(null);
			this.undoManager.EndGroup();
			UpdateButtonStates();
		}
    }
}
