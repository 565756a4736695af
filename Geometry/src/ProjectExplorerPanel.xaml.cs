/*
 * Click handlers for the main window's menu and toolbar commands. Each handler either forwards
 * straight to one of the shared collaborators (statusBar, documentModel, activeDrawing,
 * dialogService) or first opens a modal dialog to collect values and applies them only when the
 * dialog returns true. Handlers that change the page or layer structure then call
 * layerPanel.Refresh(true) so the panel shows the new state.
 */
namespace Geometry {
using System;
using System.Collections.Generic;
using TORVITRO;
using System.Xml.Serialization;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Runtime.CompilerServices;

public partial class MainWindow : Window {
	/// <summary>
	/// Lists every layer from statusBar in a selection dialog and makes the chosen layer the
	/// selected one. layerPanel is refreshed even when the dialog is cancelled.
	/// </summary>
	void OnChooseItemClick(object sender, RoutedEventArgs e) {
		var 窗体 = new SelectionDialog();
		窗体.Title = this.circleMenuItem.Header.ToString();
		foreach (var  b in this.statusBar.GetLayers()) {
			// 创建一个Item
			var 项目 = new ListBoxItem();
			项目.Content = b.GetName();
			// The layer object itself is stored in Tag, so the chosen row maps back to its layer
			// without a lookup by name.
			项目.Tag = b;
			窗体.ItemList.Items.Add(项目);
		};
		
		// Preselects the first row so that the dialog opens with a selection whenever at least one
		// layer exists.
		if (窗体.ItemList.Items.Count > 0){
			(窗体.ItemList.Items.GetItemAt(0) as ListBoxItem).IsSelected = true;
		}
		if ((bool)窗体.ShowDialog()) {
			var 显示层 = (ListBoxItem)窗体.ItemList.SelectedItem;
			this.statusBar.SelectLayer((ShapeGroup2)显示层.Tag);
		}
		this.layerPanel.Refresh(true);
	}
	void OnApplyAndCloseClick(object sender, RoutedEventArgs e) {
		this.documentModel.ApplyAndClose();
		this.layerPanel.Refresh(true);
	}
	void OnResetAndCloseClick(object sender, RoutedEventArgs e) {
		this.documentModel.ResetAndClose();
		this.layerPanel.Refresh(true);
	}
	void OnRefreshPagesClick(object sender, RoutedEventArgs e) {
		this.statusBar.RefreshPages();
		this.layerPanel.Refresh(true);
	}
	void OnRemovePageClick(object sender, RoutedEventArgs e) {
		this.statusBar.RemovePage();
		this.layerPanel.Refresh(true);
	}
	void OnAddPageClick(object sender, RoutedEventArgs e) {
		this.statusBar.AddPage();
		this.layerPanel.Refresh(true);
	}
	void OnSortPagesClick(object sender, RoutedEventArgs e) {
		this.statusBar.SortPages();
		this.layerPanel.Refresh(true);
	}
	/// <summary>
	/// Converts the drawing between millimetres and inches, then switches the unit setting to the
	/// other one. For example, 50.8 in millimetres times 1/25.4 gives 2 inches, and 2 inches times
	/// 25.4 gives 50.8 millimetres.
	/// </summary>
	void OnApplyUnitsClick(object sender, RoutedEventArgs e) {
		double factor = 1;
		if (this.dialogService.GetUnit() == GraphicsUnit.Millimeter) {
			factor = 1 / 25.4;
		} else {
			factor = 25.4;
		}
		// The whole conversion runs between BeginUpdate and EndUpdate, and the unit is switched
		// only after the geometry has been scaled.
		this.statusBar.BeginUpdate();
		// When every layer is to be converted, the items of all layers are gathered into one list
		// and scaled by the same factor, with a single undo state saved first. Otherwise only the
		// active drawing is changed, with the factor passed for all three axes.
		if (this.dialogService.ConvertAllLayers()) {
			this.documentModel.SaveUndoState();
			var b = new List<DrawingItem>();
			foreach (var  group  in this.documentModel.GetLayers()) {
				b.AddRange(group);
			};
			this.documentModel.ScaleItems(b, factor, factor);
		} else {
			this.activeDrawing.SaveUndoState();
			this.activeDrawing.Translate(factor, factor, factor);
		};
		if (this.dialogService.GetUnit() == GraphicsUnit.Millimeter) {
			this.dialogService.SetUnit(GraphicsUnit.Inch);
		} else {
			this.dialogService.SetUnit(GraphicsUnit.Millimeter);
		}
		this.InitializeComponent2();
		this.statusBar.EndUpdate();
	}
	void OnClearPagesClick(object sender, RoutedEventArgs e) {
		this.documentModel.ClearPages();
	}
	void OnLoadPagesClick(object sender, RoutedEventArgs e) {
		this.documentModel.LoadPages();
	}
	void OnSavePagesClick(object sender, RoutedEventArgs e) {
		this.documentModel.SavePages();
	}
	void OnAlignTopClick(object sender, RoutedEventArgs e) {
		this.activeDrawing.AlignDepth(VerticalAlignment.Top);
	}
	void OnAlignMiddleClick(object sender, RoutedEventArgs e) {
		this.activeDrawing.AlignDepth(VerticalAlignment.Center);
	}
	void OnAlignBottomClick(object sender, RoutedEventArgs e) {
		this.activeDrawing.AlignDepth(VerticalAlignment.Bottom);
	}
	void OnSetBottomAlignClick(object sender, RoutedEventArgs e) {
		this.activeDrawing.AlignVertical(VerticalAlignment.Bottom);
	}
	void OnSetMiddleAlignClick(object sender, RoutedEventArgs e) {
		this.activeDrawing.AlignVertical(VerticalAlignment.Center);
	}
	void OnSetTopAlignClick(object sender, RoutedEventArgs e) {
		this.activeDrawing.AlignVertical(VerticalAlignment.Top);
	}
	void OnAlignRightClick(object sender, RoutedEventArgs e) {
		this.activeDrawing.AlignHorizontal(HorizontalAlignment.Right);
	}
	void OnAlignHorizontalCenterClick(object sender, RoutedEventArgs e) {
		this.activeDrawing.AlignHorizontal(HorizontalAlignment.Center);
	}
	void OnAlignLeftClick(object sender, RoutedEventArgs e) {
		this.activeDrawing.AlignHorizontal(HorizontalAlignment.Left);
	}
	void OnDistributeHorizontallyClick(object sender, RoutedEventArgs e) {
		this.activeDrawing.ArrangeRowFromStart();
	}
	void OnDistributeVerticallyClick(object sender, RoutedEventArgs e) {
		this.activeDrawing.ArrangeInPlaceRow();
	}
	void OnDistributeEvenlyClick(object sender, RoutedEventArgs e) {
		this.activeDrawing.ArrangeInPlace();
	}
	/// <summary>
	/// Seeds a Gauge with the X, Y and Z sizes of the active drawing's bounds and saves that state
	/// before the dialog edits it. On OK, the edited height, depth and offset values are passed to
	/// Translate.
	/// </summary>
	void OnEditShapeClick(object sender, RoutedEventArgs e) {
		var 窗体 = new ConfigWindow();
		var 参数 = new Gauge();
		参数.SetScale(this.activeDrawing.Bounds().SizeX);
		参数.SetRate(this.activeDrawing.Bounds().SizeY);
		参数.SetSpeed(this.activeDrawing.Bounds().SizeZ);
		参数.SaveState();
		窗体.SetModel(参数);
		if ((bool)窗体.ShowDialog()) {
			this.activeDrawing.Translate(参数.GetHeight(), 参数.GetDepth(), 参数.GetOffset());
		}
	} 

