// Stands in for AvalonDock's DockingManager (not served by any registry): a ContentControl whose
// Content is the layout (ResizingPanels holding panes). It knows the contents shown in it, which one
// is active and which is the active document, and saves and restores a layout as the names and
// states of its dockable contents in an XML file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace AvalonDock
{
	public class DockingManager : ContentControl
	{
		readonly List<ManagedContent> contents = new List<ManagedContent>();
		ManagedContent activeContent;
		ManagedContent activeDocument;

		public event EventHandler ActiveContentChanged;

		public event EventHandler ActiveDocumentChanged;

		public ManagedContent ActiveContent
		{
			get { return this.activeContent; }
		}

		/// <summary>The last activated content that is a document or sits in a document pane.</summary>
		public ManagedContent ActiveDocument
		{
			get { return this.activeDocument; }
		}

		/// <summary>The dockable contents shown in this manager, hidden ones included.</summary>
		public DockableContent[] DockableContents
		{
			get
			{
				IEnumerable<ManagedContent> inPanes = Panes(this.Content).SelectMany(pane => pane.Items.OfType<ManagedContent>());
				return this.contents.Concat(inPanes).OfType<DockableContent>().Distinct().ToArray();
			}
		}

		static IEnumerable<Pane> Panes(object node)
		{
			if (node is Pane)
				yield return (Pane)node;
			if (node is ResizingPanel) {
				foreach (UIElement child in ((ResizingPanel)node).Children) {
					foreach (Pane pane in Panes(child))
						yield return pane;
				}
			}
		}

		internal void Register(ManagedContent content)
		{
			if (!this.contents.Contains(content))
				this.contents.Add(content);
		}

		internal void Unregister(ManagedContent content)
		{
			this.contents.Remove(content);
		}

		internal bool Holds(Pane pane)
		{
			return Panes(this.Content).Contains(pane);
		}

		/// <summary>
		/// The first pane of the layout that takes content (a DocumentPane for a document, else a
		/// DockablePane). When the layout has none, one is added to it, the layout itself being made
		/// when the manager has none yet.
		/// </summary>
		internal Pane DefaultPane(ManagedContent content)
		{
			bool document = content is DocumentContent;
			Pane pane = Panes(this.Content).FirstOrDefault(candidate => candidate is DocumentPane == document);
			if (pane != null)
				return pane;
			if (this.Content == null)
				this.Content = new ResizingPanel { Orientation = Orientation.Horizontal };
			var root = this.Content as ResizingPanel;
			if (root == null)
				throw new InvalidOperationException("The docking manager's content is no ResizingPanel, so there is no pane to show the content in.");
			pane = document ? (Pane)new DocumentPane() : new DockablePane();
			root.Children.Add(pane);
			return pane;
		}

		internal void SetActive(ManagedContent content)
		{
			if (content is DocumentContent || content.ContainerPane is DocumentPane)
				this.SetActiveDocument(content);
			if (this.activeContent != content) {
				this.activeContent = content;
				if (this.ActiveContentChanged != null)
					this.ActiveContentChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>Called when a content leaves its pane: it stops being active.</summary>
		internal void Deactivate(ManagedContent content)
		{
			if (this.activeDocument == content)
				this.SetActiveDocument(null);
			if (this.activeContent == content) {
				this.activeContent = null;
				if (this.ActiveContentChanged != null)
					this.ActiveContentChanged(this, EventArgs.Empty);
			}
		}

		void SetActiveDocument(ManagedContent document)
		{
			if (this.activeDocument == document)
				return;
			ManagedContent previous = this.activeDocument;
			this.activeDocument = document;
			if (previous != null)
				previous.RaiseIsActiveDocumentChanged();
			if (document != null)
				document.RaiseIsActiveDocumentChanged();
			if (this.ActiveDocumentChanged != null)
				this.ActiveDocumentChanged(this, EventArgs.Empty);
		}

		/// <summary>Writes the name and state of each dockable content.</summary>
		public void SaveLayout(string path)
		{
			using (XmlWriter writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true })) {
				writer.WriteStartElement("DockingManager");
				foreach (DockableContent content in this.DockableContents) {
					writer.WriteStartElement("DockableContent");
					writer.WriteAttributeString("Name", content.Name);
					writer.WriteAttributeString("State", content.State.ToString());
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Reads a file written by SaveLayout and shows or hides each named content as it was; names
		/// that no content here has are passed over. A file of another kind throws.
		/// </summary>
		public void RestoreLayout(string path)
		{
			var layout = new XmlDocument();
			layout.Load(path);
			if (layout.DocumentElement.Name != "DockingManager")
				throw new XmlException("Not a docking layout: " + path);
			DockableContent[] known = this.DockableContents;
			foreach (XmlElement element in layout.DocumentElement.SelectNodes("DockableContent")) {
				DockableContent content = known.FirstOrDefault(candidate => candidate.Name == element.GetAttribute("Name"));
				if (content == null)
					continue;
				var state = (DockableContentState)Enum.Parse(typeof(DockableContentState), element.GetAttribute("State"));
				if (state == DockableContentState.Hidden)
					content.Hide();
				else
					content.Show(this);
			}
		}
	}
}
