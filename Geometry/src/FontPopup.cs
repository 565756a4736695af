/*
 * Font picker popup whose FontEditor opens its own font dialog, so the form is kept at zero size
 * and HasDropDown is false. The popup owns the Font in EditValue: replacing it, whether through
 * the setter or through an edit result, disposes the previous instance.
 */
namespace Geometry
    { 
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel.Design;
public class FontPopup : DropDownForm
{
				public global::System.Drawing.Font SelectedFont
  {
								get { return (global::System.Drawing.Font)EditValue; }
								set
								 {
												if (EditValue != null) {
																((global::System.Drawing.Font)EditValue).Dispose();
												}
												EditValue = value;
								}
				}
				public FontPopup(global::System.Windows.Forms.Control owner):
								base(owner)
 {
								Editor = new global::System.Drawing.Design.FontEditor();
								HasDropDown = false;
								this.Width = 0;
								this.Height = 0;
				}
				protected override void OnEditValueChanged(object newValue)
 {
								if (newValue != null) {
												if (EditValue != null) {
																((global::System.Drawing.Font)EditValue).Dispose();
												}
												EditValue = newValue;
								}
				}
				protected override void OnVisibleChanged(global::System.EventArgs e)
 {
								// Re-applied on every show and hide, so the host form stays at
								// zero size while the dialog runs.
								this.Width = 0;
								this.Height = 0;
								base.OnVisibleChanged(e);
				}
}
}