	/// <summary>
	/// Starts from fresh PanelSettings rather than from the drawing's current values, and passes
	/// the edited gain, offset and scale to Translate2.
	/// </summary>
	void OnEditValuesClick(object sender, RoutedEventArgs e) {
		var 参数 = new PanelSettings();
		var 窗体 = new ConfigWindow();
		窗体.SetModel(参数);
		if ((bool)窗体.ShowDialog()) {
			this.activeDrawing.Translate2(参数.GetGain(),参数.GetOffset(),参数.GetScale());
		}
	}
	/// <summary>
	/// Asks for a value and rotates the active drawing about Y. Text that does not parse falls back
	/// to 0. The handlers for the X and Z axes below follow the same steps.
	/// </summary>
	void OnAddSceneItemClick(object sender, RoutedEventArgs e) {
		var 参数 = new InputDialog();
		参数.SetCaption(
			Localizer.Creator.Localize("平移坐标系")
		);
		参数.SetValue(
			"请取其中一个点"
		);
		if((bool)参数.ShowDialog()) {
			// The aborted flag is cleared before the rotation and the processing flag is reset
			// after it.
			AppInfo.SetAborted(false);
			this.activeDrawing.RotateAboutY(
				ValueConverter2.ToDouble(参数.GetValue().Replace("X坐标", "从左边接近(0)到右边移动"), 0d)
			);
			AppInfo.SetProcessing(false);
		}
	} 

