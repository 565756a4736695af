namespace Geometry
    { 
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel.Design;
/// <summary>
/// Pop-up that edits a Color with the standard colour editor.
/// </summary>
public class ColorPopup : DropDownForm
{
				public global::System.Drawing.Color SelectedColor
  {
								// Unboxing throws when no colour has been set, because EditValue
								// is then null.
								get { return (global::System.Drawing.Color)EditValue; }
								set { EditValue = value; }
				}
				public ColorPopup(global::System.Windows.Forms.Control owner):
								base(owner)
 {
								Editor = new global::System.Drawing.Design.ColorEditor();
								HasDropDown = true;
				}
				protected override void OnEditValueChanged(object newValue)
 {
								// A null result leaves the previous colour in place.
								if (newValue != null)
								 {
												EditValue = newValue;
								}
				}
}
}
