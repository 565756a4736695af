/*
 * Switches the main window between edit and view modes and sets up its bare content grid. Each
 * mode call sets an option, the titles and a pair of check marks, moves the camera and command
 * services into that mode, and shows or hides a fixed set of menu items. LockEditor then disables
 * several menus and makes the code editor read-only. The static helpers at the end wrap plain WPF
 * operations on points, time spans and colors.
 */
namespace Geometry
{
    #region Using Directives

    using global::System;
    using global::System.Windows;
    using global::System.Windows.Controls;
    using global::System.Windows.Media;
    using global::System.Windows.Media.Media3D;

    #endregion

    public partial class MainWindow4 : Window
    {
        /// <summary>
        /// CollectionHelper is checked and cascadeItem unchecked here, the reverse of SetViewMode,
        /// so the two items always show the current mode.
        /// </summary>
        private void SetEditMode(bool value)
        {
            appController.SetOption(StringDecoder.ResolveString3(1195819832), 16);
            applicationTitle = StringDecoder.DecodeString5(1122166272);
            currentTitle = labelKeyFour;
            EventRaiser.SetIsChecked(CollectionHelper, true, 611, 530);
            EventRaiser.SetIsChecked(cascadeItem, false, 164, 213);

            if (documentPanel != null)
            {
                documentPanel.RefreshLayout();
            }

            // The camera service and the command router are moved into edit mode together, as
            // SetViewMode does for view mode.
            cameraService.EnterEditMode();
            undoMenuItem.Visibility = Visibility.Collapsed;
            firstSeparator.Visibility = Visibility.Collapsed;
            commandRouter.EnterEditMode();

            // The draft step runs only when a change tracker exists: it is made editable and the
            // active drawing bound before the script interface receives the tracker's draft.
            if (changeTracker != null)
            {
                changeTracker.SetEditable(true);
                BindActiveDrawing();
                cadScriptInterface.Draft = changeTracker.GetDraft();
            }

            // The clear-log item's header changes with the mode; SetViewMode sets a different
            // text.
            EventRegistry.SetHeader(clearLogMenuItem, StringDecoder.Decode(1825513790), 549, 520);
            attributeEditMenuItem.Visibility = Visibility.Collapsed;
            attributeSyncMenuItem.Visibility = Visibility.Collapsed;
            attributeSeparator.Visibility = Visibility.Collapsed;
            // Cut, redo, SettingsSnapshot and paste are hidden here but never shown again by
            // SetViewMode, so after edit mode they stay collapsed.
            cutMenuItem2.Visibility = Visibility.Collapsed;
            redoMenuItem2.Visibility = Visibility.Collapsed;
            SettingsSnapshot.Visibility = Visibility.Collapsed;
            pasteMenuItem2.Visibility = Visibility.Collapsed;
            secondSeparator.Visibility = Visibility.Visible;
            plotMenuItem.Visibility = Visibility.Visible;
            findMenuItem.Visibility = Visibility.Visible;
            exitMenuItem3.Visibility = Visibility.Visible;
            editDeleteMenuItem.Visibility = Visibility.Visible;
            viewMenu.Visibility = Visibility.Collapsed;
            pageSetupMenuItem.Visibility = Visibility.Collapsed;
            dataLinkMenuItem.Visibility = Visibility.Collapsed;
            attributeMenuItem.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Unlike edit mode, the document panel only refreshes item visibility and the change
        /// tracker and draft are left as they are.
        /// </summary>
        private void SetViewMode(bool value)
        {
            appController.SetOption(StringDecoder.DecodeString(1266591663), 16);
            applicationTitle = StringDecoder.ResolveString(1296867214);
            currentTitle = labelKeyFive;
            EventRaiser.SetIsChecked(CollectionHelper, false, 836, 821);
            EventRaiser.SetIsChecked(cascadeItem, true, 730, 683);

            if (documentPanel != null)
            {
                documentPanel.UpdateItemVisibility();
            }

            cameraService.EnterViewMode();
            undoMenuItem.Visibility = Visibility.Visible;
            firstSeparator.Visibility = Visibility.Visible;
            commandRouter.EnterViewMode();
            EventRegistry.SetHeader(clearLogMenuItem, StringDecoder.DecodeString2(673209824), 781, 800);
            attributeEditMenuItem.Visibility = Visibility.Visible;
            attributeSyncMenuItem.Visibility = Visibility.Visible;
            attributeSeparator.Visibility = Visibility.Visible;
            plotMenuItem.Visibility = Visibility.Visible;
            secondSeparator.Visibility = Visibility.Visible;
            findMenuItem.Visibility = Visibility.Visible;
            exitMenuItem3.Visibility = Visibility.Visible;
            // ProgressIndicator and helpFeedbackMenuItem are shown only here; SetEditMode leaves
            // them as last set.
            ProgressIndicator.Visibility = Visibility.Visible;
            helpFeedbackMenuItem.Visibility = Visibility.Visible;
            editDeleteMenuItem.Visibility = Visibility.Visible;
            // Both modes collapse the view menu and these three items.
            viewMenu.Visibility = Visibility.Collapsed;
            pageSetupMenuItem.Visibility = Visibility.Collapsed;
            dataLinkMenuItem.Visibility = Visibility.Collapsed;
            attributeMenuItem.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Returns with no change when pageIndex is 14. Otherwise the title gains a suffix on every
        /// call, so repeated calls append it again.
        /// </summary>
        private void LockEditor()
        {
            if (pageIndex == 14)
            {
                return;
            }

            applicationTitle = applicationTitle + StringDecoder.Decode(1825513789);
            BorderHelper2.SetIsEnabled(helpMenu, false, 456, 429);
            BorderHelper2.SetIsEnabled(runMenuItem, false, 541, 632);
            BorderHelper2.SetIsEnabled(newFileMenuItem, false, 796, 889);
            // The mode methods set only the find item's Visibility, never IsEnabled, so a later
            // mode switch does not re-enable it.
            BorderHelper2.SetIsEnabled(findMenuItem, false, 841, 812);
            codeEditor.IsReadOnly = true;
            pageSetupMenuItem.Visibility = Visibility.Collapsed;
            dataLinkMenuItem.Visibility = Visibility.Collapsed;
            attributeMenuItem.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Guarded by isAttached so the handlers are subscribed only once. The existing content is
        /// replaced by a fresh grid: row 0 for the menu, row 1 for the docking area.
        /// </summary>
        public void InitializeComponent()
        {
            if (isAttached)
            {
                return;
            }

            isAttached = true;

            PreviewKeyUp += OnWindowKeyDown;
            Loaded += OnLoadedStartTimer;

            contentGrid = new Grid();
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition());
            Content = contentGrid;
        }

        /// <summary>
        /// The window has no markup, so no element is ever connected; a call only marks the
        /// content as attached, as InitializeComponent does.
        /// </summary>
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            isAttached = true;
        }

        /// <summary>
        /// Returns the vector from second to first; for example (3,4,5) minus (1,1,1) gives
        /// (2,3,4).
        /// </summary>
        internal static Vector3D SubtractPoints(Point3D first, Point3D second, int key1, int key2)
        {
            return first - second;
        }

        /// <summary>
        /// Sums the two spans, e.g. 1h30m plus 45m gives 2h15m; a sum beyond the TimeSpan range
        /// throws OverflowException.
        /// </summary>
        internal static TimeSpan AddDurations(TimeSpan first, TimeSpan second, int key1, int key2)
        {
            return first + second;
        }

        /// <summary>
        /// Returns the alpha channel as a float, 0 to 1 for ordinary colors; a color made by
        /// FromArgb with alpha 128 gives about 0.502 (128/255).
        /// </summary>
        internal static float GetAlphaScale(ref Color color, int key1, int key2)
        {
            return color.ScA;
        }
    }
}
