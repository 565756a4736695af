/*
 * Date picker popup: DateTimeEditor supplies the editing UI, and non-null results from the shared
 * drop-down flow are stored in EditValue.
 */
namespace Geometry
    { 
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel.Design;

public class DateTimePopup : DropDownForm
{
				public global::System.DateTime
SelectedDate
 {
								// Unboxes EditValue, so reading it while no date is stored throws.
								get { return (global::	System.DateTime)EditValue; }
								set { EditValue = value; }
				}
				public
DateTimePopup(global::	System.Windows.Forms.Control
owner):
								base(owner)
 {
								Editor = new global::	System.ComponentModel.Design.DateTimeEditor();
								HasDropDown = true;
				}
				protected override void
OnEditValueChanged(object
newValue)
 {
								if (
newValue != null)
								 {
												EditValue
 = newValue;
								}
				}
}
}
