using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Xml.XPath;

namespace Geometry {
	public partial class MainWindow4 : System.Windows.Window, System.Windows.Markup.IComponentConnector {
		private void OnStepOneClick(object sender, System.Windows.RoutedEventArgs e) {
			OrbitCamera camera = (OrbitCamera)ResolveTarget();
			if (camera == null) {
				return;
			}
			
			camera.OnUnloaded();
		}

		

		private void OnStepTwoClick(object sender, System.Windows.RoutedEventArgs e) {
			OrbitCamera camera = (OrbitCamera)ResolveTarget();
			if (camera == null) {
				return;
			}
			
			camera.OnLoaded();
		}

		

		private void OnStepThreeClick(object sender, System.Windows.RoutedEventArgs e) {
			OrbitCamera camera = (OrbitCamera)ResolveTarget();
			if (camera == null) {
				return;
			}
			
			camera.OnMouseUp();
		}

		
		

		private void OnStepFourClick(object sender, System.Windows.RoutedEventArgs e) {
			OrbitCamera camera = (OrbitCamera)ResolveTarget();
			if (camera == null) {
				return;
			}
			
			camera.OnMouseMove();
		}
		

		

		private void OnStepFiveClick(object sender, System.Windows.RoutedEventArgs e) {
			OrbitCamera camera = (OrbitCamera)ResolveTarget();
			if (camera == null) {
				return;
			}
			
			camera.OnMouseWheel();
		}
		

		

		private void OnStepSixClick(object sender, System.Windows.RoutedEventArgs e) {
			OrbitCamera camera = (OrbitCamera)ResolveTarget();
			if (camera == null) {
				return;
			}
			
			camera.OnMouseDown();
		}

		

		private void OnOptionUnchecked(object sender, System.Windows.RoutedEventArgs e) {
			OrbitCamera camera = (OrbitCamera)ResolveTarget();
			if (camera != null) {
				_ = camera.MinScale;
				camera.OnRender();
				camera.get_UnitWidth();
			}

			EventRaiser.SetState(newViewportMenuItem, true, 986, 939);
			paperSpaceMenuItem.IsChecked = false;
		}

		
		private void OnOptionChecked(object sender, System.Windows.RoutedEventArgs e) {
			OrbitCamera camera = (OrbitCamera)ResolveTarget();
			if (camera != null) {
				_ = camera.MinScale;
				camera.get_ZoomZ();
				camera.get_UnitWidth();
			}

			EventRaiser.SetState(newViewportMenuItem, false, 753, 640);
			paperSpaceMenuItem.IsChecked = true;
		}

		private ViewportBase ResolveTarget() {
			if (LicenseStore.GetActiveContent(dockingManager, 317, 345) == this.documentContent && this.canvas != null) {
				return this.canvas.GetViewport();
			}
			return this.modelViewport?.GetActiveViewport();
		}

		private void OnExecuteClick(object sender, System.Windows.RoutedEventArgs e) {
			try {

				ReportClient.StartProcess(StringDecoder.DecodeString5(1122166330), 592, 575);
			} catch (Exception ex) {
				Logger.Log(new object[] { TextEditor2.GetMessage(ex, 304, 343) });
			}
		}

		private void OnOpenDialogClick(object sender, System.Windows.RoutedEventArgs e) {
			MutexGuard dialog = new MutexGuard();

			SplineCurve2.SetText(dialog.TitleText, applicationTitle, 24, 0);
			SplineCurve2.SetText(dialog.VersionText, CuboidModel.Concat(StringDecoder.DecodeString5(1122166331), currentTitle, 112, 27), 2, 26);
			SplineCurve2.SetText(dialog.DetailText, CuboidModel.Concat(StringDecoder.DecryptString(65597050), labelKeyNine, 938, 961), 276, 268);
			if (isDirty) {
				SplineCurve2.SetText(dialog.StatusText, appController.GetString(StringDecoder.DecodeString2(673209831), StringDecoder.DecodeString(1266591437)), 277, 269);
			} else if (autoSaveEnabled && DocumentController.IsActive()) {
				SplineCurve2.SetText(dialog.StatusText, StringDecoder.DecryptString(65597051), 825, 801);
			} else {
				dialog.StatusText.Text = StringDecoder.Decode(1825513764);
			}
			if (pageIndex == 14) {
				dialog.ExtraPanel.Visibility = System.Windows.Visibility.Hidden;
			}
			dialog.ShowDialog();
		}

		private void OnRefreshClick3(object sender, System.Windows.RoutedEventArgs e) {
			try {
				if (MeshBuilder.StringEquals(this.documentManager.GetLanguage(), StringDecoder.DecodeString(1266591652), 9, 34)) {
					ReportClient.StartProcess(AppPaths.GetBaseDirectory() + StringDecoder.DecodeString5(1122166276), 838, 809);
				} else {
					ReportClient.StartProcess(AppPaths.GetBaseDirectory() + StringDecoder.DecodeString(1266591651), 123, 20);
				}
			} catch (Exception ex) {
				Logger.Log(ex.Message);
			}
		}

		private void OnConfirmClick(object sender, System.Windows.RoutedEventArgs e) {
			RunWorkflow(true);
		}

