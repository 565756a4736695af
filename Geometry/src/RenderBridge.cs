/*
 * Forwards a source slice to a BufferManager, either with an index or with a payload, and wraps
 * three single-call lookups.
 */
namespace Geometry {
	public class RenderBridge {
		public BufferManager Sink;
		private BufferSlice source;
		private BufferBase payload;
		private int index;

		public BufferSlice Source {
			get { return this.source; }
			set { this.source = value; }
		}

		public BufferBase Payload {
			get { return this.payload; }
			set { this.payload = value; }
		}

		public int Index {
			get { return this.index; }
			set { this.index = value; }
		}

		public RenderBridge(BufferManager sink) {
			this.Sink = sink;
		}

		public void Commit() {
			// A null Payload selects the index path, which passes Source and Index to
			// SetIndexData; otherwise ApplyDescriptor receives Source and Payload, and Index is
			// ignored.
			if (this.Payload == null) {
				this.Sink.SetIndexData(this.Source, this.Index);
				return;
			}
			this.Sink.ApplyDescriptor(this.Source, this.Payload);
		}

		internal static bool HasScriptError(TORVITRO.Script.Script script, int check1, int check2) {
			return script.Error;
		}

		internal static void DetachRendering(System.EventHandler handler, int check1, int check2) {
			System.Windows.Media.CompositionTarget.Rendering -= handler;
		}

		/// <summary>
		/// The descent comes back in font design units, as GetCellDescent returns it.
		/// </summary>
		internal static int GetDescent(System.Drawing.FontFamily family, System.Drawing.FontStyle style, int check1, int check2) {
			return family.GetCellDescent(style);
		}
	}
}
