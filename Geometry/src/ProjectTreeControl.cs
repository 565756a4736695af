using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using PririTra.Script;
using Microsoft.Win32;

namespace Geometry
{
	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	public class ProjectTreeControl : UserControl, IComponentConnector
	{
		private FileTree fileTree;

		private bool isSelecting;

		private CameraController controller;

		private EventHandler selectionChanged;

		internal Grid rootGrid;

		internal WrapPanel buttonPanel;

		internal Button newButton;

		internal Button reloadButton;

		internal Button deleteButton;

		internal Button openButton;

		internal Button saveButton;

		internal MultiSelectTreeView treeView;

		private bool contentLoaded;

		public ProjectTreeControl(CameraController controller)
		{
			this.InitializeComponent();
			DocumentManager.Instance.AddSaved(new EventHandler(this.UpdateToolTips));
			this.treeView.SubscribeSelectionChanged(new EventHandler(this.OnTreeSelectionChanged));
			this.controller = controller;
		}

		public void AddSelectionChanged(EventHandler value)
		{
			EventHandler eventHandler2;
			EventHandler eventHandler = this.selectionChanged;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)SlideGroup.CombineDelegates(eventHandler2, value, 819, 830);
				eventHandler = Interlocked.CompareExchange(ref this.selectionChanged, value2, eventHandler2);
			}
			while (eventHandler != eventHandler2);
		}

		private void OnTreeSelectionChanged(object sender, EventArgs e)
		{
			if (this.treeView.SelectedItemList().Count == 1)
			{
				if (ItemEventArgs.GetTag(this.treeView.SelectedItemList()[0], 707, 671) is Folder)
				{
					this.fileTree.SetCurrentNode(ItemEventArgs.GetTag(this.treeView.SelectedItemList()[0], 379, 295) as Folder);
				}
			}
			if (this.selectionChanged != null)
			{
				this.selectionChanged(sender, EventArgs.Empty);
			}
		}

		public TreeViewItem GetFirstItem()
		{
			return this.treeView.SelectedItemList()[0];
		}

		public ItemCollection GetRootItems()
		{
			return Face3D.GetItems(this.treeView, 4, 106);
		}

		private void OnCurrentNodeChanged(object sender, EventArgs e)
		{
			this.SelectNode(this.fileTree.CurrentNode);
		}

		public void Reload()
		{
			this.LoadTree();
		}

		private void UpdateToolTips(object sender, EventArgs e)
		{
			FileUtilities.SetToolTip(this.newButton, DocumentManager.Instance.GetText(StringDecoder.DecodeString3(1596659396)), 270, 376);
			FileUtilities.SetToolTip(this.reloadButton, DocumentManager.Instance.GetText(StringDecoder.DecodeString4(978986831)), 519, 625);
			FileUtilities.SetToolTip(this.deleteButton, DocumentManager.Instance.GetText(StringDecoder.DecryptString4(1188681608)), 739, 661);
			this.openButton.ToolTip = DocumentManager.Instance.GetText(StringDecoder.DecodeString2(417595518));
			this.saveButton.ToolTip = DocumentManager.Instance.GetText(StringDecoder.ResolveCachedString(1265196870));
		}

		private void OnDeleteClick(object sender, RoutedEventArgs e)
		{
			if (this.treeView.SelectedItemList().Count <= 0)
			{
				return;
			}
			if (UiHelpers.ShowMessage(DocumentManager.Instance.GetText(StringDecoder.DecryptString2(920047040)), StringDecoder.DecryptString2(920046895), MessageBoxButton.OKCancel, MessageBoxImage.Question, 15, 89) != MessageBoxResult.OK)
			{
				return;
			}
			List<TreeViewItem> list = new List<TreeViewItem>();
			List<TreeViewItem> list2 = new List<TreeViewItem>();
			foreach (TreeViewItem item in this.treeView.SelectedItemList())
			{
				if (ItemEventArgs.GetTag(item, 983, 907) is Folder)
				{
					list.Add(item);
					continue;
				}
				list2.Add(item);
			}
			foreach (TreeViewItem current2 in list2)
			{
				this.fileTree.InsertItem(ItemEventArgs.GetTag(current2, 704, 668) as DiagramDocument);
				RouteOverlay.RemoveItem(Face3D.GetItems((TreeViewItem)current2.Parent, 983, 953), current2, 511, 511);
			}
			foreach (TreeViewItem current in list)
			{
				this.fileTree.RemoveNode(ItemEventArgs.GetTag(current, 608, 572) as Folder);
				if (current.Parent != this.treeView)
				{
					((TreeViewItem)current.Parent).Items.Remove(current);
				}
				else
				{
					this.treeView.Items.Remove(current);
				}
			}
		}

		private void OnNewClick(object sender, RoutedEventArgs e)
		{
			Folder folder = new Folder(this.controller.GetSceneNode());
			if (new FaceEditorWindow(folder).ShowDialog() == true)
			{
				this.fileTree.LoadNode(folder);
				FileTree.Instance.RefreshChildren();
			}
		}

		private void OnOpenClick(object sender, RoutedEventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			BranchGenerator.ConfigureFileDialog(openFileDialog, StringDecoder.DecryptString3(871140198), 1017, 970);
			if (openFileDialog.ShowDialog() == true)
			{
				this.fileTree.AddPath(openFileDialog.FileName);
			}
		}

		private void OnSaveClick(object sender, RoutedEventArgs e)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			BranchGenerator.ConfigureFileDialog(saveFileDialog, StringDecoder.DecodeString3(1596659397), 448, 499);
			if (saveFileDialog.ShowDialog() == true)
			{
				this.fileTree.AddPathToCurrent(saveFileDialog.FileName);
			}
		}

		private void LoadTree()
		{
			this.fileTree = FileTree.Instance;
			this.fileTree.CurrentNodeChanged -= new EventHandler(this.OnCurrentNodeChanged);
			this.fileTree.CurrentNodeChanged += new EventHandler(this.OnCurrentNodeChanged);
			this.treeView.Items.Clear();
			foreach (Folder current in this.fileTree.Children)
			{
				this.AddFolder(current, Face3D.GetItems(this.treeView, 407, 505));
			}
			this.treeView.ClearAllSelection();
			this.fileTree.ResetCurrentNode();
			this.fileTree.ItemAdded -= new NodeEventHandler(this.OnItemAdded);
			this.fileTree.ItemAdded += new NodeEventHandler(this.OnItemAdded);
			this.fileTree.NodeLoaded -= new NodeEventHandler(this.OnNodeLoaded);
			this.fileTree.NodeLoaded += new NodeEventHandler(this.OnNodeLoaded);
			foreach (TreeViewItem item in Face3D.GetItems(this.treeView, 617, 519))
			{
				this.SetExpanded(item, false);
			}
		}

		private void SetExpanded(TreeViewItem item, bool expanded)
		{
			ViewerControl.SetTreeItemExpanded(item, expanded, 989, 945);
			foreach (TreeViewItem child in Face3D.GetItems(item, 73, 39))
			{
				this.SetExpanded(child, false);
			}
		}

		private void OnNodeLoaded(object sender, NodeEventArgs e)
		{
			this.FindItem(this.GetRootItems(), this.fileTree.CurrentNode);
			if (this.fileTree.CurrentNode != this.fileTree.Root && TimelineView.GetItemCount(this.GetRootItems(), 448, 444) != 0)
			{
				this.AddFolder(e.Node, this.FindItem(this.GetRootItems(), this.fileTree.CurrentNode).Items);
				return;
			}
			this.AddFolder(e.Node, Face3D.GetItems(this.treeView, 462, 416));
		}

		private void OnItemAdded(object sender, NodeEventArgs e)
		{
			TreeViewItem treeViewItem = this.FindItem(this.GetRootItems(), e.Node);
			if (treeViewItem != null)
			{
				this.AddDocument(treeViewItem, e.Item);
			}
		}

		private void AddFolder(Folder folder, ItemCollection items)
		{
			TreeViewItem treeViewItem = new TreeViewItem();
			TimelineView.SetElementTag(treeViewItem, folder, 668, 701);
			ElementSearch.AddItem(items, treeViewItem, 602, 558);
			Border border = new Border();
			RegistryMeshList.ApplyDimension(border, 20.0, 676, 746);
			WrapPanel wrapPanel = new WrapPanel();
			PropertyBag2.SetOrientation(wrapPanel, Orientation.Horizontal, 845, 780);
			UIElement icon = ElementSearch.CloneFromXaml((UIElement)Arc.GetContent((Button)ToolpathSimulator.FindResource(GCodeWriter.GetResources(this, 20, 103), StringDecoder.ResolveCachedString(1265196871), 583, 537), 282, 351));
			var transformGroup = new TransformGroup();
			FilterDialog.AddTransform(GeometryBuffer.GetChildTransforms(transformGroup, 516, 554), new ScaleTransform(0.75, 0.75), 846, 825);
			FilterDialog.AddTransform(GeometryBuffer.GetChildTransforms(transformGroup, 112, 94), new TranslateTransform(9.0, 8.0), 121, 14);
			DiagramDocument.SetRenderTransform(icon, transformGroup, 49, 88);
			Border border5 = new Border();
			RegistryMeshList.ApplyDimension(border5, 20.0, 910, 963);
			RegistryMeshList.ApplyDimension(border5, 20.0, 256, 334);
			border5.VerticalAlignment = VerticalAlignment.Center;
			Border border6 = border5;
			PackageHeader.SetDecoratorChild(border6, icon, 504, 498);
			PathGeometry.AddChildElement(PropertyBag3.GetPanelChildren(wrapPanel, 690, 699), border6, 1, 104);
			PropertyBag3.GetPanelChildren(wrapPanel, 650, 643).Add(new TextBlock
			{
				Name = StringDecoder.DecodeString2(417595505),
				Text = this.GetDisplayName(folder),
				Foreground = this.treeView.Foreground,
				Margin = new Thickness(0.0, 0.0, 5.0, 0.0),
				VerticalAlignment = VerticalAlignment.Center
			});
			border.Child = wrapPanel;
			treeViewItem.Header = border;
			foreach (Folder current in folder.Folders())
			{
				this.AddFolder(current, treeViewItem.Items);
			}
			foreach (DiagramDocument current2 in folder.Files())
			{
				this.AddDocument(treeViewItem, current2);
			}
		}

		private string GetDisplayName(ItemModel item)
		{
			string text = item.Metadata().GetValue(DocumentManager.Instance.FilePath());
			if (text != null)
			{
				return text;
			}
			if (item.Metadata().Count > 0)
			{
				return item.Metadata()[0].GetText();
			}
			return StringDecoder.DecodeString4(978986830);
		}

		private void SelectNode(Folder folder)
		{
			if (this.isSelecting)
			{
				return;
			}
			this.isSelecting = true;
			this.treeView.ClearAllSelection();
			TreeViewItem treeViewItem = this.FindItem(this.GetRootItems(), folder);
			if (treeViewItem != null)
			{
				this.treeView.SetSingleSelection(treeViewItem);
			}
			this.isSelecting = false;
		}

		private TreeViewItem FindItem(ItemCollection items, Folder folder)
		{
			foreach (TreeViewItem item in items)
			{
				if (ItemEventArgs.GetTag(item, 584, 532) == (object)folder)
				{
					return item;
				}
				if (TimelineView.GetItemCount(Face3D.GetItems(item, 127, 17), 590, 562) > 0)
				{
					TreeViewItem found = this.FindItem(Face3D.GetItems(item, 72, 38), folder);
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}

		private void OnReloadClick(object sender, RoutedEventArgs e)
		{
			this.controller.BeginPendingOperation();
		}

		private void AddDocument(TreeViewItem parentItem, DiagramDocument document)
		{
			TreeViewItem treeViewItem = new TreeViewItem();
			Border border = new Border();
			RegistryMeshList.ApplyDimension(border, 20.0, 970, 900);
			Border border3 = border;
			WrapPanel wrapPanel = new WrapPanel();
			PropertyBag2.SetOrientation(wrapPanel, Orientation.Horizontal, 783, 846);
			UIElement icon = ElementSearch.CloneFromXaml((UIElement)Arc.GetContent((Button)ToolpathSimulator.FindResource(GCodeWriter.GetResources(this, 144, 227), StringDecoder.ResolveCachedString(1265196868), 1003, 949), 854, 787));
			var transformGroup = new TransformGroup();
			FilterDialog.AddTransform(GeometryBuffer.GetChildTransforms(transformGroup, 339, 381), new ScaleTransform(0.6, 0.6), 1015, 896);
			FilterDialog.AddTransform(GeometryBuffer.GetChildTransforms(transformGroup, 1011, 989), new TranslateTransform(9.0, 11.5), 438, 449);
			DiagramDocument.SetRenderTransform(icon, transformGroup, 784, 889);
			Border border5 = new Border();
			RegistryMeshList.ApplyDimension(border5, 20.0, 951, 1018);
			RegistryMeshList.ApplyDimension(border5, 20.0, 14, 64);
			border5.VerticalAlignment = VerticalAlignment.Center;
			Border border6 = border5;
			PackageHeader.SetDecoratorChild(border6, icon, 317, 311);
			PathGeometry.AddChildElement(PropertyBag3.GetPanelChildren(wrapPanel, 500, 509), border6, 917, 1020);
			PropertyBag3.GetPanelChildren(wrapPanel, 453, 460).Add(new TextBlock
			{
				Name = StringDecoder.DecodeString2(417595505),
				Text = this.GetDisplayName(document),
				Foreground = this.treeView.Foreground,
				Margin = new Thickness(0.0, 0.0, 5.0, 0.0),
				VerticalAlignment = VerticalAlignment.Center
			});
			border3.Child = wrapPanel;
			treeViewItem.Header = border;
			treeViewItem.Tag = document;
			parentItem.Items.Add(treeViewItem);
			this.treeView.ClearAllSelection();
			this.treeView.SetSingleSelection(treeViewItem);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (this.treeView.SelectedItemList().Count == 1 && ItemEventArgs.GetTag(this.treeView.SelectedItemList()[0], 1000, 948) is DiagramDocument && ParametricPoint.GetLeftButtonState(e, 332, 291) == MouseButtonState.Pressed)
			{
				DiagramDocument value = (DiagramDocument)ItemEventArgs.GetTag(this.treeView.SelectedItemList()[0], 418, 510);
				DataObject dataObject = new DataObject();
				dataObject.SetData(typeof(DiagramDocument), value);
				DragDrop.DoDragDrop(this, dataObject, DragDropEffects.Move | DragDropEffects.Copy);
			}
			base.OnMouseMove(e);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			if (e.Key == Key.F2 && this.treeView.SelectedItemList().Count == 1)
			{
				FaceEditorWindow dialog = new FaceEditorWindow(ItemEventArgs.GetTag(this.GetFirstItem(), 907, 983) as ItemModel);
				if (dialog.ShowDialog() == true)
				{
					TextBlock textBlock = (TextBlock)ElementSearch.FindNamedElement((FrameworkElement)NumericComparer.GetHeader(this.GetFirstItem(), 832, 837), StringDecoder.DecodeString4(978986829));
					SweepShape.SetTextValue(textBlock, this.GetDisplayName(ItemEventArgs.GetTag(this.GetFirstItem(), 863, 771) as ItemModel), 418, 397);
					if (this.GetFirstItem().Tag is DiagramDocument)
					{
						(this.GetFirstItem().Tag as DiagramDocument).IsDirty = true;
					}
				}
			}
			base.OnKeyUp(e);
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			HitTestResult hitTestResult = GetTextWidth.HitTestVisual(this.treeView, ExportOptions.GetMousePosition(e, this.treeView, 412, 446), 261, 290);
			if (SurfaceModel.GetHitVisual(hitTestResult, 443, 429) is Grid)
			{
				this.treeView.ClearAllSelection();
				this.fileTree.ResetCurrentNode();
			}
			base.OnMouseLeftButtonUp(e);
		}

		public void InitializeComponent()
		{
			if (this.contentLoaded)
			{
				return;
			}
			this.contentLoaded = true;
			Uri resourceLocator = new Uri(StringDecoder.DecodeText(1401822849), UriKind.Relative);
			BufferList.LoadResource(this, resourceLocator, 398, 404);
		}

		internal Delegate CreateDelegate(Type delegateType, string handler)
		{
			return NativeMethods.CreateDelegateFor(delegateType, this, handler, 715, 719);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				this.rootGrid = (Grid)target;
				break;
			case 2:
				this.buttonPanel = (WrapPanel)target;
				break;
			case 3:
				this.newButton = (Button)target;
				this.newButton.Click += this.OnNewClick;
				break;
			case 4:
				this.reloadButton = (Button)target;
				this.reloadButton.Click += this.OnReloadClick;
				break;
			case 5:
				this.deleteButton = (Button)target;
				this.deleteButton.Click += this.OnDeleteClick;
				break;
			case 6:
				this.openButton = (Button)target;
				this.openButton.Click += this.OnOpenClick;
				break;
			case 7:
				this.saveButton = (Button)target;
				this.saveButton.Click += this.OnSaveClick;
				break;
			case 8:
				this.treeView = (MultiSelectTreeView)target;
				break;
			default:
				this.contentLoaded = true;
				break;
			}
		}

		internal static float ReadFloat(BinaryReader reader, int key1, int key2)
		{
			return reader.ReadSingle();
		}

		internal static string GetDialogPath(FileDialog dialog, int key1, int key2)
		{
			if ((key2 ^ key1) == 105)
			{
				return dialog.InitialDirectory;
			}
			return dialog.FileName;
		}

		internal static int GetSelectedIndex(Selector selector, int key1, int key2)
		{
			return selector.SelectedIndex;
		}

		internal static void SetX(ref System.Windows.Point point, double x, int key1, int key2)
		{
			point.X = x;
		}
	}
}
