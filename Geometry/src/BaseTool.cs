using System.Windows;

namespace Geometry
{
	/// <summary>
	/// The base of the view controllers: it holds the renderer, the viewport, the colour bar and
	/// the two buffer managers the controller draws with, and the workbook and scene it shows.
	/// The controllers read and replace the workbook and the scene under either of two names.
	/// </summary>
	public class BaseTool
	{
		protected BufferManager primaryBuffer;

		protected BufferManager secondaryBuffer;

		protected SceneRenderer renderer;

		protected ViewportBase viewport;

		protected ColorBarRenderer colorBar;

		private Workbook workbook;

		private CadObject scene;

		/// <summary>
		/// The undo history of the scene the controller shows: the scene's History is its
		/// controller, and undoes, redoes and clears through it.
		/// </summary>
		private UndoManager undoHistory = new UndoManager();

		internal static void SetIsEnabled(UIElement element, bool enabled, int key1, int key2)
		{
			element.IsEnabled = enabled;
		}

		public virtual Workbook GetWorkbook()
		{
			return this.workbook;
		}

		public virtual void SetWorkbook(Workbook value)
		{
			this.workbook = value;
		}

		public virtual Workbook Document()
		{
			return this.GetWorkbook();
		}

		public virtual void SetDocument(Workbook value)
		{
			this.SetWorkbook(value);
		}

		public virtual CadObject GetSceneNode()
		{
			return this.scene;
		}

		public virtual void SetSceneNode(CadObject value)
		{
			this.scene = value;
		}

		public virtual CadObject Scene()
		{
			return this.GetSceneNode();
		}

		public virtual void SetScene(CadObject value)
		{
			this.SetSceneNode(value);
		}

		/// <summary>
		/// The view the controller shows; the drawing saves and reads its camera through it.
		/// </summary>
		public virtual ViewportBase GetView()
		{
			return this.viewport;
		}

		public virtual void Undo()
		{
			this.undoHistory.Undo();
		}

		public virtual void Redo()
		{
			this.undoHistory.Redo();
		}

		/// <summary>
		/// Empties the undo history, so undo cannot step back into a file being read.
		/// </summary>
		public virtual void ClearHistory()
		{
			this.undoHistory.Clear();
		}

		/// <summary>
		/// A controller with nothing in progress is idle.
		/// </summary>
		public virtual bool IsIdle()
		{
			return true;
		}
	}
}
