/*
 * Base popup that runs a UITypeEditor inside a borderless, topmost form, with EditorServiceHost as
 * the editor's service provider. Subclasses assign Editor and store results through
 * OnEditValueChanged. ToggleDropDown shows the form, runs the editor, forwards a non-null result
 * and raises ValueChanged, then hides the form again. Any visibility change or disposal first
 * closes the host's drop-down.
 */
namespace Geometry
    { 
using System;
using System.Drawing.Design;
using System.Windows.Forms;

public class DropDownForm : Form
{
				protected EditorServiceHost DropDownHost;
				protected Control OwnerControl;
				protected bool IsDropped;
				protected object EditValue;
				protected UITypeEditor Editor;
				protected bool HasDropDown;

				public event EventHandler ValueChanged;

				public DropDownForm(Control owner)
 {
								DropDownHost = new EditorServiceHost(this);
								FormBorderStyle = FormBorderStyle.None;
								ShowInTaskbar = false;
								KeyPreview = true;
								StartPosition = FormStartPosition.Manual;
								Panel panel = new Panel();
								panel.BorderStyle = BorderStyle.None;
								panel.Dock = DockStyle.Fill;
								this.Controls.Add(panel);
								OwnerControl = owner;
								IsDropped = false;
								TopMost = true;
				}

				protected override void Dispose(bool disposing)
 {
								DropDownHost.CloseDropDown();
								base.Dispose(disposing);
				}

				protected override void OnVisibleChanged(EventArgs e)
 {
								DropDownHost.CloseDropDown();
								base.OnVisibleChanged(e);
				}

				protected override void OnKeyDown(KeyEventArgs e)
 {
								if (e.KeyCode == Keys.Escape)
								 {
												Hide();
								}
								base.OnKeyDown(e);
				}

				public void ToggleDropDown()
 {
								if (!Visible)
								 {
												Show();
								}
								// Blocks until the editor returns; Editor is null here unless a
								// subclass constructor assigned it.
								object newValue = Editor.EditValue(DropDownHost, EditValue);
								// A result is kept only when it is non-null and the host's Value()
								// reports false.
								if (newValue != null && !DropDownHost.Value())
								 {
												OnEditValueChanged(newValue);
												if (ValueChanged != null)
																ValueChanged(this, new EventArgs());
								}
								if (Visible)
								 {
												Hide();
								}
				}

				public void OpenDropDown()
 {
								DropDownHost.SetValue(true);
				}

				protected virtual void OnEditValueChanged(object newValue)
 {
				}

				protected override void OnLostFocus(EventArgs e)
 {
								// While HasNestedControl reports true, the base handler, and so
								// the LostFocus event, is skipped.
								if (!ControlExtensions.HasNestedControl(this))
								 {
												base.OnLostFocus(e);
								}
				}
}
}
