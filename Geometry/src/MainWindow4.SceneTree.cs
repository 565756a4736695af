using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace Geometry {
    
    public partial class MainWindow4 : System.Windows.Window, System.Windows.Markup.IComponentConnector {
		private void OnSelectionChanged3(object sender, System.EventArgs e) {
			{
                foreach(ContainerNode node in this.ProjectTree.GetNodes())
                {
                  node.RefreshSelection();
                }
                foreach(DrillOperationList page in ((PageManager)(this.DocumentTab)).GetPages())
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
			if(!this.documentLoader.CanUndo())
			{
				return;
			}
			this.isPreviewing = true;
			bool notifying = this.ProjectTree.IsNotifying();
			this.ProjectTree.SetNotifying(false);
			this.recentFiles.Clear();
			this.recentScripts.Clear();

			this.documentLoader.Undo();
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
			this.ProjectTree.SetNotifying(notifying);
			this.activeDocument.RefreshLayout();
			this.activeDocument.GetView().Refresh(true);
			
			this.activeDocument.Redraw();
			this.ProjectTree.NotifyChanged();

			this.isPreviewing = false;
			if(this.recentScripts.Count>0)
			{
				this.ShowScriptTarget(this.recentScripts[this.recentScripts.Count-1], false);
			}
		}
		
		public void RebuildScene() {
			if(!this.documentLoader.CanRedo())
			{
				return;
			}
			this.isPreviewing = true;
			bool notifying = this.ProjectTree.IsNotifying();
			this.ProjectTree.SetNotifying(false);
			this.recentFiles.Clear();
			this.recentScripts.Clear();

			this.documentLoader.Redo();
			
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
			
			this.ProjectTree.SetNotifying(notifying);
			this.activeDocument.RefreshLayout();
			this.activeDocument.GetView().Refresh(true);
			
			this.activeDocument.Redraw();
			this.ProjectTree.NotifyChanged();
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
						
						bool notifying = this.ProjectTree.IsNotifying();
							this.ProjectTree.SetNotifying(false);
							node.Attach(group);
							node.Invalidate();
							this.ProjectTree.SetNotifying(notifying);
							
							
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
						
						bool notifying = this.ProjectTree.IsNotifying();
							this.ProjectTree.SetNotifying(false);
							node.Attach(group);
							node.Invalidate();
							this.ProjectTree.SetNotifying(notifying);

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
			
			this.documentLoader.BeginGroup();
			this.documentLoader.RecordGroup(3, group);
			this.documentLoader.SetDescription(null);
			this.documentLoader.EndGroup();
			UpdateButtonStates();
		}
		
		private void UnsubscribeNodeHandlers(object sender, ElementGroup group) {
			group.AddAddedHandler(RefreshPageList);
			group.AddModifiedHandler(OnNodeChanged);
			group.AddResizedHandler(RenderPageItems);
			group.AddMovedHandler(OnNodeMoved);
			group.AddRemovedHandler(OnNodeAdded);
			
			this.documentLoader.BeginGroup();
			this.documentLoader.RecordGroup(1, group);
			this.documentLoader.SetDescription(null);
			this.documentLoader.EndGroup();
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
				
				
			this.documentLoader.BeginGroup();
			this.documentLoader.RecordShape(4, this.itemLookup[node], group, node.ZIndex());
			this.documentLoader.SetDescription(null);
			this.documentLoader.EndGroup();
			UpdateButtonStates();
			
			this.itemLookup.Remove(node);
		}
		
		private void OnNodeChanged(object sender, EntityEventArgs e) {
			this.documentLoader.BeginGroup();
			this.documentLoader.RecordShape(2, e.Target(), e.Placement(), e.Target().ZIndex());
			this.documentLoader.SetDescription(null);
			this.documentLoader.EndGroup();
			UpdateButtonStates();
		}
    }
}
