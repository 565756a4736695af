/*
 * Implements undo and redo for the drawing window on top of breakpointManager. UpdateTitle opens a
 * group with BeginGroup, OnSelectionChanged3 closes it with EndGroup, and UpdateMenuState copies
 * HasUndo and HasRedo onto the menu items and toolbar buttons. ApplyChanges steps back with Undo
 * and RevertChanges steps forward with Redo. Both first empty openDocuments and closedTabs, then
 * relink each openDocuments entry through RebuildTree and restore visibility and selection from
 * closedTabs. OnCheckAllClick and OnUncheckAllClick bracket a batch edit across selected
 * containers and every shape on the active page's sheets, with isAutoSave raised in between.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Geometry
{
    public partial class MainWindow : Window
	{
		//----------------------------------------------------------------------
		private void RebuildTree(DrawingItem item)
		{
			// Relinks an item's references to other items by looking each one up again in the
			// item's Layer by its ZOrder, so the item points at the instances the layer now holds.
			// Kinds not tested here are left unchanged.
			if(item.Transform == ElementKind.SheetPart)
			{
				SheetPart sheetPart = (SheetPart)item;
				List<DrawingItem> boundaries = new List<DrawingItem>();
				// Each child in Name is replaced by the layer entry with the same ZOrder. Name is
				// then emptied and refilled from the looked-up list, so the old child objects are
				// no longer referenced.
				foreach(DrawingItem child in sheetPart.Name)
				{
					boundaries.Add(item.Layer.FindById(child.ZOrder, true));
				}
				sheetPart.Name.Clear();
				sheetPart.AddBoundaries(boundaries);
				// Finish and then Reset2 run after the children are re-added, so both see the
				// rebuilt list.
				item.Finish();
				item.Reset2();
			}
			if(item.Transform == ElementKind.ShapeGroup)
			{
				ShapeGroup shapeGroup = (ShapeGroup)item;
				List<DrawingItem> shapes = new List<DrawingItem>();
				foreach(DrawingItem child in shapeGroup.Name)
				{
					shapes.Add(item.Layer.FindById(child.ZOrder, true));
				}
				shapeGroup.Name.Clear();
				shapeGroup.AddBoundaries(shapes);
				item.Finish();
				item.Reset2();
			}
			if(item.Transform == ElementKind.Group)
			{
				DrawingGroup drawingGroup = (DrawingGroup)item;
				List<DrawingItem> children = new List<DrawingItem>();
				foreach(DrawingItem child in drawingGroup.Name)
				{
					children.Add(item.Layer.FindById(child.ZOrder, true));
				}
				drawingGroup.Name.Clear();
				drawingGroup.AppendChildren(children);
				item.Finish();
				item.Reset2();
			}
			if(item.Transform == ElementKind.TextLabel)
			{
				TextLabel label = (TextLabel)item;
				// A label has two links: the start is resolved from NeedsRedraw and the end from
				// Name, each by its ZOrder.
				label.SetStartTarget(item.Layer.FindById(label.NeedsRedraw.ZOrder, true));
				label.SetEndTarget(item.Layer.FindById(label.Name.ZOrder, true));
				item.Finish();
			}
			if(item.Transform == ElementKind.LabeledDimension)
			{
				LabeledDimension dimension = (LabeledDimension)item;
				// A dimension has a single link, resolved from NeedsRedraw by its ZOrder.
				dimension.Source(item.Layer.FindById(dimension.NeedsRedraw.ZOrder, true));
				item.Finish();
			}
			if(item.Transform == ElementKind.AngleDimension)
			{
				AngleDimension angle = (AngleDimension)item;
				// The two arms are resolved from DefaultScale and Color by their ZOrder.
				angle.SetFirstArm(item.Layer.FindById(angle.DefaultScale.ZOrder, true));
				angle.SetSecondArm(item.Layer.FindById(angle.Color.ZOrder, true));
				item.Finish();
			}
		}
		//----------------------------------------------------------------------
		private void OnSelectionChanged3(Object sender, EventArgs e)
		{
			// Closes the group that UpdateTitle opened, then refreshes the two menu items that
			// depend on the undo and redo state.
			this.breakpointManager.EndGroup();
			this.cutItem.IsEnabled = this.breakpointManager.HasUndo();
			this.DirectoryHelper.IsEnabled = this.breakpointManager.HasRedo();
		}
		//----------------------------------------------------------------------
		private void UpdateTitle(Object sender, EventArgs e)
		{
			// The suffix is appended only when the title does not already end with the decoded
			// marker, so repeated calls add it once.
			if(!Title.EndsWith(StringDecoder.Decrypt(957506481)))
			{
				Title = Title + StringDecoder.DecodeString6(224053890);
			}
			// Opens a group that OnSelectionChanged3 later closes with EndGroup.
			this.breakpointManager.BeginGroup();
		}
		//----------------------------------------------------------------------
		private void OnRevertClick(Object sender, RoutedEventArgs e)
		{
			// Steps forward with Redo through RevertChanges.
			RevertChanges();
		}
		//----------------------------------------------------------------------
		private void OnApplyClick(Object sender, RoutedEventArgs e)
		{
			// Steps back with Undo through ApplyChanges.
			ApplyChanges();
		}
		//----------------------------------------------------------------------
		private void UpdateMenuState()
		{
			this.cutItem.IsEnabled = this.breakpointManager.HasUndo();
			this.DirectoryHelper.IsEnabled = this.breakpointManager.HasRedo();
			// The toolbar buttons follow the same undo and redo state as the menu items.
			this.documentController.ZoomOutButton.IsEnabled = this.breakpointManager.HasUndo();
			this.documentController.FitButton.IsEnabled = this.breakpointManager.HasRedo();
		}
		//----------------------------------------------------------------------
		private void OnCheckAllClick(Object sender, EventArgs e)
		{
			// isAutoSave stays true until OnUncheckAllClick resets it.
			this.isAutoSave = true;
			foreach(DrawingItem child in this.documentModel.GetSelectedChildren())
			{
				// The cast assumes every selected child implements IEntityContainer; any other
				// child throws InvalidCastException.
				IEntityContainer container = (IEntityContainer)child;
				container.BeginBatch();
			}
			// Every Shape3D on every sheet of the active page enters edit mode, matched by EndEdit
			// in OnUncheckAllClick.
			foreach(Toolpath page in ((Document2)this.activePage).GetSheets())
			{
				foreach(Shape3D shape in page)
				{
					shape.BeginEdit();
				}
			}
		}
		//----------------------------------------------------------------------
		private void OnUncheckAllClick(Object sender, EventArgs e)
		{
			foreach(DrawingItem child in this.documentModel.GetSelectedChildren())
			{
				IEntityContainer container = (IEntityContainer)child;
				container.EndBatch();
			}
			foreach(Toolpath page in ((Document2)this.activePage).GetSheets())
			{
				foreach(Shape3D shape in page)
				{
					shape.EndEdit();
				}
			}
			// Reset only after every batch and edit has been closed.
			this.isAutoSave = false;
			// The editor is refreshed only when exactly one element is selected.
			if(this.statusBar.GetSelectedElements().Count == 1)
			{
				this.RefreshEditorState(this.statusBar.GetSelectedElements()[0], false);
			}
		}
		//----------------------------------------------------------------------
		public void ApplyChanges()
		{
			// With nothing to undo, returns before any state is touched.
			if(!this.breakpointManager.HasUndo())
			{
				return;
			}
			this.isAutoSave = true;
			// Rendering is switched off and SuppressRefresh is saved, so it can be forced to false
			// during the step and restored afterwards.
			this.statusBar.GetCanvas().SetRenderingEnabled(false);
			Boolean suppressRefresh = this.documentModel.GetSuppressRefresh();
			this.documentModel.SetSuppressRefresh(false);
			// Both lists are emptied before the Undo call and read after it, so only entries added
			// from this point on are processed.
			this.openDocuments.Clear();
			this.closedTabs.Clear();
			this.breakpointManager.Undo();
			UpdateMenuState();
			this.statusBar.OnUndone();
			foreach(DrawingItem item in this.openDocuments)
			{
				RebuildTree(item);
			}
			List<DrawingItem> hiddenItems = new List<DrawingItem>();
			// Null entries are skipped. Hidden items are collected to become the new selection,
			// unselected items are finished, and every non-null item ends up visible.
			foreach(DrawingItem item in this.closedTabs)
			{
				if(item == null)
				{
					continue;
				}
				if(item.IsHidden)
				{
					hiddenItems.Add(item);
				}
				if(!item.IsSelected)
				{
					item.Finish();
				}
				item.IsHidden = false;
			}
			this.statusBar.ClearSelection();
			this.statusBar.SelectItems(hiddenItems);
			// The saved SuppressRefresh value is restored before rendering is re-enabled, the
			// canvas is redrawn and the model is rebuilt.
			this.documentModel.SetSuppressRefresh(suppressRefresh);
			this.statusBar.Invalidate();
			this.statusBar.GetCanvas().SetRenderingEnabled(true);
			this.statusBar.Redraw();
			this.documentModel.Rebuild();
			this.isAutoSave = false;
			// The last entry in closedTabs is passed to RefreshEditorState; if the list is empty,
			// nothing is refreshed.
			if(this.closedTabs.Count > 0)
			{
				this.RefreshEditorState(this.closedTabs[this.closedTabs.Count - 1], false);
			}
		}
		//----------------------------------------------------------------------
		public void RevertChanges()
		{
			// Mirrors ApplyChanges step for step, using Redo and OnRedone in place of Undo and
			// OnUndone.
			if(!this.breakpointManager.HasRedo())
			{
				return;
			}
			this.isAutoSave = true;
			this.statusBar.GetCanvas().SetRenderingEnabled(false);
			Boolean suppressRefresh = this.documentModel.GetSuppressRefresh();
			this.documentModel.SetSuppressRefresh(false);
			this.openDocuments.Clear();
			this.closedTabs.Clear();
			this.breakpointManager.Redo();
			UpdateMenuState();
			this.statusBar.OnRedone();
			foreach(DrawingItem item in this.openDocuments)
			{
				RebuildTree(item);
			}
			List<DrawingItem> hiddenItems = new List<DrawingItem>();
			foreach(DrawingItem item in this.closedTabs)
			{
				if(item == null)
				{
					continue;
				}
				if(item.IsHidden)
				{
					hiddenItems.Add(item);
				}
				if(!item.IsSelected)
				{
					item.Finish();
				}
				item.IsHidden = false;
			}
			this.statusBar.ClearSelection();
			this.statusBar.SelectItems(hiddenItems);
			this.documentModel.SetSuppressRefresh(suppressRefresh);
			this.statusBar.Invalidate();
			this.statusBar.GetCanvas().SetRenderingEnabled(true);
			this.statusBar.Redraw();
			this.documentModel.Rebuild();
			this.isAutoSave = false;
			if(this.closedTabs.Count > 0)
			{
				this.RefreshEditorState(this.closedTabs[this.closedTabs.Count - 1], false);
			}
		}
		//----------------------------------------------------------------------
	}
}
