namespace Geometry
{
	public partial class UndoManager
	{
		internal static void DrawFilledPolygon(PdfSharp.Drawing.XGraphics graphics, PdfSharp.Drawing.XBrush brush, PdfSharp.Drawing.XPoint[] points, PdfSharp.Drawing.XFillMode fillMode, int key1, int key2)
		{
			graphics.DrawPolygon(brush, points, fillMode);
		}

		// The callers name the manager's members their own way; each forwards to the member that does it.
		public bool CanUndo()
		{
			return this.GetCanUndo();
		}

		public bool CanRedo()
		{
			return this.GetCanRedo();
		}

		/// <summary>
		/// Turns recording on or off; the flag is the one SetSuspended sets.
		/// </summary>
		public void SetEnabled(bool value)
		{
			this.SetSuspended(value);
		}

		public void RecordGroup(int action, System.ICloneable state)
		{
			this.BeginEntry(action, state);
		}

		public void RecordShape(int action, System.ICloneable state, object data, int index)
		{
			this.Capture(action, state, data, index);
		}

		public void Record(int action, System.ICloneable state, object data, int index)
		{
			this.Capture(action, state, data, index);
		}

		public void SetDescription(System.ICloneable state)
		{
			this.CommitEntry(state);
		}

		public void SetSource(System.ICloneable state)
		{
			this.CommitEntry(state);
		}

		public void BeginBatch()
		{
			this.BeginGroup();
		}

		public void EndBatch()
		{
			this.EndGroup();
		}

		public void BeginChange()
		{
			this.BeginGroup();
		}

		public void EndChange()
		{
			this.EndGroup();
		}

		/// <summary>
		/// A paste brackets its adds with Suspend and Resume, so they undo as one step.
		/// </summary>
		public void Suspend()
		{
			this.BeginGroup();
		}

		public void Resume()
		{
			this.EndGroup();
		}

		public void Reset()
		{
			this.Clear();
		}
	}
}
