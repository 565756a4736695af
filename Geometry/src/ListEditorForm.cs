/*
 * Drop-down form that edits a string by letting the user pick it from a list shown through
 * StringListEditor.
 */
using System.Windows.Forms;

namespace Geometry
{
	public class ListEditorForm : DropDownForm
	{
		private string[] choices;

		/// <summary>
		/// The same array is stored and passed to the editor, so later changes to its elements show
		/// up in the list.
		/// </summary>
		public void SetChoices(string[] value)
		{
			((StringListEditor)this.Editor).Items(this.choices = value);
		}

		/// <summary>
		/// Throws InvalidCastException if EditValue holds a non-string.
		/// </summary>
		public string Value()
		{
			return (string)this.EditValue;
		}

		public void Value(string value)
		{
			this.EditValue = value;
		}

		public ListEditorForm(System.Windows.Forms.Control owner) : base(owner)
		{
			this.Editor = new StringListEditor();
			this.HasDropDown = true;
			OptionsDialog.SetControlLayout(this, 0, 535, 635);
			SetControlHeight(this, 0, 656, 726);
			TORVITRO.Motion.MotionScript.SetControlText(this, StringDecoder.DecodeString(1390533207), 330, 347);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
			base.ControlBox = false;
		}

		protected override void OnEditValueChanged(object value)
		{
			// A null value leaves the current EditValue unchanged.
			if (value != null)
			{
				this.EditValue = value;
			}
		}

		internal static void SetControlHeight(Control control, int height, int key, int check)
		{
			control.Height = height;
		}
	}
}
