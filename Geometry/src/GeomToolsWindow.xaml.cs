/*
 * Menu and toolbar handlers for a geometry editing window. They pass commands to the drawing, the
 * active document, the model and the command router, which are all fields of this partial class.
 * Handlers that need parameters build a modal dialog, prefill it and call ShowDialog. They act
 * only when it returns true, because `?? false` treats a null result like a cancel. Several
 * handlers put their model change between AppPaths.BeginUpdate and AppPaths.EndUpdate so the
 * change is made as one batch.
 */
using System;
using Microsoft.Win32;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
namespace Geometry

{
	public partial class MainWindow4 : System.Windows.Window
	{
		/// <summary>
		/// Reads the saved tolerance, using 0.0001 when none is stored, and shows it in an input
		/// dialog. If the user accepts, the entry is saved back under the same key, so the next
		/// time the dialog opens it shows the last value used.
		/// </summary>
		void OnSetToleranceClick(object sender, RoutedEventArgs e) {
InputDialog2 dialog = new InputDialog2();
PageCache.SetWindowTitle(dialog,ValueConverter.ToText(SpriteRenderer.GetHeaderContent(redoMenuItem,745,719), 901, 985), 633, 557);
dialog.SetPromptText(Localizer.ResourceLookup.Get(StringDecoder.DecryptString(65597044)));
double tolerance = FontFactory.Api.GetDouble(StringDecoder.DecryptString(65597045),0.0001);
// The update bracket opens before the dialog is shown, and EndUpdate sits outside the if, so the
// pair closes whether the dialog is accepted or cancelled.
AppPaths.BeginUpdate(false);
dialog.SetInputText(tolerance.ToString());
if (dialog.ShowDialog()??false) {
tolerance = MeshBuilder.AbsoluteValue(ValueConverter2.ToDouble(dialog.GetInputText(),tolerance),448,474);
FontFactory.Api.SetValue(StringDecoder.DecryptString(65597045), tolerance);
// With a selection only the selected items are sorted within the tolerance; with none every
// group is, so the two paths never both run.
if (drawing.GetSelection().Count>0) drawing.SortWithinTolerance(drawing.GetSelection(),tolerance,false);
else drawing.Relayout(tolerance);
}
AppPaths.EndUpdate(false);
		}
		void OnResetToleranceClick(object sender, RoutedEventArgs e) {
drawing.ResetItems(drawing.GetSelection());
		}
		void OnEditorEventsClick(object sender, RoutedEventArgs e) {
commandRouter.Undo();
		}
		void OnTileClick(object sender, RoutedEventArgs e) {
commandRouter.Redo();
		}
		void OnShowAllClick(object sender, RoutedEventArgs e) {
drawing.ShowAll(false);
		}
		void OnHideAllClick(object sender, RoutedEventArgs e) {
drawing.HideAll(false);
		}
		void OnUnusedClick(object sender, RoutedEventArgs e) {
		}
		/// <summary>
		/// Fills a list dialog with one item per group of the active document, shown by group name.
		/// The group the user accepts becomes the active group.
		/// </summary>
		void OnSelectGroupClick(object sender, RoutedEventArgs e) {
ListDialogWindow dialog = new ListDialogWindow();
PageCache.SetWindowTitle(dialog,ValueConverter.ToText(SpriteRenderer.GetHeaderContent(recentScriptsMenuItem,763,733), 509, 417), 658, 710);
foreach (ElementGroup group in activeDocument.GetGroups()) {
ListBoxItem item = new ListBoxItem();
PageSelectionWindow.SetContent(item,group.GetName(),151,190);
AssimpModel.ApplyElementMetadata(item,group,176,233);
HeightMapBuilder.AddItem(MainWindow.GetItems(dialog.itemList, 768, 846),item, 389, 444);
}
// The first item is preselected only when the list has items, so index 0 is never read from an
// empty list.
if (ConnectorGroup.GetItemCount(MainWindow.GetItems(dialog.itemList,260, 330),16,120)>0)
((ListBoxItem)MainWindow.GetItems(dialog.itemList, 966, 904)[0]).IsSelected = true;
if (dialog.ShowDialog()??false) {
ListBoxItem selected = (ListBoxItem)dialog.itemList.SelectedItem;
// The user can accept without a selected item, so null is checked before the Tag is cast. The cast
// needs each item to carry its ElementGroup in Tag.
if (selected != null)
activeDocument.SetActiveGroup((ElementGroup)selected.Tag);
}
		}
		void OnSelectNextClick(object sender, RoutedEventArgs e) {
drawing.SelectNext();
		}
		void OnSelectPreviousClick(object sender, RoutedEventArgs e) {
drawing.SelectPrevious();
		}
		void OnMoveToFrontClick(object sender, RoutedEventArgs e) {
activeDocument.MoveToFront();
		}
		void OnMoveForwardClick(object sender, RoutedEventArgs e) {
activeDocument.MoveForward();
		}
		void OnMoveBackwardClick(object sender, RoutedEventArgs e) {
activeDocument.MoveBackward();
		}
		void OnMoveToBackClick(object sender, RoutedEventArgs e) {
activeDocument.MoveToBack();
		}
		void OnAlignDepthTopClick(object sender, RoutedEventArgs e) {
model.AlignDepth(VerticalAlignment.Top);
		}
		void OnAlignDepthCenterClick(object sender, RoutedEventArgs e) {
model.AlignDepth(VerticalAlignment.Center);
		}
		void OnAlignDepthBottomClick(object sender, RoutedEventArgs e) {
model.AlignDepth(VerticalAlignment.Bottom);
		}
		void OnAlignBottomClick(object sender, RoutedEventArgs e) {
model.AlignVertically(VerticalAlignment.Bottom);
		}
		void OnAlignMiddleClick(object sender, RoutedEventArgs e) {
model.AlignVertically(VerticalAlignment.Center);
		}
		void OnAlignTopClick(object sender, RoutedEventArgs e) {
model.AlignVertically(VerticalAlignment.Top);
		}
		void OnAlignRightClick(object sender, RoutedEventArgs e) {
model.AlignHorizontally(HorizontalAlignment.Right);
		}
		void OnAlignCenterClick(object sender, RoutedEventArgs e) {
model.AlignHorizontally(HorizontalAlignment.Center);
		}
		void OnAlignLeftClick(object sender, RoutedEventArgs e) {
model.AlignHorizontally(HorizontalAlignment.Left);
		}
		void OnSplitTopClick(object sender, RoutedEventArgs e) {
model.SplitTop();
		}
		void OnSplitRightClick(object sender, RoutedEventArgs e) {
model.SplitRight();
		}
		void OnSplitLeftClick(object sender, RoutedEventArgs e) {
model.SplitLeft();
		}
		/// <summary>
		/// Seeds a SmoothingFilter from the model's bounds: gain and rate come from the width and
		/// scale comes from the depth. CaptureState is called before the overlay is loaded. On OK,
		/// the filter's offset, threshold and weight go to model.Translate.
		/// </summary>
		void OnTranslateClick(object sender, RoutedEventArgs e) {
OverlayWindow overlay = new OverlayWindow();
SmoothingFilter filter = new SmoothingFilter();
// Each helper takes the Rect3D struct by ref, so each one gets its own fresh copy of the bounds.
Rect3D gainBounds = this.model.GetBounds();
filter.SetGain(BoundsMath.GetWidth(ref gainBounds, 927, 935));
Rect3D rateBounds = this.model.GetBounds();
filter.SetRate(BoundsMath.GetWidth(ref rateBounds, 758, 719));
Rect3D scaleBounds = this.model.GetBounds();
filter.SetScale(StateChangedEventArgs.GetDepth(ref scaleBounds, 990, 972));
filter.CaptureState();
overlay.LoadSource(filter);
if (overlay.ShowDialog()??false) {
model.Translate(filter.GetOffset(), filter.GetThreshold(), filter.GetWeight());
}
		}
		/// <summary>
		/// Lets the user edit a new TextPrintStyle in the overlay. On OK, its horizontal offset,
		/// vertical offset and line spacing are passed to model.Translate2.
		/// </summary>
		void OnTranslateOffsetClick(object sender, RoutedEventArgs e) {
OverlayWindow overlay = new OverlayWindow();
TextPrintStyle style = new TextPrintStyle();
overlay.LoadSource(style);
if (overlay.ShowDialog()??false) {
model.Translate2(style.HorizontalOffset, style.VerticalOffset, style.LineSpacing);
}
		}
		/// <summary>
		/// Prompts for one number with a prefilled default. The entry has one decoded string
		/// replaced by another before it is parsed, with 0 as the fallback. The update bracket here
		/// opens only after the user accepts.
		/// </summary>
		void OnAddFrontFaceClick(object sender, RoutedEventArgs e) {
InputDialog2 dialog = new InputDialog2();
dialog.SetPromptText(Localizer.ResourceLookup.Get(StringDecoder.DecodeString(1266591384)));
dialog.SetInputText(StringDecoder.ResolveString2(2082974052));
if (dialog.ShowDialog()??false) {
AppPaths.BeginUpdate(false);
this.model.AddFrontFace(ValueConverter2.ToDouble(TextFormatter.Replace(dialog.GetInputText(),StringDecoder.Decode(1825513639),StringDecoder.DecodeString5(1122166646),1009,921),0));
AppPaths.EndUpdate(false);
}
		}
		/// <summary>
		/// Same flow as the front face handler, but it calls AddRightFace.
		/// </summary>
		void OnAddRightFaceClick(object sender, RoutedEventArgs e) {
InputDialog2 dialog = new InputDialog2();
dialog.SetPromptText(Localizer.ResourceLookup.Get(StringDecoder.DecodeString4(877434257)));
dialog.SetInputText(StringDecoder.DecodeString5(1122166332));
if (dialog.ShowDialog()??false) {
AppPaths.BeginUpdate(false);
this.model.AddRightFace(ValueConverter2.ToDouble(TextFormatter.Replace(dialog.GetInputText(),StringDecoder.DecodeString3(1419167493),StringDecoder.ResolveString(1296867272),954,978),0));
AppPaths.EndUpdate(false);
}
		}
		/// <summary>
		/// Same flow again, but it calls AddTopFace.
		/// </summary>
		void OnAddTopFaceClick(object sender, RoutedEventArgs e) {
InputDialog2 dialog = new InputDialog2();
dialog.SetPromptText(Localizer.ResourceLookup.Get(StringDecoder.Decode(1825513772)));
dialog.SetInputText(StringDecoder.ResolveString(1296867205));
if (dialog.ShowDialog()??false) {
AppPaths.BeginUpdate(false);
this.model.AddTopFace(ValueConverter2.ToDouble(TextFormatter.Replace(dialog.GetInputText(),StringDecoder.DecryptString(65597234),StringDecoder.ResolveString3(1195819609),506,402),0));
AppPaths.EndUpdate(false);
}
		}
		/// <summary>
		/// If the document has no selection, everything is selected first. If the model's selection
		/// is still empty, the handler returns before any dialog opens.
		/// </summary>
		void OnCreateSegmentClick(object sender, RoutedEventArgs e) {
if (this.activeDocument.GetSelection().Count==0) this.activeDocument.SelectAll();
if (this.model.GetSelection().Count==0) return;
Rect3D bounds = this.model.ComputeBounds(this.model.GetSelection());
OptionsDialog dialog = new OptionsDialog();
PageCache.SetWindowTitle(dialog,ValueConverter.ToText(SpriteRenderer.GetHeaderContent(this.breakItem,146,180), 948, 1000), 328, 284);
// The default radius is half the depth of the selection's bounds. For example, a depth of 8
// prefills 4.
double radius = StateChangedEventArgs.GetDepth(ref bounds,185,171)/2;
GalleryWindow.SetText(dialog.InputBox,radius.ToString(),550,602);
if (dialog.ShowDialog()??false) {
// The segment starts on the z axis at the bounds' depth value and runs in direction (0,0,1).
Point3D start=new Point3D(0,0,MeshBuilder.GetDepth(ref bounds,83,37));
// The text is rewritten with a replacement and written back into the box before it is parsed. If
// it cannot be parsed, the size falls back to 1.
GalleryWindow.SetText(dialog.InputBox,TextFormatter.Replace(ImageMeasureWindow.GetText(dialog.InputBox,421,458),StringDecoder.ResolveString2(2082974043),StringDecoder.DecodeString4(877434032),703,727),790,874);
double size=ValueConverter2.ToDouble(ImageMeasureWindow.GetText(dialog.InputBox,177,222),1);
// An unset (null) checkbox or radio button counts as false.
this.model.CreateSegment(start,new Point3D(0,0,1),size,dialog.FirstCheck.IsChecked??false,dialog.SecondCheck.IsChecked??false,dialog.SecondRadio.IsChecked??false);
}
		}

