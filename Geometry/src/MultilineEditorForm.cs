/*
 * Drop-down form that edits a string with the framework's MultilineStringEditor. EditorServiceHost
 * recognises this type and resizes it in a second pass. Static helpers clear a WPF list box
 * selection, set a script variable and set a text box selection length.
 */
namespace Geometry {
	public class MultilineEditorForm : DropDownForm {
		/// <summary>
		/// Throws InvalidCastException if EditValue is not a string.
		/// </summary>
		public string Value()
		{
			return (string)this.EditValue;
		}

		public void Value(string value)
		{
			this.EditValue = value;
		}

		public MultilineEditorForm(System.Windows.Forms.Control owner) : base(owner)
		{
			this.Editor = new System.ComponentModel.Design.MultilineStringEditor();
			this.HasDropDown = true;
			OptionsDialog.SetControlLayout(this, 0, 535, 635);
			ListEditorForm.SetControlHeight(this, 0, 656, 726);
			TORVITRO.Motion.MotionScript.SetControlText(this, StringDecoder.ResolveCachedString(1265196957), 588, 605);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
			base.ControlBox = false;
		}

		protected override void OnEditValueChanged(object value)
		{
			// Null values are ignored, so EditValue keeps its last non-null value.
			if (value != null)
			{
				this.EditValue = value;
			}
		}

		internal static void ClearSelection(System.Windows.Controls.ListBox listBox, int key, int check)
		{
			listBox.UnselectAll();
		}

		internal static void SetScriptVariable(TORVITRO.Script.Script script, object name, object value, int key, int check)
		{
			script.SetVariable(name, value);
		}

		internal static void SetSelectionLength(System.Windows.Controls.TextBox textBox, int length, int key, int check)
		{
			textBox.SelectionLength = length;
		}
	}
}
