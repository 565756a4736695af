using System;
using System.Windows.Input;

namespace Geometry
{
	/// <summary>
	/// The input slots of the view, filled by the controller's own handlers.
	/// </summary>
	public partial class CameraController
	{
		void IInputEventHandler.OnDeviceAttached(object sender, EventArgs e) { this.OnLoaded(sender, e); }

		void IInputEventHandler.OnDeviceLost(object sender, EventArgs e) { this.OnSettingsChanged(sender, e); }

		void IInputEventHandler.OnDeviceRestored(object sender, EventArgs e) { this.OnDataChanged(sender, e); }

		void IInputEventHandler.OnViewReset(object sender, EventArgs e) { this.OnLayoutChanged(sender, e); }

		void IInputEventHandler.OnRenderFrame(object sender, EventArgs e) { this.RefreshSelectionView(sender, e); }

		void IInputEventHandler.OnMouseDownState(object sender, MouseButtonEventArgs e) { this.UpdateButtonStatesOnDown(sender, e); }

		void IInputEventHandler.OnDragStarted(object sender, MouseButtonEventArgs e) { this.HandleMouseDown(sender, e); }

		void IInputEventHandler.OnPanStarted(object sender, MouseButtonEventArgs e) { this.StartDragSelection(sender, e); }

		void IInputEventHandler.OnMouseUpState(object sender, MouseButtonEventArgs e) { this.UpdateButtonStatesOnUp(sender, e); }

		void IInputEventHandler.OnDragEnded(object sender, MouseButtonEventArgs e) { this.HandleCanvasMouseUp(sender, e); }

		void IInputEventHandler.OnPanEnded(object sender, MouseButtonEventArgs e) { this.CheckDragThreshold(sender, e); }

		void IInputEventHandler.OnDragMoved(object sender, MouseEventArgs e) { this.HandleCanvasMouseMove(sender, e); }

		void IInputEventHandler.OnMouseWheel(object sender, MouseWheelEventArgs e) { this.OnMouseWheelZoom(sender, e); }

		void IInputEventHandler.OnMouseMove(object sender, MouseEventArgs e) { this.HandleMouseMove(sender, e); }

		void IInputEventHandler.OnMouseLeave(object sender, MouseEventArgs e) { this.ResetMouseState(sender, e); }

		void IInputEventHandler.OnShiftKeyDown(object sender, KeyEventArgs e) { this.OnEditorKeyDown(sender, e); }

		void IInputEventHandler.OnShiftKeyUp(object sender, KeyEventArgs e) { this.OnEditorKeyUp(sender, e); }
	}
}