		void OnCreateCylinderClick(object sender, RoutedEventArgs e) {
PresentParameterQuery query = new PresentParameterQuery();

query.GetValues().AddRange(new object[]{new Point3D(0,0,0),new Point3D(50,0,0),10});
	
query.GetNames().AddRange(new[]{"pos1", "pos2", "Dist"});

OverlayWindow overlay = new OverlayWindow();
// Updates are suppressed on the overlay before the query is loaded into it.
overlay.SetSuppressUpdates(true);
overlay.LoadSource(query);
if (overlay.ShowDialog()??false) 
model.CreateCylinder(ValueConverter2.ToPoint3D(query.GetValues()[0], new Point3D()),ValueConverter2.ToPoint3D(query.GetValues()[1], new Point3D()),ValueConverter2.ToDouble(query.GetValues()[2],0));
		}
		/// <summary>
		/// Edits three sizes that each default to 10.0 and are read back by index 0, 1 and 2. On
		/// OK, a box of that Size3D is created at the origin, and any unreadable entry becomes 0.
		/// </summary>
		void OnCreateBoxClick(object sender, RoutedEventArgs e) {
PresentParameterQuery query = new PresentParameterQuery();

query.GetValues().AddRange(new object[]{10.0,10.0,10.0});
	
query.GetNames().AddRange(new[]{"X", "Y", "Z"});

OverlayWindow overlay = new OverlayWindow();
overlay.LoadSource(query);
if (overlay.ShowDialog()??false) 
model.CreateBox(new Point3D(),new Size3D(ValueConverter2.ToDouble(query.GetValues()[0],0),ValueConverter2.ToDouble(query.GetValues()[1],0),ValueConverter2.ToDouble(query.GetValues()[2],0)));
		}
	}
}
