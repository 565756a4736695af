/*
 * UITypeEditor that edits a value by showing a list of strings as a drop-down. EditValue fetches
 * the editor service and builds a borderless, fill-docked ListBox filled with the items. It
 * preselects the current value and hands the box to DropDownControl, which blocks until the
 * drop-down closes. The selection-change and lost-focus handlers close the drop-down, and the
 * cancelled flag records whether the pick counts.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Geometry {
	public class StringListEditor : System.Drawing.Design.UITypeEditor
	{
		private System.Windows.Forms.Design.IWindowsFormsEditorService editorService;

		private string[] items;

		private bool cancelled;
	
		public void Items(string[] value)
		{
			this.items = value;
		}

		public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
		{
			return System.Drawing.Design.UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// With a null provider, the service from an earlier call is reused, if there is one.
			if (provider != null)
			{
				this.editorService = (provider.GetService(ColorTextBox.ResolveType(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService).TypeHandle, 535, 591)) as System.Windows.Forms.Design.IWindowsFormsEditorService);
			}
			if (this.editorService == null)
			{
				return value;
			}
			// Starting as cancelled means that closing without any selection change returns the
			// original value.
			this.cancelled = true;
			ListBox listBox = new ListBox();
			SpatialVector.ApplyDock(listBox, DockStyle.Fill, 656, 739);
			TORVITRO.Motion.MotionScript.SetBorderStyle(listBox, BorderStyle.None, 588, 605);
			ChartModel.SetIntegralHeight(listBox, false, 230, 249);
			SplineTool.BindSelectionChanged(listBox, new EventHandler(this.OnSelectionChanged), 435, 477);
			D3DIndexBufferFactory.AddLostFocusHandler(listBox, new EventHandler(this.OnListLostFocus), 342, 287);
			if (this.items != null)
			{
				Entry.GetListItems(listBox, 487, 386).AddRange(this.items);
			}
			if (Entry.GetListItems(listBox, 179, 214).Contains(value))
			{
				listBox.SelectedIndex = listBox.Items.IndexOf(value);
			}
			this.editorService.DropDownControl(listBox);
			// Example: items {"A","B"} with value "B" preselect index 1. Clicking "A" clears
			// cancelled and returns "A", while a focus loss that closes the drop-down keeps "B".
			if (listBox.SelectedIndex > -1)
			{
				if (!this.cancelled)
				{
					value = listBox.Items[listBox.SelectedIndex];
				}
			}
			return value;
		}

		private void OnListLostFocus(object sender, EventArgs e)
		{
			ListBox listBox = (ListBox)sender;
			// Cancels and closes only when the list has a parent that fails
			// MarkupNode.IsControlFocused; otherwise the drop-down stays open.
			if (PathExtensions.GetParentControl(listBox, 376, 357) != null)
			{
				if (!MarkupNode.IsControlFocused(PathExtensions.GetParentControl(listBox, 641, 668), 495, 495))
				{
					this.cancelled = true;
					this.editorService.CloseDropDown();
				}
			}
		}

		private void OnSelectionChanged(object sender, EventArgs e)
		{
			this.cancelled = false;
			this.editorService.CloseDropDown();
		}

		public StringListEditor()
		{
		}

		internal static System.Windows.Media.FontFamily GetFontFamily(System.Windows.Media.Typeface typeface, int key, int check)
		{
			return typeface.FontFamily;
		}

		internal static void SetSelectedValue(System.Windows.Controls.Primitives.Selector selector, object value, int key, int check)
		{
			selector.SelectedValue = value;
		}

		internal static bool CheckDepthFormat(SlimDX.Direct3D9.Direct3D direct3D, int adapter, SlimDX.Direct3D9.DeviceType deviceType, SlimDX.Direct3D9.Format adapterFormat, SlimDX.Direct3D9.Format renderTargetFormat, SlimDX.Direct3D9.Format depthStencilFormat, ref SlimDX.Result result, int key, int check)
		{
			// Returns whether the formats match, and writes the call's Result into result.
			return direct3D.CheckDepthStencilMatch(adapter, deviceType, adapterFormat, renderTargetFormat, depthStencilFormat, out result);
		}
	}
}
