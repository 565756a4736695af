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

	/// <summary>
	/// The brushes of the G-code view: key1 XOR key2 of 107 gives the feed brush (red), 108 the
	/// brush of plain text (black).
	/// </summary>
	internal static System.Windows.Media.SolidColorBrush GetStateBrush(int key1, int key2)
	{
		switch (key2 ^ key1)
		{
			case 107:
				return System.Windows.Media.Brushes.Red;
			default:
				return System.Windows.Media.Brushes.Black;
		}
	}

	internal static double ReadZ(ref System.Windows.Media.Media3D.Vector3D vector, int key1, int key2)
	{
		return vector.Z;
	}
}
}
