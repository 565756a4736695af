#pragma warning disable 1591

using System;
using System.Collections;
using System.Windows.Controls;
using AvalonDock;

namespace Geometry {
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow4 : global::System.Windows.Window, global::System.Windows.Markup.IComponentConnector {
        
	private void InitializeLayout() {

			this.documentManager.SetTitle(this.appController.FormatTitle(StringDecoder.ResolveString3(1195819788), languageName));
            EventRegistry.SetHeader(fileMenu, documentManager.Translate(StringDecoder.Decode(1825513734)), 373, 344);
            EventRegistry.SetHeader(editMenu, documentManager.Translate(StringDecoder.ResolveString3(1195819791)), 281, 308);
            EventRegistry.SetHeader(viewMenu, documentManager.Translate(StringDecoder.ResolveString2(2082974078)), 241, 220);
            EventRegistry.SetHeader(toolsMenu, documentManager.Translate(StringDecoder.DecodeString3(1419167589)), 662, 699);
            EventRegistry.SetHeader(helpMenu, documentManager.Translate(StringDecoder.DecodeString(1266591619)), 482, 463);
            EventRegistry.SetHeader(runMenuItem, documentManager.Translate(StringDecoder.DecodeString5(1122166353)), 1005, 960);
            EventRegistry.SetHeader(newFileMenuItem, documentManager.Translate(StringDecoder.DecryptString(65596947)), 448, 493);
            EventRegistry.SetHeader(replaceMenuItem, documentManager.Translate(StringDecoder.DecodeString4(877434282)), 1003, 966);
            EventRegistry.SetHeader(newMenuItem, documentManager.Translate(StringDecoder.ResolveString(1296867251)), 18, 63);
            EventRegistry.SetHeader(openMenuItem, documentManager.Translate(StringDecoder.DecodeString2(673209734)), 177, 156);
            EventRegistry.SetHeader(saveAsMenuItem2, documentManager.Translate(StringDecoder.Decode(1825513733)), 689, 668);
            EventRegistry.SetHeader(saveAsMenuItem, documentManager.Translate(StringDecoder.ResolveString3(1195819790)), 216, 245);
            EventRegistry.SetHeader(saveAsMenuItem3, documentManager.Translate(StringDecoder.ResolveString2(2082974077)), 387, 430);
            EventRegistry.SetHeader(exitMenuItem3, documentManager.Translate(StringDecoder.DecodeString3(1419167588)), 461, 480);
            EventRegistry.SetHeader(exitMenuItem4, StringDecoder.DecryptString(65596944), 112, 93);
            EventRegistry.SetHeader(exitMenuItem2, StringDecoder.DecodeString(1266591618), 995, 974);
            EventRegistry.SetHeader(redoMenuItem3, StringDecoder.ResolveString2(2082974076), 931, 910);
            EventRegistry.SetHeader(undoMenuItem, StringDecoder.Decode(1825513732), 44, 1);
            EventRegistry.SetHeader(redoMenuItem2, StringDecoder.ResolveString(1296867250), 472, 501);
            EventRegistry.SetHeader(cutMenuItem2, StringDecoder.DecryptString(65596945), 526, 547);
            EventRegistry.SetHeader(SettingsSnapshot, documentManager.Translate(StringDecoder.ResolveString2(2082974067)), 887, 858);
            EventRegistry.SetHeader(pasteMenuItem2, CuboidModel.Concat(documentManager.Translate(StringDecoder.DecodeString3(1419167591)), StringDecoder.DecodeString3(1419167590), 143, 228), 280, 309);
            EventRegistry.SetHeader(findMenuItem, documentManager.Translate(StringDecoder.DecodeString(1266591617)), 573, 528);
            EventRegistry.SetHeader(editDeleteMenuItem, StringDecoder.DecodeString4(877434281), 60, 17);
            EventRegistry.SetHeader(breakpointMenuItem, StringDecoder.DecodeString5(1122166354), 782, 803);
            ItemEventArgs.SetShortcutText(editMenu, StringDecoder.DecodeString3(1419167585), 207, 167);
            ItemEventArgs.SetShortcutText(toolsMenu, StringDecoder.ResolveString3(1195819793), 183, 223);
            ItemEventArgs.SetShortcutText(helpMenu, StringDecoder.DecodeString2(673209729), 253, 149);
            EventRegistry.SetHeader(zoomFitMenuItem, documentManager.Translate(StringDecoder.DecodeString5(1122166355)), 140, 161);
            EventRegistry.SetHeader(ElementLookup, documentManager.Translate(StringDecoder.DecryptString(65596958)), 979, 1022);
            EventRegistry.SetHeader(snapMenuItem, documentManager.Translate(StringDecoder.DecodeString4(877434280)), 393, 420);
            EventRegistry.SetHeader(gotoMenuItem, documentManager.Translate(StringDecoder.ResolveString(1296867249)), 975, 994);
            EventRegistry.SetHeader(rulersMenuItem, documentManager.Translate(StringDecoder.DecodeString2(673209728)), 553, 516);
            EventRegistry.SetHeader(commentMenuItem, documentManager.Translate(StringDecoder.Decode(1825513731)), 918, 955);
            EventRegistry.SetHeader(panelsMenuItem, documentManager.Translate(StringDecoder.ResolveString3(1195819792)), 687, 642);
            EventRegistry.SetHeader(exitMenuItem, documentManager.Translate(StringDecoder.ResolveString2(2082974066)), 466, 511);
            EventRegistry.SetHeader(layersMenuItem, documentManager.Translate(StringDecoder.DecodeString3(1419167584)), 640, 685);
            EventRegistry.SetHeader(menuItemD01, documentManager.Translate(StringDecoder.DecodeString(1266591616)), 189, 144);
            ItemEventArgs.SetShortcutText(ElementLookup, StringDecoder.DecodeString4(877434287), 558, 582);
            ItemEventArgs.SetShortcutText(snapMenuItem, StringDecoder.DecodeString5(1122166364), 64, 40);
            ItemEventArgs.SetShortcutText(gotoMenuItem, StringDecoder.DecodeString3(1419167587), 160, 200);
            ItemEventArgs.SetShortcutText(rulersMenuItem, StringDecoder.ResolveString3(1195819795), 325, 301);
            ItemEventArgs.SetShortcutText(commentMenuItem, StringDecoder.DecodeString2(673209731), 653, 741);
            ItemEventArgs.SetShortcutText(panelsMenuItem, StringDecoder.DecodeString4(877434286), 954, 978);
            EventRegistry.SetHeader(pasteMenuItem, documentManager.Translate(StringDecoder.DecodeString3(1419167586)), 293, 264);
            EventRegistry.SetHeader(redoMenuItem, documentManager.Translate(StringDecoder.DecodeString(1266591631)), 981, 1016);
            EventRegistry.SetHeader(menuItemD02, documentManager.Translate(StringDecoder.DecodeString5(1122166365)), 828, 785);
            EventRegistry.SetHeader(aboutMenuItem3, documentManager.Translate(StringDecoder.DecryptString(65596959)), 518, 555);
            EventRegistry.SetHeader(aboutMenuItem2, documentManager.Translate(StringDecoder.DecodeString4(877434285)), 217, 244);
            EventRegistry.SetHeader(closeAllMenuItem, documentManager.Translate(StringDecoder.ResolveString(1296867248)), 662, 699);
            EventRegistry.SetHeader(tileMenuItem, documentManager.Translate(StringDecoder.DecodeString2(673209730)), 707, 750);
            EventRegistry.SetHeader(EditorEvents, documentManager.Translate(StringDecoder.Decode(1825513730)), 194, 239);
            EventRegistry.SetHeader(alignMenuItem, documentManager.Translate(StringDecoder.ResolveString3(1195819794)), 819, 798);
            EventRegistry.SetHeader(distributeMenuItem, documentManager.Translate(StringDecoder.ResolveString2(2082974065)), 700, 657);
            EventRegistry.SetHeader(arrangeMenuItem, documentManager.Translate(StringDecoder.DecodeString3(1419167613)), 229, 200);
            EventRegistry.SetHeader(recentScriptsMenuItem, documentManager.Translate(StringDecoder.DecodeString(1266591630)), 1, 44);
            EventRegistry.SetHeader(LayoutStore, documentManager.Translate(StringDecoder.DecodeString5(1122166366)), 691, 670);
            EventRegistry.SetHeader(cutMenuItem, documentManager.Translate(StringDecoder.DecryptString(65596956)), 601, 628);
            EventRegistry.SetHeader(updateMenuItem, documentManager.Translate(StringDecoder.DecodeString4(877434284)), 723, 766);
            EventRegistry.SetHeader(deleteMenuItem, documentManager.Translate(StringDecoder.ResolveString(1296867255)), 797, 816);
            EventRegistry.SetHeader(aboutMenuItem3, documentManager.Translate(StringDecoder.DecodeString2(673209853)), 264, 293);
            EventRegistry.SetHeader(recentFilesMenuItem, documentManager.Translate(StringDecoder.Decode(1825513729)), 749, 704);
            EventRegistry.SetHeader(filletItem, documentManager.Translate(StringDecoder.ResolveString3(1195819797)), 902, 939);
            EventRegistry.SetHeader(ungroupMenuItem, documentManager.Translate(StringDecoder.ResolveString2(2082974064)), 221, 240);
            EventRegistry.SetHeader(lockMenuItem, documentManager.Translate(StringDecoder.DecodeString3(1419167612)), 296, 261);
            EventRegistry.SetHeader(unlockMenuItem, documentManager.Translate(StringDecoder.DecodeString(1266591629)), 265, 292);
            EventRegistry.SetHeader(hideMenuItem, documentManager.Translate(StringDecoder.DecodeString5(1122166367)), 857, 884);
            EventRegistry.SetHeader(menuItemF01, documentManager.Translate(StringDecoder.DecryptString(65596957)), 567, 538);
            EventRegistry.SetHeader(rotateMenuItem, documentManager.Translate(StringDecoder.DecodeString4(877434275)), 448, 493);
            EventRegistry.SetHeader(aboutMenuItem5, documentManager.Translate(StringDecoder.ResolveString(1296867254)), 528, 573);
            EventRegistry.SetHeader(scaleMenuItem, documentManager.Translate(StringDecoder.DecodeString2(673209852)), 291, 270);
            EventRegistry.SetHeader(offsetMenuItem, documentManager.Translate(StringDecoder.Decode(1825513728)), 879, 834);
            EventRegistry.SetHeader(deleteMenuItem2, documentManager.Translate(StringDecoder.ResolveString3(1195819796)), 938, 903);
            EventRegistry.SetHeader(breakItem, documentManager.Translate(StringDecoder.ResolveString2(2082974071)), 462, 483);
            EventRegistry.SetHeader(angleMenuItem, documentManager.Translate(StringDecoder.DecodeString3(1419167615)), 726, 763);
            EventRegistry.SetHeader(coordinateMenuItem, documentManager.Translate(StringDecoder.DecodeString(1266591628)), 841, 868);
            EventRegistry.SetHeader(fontMenuItem, documentManager.Translate(StringDecoder.DecodeString5(1122166360)), 650, 679);
            EventRegistry.SetHeader(aboutMenuItem, documentManager.Translate(StringDecoder.DecryptString(65596954)), 642, 687);
            EventRegistry.SetHeader(aboutItem2, documentManager.Translate(StringDecoder.DecodeString4(877434274)), 791, 826);
            EventRegistry.SetHeader(layerColorMenuItem, documentManager.Translate(StringDecoder.ResolveString(1296867253)), 825, 788);
            EventRegistry.SetHeader(Vector3Math, documentManager.Translate(StringDecoder.DecodeString2(673209855)), 402, 447);
            EventRegistry.SetHeader(FormatProvider, documentManager.Translate(StringDecoder.Decode(1825513759)), 689, 668);
            EventRegistry.SetHeader(boldMenuItem, documentManager.Translate(StringDecoder.ResolveString3(1195819799)), 36, 9);
            EventRegistry.SetHeader(areaMenuItem, documentManager.Translate(StringDecoder.ResolveString2(2082974070)), 501, 472);
            EventRegistry.SetHeader(layerFreezeMenuItem, documentManager.Translate(StringDecoder.DecodeString3(1419167614)), 272, 317);
            EventRegistry.SetHeader(aboutMenuItem6, documentManager.Translate(StringDecoder.DecodeString(1266591627)), 198, 235);
            EventRegistry.SetHeader(aboutMenuItem7, documentManager.Translate(StringDecoder.DecodeString5(1122166361)), 155, 182);
            EventRegistry.SetHeader(cutMenuItem3, documentManager.Translate(StringDecoder.DecryptString(65596955)), 876, 833);
            EventRegistry.SetHeader(checkSettingsMenuItem, documentManager.Translate(StringDecoder.DecodeString4(877434273)), 688, 669);
            EventRegistry.SetHeader(RecentFileList, documentManager.Translate(StringDecoder.ResolveString(1296867252)), 686, 643);
            EventRegistry.SetHeader(exportMenuItem2, documentManager.Translate(StringDecoder.DecodeString2(673209854)), 798, 819);
            EventRegistry.SetHeader(aboutMenuItem4, documentManager.Translate(StringDecoder.Decode(1825513758)), 38, 11);
            EventRegistry.SetHeader(fileNewMenuItem, documentManager.Translate(StringDecoder.ResolveString3(1195819798)), 489, 452);
            EventRegistry.SetHeader(MenuRegistry, documentManager.Translate(StringDecoder.ResolveString2(2082974069)), 784, 829);
            EventRegistry.SetHeader(menuItemJ07, documentManager.Translate(StringDecoder.DecodeString3(1419167609)), 823, 794);
            EventRegistry.SetHeader(MenuStateProvider, documentManager.Translate(StringDecoder.DecodeString(1266591626)), 435, 414);
            EventRegistry.SetHeader(menuItemJ09, documentManager.Translate(StringDecoder.DecodeString5(1122166362)), 447, 402);
            EventRegistry.SetHeader(fileImportMenuItem, documentManager.Translate(StringDecoder.DecryptString(65596952)), 432, 413);
            EventRegistry.SetHeader(fileExportMenuItem, documentManager.Translate(StringDecoder.DecodeString4(877434272)), 658, 703);
            EventRegistry.SetHeader(drillMenuItem, documentManager.Translate(StringDecoder.ResolveString(1296867259)), 28, 49);
            EventRegistry.SetHeader(flipHorizontalMenuItem, documentManager.Translate(StringDecoder.DecodeString2(673209849)), 124, 81);
            EventRegistry.SetHeader(lineNumbersMenuItem, documentManager.Translate(StringDecoder.Decode(1825513757)), 261, 296);
            EventRegistry.SetHeader(fileNewFromTemplateMenuItem, documentManager.Translate(StringDecoder.ResolveString3(1195819801)), 69, 104);
            EventRegistry.SetHeader(flipVerticalMenuItem, documentManager.Translate(StringDecoder.ResolveString2(2082974068)), 712, 741);
            EventRegistry.SetHeader(extendMenuItem, documentManager.Translate(StringDecoder.DecodeString3(1419167608)), 370, 351);
            EventRegistry.SetHeader(filletMenuItem, TextFormatter.Replace(documentManager.Translate(StringDecoder.DecodeString(1266591625)), StringDecoder.DecodeString(1266591263), StringDecoder.DecodeString2(673209418), 852, 828), 280, 309);
            EventRegistry.SetHeader(FileExtensionHelper, TextFormatter.Replace(documentManager.Translate(StringDecoder.Decode(1825513756)), StringDecoder.Decode(1825513623), StringDecoder.DecodeString5(1122166363), 357, 269), 998, 971);
            EventRegistry.SetHeader(explodeMenuItem, TextFormatter.Replace(documentManager.Translate(StringDecoder.DecryptString(65596953)), StringDecoder.DecryptString(65597394), StringDecoder.ResolveString3(1195819859), 412, 500), 374, 347);
            EventRegistry.SetHeader(joinMenuItem, documentManager.Translate(StringDecoder.ResolveString2(2082974059)), 48, 29);
            EventRegistry.SetHeader(LogWriter, documentManager.Translate(StringDecoder.DecodeString3(1419167611)), 834, 879);
            EventRegistry.SetHeader(consoleMenuItem, documentManager.Translate(StringDecoder.DecodeString(1266591624)), 922, 951);
            EventRegistry.SetHeader(optionsMenuItem, documentManager.Translate(StringDecoder.DecodeString5(1122166308)), 395, 422);
            EventRegistry.SetHeader(darkThemeMenuItem2, documentManager.Translate(StringDecoder.DecryptString(65597311)), 599, 634);
            EventRegistry.SetHeader(blockMenuItem, documentManager.Translate(StringDecoder.DecodeString4(877434279)), 713, 740);
            EventRegistry.SetHeader(collapseAllMenuItem, documentManager.Translate(StringDecoder.ResolveString(1296867002)), 401, 444);
            EventRegistry.SetHeader(helpManualMenuItem, documentManager.Translate(StringDecoder.DecodeString2(673209848)), 973, 992);
            EventRegistry.SetHeader(helpUpdateMenuItem, documentManager.Translate(StringDecoder.Decode(1825513755)), 97, 76);
            EventRegistry.SetHeader(ProgressIndicator, documentManager.Translate(StringDecoder.ResolveString3(1195819800)), 109, 64);
            EventRegistry.SetHeader(alignRightMenuItem, documentManager.Translate(StringDecoder.ResolveString2(2082974058)), 1004, 961);
            EventRegistry.SetHeader(settingsItem, documentManager.Translate(StringDecoder.DecodeString3(1419167610)), 902, 939);
            EventRegistry.SetHeader(fullScreenMenuItem, documentManager.Translate(StringDecoder.DecodeString(1266591639)), 786, 831);
            EventRegistry.SetHeader(orbitMenuItem, documentManager.Translate(StringDecoder.DecodeString5(1122166309)), 753, 732);
            EventRegistry.SetHeader(layerVisibleMenuItem, documentManager.Translate(StringDecoder.DecryptString(65597030)), 253, 208);
            EventRegistry.SetHeader(regenAllMenuItem, documentManager.Translate(StringDecoder.DecodeString4(877434278)), 389, 424);
            EventRegistry.SetHeader(cleanScreenMenuItem, documentManager.Translate(StringDecoder.ResolveString(1296867258)), 153, 180);
            EventRegistry.SetHeader(zoomWindowMenuItem, documentManager.Translate(StringDecoder.DecodeString2(673209851)), 662, 699);
            EventRegistry.SetHeader(ResourceStrings, documentManager.Translate(StringDecoder.Decode(1825513754)), 291, 270);
            EventRegistry.SetHeader(alignTopMenuItem, documentManager.Translate(StringDecoder.ResolveString3(1195819803)), 394, 423);
            EventRegistry.SetHeader(PageKey, documentManager.Translate(StringDecoder.ResolveString2(2082974057)), 217, 244);
            EventRegistry.SetHeader(alignCenterMenuItem, documentManager.Translate(StringDecoder.DecodeString3(1419167605)), 1008, 989);
            EventRegistry.SetHeader(alignMiddleMenuItem, documentManager.Translate(StringDecoder.DecodeString(1266591638)), 763, 726);
            EventRegistry.SetHeader(viewportsMenuItem, documentManager.Translate(StringDecoder.DecodeString5(1122166310)), 701, 656);
            EventRegistry.SetHeader(breakpointsMenuItem, documentManager.Translate(StringDecoder.DecryptString(65597031)), 141, 160);
            EventRegistry.SetHeader(paperSpaceMenuItem, documentManager.Translate(StringDecoder.DecodeString4(877434277)), 619, 582);
            EventRegistry.SetHeader(newViewportMenuItem, documentManager.Translate(StringDecoder.ResolveString(1296867257)), 347, 374);
            EventRegistry.SetHeader(viewportScaleMenuItem, documentManager.Translate(StringDecoder.DecodeString2(673209850)), 130, 175);
            EventRegistry.SetHeader(menuItemK04, documentManager.Translate(StringDecoder.Decode(1825513753)), 444, 401);
            EventRegistry.SetHeader(localsMenuItem, documentManager.Translate(StringDecoder.ResolveString3(1195819802)), 942, 899);
            EventRegistry.SetHeader(viewportMinMenuItem, documentManager.Translate(StringDecoder.ResolveString2(2082974056)), 822, 795);
            EventRegistry.SetHeader(viewportClipMenuItem, documentManager.Translate(StringDecoder.DecodeString3(1419167604)), 902, 939);
            EventRegistry.SetHeader(viewportMatchMenuItem, documentManager.Translate(StringDecoder.DecodeString(1266591637)), 276, 313);
            EventRegistry.SetHeader(plotMenuItem, documentManager.Translate(StringDecoder.DecodeString5(1122166311)), 311, 282);
            EventRegistry.SetHeader(PreviewState, documentManager.Translate(StringDecoder.DecryptString(65597028)), 749, 704);
            this.pageSetupMenuItem.Header = this.documentManager.Translate(StringDecoder.DecodeString4(877434276));
            this.darkThemeMenuItem.Header = this.documentManager.Translate(StringDecoder.ResolveString(1296867256));
            this.dataExtractMenuItem.Header = this.documentManager.Translate(StringDecoder.DecodeString2(673209845));
            this.attributeMenuItem.Header = this.documentManager.Translate(StringDecoder.Decode(1825513752));
            this.plotAreaMenuItem.Header = this.documentManager.Translate(StringDecoder.ResolveString3(1195819805));
            this.PrintSetup.Header = this.documentManager.Translate(StringDecoder.ResolveString2(2082974063));
            this.editGroupMenuItem.Header = this.documentManager.Translate(StringDecoder.DecodeString3(1419167607));
            this.UriOpener.Header = this.documentManager.Translate(StringDecoder.DecodeString(1266591636));
            this.lightThemeMenuItem.Header = this.documentManager.Translate(StringDecoder.DecodeString5(1122166304));
            this.attributeEditMenuItem.Header = this.documentManager.Translate(StringDecoder.DecryptString(65597029));
            this.attributeSyncMenuItem.Header = this.documentManager.Translate(StringDecoder.DecodeString4(877434267));
            this.addNodeMenuItem.InputGestureText = StringDecoder.Decode(1825513751);
            this.PreviewState.InputGestureText = StringDecoder.ResolveString(1296867263);
            this.fullScreenMenuItem2.Header = this.documentManager.Translate(StringDecoder.DecodeString(1266591635));
            this.attributeExportMenuItem.Header = this.documentManager.Translate(StringDecoder.DecodeString5(1122166305));
            this.attributeImportMenuItem.Header = this.documentManager.Translate(StringDecoder.DecryptString(65597026));
            this.StatusReporter.Header = this.documentManager.Translate(StringDecoder.DecodeString4(877434266));
            this.attributeListMenuItem.Header = this.documentManager.Translate(StringDecoder.ResolveString(1296867262));
            this.ReportBuilder.Header = this.documentManager.Translate(StringDecoder.DecodeString2(673209844));
            this.deleteMenu.Header = this.documentManager.Translate(StringDecoder.Decode(1825513750));
            this.LayerManager.Header = this.documentManager.Translate(StringDecoder.ResolveString3(1195819804));
            this.targetMenuItem.Header = this.documentManager.Translate(StringDecoder.ResolveString2(2082974062));
            this.debugBreakMenuItem.Header = StringDecoder.DecodeString5(1122166306); this.CommandRouter.Header = StringDecoder.DecodeString3(1419167606); this.cycleMenuItem.Header = StringDecoder.ResolveString3(1195819807); this.dwellMenuItem.Header = StringDecoder.DecodeString2(673209847);
            this.checkedItemsMenuItem.Header = this.documentManager.Translate(StringDecoder.DecodeString5(1122166307));
            this.toolsPostProcessMenuItem.Header = this.documentManager.Translate(StringDecoder.DecryptString(65597027));
            this.toolsUpdateMenuItem.Header = this.documentManager.Translate(StringDecoder.DecodeString4(877433983));
            this.helpContentsMenuItem.Header = this.documentManager.Translate(StringDecoder.ResolveString(1296867261));
            this.aboutItem.Header = this.documentManager.Translate(StringDecoder.DecodeString2(673209846));
            this.helpSearchMenuItem.Header = this.documentManager.Translate(StringDecoder.Decode(1825513749));
            this.exportMenuItem.Header = this.documentManager.Translate(StringDecoder.ResolveString3(1195819806));
            this.clearRecentMenuItem.Header = this.documentManager.Translate(StringDecoder.ResolveString2(2082974061));
            this.feedbackItem.Header = this.documentManager.Translate(StringDecoder.DecodeString3(1419167601));
            this.helpReleaseNotesMenuItem.Header = this.documentManager.Translate(StringDecoder.DecodeString(1266591634));
            this.helpFeedbackMenuItem.Header = this.documentManager.Translate(StringDecoder.DecodeString5(1122166316));
            this.clearMenu.Header = this.documentManager.Translate(StringDecoder.DecryptString(65597024));
            ((AvalonDock.ManagedContent)(this.documentContent)).Title = this.documentManager.Translate(StringDecoder.DecodeString4(877434265));
            ((AvalonDock.ManagedContent)(this.DockPanelState)).Title = this.documentManager.Translate(StringDecoder.ResolveString(1296867260));
            ((AvalonDock.ManagedContent)(this.consolePane)).Title = this.documentManager.Translate(StringDecoder.DecodeString2(673209841));
            ((AvalonDock.ManagedContent)(this.documentPane)).Title = this.documentManager.Translate(StringDecoder.Decode(1825513748));
            ((AvalonDock.ManagedContent)(this.toolboxPanel)).Title = this.documentManager.Translate(StringDecoder.ResolveString3(1195819809));
            ((AvalonDock.ManagedContent)(this.DialogProvider)).Title = this.documentManager.Translate(StringDecoder.ResolveString2(2082974060));
            ((AvalonDock.ManagedContent)(this.outputPanel2)).Title = this.documentManager.Translate(StringDecoder.DecodeString3(1419167600));
            ((AvalonDock.ManagedContent)(this.documentContent2)).Title = this.documentManager.Translate(StringDecoder.DecodeString(1266591633));
            ((AvalonDock.ManagedContent)(this.outputPanel)).Title = this.documentManager.Translate(StringDecoder.DecodeString5(1122166317));
            ((AvalonDock.ManagedContent)(this.leftPane)).Title = this.documentManager.Translate(StringDecoder.DecryptString(65597025));
            ((AvalonDock.ManagedContent)(this.DockableDrawer)).Title = this.documentManager.Translate(StringDecoder.DecodeString4(877434264));
            IEnumerator enumerator = ((IEnumerable)this.checkedItemsMenuItem.Items).GetEnumerator();
            try
                {
                    while (enumerator.MoveNext())
                        {
                    MenuItem menuItem = (MenuItem)enumerator.Current;
                            menuItem.IsChecked = (menuItem.Tag as string == this.documentManager.GetLanguage());
                        }
                }
            finally
                {
                    IDisposable disposable = enumerator as IDisposable;
                    if(disposable != null)
                        {
                            disposable.Dispose();
                        }
                }
            enumerator = ((IEnumerable)this.deleteMenu.Items).GetEnumerator();
            try
                {
                    while (enumerator.MoveNext())
                        {
                    MenuItem menuItem2 = (MenuItem)enumerator.Current;
                            menuItem2.Header = (menuItem2.Tag as DockableContent).Title;
                        }
                }
            finally
                {
                    IDisposable disposable2 = enumerator as IDisposable;
                    if(disposable2 != null)
                        {
                            disposable2.Dispose();
                        }
                }
            this.detailsPanel.Select(0); this.ShowScriptTarget(this.currentItem, false);
            this.RebuildRecentMenu();
        }
    }
}

#pragma warning restore 1591