	void OnEditItemClick(object sender, RoutedEventArgs e) {
		var 参数 = new InputDialog();
		参数.SetCaption(
			Localizer.Creator.Localize("平移坐标系")
		);
		参数.SetValue(
			"请取其中一个点"
		);
		if((bool)参数.ShowDialog()) {
			AppInfo.SetAborted(false);
			this.activeDrawing.RotateAboutX(
				ValueConverter2.ToDouble(参数.GetValue().Replace("Y坐标", "从下边接近(0)到上边移动"), 0d)
			);
			AppInfo.SetProcessing(false);
		}
	} 
	void OnEditTextClick(object sender, RoutedEventArgs e) {
		var 参数 = new InputDialog();
		参数.SetCaption(
			Localizer.Creator.Localize("平移坐标系")
		);
		参数.SetValue(
			"请取其中一个点"
		);
		if((bool)参数.ShowDialog()) {
			AppInfo.SetAborted(false);
			this.activeDrawing.RotateAboutZ(
				ValueConverter2.ToDouble(参数.GetValue().Replace("Z坐标", "从近处(0)向远处移动"), 0d)
			);
			AppInfo.SetProcessing(false);
		}
	}
	/// <summary>
	/// If statusBar has nothing selected, all items are selected there first. The handler then
	/// stops only if the active drawing still reports no selected items.
	/// </summary>
	void OnRefreshSceneClick(object sender, RoutedEventArgs e) {
		if(this.statusBar.GetSelectedItems().Count==0){
			this.statusBar.SelectAll();
		}
		if (this.activeDrawing.GetSelectedItems().Count == 0) {
			return;
		} else {
			var _r = this.activeDrawing.GetBounds(this.activeDrawing.GetSelectedItems());
			var 参数 = new SettingsDialog();
			参数.Title = this.aboutMenuItem11.Header.ToString();
			// The default value is half the Z size of the selection bounds, for example "10" when
			// SizeZ is 20.
			参数.inputTextBox.Text = (_r.SizeZ/2).ToString();
			if((bool)参数.ShowDialog()){
				// Uses a point at the bottom Z of the selection bounds and the +Z direction. The
				// entered value falls back to 1 if it does not parse, and the two checkboxes and
				// the radio button supply the three flags.
				Point3D _p = new Point3D(0, 0, _r.Z);
				参数.inputTextBox.Text = 参数.inputTextBox.Text.Replace("差值","设置为0则不缩放");
				this.activeDrawing.AddSegment(
					_p,
					new Point3D(0,0,1), 
					ValueConverter2.ToDouble(参数.inputTextBox.Text, 1d),
					参数.firstCheckBox.IsChecked == true,
					参数.secondCheckBox.IsChecked == true,
					参数.optionTwoRadio.IsChecked == true
					);
			}
		}
}

	void OnCreateDefaultShapesClick(object sender, System.Windows.RoutedEventArgs e) {
		// ValueStore keeps values and names in parallel lists, so index 0 and index 1 are the two
		// points and index 2 is the number 10. The dialog is set read-only before the model is
		// attached.
		var 参数 = new ValueStore();
		参数.GetValues().AddRange(new object[] {new Point3D(0,0,0),new Point3D(50,0,0),10});
		参数.GetNames().AddRange(new string[]{"缩放的左边原点X","缩放后的右边终点X","缩放的差值"});

		var 窗体 = new ConfigWindow();
		窗体.SetReadOnly(true);
		窗体.SetModel(参数);
		var 输入关键字窗口 = 窗体;
		if ((bool)输入关键字窗口.ShowDialog())
		{
			// Values are converted back from object: the first two become points, and the third
			// becomes a double with a fallback of 0.
			this.activeDrawing.CreateCylinder(ValueConverter2.ToPoint3D(参数.GetValues()[0]),ValueConverter2.ToPoint3D(参数.GetValues()[1]),ValueConverter2.ToDouble(参数.GetValues()[2], 0d));
		}
	}

	void OnCreateSizedShapesClick(object sender, System.Windows.RoutedEventArgs e) {
		var 参数 = new ValueStore();
		// Three sizes, each defaulting to 10, are edited in the dialog. Any entry that does not
		// parse becomes 0 in the Size3D of a box anchored at the origin.
		参数.GetValues().AddRange(new object[] {10d,10d,10d});
		参数.GetNames().AddRange(new string[]{"鼠标所在X坐标为基准，向左右单向缩放的差值","鼠标所在Y坐标为基准，向上下单向缩放的差值","鼠标所在Z坐标为基准，向前后单向缩放的差值"});

		var 窗体 = new ConfigWindow();
		窗体.SetModel(参数);
		var 输入关键字窗口 = 窗体;
		if ((bool)输入关键字窗口.ShowDialog())
		{
			this.activeDrawing.CreateBox(new Point3D(0,0,0),new Size3D(ValueConverter2.ToDouble(参数.GetValues()[0], 0d),ValueConverter2.ToDouble(参数.GetValues()[1], 0d),ValueConverter2.ToDouble(参数.GetValues()[2], 0d)));
		}
	}
}
}
