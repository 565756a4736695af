/*
 * A user control that loads its markup and forwards mouse moves to the base class.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Geometry
{
	public partial class ZoomPanel : UserControl
	{
		public ZoomPanel()
		{
			InitializeComponent();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			e.GetPosition(this);
			base.OnMouseMove(e);
		}
	}
}