		private void RunWorkflow(bool showMessage = false) {
			this.configPath = StringDecoder.DecodeString4(877434261) + CommandEventArgs.GetProcessId(CamPathBuilder.GetCurrentProcess(775, 891), 531, 558) + StringDecoder.DecodeString5(1122166277) + AppPaths.BuildTag + StringDecoder.DecodeString3(1419167519) + Localizer.ResourceLookup.GetString(StringDecoder.ResolveString2(2082974040));
			if (this.appController.GetBool(StringDecoder.DecryptString(65596928), false)) {
				this.configPath += StringDecoder.DecryptString(65597048) + this.appController.GetText(StringDecoder.ResolveString3(1195819829)) + StringDecoder.DecodeString3(1419167518) + this.appController.GetText(StringDecoder.ResolveString(1296867210)) + StringDecoder.Decode(1825513763) + this.appController.GetText(StringDecoder.DecodeString5(1122166278)) + StringDecoder.DecodeString4(877434260);
			}
			this.currentScriptPath = CuboidModel.Concat(AppPaths.GetBaseDirectory(), StringDecoder.DecodeString2(673209830), 873, 770);
			Logger.Trace(this.configPath);
			ReportClient report = new ReportClient();
			report.SendReport(this.pageIndex, this.currentTitle);

			if (report.IsUpdateAvailable() || Drill2.MatchesName(report.GetCurrentVersion(), StringDecoder.DecodeString(1266591437), 147, 180) == false) {
				if (showMessage)
					MessageBox.Show(this.documentManager.Translate(StringDecoder.Decode(1825513762)).Replace(StringDecoder.Decode(1825513623), this.currentPath2), StringDecoder.ResolveString(1296867048), MessageBoxButton.OK);
			} else if (MessageBoxResult.OK == RotatingElement.ShowMessage(TextFormatter.ReplaceText(this.documentManager.Translate(StringDecoder.ResolveString(1296867293)), StringDecoder.ResolveString(1296866824), report.GetCurrentVersion(), 458, 418), this.Title, System.Windows.MessageBoxButton.OKCancel, 325, 257)) {
				string command = TextFormatter.ReplaceText(this.configPath, StringDecoder.DecodeString2(673209455), report.GetResponseBody(), 139, 227);

				NavigatorPanel.StartProcess(currentScriptPath, command, 113, 40);
				Close();
			}

			this.appController.SetValue(StringDecoder.ResolveString2(2082974047), DateTime.Today);
		}

		private void RebuildShapes(object sender, System.Windows.RoutedEventArgs e) {
			if (activeDocument == null) {
				return;
			}
			if (LicenseStore.GetActiveContent(this.dockingManager, 671, 763) != this.documentPane
				&& LicenseStore.GetActiveContent(this.dockingManager, 474, 446) != this.toolboxPanel) {
				return;
			}

			activeDocument.ClearSelection();
			List<Shape2> shapes = new List<Shape2>();
			undoManager.Suspend();

			foreach (object item in LoadFromFile()) {
				if (item is Shape2) {
					shapes.Add(item as Shape2);
				}
			}
			{
				activeDocument.ClearSelection();
				shapes = activeDocument.FilterShapes(shapes);
				for (int i = 0; i < shapes.Count; i++) {
					if (shapes[i].Layout() == ShapeKind.Mesh && activeDocument == drawing) {
						foreach (SegmentPath contour in (shapes[i] as MeshBody).Points2()) {
							PolylineShape polyline = new PolylineShape(StringDecoder.Decode(1825513560), activeDocument.GetGeometryManager(), true);
							polyline.Points2().AddRange(contour.ToPointList());
							polyline.Commit();
							shapes.Add(polyline);
						}
						shapes.RemoveAt(i--);
						continue;
					}
					if (shapes[i].IsActive() || activeDocument != model) {
						continue;
					}
					List<PointList> segments = shapes[i].GetSegments();
					MeshBody mesh = new MeshBody(StringDecoder.DecodeString(1266591437), activeDocument.GetGeometryManager(), true);
					foreach (PointList segment in segments) {
						if (segment.Count <= 1) {
							continue;
						}
						mesh.AddContour(new SegmentPath(segment));
					}
					mesh.Commit();
					mesh.SetLoaded(true);
					shapes.Add(mesh);

					shapes.RemoveAt(i--);
				}
				if (shapes.Count > 0) {
					this.isLoading = true;
					Point3D origin = new Point3D(appController.GetDouble(StringDecoder.DecodeString4(877434251), 0d), appController.GetDouble(StringDecoder.ResolveString2(2082974046), 0d), 0d);
					bool autoRedraw = drawing.GetAutoRedraw();
					drawing.SetAutoRedraw(false);
					foreach (Shape2 shape in shapes) {
						shape.Renderer(activeDocument.GetRenderer());
						BoundsMath.ProcessEvents();
					}
					drawing.SetAutoRedraw(autoRedraw);
					foreach (Shape2 shape in shapes) {
						if (!shape.IsActive()) {
							shape.Reset(origin, true);
						}
						BoundsMath.ProcessEvents();
					}
					activeDocument.RemoveSelection();
					this.isLoading = false;

					activeDocument.AddShapes(shapes);
					string message = Line2.JoinStrings(StringDecoder.DecodeString3(1419167513), shapes.Count, StringDecoder.ResolveString3(1195819828), 777, 857);
					Logger.Log(new object[] { message });
				}

				undoManager.Resume();

				activeDocument.Recalculate();
				ShapeGroup.FocusElement(cameraService, 418, 503);
				activeDocument.GetView().SetModified(true);
				activeDocument.Refresh();
			}
		}
	}
}
