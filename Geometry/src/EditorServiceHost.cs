/*
 * Hosts a drop-down editor control inside a DropDownForm and answers the editor-service requests
 * of a UITypeEditor. DropDownControl sizes and docks the owner, places the control in the owner's
 * first child, and then loops until CloseDropDown or SetValue sets the closed flag. Afterwards it
 * takes the control back out. GetService returns this host only for the editor service type.
 */
namespace Geometry {
	public class EditorServiceHost : System.Windows.Forms.Design.IWindowsFormsEditorService, System.IServiceProvider
	{
		private DropDownForm owner;

		private bool result;

		private bool closed;

		public bool Value()
		{
			return this.result;
		}

		public EditorServiceHost(DropDownForm owner)
		{
			this.owner = owner;
		}

		public void CloseDropDown()
		{
			this.closed = true;
		}

		public void SetValue(bool value)
		{
			this.closed = true;
			this.result = value;
		}

		public void DropDownControl(System.Windows.Forms.Control control)
		{
			// Resetting both flags here discards any close or value set before this drop-down
			// began.
			this.closed = false;
			this.result = false;
			HatchPattern.SetControlWidth(this.owner, ElementList.GetControlWidth(control, 535, 558), 140, 196);
			NativeOutline.SetHeight(this.owner, TORVITRO.Motion.MotionScript.GetControlHeight(control, 251, 215), 884, 786);
			if (this.owner is MultilineEditorForm)
			{
				HatchPattern.SetControlWidth(this.owner, ItemPickerView.MaxOf(ElementList.GetControlWidth(control, 435, 394), 300, 808, 801), 487, 431);
				NativeOutline.SetHeight(this.owner, ItemPickerView.MaxOf(TORVITRO.Motion.MotionScript.GetControlHeight(control, 179, 159), 130, 723, 730), 952, 990);
			}
			SpatialVector.ApplyDock(this.owner, System.Windows.Forms.DockStyle.Fill, 239, 156);
			// The owner must already have at least one child control, or indexing Controls[0]
			// throws.
			this.owner.Controls[0].Controls.Add(control);
			this.owner.BringToFront();
			control.Focus();
			// Nothing in the loop sets closed, so the loop ends only when CloseDropDown or
			// SetValue runs from code executed during TimerHelper.Launch, such as a handler of the
			// hosted control.
			while (!this.closed)
			{
				TimerHelper.Launch();
			}
			// Checked because the owner's children may have been cleared while the loop ran.
			if (this.owner.Controls.Count > 0)
			{
				this.owner.Controls[0].Controls.Remove(control);
			}
		}

		public System.Windows.Forms.DialogResult ShowDialog(System.Windows.Forms.Form dialog)
		{
			return System.Windows.Forms.DialogResult.Ignore;
		}

		public object GetService(System.Type serviceType)
		{
			if (ColorPickerDialog.AreTypesEqual(serviceType, ColorTextBox.ResolveType(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService).TypeHandle, 376, 288), 0, 21))
			{
				return this;
			}
			return null;
		}

		internal static void WriteElement(System.Xml.XmlWriter writer, string name, string value, int key, int check)
		{
			writer.WriteElementString(name, value);
		}

		internal static void AddDropHandler(System.Windows.UIElement element, System.Windows.DragEventHandler handler, int key, int check)
		{
			element.Drop += handler;
		}

		internal static void SetPageHeight(PdfSharp.Pdf.PdfPage page, PdfSharp.Drawing.XUnit height, int key, int check)
		{
			page.Height = height;
		}
	}
}
