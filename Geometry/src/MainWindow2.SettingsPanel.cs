/*
 * Shows the document pane and, on the first call only, builds a calculator panel into it, sizing
 * its filter border and toolbar row from stored settings. Returns false right after that build.
 * Returns true when the panel already existed, or when the build threw, in which case an error box
 * is shown and the window closes.
 */
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using AvalonDock;

namespace Geometry
{
	public partial class MainWindow2 : Window, IComponentConnector
	{
		private bool TryInitialize()
		{
			this.ShowDocument(this.documentContent);
			if (this.dockManager == null)
			{
				try
				{
					this.dockManager = new CalculatorWindow();
					this.dockManager.SetViewModel(this.documentOptions);
					this.dockManager.LoadSettingValues();
					this.dockManager.IsMuted = false;
					// Both scale factors fall back to 0.9 when no stored value is found.
					MainWindow.SetLayoutTransform(this.dockManager.FilterBorder, new ScaleTransform(this.settingsStore.GetDoubleOrDefault(StringDecoder.DecryptString4(1188681322), 0.9), this.settingsStore.GetDoubleOrDefault(StringDecoder.DecryptString2(920046709), 0.9)), 726, 738);
					// Row height is the stored factor times 40, so the 0.9 default gives 36.
					StateChangeEventArgs.SetRowHeight(this.dockManager.ToolbarRow, new GridLength(this.settingsStore.GetDoubleOrDefault(StringDecoder.DecodeText(1401823037), 0.9) * 40.0), 313, 367);
					ShapeGroup.SetContent(this.documentContent, this.dockManager, 106, 56);
					this.WireDockEvents();
					this.dockManager.ApplyLocalizedText();
					FileLogger.Write(new object[1]
					{
						StringDecoder.DecodeString(1390533596)
					});
					NumericComparer.ActivateContent(this.documentContent, 431, 400);
					XmlPostClient.Refresh(this.dockManager, 96, 9);
					this.dockManager.AttachEventHandlers();
					this.UpdateLayerVisibility();
					this.dockManager.IsMuted = true;
					// IsMuted goes back to false only when an active view exists and its camera
					// state is restored.
					if (this.dockHost != null)
					{
						if (this.dockHost.GetActiveView() != null)
						{
							this.documentOptions.Camera.RestoreView(this.dockHost.GetActiveView());
							this.dockManager.IsMuted = false;
						}
					}
					return false;
				}
				catch
				{
					// Any exception from the setup steps lands here.
					System.Windows.MessageBox.Show(this.localizer.GetText(StringDecoder.DecryptString3(871140032)), appTitle2, MessageBoxButton.OK, MessageBoxImage.Hand);
					this.Close();
				}
			}
			return true;
		}
	}
}
