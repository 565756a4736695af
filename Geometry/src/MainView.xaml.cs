/*
 * Sets every piece of user-visible text in the main window for the current language. It first
 * reads the stored language setting and gives it to the localizer. It then writes menu headers,
 * shortcut texts and docked pane titles into the controls, and ends by re-syncing a few dependent
 * views. Most text comes from a numeric key passed to one of the StringDecoder methods and then
 * through localizer.Translate. Some headers and every gesture text skip Translate and use the
 * decoded string as it is. The order matters at both ends: the language is set before any
 * Translate call, and the closing loops and refresh calls run only after all titles and headers
 * are written.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AvalonDock;
using Microsoft.Win32;
using ICSharpCode.AvalonEdit.Highlighting;
using System.Windows.Threading;
using System.Resources;
using System.Windows.Controls.Primitives;
using System.Xml.Serialization;
using System.Reflection.Emit;

namespace Geometry
{
    public partial class MainWindow2
    {
        /// <summary>
        /// Reads only settingsStore, currentScriptName, the localizer, and the Items and Tag values
        /// of two menus. Every other input is a numeric key or integer written into the calls
        /// themselves. Headers reach the controls two ways: through ScriptHost2.SetHeader with two
        /// extra integers, or by direct assignment to Header. Gesture texts likewise go through
        /// GridRowList.SetGestureText or straight to InputGestureText. Docked panes get their Title
        /// set directly.
        /// </summary>
        private void LoadLocalizedContent()
        {
            // Must run first, because every Translate call below uses whatever language the
            // localizer holds after this line. The setting is looked up by a decoded key, with
            // currentScriptName passed as the fallback argument. The (object) cast types that
            // fallback as object for the GetValue call. The looked-up value goes to SetLanguage
            // without any check here.
            this.localizer.SetLanguage(this.settingsStore.GetValue(StringDecoder.DecryptString3(871140077), (object) this.currentScriptName));
            // Each SetHeader call pairs a control with the translated form of a decoded key. The
            // two integers after the text are passed on unchanged; nothing in this method computes
            // or reads them. The same pattern repeats, with different keys and integers, for most
            // of the menu items that follow.
            ScriptHost2.SetHeader(this.fileMenu, this.localizer.Translate(StringDecoder.DecryptString4(1188681317)), 248, 140);
            ScriptHost2.SetHeader(this.editMenu, this.localizer.Translate(StringDecoder.DecryptString3(871140076)), 549, 593);
            ScriptHost2.SetHeader(this.viewMenu2, this.localizer.Translate(StringDecoder.DecodeString4(978986693)), 891, 783);
            ScriptHost2.SetHeader(this.viewMenu, this.localizer.Translate(StringDecoder.DecodeText(1401823029)), 803, 855);
            ScriptHost2.SetHeader(this.helpMenu2, this.localizer.Translate(StringDecoder.DecodeString3(1596659536)), 118, 2);
            ScriptHost2.SetHeader(this.newMenuItem, this.localizer.Translate(StringDecoder.DecryptString2(920046712)), 854, 802);
            ScriptHost2.SetHeader(this.fileOpenMenuItem, this.localizer.Translate(StringDecoder.ResolveCachedString(1265196761)), 298, 350);
            ScriptHost2.SetHeader(this.aboutMenuItem, this.localizer.Translate(StringDecoder.DecryptString(428063188)), 206, 186);
            ScriptHost2.SetHeader(this.saveMenuItem, this.localizer.Translate(StringDecoder.DecodeString2(417595882)), 945, 965);
            ScriptHost2.SetHeader(this.closeMenuItem2, this.localizer.Translate(StringDecoder.DecodeString(1390533439)), 1003, 927);
            ScriptHost2.SetHeader(this.closeMenuItem4, this.localizer.Translate(StringDecoder.DecryptString4(1188681316)), 782, 890);
            ScriptHost2.SetHeader(this.closeMenuItem, this.localizer.Translate(StringDecoder.DecryptString3(871140067)), 135, 243);
            ScriptHost2.SetHeader(this.closeMenuItem3, this.localizer.Translate(StringDecoder.DecodeString4(978986692)), 1004, 920);
            ScriptHost2.SetHeader(this.editRedoMenuItem, this.localizer.Translate(StringDecoder.DecodeText(1401823030)), 651, 767);
            // From this call through the importMenuItem3 call, the header is the decoded string
            // alone with no Translate around it. These headers therefore show the same text
            // whatever language was set above, unlike the translated headers before and after
            // them.
            ScriptHost2.SetHeader(this.copyMenuItem2, StringDecoder.ResolveCachedString(1265196766), 965, 945);
            ScriptHost2.SetHeader(this.copyMenuItem4, StringDecoder.DecodeString3(1596659537), 697, 717);
            ScriptHost2.SetHeader(this.MessageBuilder, StringDecoder.DecodeString4(978986699), 698, 718);
            ScriptHost2.SetHeader(this.cutMenuItem2, StringDecoder.DecryptString4(1188681319), 330, 318);
            ScriptHost2.SetHeader(deleteMenuItem, StringDecoder.DecodeString2(417595885), 478, 426);
            ScriptHost2.SetHeader(this.closeMenuItem5, StringDecoder.ResolveCachedString(1265196767), 166, 210);
            ScriptHost2.SetHeader(this.importMenuItem3, StringDecoder.DecodeString3(1596659538), 938, 990);
            ScriptHost2.SetHeader(this.pasteMenuItem, this.localizer.Translate(StringDecoder.DecryptString4(1188681318)), 330, 318);
            // clearRecentMenuItem's header is built in two steps. PageEnumerator.JoinText receives
            // the translated text, a second decoded string that is not translated, and its own
            // pair of integers (383, 375). The result then goes to SetHeader with 605, 553. Only
            // the first part of the combined header changes with the language.
            ScriptHost2.SetHeader(this.clearRecentMenuItem, PageEnumerator.JoinText(this.localizer.Translate(StringDecoder.DecryptString3(871140066)), StringDecoder.DecryptString3(871140065), 383, 375), 605, 553);
            ScriptHost2.SetHeader(this.helpMenuItem4, this.localizer.Translate(StringDecoder.DecodeString4(978986698)), 994, 918);
            // Two more headers set from the decoded string without Translate, so they too stay the
            // same across languages.
            ScriptHost2.SetHeader(this.helpMenuItem3, StringDecoder.DecryptString2(920046715), 554, 606);
            ScriptHost2.SetHeader(this.toolsOptionsMenuItem, StringDecoder.DecodeText(1401823031), 910, 1018);
            // Gesture texts for editMenu, viewMenu and helpMenu2, whose headers were set near the
            // top. The decoded gesture strings never pass through Translate, so shortcut labels
            // read the same in every language. Like SetHeader, each call also carries two integers
            // that are forwarded as given.
            GridRowList.SetGestureText(this.editMenu, StringDecoder.DecryptString3(871140064), 265, 268);
            GridRowList.SetGestureText(this.viewMenu, StringDecoder.DecodeString(1390533438), 381, 376);
            GridRowList.SetGestureText(this.helpMenu2, StringDecoder.DecryptString(428063189), 339, 342);
            // Translated headers resume here for the next group of items.
            ScriptHost2.SetHeader(this.aboutMenuItem2, this.localizer.Translate(StringDecoder.DecodeText(1401822984)), 813, 857);
            ScriptHost2.SetHeader(this.helpManualMenuItem, this.localizer.Translate(StringDecoder.DecodeString3(1596659539)), 100, 16);
            ScriptHost2.SetHeader(this.checkUpdatesMenuItem, this.localizer.Translate(StringDecoder.DecryptString2(920046714)), 913, 997);
            ScriptHost2.SetHeader(this.helpLicenseMenuItem, this.localizer.Translate(StringDecoder.ResolveCachedString(1265196764)), 507, 399);
            ScriptHost2.SetHeader(this.fitWidthMenuItem, this.localizer.Translate(StringDecoder.DecryptString(428063178)), 805, 849);
            ScriptHost2.SetHeader(this.InitializeEventHandlers, this.localizer.Translate(StringDecoder.DecodeString2(417595884)), 673, 725);
            ScriptHost2.SetHeader(this.helpMenu, this.localizer.Translate(StringDecoder.DecodeString(1390533433)), 166, 210);
            ScriptHost2.SetHeader(this.helpAboutItem, this.localizer.Translate(StringDecoder.DecryptString4(1188681241)), 568, 588);
            ScriptHost2.SetHeader(this.zoomInMenuItem, this.localizer.Translate(StringDecoder.DecryptString3(871140071)), 676, 720);
            ScriptHost2.SetHeader(this.clearSelectionMenuItem, this.localizer.Translate(StringDecoder.DecodeString4(978986697)), 870, 786);
            // Second batch of gesture texts, for helpManualMenuItem, checkUpdatesMenuItem,
            // helpLicenseMenuItem, fitWidthMenuItem, InitializeEventHandlers and helpMenu. All six
            // had their translated headers set in the calls just above. As before, the shortcut
            // strings are not translated.
            GridRowList.SetGestureText(this.helpManualMenuItem, StringDecoder.DecryptString2(920046661), 102, 99);
            GridRowList.SetGestureText(this.checkUpdatesMenuItem, StringDecoder.DecodeText(1401822985), 48, 53);
            GridRowList.SetGestureText(this.helpLicenseMenuItem, StringDecoder.DecryptString3(871140053), 683, 686);
            GridRowList.SetGestureText(this.fitWidthMenuItem, StringDecoder.DecodeString(1390533437), 714, 719);
            GridRowList.SetGestureText(this.InitializeEventHandlers, StringDecoder.DecryptString(428063187), 247, 242);
            GridRowList.SetGestureText(this.helpMenu, StringDecoder.DecryptString2(920046660), 985, 988);
            ScriptHost2.SetHeader(this.zoomOutMenuItem, this.localizer.Translate(StringDecoder.DecryptString3(871140070)), 0, 116);
            ScriptHost2.SetHeader(this.copyMenuItem5, this.localizer.Translate(StringDecoder.DecodeString4(978986696)), 561, 581);
            ScriptHost2.SetHeader(this.expandMenuItem, this.localizer.Translate(StringDecoder.DecodeText(1401822986)), 119, 3);
            ScriptHost2.SetHeader(this.helpLogItem, this.localizer.Translate(StringDecoder.DecodeString3(1596659540)), 111, 27);
            ScriptHost2.SetHeader(this.DateHelper, this.localizer.Translate(StringDecoder.DecryptString2(920046663)), 679, 723);
            ScriptHost2.SetHeader(this.macroMenuItem2, this.localizer.Translate(StringDecoder.ResolveCachedString(1265196765)), 310, 322);
            ScriptHost2.SetHeader(this.collapseMenuItem, this.localizer.Translate(StringDecoder.DecryptString(428063179)), 980, 928);
            ScriptHost2.SetHeader(this.macroMenuItem8, this.localizer.Translate(StringDecoder.DecodeString2(417595887)), 824, 844);
            ScriptHost2.SetHeader(this.copyMenuItem, this.localizer.Translate(StringDecoder.DecodeString(1390533432)), 902, 1010);
            ScriptHost2.SetHeader(this.macroMenuItem10, this.localizer.Translate(StringDecoder.DecryptString4(1188681240)), 941, 985);
            ScriptHost2.SetHeader(this.alignMenuItem, this.localizer.Translate(StringDecoder.DecryptString3(871140069)), 165, 209);
            ScriptHost2.SetHeader(this.alignLeftMenuItem2, this.localizer.Translate(StringDecoder.DecodeString4(978986703)), 285, 361);
            ScriptHost2.SetHeader(this.ControlHelper, this.localizer.Translate(StringDecoder.DecodeText(1401822987)), 833, 821);
            ScriptHost2.SetHeader(this.helpMenuItem, this.localizer.Translate(StringDecoder.DecodeString3(1596659541)), 587, 575);
            ScriptHost2.SetHeader(this.helpMenuItem2, this.localizer.Translate(StringDecoder.DecryptString2(920046662)), 967, 947);
            ScriptHost2.SetHeader(this.findMenuItem, this.localizer.Translate(StringDecoder.ResolveCachedString(1265196754)), 33, 85);
            ScriptHost2.SetHeader(this.cutMenuItem, this.localizer.Translate(StringDecoder.DecryptString(428063176)), 848, 804);
            ScriptHost2.SetHeader(this.macroMenuItem4, this.localizer.Translate(StringDecoder.DecodeString2(417595886)), 606, 554);
            ScriptHost2.SetHeader(this.macroMenuItem2, this.localizer.Translate(StringDecoder.DecodeString(1390533435)), 189, 201);
            ScriptHost2.SetHeader(this.macroMenuItem5, this.localizer.Translate(StringDecoder.DecryptString4(1188681243)), 682, 734);
            ScriptHost2.SetHeader(this.alignBottomMenuItem2, this.localizer.Translate(StringDecoder.DecryptString3(871140068)), 246, 130);
            ScriptHost2.SetHeader(alignTopMenuItem2, this.localizer.Translate(StringDecoder.DecodeString4(978986702)), 496, 388);
            ScriptHost2.SetHeader(aboutMenuItem4, this.localizer.Translate(StringDecoder.DecodeText(1401822988)), 870, 786);
            ScriptHost2.SetHeader(this.groupMenuItem, this.localizer.Translate(StringDecoder.DecodeString3(1596659542)), 292, 336);
            ScriptHost2.SetHeader(arcMenuItem, this.localizer.Translate(StringDecoder.DecryptString2(920046657)), 531, 615);
            ScriptHost2.SetHeader(this.snippetMenuItem10, this.localizer.Translate(StringDecoder.ResolveCachedString(1265196755)), 129, 245);
            ScriptHost2.SetHeader(this.aboutItem, this.localizer.Translate(StringDecoder.DecryptString(428063177)), 677, 721);
            ScriptHost2.SetHeader(this.templateMenuItem2, this.localizer.Translate(StringDecoder.DecodeString2(417595873)), 631, 515);
            ScriptHost2.SetHeader(this.gridMenuItem, this.localizer.Translate(StringDecoder.DecodeString(1390533434)), 63, 75);
            ScriptHost2.SetHeader(this.findMenuItem2, this.localizer.Translate(StringDecoder.DecryptString4(1188681242)), 890, 782);
            ScriptHost2.SetHeader(this.menuItem12, this.localizer.Translate(StringDecoder.DecryptString3(871140091)), 670, 746);
            ScriptHost2.SetHeader(this.Diagnostics, this.localizer.Translate(StringDecoder.DecodeString4(978986701)), 692, 704);
            ScriptHost2.SetHeader(this.circleMenuItem, this.localizer.Translate(StringDecoder.DecodeText(1401822989)), 358, 274);
            ScriptHost2.SetHeader(this.fullScreenMenuItem, this.localizer.Translate(StringDecoder.DecodeString3(1596659543)), 9, 125);
            ScriptHost2.SetHeader(this.debugMenuItem4, this.localizer.Translate(StringDecoder.DecryptString2(920046656)), 553, 605);
            ScriptHost2.SetHeader(this.debugMenuItem5, this.localizer.Translate(StringDecoder.ResolveCachedString(1265196752)), 349, 297);
            ScriptHost2.SetHeader(this.aboutMenuItem5, this.localizer.Translate(StringDecoder.DecryptString(428063182)), 145, 229);
            ScriptHost2.SetHeader(this.printMenuItem, this.localizer.Translate(StringDecoder.DecodeString2(417595872)), 270, 378);
            ScriptHost2.SetHeader(this.AppState, this.localizer.Translate(StringDecoder.DecodeString(1390533429)), 684, 728);
            ScriptHost2.SetHeader(this.debugMenuItem9, this.localizer.Translate(StringDecoder.DecryptString4(1188681245)), 503, 387);
            ScriptHost2.SetHeader(this.debugMenuItem10, this.localizer.Translate(StringDecoder.DecryptString3(871140090)), 143, 251);
            ScriptHost2.SetHeader(this.layoutMenuItem1, this.localizer.Translate(StringDecoder.DecodeString4(978986700)), 89, 45);
            ScriptHost2.SetHeader(this.layoutMenuItem2, this.localizer.Translate(StringDecoder.DecodeText(1401822990)), 629, 513);
            ScriptHost2.SetHeader(this.debugMenuItem2, this.localizer.Translate(StringDecoder.DecodeString3(1596659528)), 887, 771);
            ScriptHost2.SetHeader(this.debugMenuItem3, this.localizer.Translate(StringDecoder.DecryptString2(920046659)), 507, 399);
            ScriptHost2.SetHeader(this.layoutMenuItem3, this.localizer.Translate(StringDecoder.ResolveCachedString(1265196753)), 904, 1020);
            ScriptHost2.SetHeader(this.layoutMenuItem4, this.localizer.Translate(StringDecoder.DecryptString(428063183)), 759, 643);
            ScriptHost2.SetHeader(this.layoutMenuItem6, this.localizer.Translate(StringDecoder.DecodeString2(417595875)), 89, 45);
            ScriptHost2.SetHeader(this.insertNodeMenuItem, this.localizer.Translate(StringDecoder.DecodeString(1390533428)), 926, 1002);
            ScriptHost2.SetHeader(this.layoutMenuItem5, this.localizer.Translate(StringDecoder.DecryptString4(1188681244)), 69, 49);
            ScriptHost2.SetHeader(this.layoutMenuItem8, this.localizer.Translate(StringDecoder.DecryptString3(871140089)), 223, 171);
            ScriptHost2.SetHeader(this.importMenuItem, this.localizer.Translate(StringDecoder.DecodeString4(978986739)), 77, 57);
            ScriptHost2.SetHeader(this.themeMenuItem3, this.localizer.Translate(StringDecoder.DecodeText(1401822991)), 525, 633);
            ScriptHost2.SetHeader(this.pdfExportMenuItem, this.localizer.Translate(StringDecoder.DecodeString3(1596659529)), 588, 568);
            ScriptHost2.SetHeader(this.sortAscendingMenuItem, this.localizer.Translate(StringDecoder.DecryptString2(920046658)), 739, 663);
            ScriptHost2.SetHeader(this.contextShowItem, this.localizer.Translate(StringDecoder.ResolveCachedString(1265196758)), 527, 635);
            ScriptHost2.SetHeader(this.menuItem16, this.localizer.Translate(StringDecoder.DecryptString(428063180)), 714, 702);
            ScriptHost2.SetHeader(this.recentFile1MenuItem, this.localizer.Translate(StringDecoder.DecodeString2(417595874)), 851, 807);
            ScriptHost2.SetHeader(this.dxfExportMenuItem, this.localizer.Translate(StringDecoder.DecodeString(1390533431)), 603, 559);
            ScriptHost2.SetHeader(this.menuItem18, this.localizer.Translate(StringDecoder.DecryptString4(1188681247)), 549, 593);
            ScriptHost2.SetHeader(this.menuItem19, this.localizer.Translate(StringDecoder.DecryptString3(871140088)), 656, 740);
            ScriptHost2.SetHeader(this.encodingMenuItem1, this.localizer.Translate(StringDecoder.DecodeString4(978986738)), 349, 297);
            ScriptHost2.SetHeader(this.insertSiblingMenuItem, this.localizer.Translate(StringDecoder.DecodeText(1401822976)), 760, 652);
            ScriptHost2.SetHeader(this.insertChildMenuItem, this.localizer.Translate(StringDecoder.DecodeString3(1596659530)), 11, 127);
            ScriptHost2.SetHeader(this.encodingMenuItem2, this.localizer.Translate(StringDecoder.DecryptString2(920046669)), 271, 379);
            ScriptHost2.SetHeader(this.cutItem, this.localizer.Translate(StringDecoder.ResolveCachedString(1265196759)), 497, 389);
            // Three headers here are not the raw translation. TextRendererBase.ReplaceText
            // receives the translated text, two further decoded strings and two integers (951, 964
            // here). Its return value is what SetHeader shows. Because the extra strings are not
            // translated, whatever ReplaceText inserts stays the same across languages.
            ScriptHost2.SetHeader(this.templateMenuItem10, TextRendererBase.ReplaceText(this.localizer.Translate(StringDecoder.DecryptString(428063181)), StringDecoder.DecryptString(428062822), StringDecoder.DecodeString4(978986925), 951, 964), 824, 844);
            // Same ReplaceText step as the line above, with its own keys and integers (34, 81).
            ScriptHost2.SetHeader(this.bookmarkMenuItem1, TextRendererBase.ReplaceText(this.localizer.Translate(StringDecoder.DecodeText(1401822977)), StringDecoder.DecodeText(1401822902), StringDecoder.DecodeString2(417595877), 34, 81), 618, 542);
            // Same ReplaceText step again, with integers 911, 1020, before SetHeader applies 577,
            // 565.
            ScriptHost2.SetHeader(this.bookmarkMenuItem2, TextRendererBase.ReplaceText(this.localizer.Translate(StringDecoder.DecodeString(1390533430)), StringDecoder.DecodeString(1390533301), StringDecoder.DecodeString3(1596659469), 911, 1020), 577, 565);
            // Back to plain translated headers through SetHeader for the rest of the bookmark,
            // encoding, line-ending, close and recent-project items.
            ScriptHost2.SetHeader(this.bookmarkMenuItem3, this.localizer.Translate(StringDecoder.DecryptString2(920046668)), 946, 966);
            ScriptHost2.SetHeader(this.bookmarkMenuItem4, this.localizer.Translate(StringDecoder.ResolveCachedString(1265196756)), 709, 689);
            ScriptHost2.SetHeader(this.ConfigureWindow, this.localizer.Translate(StringDecoder.DecryptString(428063170)), 539, 623);
            ScriptHost2.SetHeader(this.ConfigureAppearance, this.localizer.Translate(StringDecoder.DecodeString2(417595876)), 156, 232);
            ScriptHost2.SetHeader(this.ConfigureTools, this.localizer.Translate(StringDecoder.DecodeString(1390533425)), 891, 783);
            ScriptHost2.SetHeader(this.bookmarkMenuItem8, this.localizer.Translate(StringDecoder.DecryptString4(1188681246)), 1007, 923);
            ScriptHost2.SetHeader(this.blockMenuItem, this.localizer.Translate(StringDecoder.DecryptString3(871140308)), 808, 860);
            ScriptHost2.SetHeader(this.aboutMenuItem3, this.localizer.Translate(StringDecoder.DecodeString4(978986737)), 651, 767);
            ScriptHost2.SetHeader(this.debugMenuItem1, this.localizer.Translate(StringDecoder.DecodeText(1401822778)), 394, 510);
            ScriptHost2.SetHeader(this.encodingMenuItem3, this.localizer.Translate(StringDecoder.DecodeString3(1596659531)), 588, 568);
            ScriptHost2.SetHeader(this.encodingMenuItem4, this.localizer.Translate(StringDecoder.DecryptString2(920046671)), 729, 685);
            ScriptHost2.SetHeader(this.lineEndingMenuItem1, this.localizer.Translate(StringDecoder.ResolveCachedString(1265196757)), 1018, 910);
            ScriptHost2.SetHeader(this.lineEndingMenuItem2, this.localizer.Translate(StringDecoder.DecryptString(428063171)), 666, 750);
            ScriptHost2.SetHeader(this.lineEndingMenuItem3, this.localizer.Translate(StringDecoder.DecodeString2(417595879)), 593, 549);
            ScriptHost2.SetHeader(this.debugMenuItem, this.localizer.Translate(StringDecoder.DecodeString(1390533424)), 167, 211);
            ScriptHost2.SetHeader(this.exportSvgMenuItem, this.localizer.Translate(StringDecoder.DecryptString4(1188681233)), 793, 877);
            ScriptHost2.SetHeader(this.lineEndingMenuItem6, this.localizer.Translate(StringDecoder.DecryptString3(871140095)), 293, 337);
            ScriptHost2.SetHeader(this.encodingMenuItem9, this.localizer.Translate(StringDecoder.DecodeString4(978986736)), 25, 109);
            ScriptHost2.SetHeader(this.encodingMenuItem10, this.localizer.Translate(StringDecoder.DecodeText(1401822978)), 658, 742);
            ScriptHost2.SetHeader(this.encodingMenuItem5, this.localizer.Translate(StringDecoder.DecodeString3(1596659532)), 318, 330);
            ScriptHost2.SetHeader(this.ShellHelper, this.localizer.Translate(StringDecoder.DecryptString2(920046670)), 691, 711);
            ScriptHost2.SetHeader(this.encodingMenuItem7, this.localizer.Translate(StringDecoder.ResolveCachedString(1265196746)), 134, 242);
            ScriptHost2.SetHeader(this.encodingMenuItem8, this.localizer.Translate(StringDecoder.DecryptString(428063168)), 871, 787);
            ScriptHost2.SetHeader(this.lineEndingMenuItem8, this.localizer.Translate(StringDecoder.DecodeString2(417595878)), 818, 838);
            ScriptHost2.SetHeader(this.lineEndingMenuItem9, this.localizer.Translate(StringDecoder.DecodeString(1390533427)), 352, 276);
            ScriptHost2.SetHeader(this.recentProjectMenuItem1, this.localizer.Translate(StringDecoder.DecryptString4(1188681232)), 617, 541);
            ScriptHost2.SetHeader(this.closeAllMenuItem, this.localizer.Translate(StringDecoder.DecryptString3(871140094)), 615, 531);
            ScriptHost2.SetHeader(this.encryptMenuItem, this.localizer.Translate(StringDecoder.DecodeString4(978986743)), 10, 126);
            ScriptHost2.SetHeader(this.closeOthersMenuItem, this.localizer.Translate(StringDecoder.DecodeText(1401822979)), 976, 932);
            ScriptHost2.SetHeader(this.recentProjectMenuItem5, this.localizer.Translate(StringDecoder.DecodeString3(1596659533)), 958, 970);
            ScriptHost2.SetHeader(this.TextCounter, this.localizer.Translate(StringDecoder.DecryptString2(920046665)), 54, 66);
            ScriptHost2.SetHeader(this.closeSavedMenuItem, this.localizer.Translate(StringDecoder.ResolveCachedString(1265196747)), 308, 320);
            ScriptHost2.SetHeader(this.closeUnsavedMenuItem, this.localizer.Translate(StringDecoder.DecryptString(428063169)), 182, 194);
            ScriptHost2.SetHeader(this.recentProjectMenuItem9, this.localizer.Translate(StringDecoder.DecodeString2(417595897)), 669, 745);
            // From here the headers are assigned straight to each menu item's Header property,
            // with no extra integer arguments. The text is still translated unless noted
            // otherwise.
            this.exportMenuItem1.Header = this.localizer.Translate(StringDecoder.DecodeString(1390533426));
            this.exportMenuItem2.Header = this.localizer.Translate(StringDecoder.DecryptString4(1188681235));
            this.exportMenuItem8.Header = this.localizer.Translate(StringDecoder.DecryptString3(871140093));
            this.exportMenuItem9.Header = this.localizer.Translate(StringDecoder.DecodeString4(978986742));
            this.importMenuItem1.Header = this.localizer.Translate(StringDecoder.DecodeText(1401822980));
            this.exportMenuItem3.Header = this.localizer.Translate(StringDecoder.DecodeString3(1596659534));
            this.exportMenuItem4.Header = this.localizer.Translate(StringDecoder.DecryptString2(920046664));
            this.exportMenuItem5.Header = this.localizer.Translate(StringDecoder.ResolveCachedString(1265196744));
            this.contextHideItem.Header = this.localizer.Translate(StringDecoder.DecryptString(428063174));
            this.ScriptNameUtil.Header = this.localizer.Translate(StringDecoder.DecodeString2(417595896));
            this.importMenuItem2.Header = this.localizer.Translate(StringDecoder.DecodeString(1390533421));
            this.contextLockItem.Header = this.localizer.Translate(StringDecoder.DecryptString4(1188681234));
            // Shortcut labels for closeDocumentMenuItem and exportMenuItem1 are set directly on
            // InputGestureText from decoded strings. Like the other gesture texts, they are not
            // translated.
            this.closeDocumentMenuItem.InputGestureText = StringDecoder.DecodeText(1401822981);
            this.exportMenuItem1.InputGestureText = StringDecoder.DecryptString3(871140092);
            this.lineEndingMenuItem7.Header = this.localizer.Translate(StringDecoder.DecryptString(428063175));
            this.importMenuItem4.Header = this.localizer.Translate(StringDecoder.DecodeString2(417595899));
            this.importMenuItem5.Header = this.localizer.Translate(StringDecoder.DecodeString(1390533420));
            this.importMenuItem7.Header = this.localizer.Translate(StringDecoder.DecryptString4(1188681237));
            this.importMenuItem6.Header = this.localizer.Translate(StringDecoder.DecryptString3(871140083));
            this.importMenuItem8.Header = this.localizer.Translate(StringDecoder.DecodeString4(978986741));
            this.alignTopMenuItem.Header = this.localizer.Translate(StringDecoder.DecodeText(1401822982));
            this.importMenuItem9.Header = this.localizer.Translate(StringDecoder.DecodeString3(1596659535));
            this.printMenuItem1.Header = this.localizer.Translate(StringDecoder.DecryptString2(920046667));
            // printMenuItem3 through printMenuItem6 take the decoded string directly with no
            // Translate, so these four labels do not change with the language.
            this.printMenuItem3.Header = StringDecoder.DecodeString2(417595898);
            this.printMenuItem4.Header = StringDecoder.ResolveCachedString(1265196745);
            this.printMenuItem5.Header = StringDecoder.DecodeString3(1596659520);
            this.printMenuItem6.Header = StringDecoder.DecodeString4(978986740);
            // printMenuItem2 gets a translated header here. Its child items are the ones whose
            // checked state the loop near the end sets from the current language.
            this.printMenuItem2.Header = this.localizer.Translate(StringDecoder.DecodeString2(417595901));
            this.printMenuItem7.Header = this.localizer.Translate(StringDecoder.DecodeString(1390533423));
            this.DialogHelper.Header = this.localizer.Translate(StringDecoder.DecryptString4(1188681236));
            this.printMenuItem9.Header = this.localizer.Translate(StringDecoder.DecryptString3(871140082));
            this.pluginMenuItem.Header = this.localizer.Translate(StringDecoder.DecodeString4(978986747));
            this.menuItem27.Header = this.localizer.Translate(StringDecoder.DecodeText(1401822983));
            this.copyMenuItem3.Header = this.localizer.Translate(StringDecoder.DecodeString3(1596659521));
            this.contextUnlockItem.Header = this.localizer.Translate(StringDecoder.DecryptString2(920046666));
            this.contextDeleteItem.Header = this.localizer.Translate(StringDecoder.ResolveCachedString(1265196750));
            this.redoMenuItem.Header = this.localizer.Translate(StringDecoder.DecryptString(428063172));
            this.alignLeftMenuItem.Header = this.localizer.Translate(StringDecoder.DecodeString2(417595900));
            this.PathBuilder.Header = this.localizer.Translate(StringDecoder.DecodeString(1390533422));
            // Titles of the docked content and pane objects are translated and assigned here. They
            // must be in place before the loop over alignTopMenuItem's items, which copies titles
            // from the contents stored in those items' Tag.
            this.documentContent.Title = this.localizer.Translate(StringDecoder.DecryptString4(1188681239));
            this.ApplicationEnvironment.Title = this.localizer.Translate(StringDecoder.DecryptString3(871140081));
            this.explorerPane.Title = this.localizer.Translate(StringDecoder.DecodeString4(978986746));
            this.documentPanel.Title = this.localizer.Translate(StringDecoder.DecodeText(1401823000));
            this.outputPanel.Title = this.localizer.Translate(StringDecoder.DecodeString3(1596659522));
            this.errorPanel.Title = this.localizer.Translate(StringDecoder.DecryptString2(920046677));
            this.searchPanel.Title = this.localizer.Translate(StringDecoder.ResolveCachedString(1265196751));
            this.documentPane.Title = this.localizer.Translate(StringDecoder.DecryptString(428063173));
            this.dockedPanel.Title = this.localizer.Translate(StringDecoder.DecodeString2(417595903));
            this.scriptListPanel.Title = this.localizer.Translate(StringDecoder.DecodeString(1390533417));
            this.dockableContent.Title = this.localizer.Translate(StringDecoder.DecryptString4(1188681238));
            // Checks the child of printMenuItem2 whose string Tag equals the localizer's current
            // language and unchecks all others. For example, with children tagged "en" and "fr"
            // and a current language of "fr", only the second is checked. A child with a
            // non-string Tag compares as null and is unchecked unless CurrentLanguage itself
            // returns null. The foreach casts every child to MenuItem, so any other kind of child
            // in Items throws InvalidCastException.
            foreach (MenuItem item in this.printMenuItem2.Items)
                item.IsChecked = item.Tag as string == this.localizer.CurrentLanguage();
            // Copies each pane's Title into the header of the matching child of alignTopMenuItem,
            // using the DockableContent held in the child's Tag. This runs after the Title
            // assignments above, so any Tag that points at one of those panes gets its newly
            // translated title. A Tag that is not a DockableContent becomes null through the as
            // cast, and reading Title from it throws NullReferenceException. Every child must also
            // be a MenuItem, for the same cast reason as the loop above.
            foreach (MenuItem item in this.alignTopMenuItem.Items)
                item.Header = ((ManagedContent) (item.Tag as DockableContent)).Title;
            // Selects the first entry of explorerView through its SelectIndex method with index 0.
            // This comes after all text is set, so any labels it shows are already in the new
            // language.
            this.explorerView.SelectIndex(0);
            // Refreshes the active script's document view, passing false for the second argument.
            // It runs after SetLanguage, so any text it fetches through the localizer is in the
            // chosen language.
            RefreshDocument(this.activeScript, false);
            // Rebuilds the menu tree after the static headers are written. Any entries it produces
            // through the localizer therefore also use the new language.
            this.RefreshMenuTree();
            // Last step: updates the unit header. It depends on nothing set later in this method,
            // so it can safely stay at the end.
            this.UpdateUnitHeader();
        }
    }
}
