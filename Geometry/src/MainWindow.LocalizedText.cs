#pragma warning disable 1591

namespace Geometry {
    
    
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// Rewrites the window's visible text and should be run after localizer's language changes,
        /// so nothing shows the previous language. The order of the steps matters: the pane titles
        /// must be assigned before the loop that copies them into menu headers, and the refresh
        /// calls at the end run after all text is in place. It has no parameters and returns
        /// nothing; all input comes from instance fields (localizer, activeScript, currentFileName,
        /// activeDocument and the named controls).
        /// </summary>
        private void ApplyLocalizedText() {
            // The caption is built by activeScript.Format from a decoded string and
            // currentFileName, then handed to localizer.SetCaption. currentFileName and
            // activeScript must therefore already be set, or the caption reflects stale or missing
            // values.
            this.localizer.SetCaption(this.activeScript.Format(StringDecoder.ResolveString(1017064861), this.currentFileName));
            // Headers in this run pass a decoded key through localizer.GetText and give the result
            // to PointXComparer.SetHeader together with the target item and two integer arguments.
            // Those arguments differ from call to call and are carried over exactly as written.
            PointXComparer.SetHeader(this.fileMenuItem, this.localizer.GetText(StringDecoder.DecodeString5(1434660655)), 728, 752);
            PointXComparer.SetHeader(this.editMenuItem2, this.localizer.GetText(StringDecoder.ResolveString(1017064860)), 604, 628);
            PointXComparer.SetHeader(this.saveMenuItem3, this.localizer.GetText(StringDecoder.Decrypt(957506392)), 1019, 979);
            PointXComparer.SetHeader(this.saveMenuItem, this.localizer.GetText(StringDecoder.DecodeString3(1540053236)), 437, 413);
            PointXComparer.SetHeader(this.printMenuItem, this.localizer.GetText(StringDecoder.DecryptString(1890623998)), 706, 746);
            PointXComparer.SetHeader(this.openMenuItem2, this.localizer.GetText(StringDecoder.DecodeString4(1467999090)), 633, 593);
            PointXComparer.SetHeader(this.saveMenuItem2, this.localizer.GetText(StringDecoder.DecodeString(540081831)), 887, 863);
            PointXComparer.SetHeader(this.cutMenuItem2, this.localizer.GetText(StringDecoder.DecodeString2(1906432929)), 582, 622);
            PointXComparer.SetHeader(this.openMenuItem, this.localizer.GetText(StringDecoder.DecryptString2(687115336)), 745, 705);
            PointXComparer.SetHeader(this.cutMenuItem, this.localizer.GetText(StringDecoder.DecodeString6(224053916)), 883, 859);
            PointXComparer.SetHeader(this.closeMenuItem, this.localizer.GetText(StringDecoder.DecodeString5(1434660648)), 972, 996);
            PointXComparer.SetHeader(this.pasteMenuItem, this.localizer.GetText(StringDecoder.ResolveString(1017064863)), 754, 730);
            PointXComparer.SetHeader(this.aboutMenuItem5, this.localizer.GetText(StringDecoder.Decrypt(957506395)), 1000, 960);
            PointXComparer.SetHeader(this.closeFileMenuItem, this.localizer.GetText(StringDecoder.DecodeString3(1540053237)), 452, 492);
            // Unlike the calls above, the headers from here down to redoMenuItem use the decoded
            // string directly without localizer.GetText. Their text therefore stays the same
            // whatever language is active.
            PointXComparer.SetHeader(this.exitMenuItem, StringDecoder.DecodeString(540081830), 941, 901);
            PointXComparer.SetHeader(this.exportMenuItem, StringDecoder.DecryptString(1890623999), 670, 694);
            PointXComparer.SetHeader(this.addDrillMenuItem, StringDecoder.Decrypt(957506394), 346, 370);
            PointXComparer.SetHeader(this.undoMenuItem, StringDecoder.DecodeString5(1434660649), 847, 871);
            PointXComparer.SetHeader(menuItem18, StringDecoder.DecryptString2(687115339), 378, 338);
            PointXComparer.SetHeader(this.viewMenuItem, StringDecoder.DecodeString(540081829), 646, 686);
            PointXComparer.SetHeader(this.redoMenuItem, StringDecoder.DecryptString(1890623996), 672, 648);
            // Translation through localizer.GetText resumes here for most of the following
            // headers.
            PointXComparer.SetHeader(this.menuItem21, this.localizer.GetText(StringDecoder.DecodeString5(1434660650)), 441, 401);
            // This header is a composite: the translated text and a second, untranslated decoded
            // string are joined by SyntaxColorizer.ConcatStrings, which takes its own two integer
            // arguments. The joined result then goes to PointXComparer.SetHeader.
            PointXComparer.SetHeader(this.cutMenuItem3, SyntaxColorizer.ConcatStrings(this.localizer.GetText(StringDecoder.ResolveString(1017064862)), StringDecoder.ResolveString(1017064833), 410, 386), 738, 714);
            PointXComparer.SetHeader(this.ProcessHelper, this.localizer.GetText(StringDecoder.Decrypt(957506389)), 682, 642);
            // These two headers are set from decoded strings without translation, like the earlier
            // untranslated group.
            PointXComparer.SetHeader(this.copyMenuItem2, StringDecoder.DecodeString4(1467999089), 399, 423);
            PointXComparer.SetHeader(this.aboutMenuItem6, StringDecoder.DecodeString3(1540053238), 800, 776);
            // Shortcut display text is assigned through ToolSettings.SetInputGestureText and is
            // never passed through the localizer. Each call targets an item whose header is set
            // elsewhere in this method, so each of these items ends up with both a label and
            // shortcut text.
            ToolSettings.SetInputGestureText(this.editMenuItem2, StringDecoder.ResolveString(1017064832), 839, 779);
            ToolSettings.SetInputGestureText(this.saveMenuItem, StringDecoder.DecodeString6(224053915), 776, 836);
            ToolSettings.SetInputGestureText(this.printMenuItem, StringDecoder.DecodeString2(1906432928), 761, 693);
            // Translated headers continue for another group of items, several of which receive
            // gesture text right after.
            PointXComparer.SetHeader(this.ControlHelper, this.localizer.GetText(StringDecoder.DecodeString3(1540053239)), 32, 8);
            PointXComparer.SetHeader(this.cutItem, this.localizer.GetText(StringDecoder.DecryptString(1890623997)), 294, 270);
            PointXComparer.SetHeader(this.DirectoryHelper, this.localizer.GetText(StringDecoder.DecodeString4(1467999088)), 688, 664);
            PointXComparer.SetHeader(this.deleteMenuItem, this.localizer.GetText(StringDecoder.DecodeString(540081828)), 589, 613);
            PointXComparer.SetHeader(this.editMenuItem, this.localizer.GetText(StringDecoder.DecodeString2(1906432931)), 700, 660);
            PointXComparer.SetHeader(this.deleteItem, this.localizer.GetText(StringDecoder.DecryptString2(687115338)), 577, 617);
            PointXComparer.SetHeader(this.addPageMenuItem, this.localizer.GetText(StringDecoder.DecodeString6(224053914)), 234, 194);
            PointXComparer.SetHeader(this.findItem, this.localizer.GetText(StringDecoder.DecodeString5(1434660651)), 1008, 984);
            PointXComparer.SetHeader(this.copyMenuItem, this.localizer.GetText(StringDecoder.ResolveString(1017064835)), 477, 501);
            PointXComparer.SetHeader(this.findMenuItem, this.localizer.GetText(StringDecoder.Decrypt(957506388)), 421, 397);
            // Gesture text for the items whose headers were just set (cutItem, DirectoryHelper,
            // deleteMenuItem, editMenuItem, deleteItem, addPageMenuItem). The strings are used as
            // decoded, not translated.
            ToolSettings.SetInputGestureText(this.cutItem, StringDecoder.DecodeString4(1467999087), 769, 845);
            ToolSettings.SetInputGestureText(this.DirectoryHelper, StringDecoder.DecodeString3(1540053232), 817, 893);
            ToolSettings.SetInputGestureText(this.deleteMenuItem, StringDecoder.ResolveString(1017064848), 116, 56);
            ToolSettings.SetInputGestureText(this.editMenuItem, StringDecoder.DecodeString6(224053919), 184, 244);
            ToolSettings.SetInputGestureText(this.deleteItem, StringDecoder.DecodeString2(1906432932), 257, 333);
            ToolSettings.SetInputGestureText(this.addPageMenuItem, StringDecoder.DecodeString4(1467999086), 403, 479);
            // A long run of translated headers follows, all set through PointXComparer.SetHeader
            // with the same pattern of a decoded key, localizer.GetText and two integer arguments.
            PointXComparer.SetHeader(this.hatchMenuItem, this.localizer.GetText(StringDecoder.ResolveString(1017064834)), 205, 229);
            PointXComparer.SetHeader(this.aboutMenuItem2, this.localizer.GetText(StringDecoder.Decrypt(957506391)), 857, 881);
            PointXComparer.SetHeader(this.findMenuItem2, this.localizer.GetText(StringDecoder.DecodeString3(1540053233)), 208, 248);
            PointXComparer.SetHeader(this.invertSelectionMenuItem, this.localizer.GetText(StringDecoder.DecryptString(1890623994)), 220, 244);
            PointXComparer.SetHeader(this.aboutItem, this.localizer.GetText(StringDecoder.DecodeString4(1467999085)), 654, 678);
            PointXComparer.SetHeader(this.duplicateMenuItem, this.localizer.GetText(StringDecoder.DecodeString(540081827)), 749, 709);
            PointXComparer.SetHeader(this.ellipseMenuItem, this.localizer.GetText(StringDecoder.DecodeString2(1906432930)), 212, 252);
            PointXComparer.SetHeader(this.importItem, this.localizer.GetText(StringDecoder.DecryptString2(687115341)), 1020, 980);
            PointXComparer.SetHeader(this.gridMenuItem, this.localizer.GetText(StringDecoder.DecodeString6(224053913)), 964, 1004);
            PointXComparer.SetHeader(this.deleteMenuItem2, this.localizer.GetText(StringDecoder.DecodeString5(1434660644)), 287, 311);
            PointXComparer.SetHeader(this.exportPdfMenuItem5, this.localizer.GetText(StringDecoder.ResolveString(1017064837)), 194, 234);
            PointXComparer.SetHeader(this.circleMenuItem, this.localizer.GetText(StringDecoder.Decrypt(957506390)), 280, 304);
            PointXComparer.SetHeader(this.actualSizeMenuItem, this.localizer.GetText(StringDecoder.DecodeString3(1540053234)), 778, 802);
            PointXComparer.SetHeader(this.closeProjectMenuItem, this.localizer.GetText(StringDecoder.DecryptString(1890623995)), 306, 282);
            PointXComparer.SetHeader(this.toolsMenu, this.localizer.GetText(StringDecoder.DecodeString4(1467999084)), 856, 880);
            PointXComparer.SetHeader(this.checkUpdatesMenuItem2, this.localizer.GetText(StringDecoder.DecodeString(540081826)), 47, 7);
            PointXComparer.SetHeader(this.invertSelectionMenuItem, this.localizer.GetText(StringDecoder.DecodeString2(1906432957)), 830, 790);
            PointXComparer.SetHeader(this.arcMenuItem, this.localizer.GetText(StringDecoder.DecryptString2(687115340)), 1008, 984);
            PointXComparer.SetHeader(this.menuItem56, this.localizer.GetText(StringDecoder.DecodeString6(224053912)), 850, 890);
            PointXComparer.SetHeader(this.layersMenuItem, this.localizer.GetText(StringDecoder.DecodeString5(1434660645)), 678, 654);
            // filterMenu and menuItem59, menuItem61 and menuItem18 elsewhere are referenced
            // without the this qualifier. They are still used exactly like the other items.
            PointXComparer.SetHeader(filterMenu, this.localizer.GetText(StringDecoder.ResolveString(1017064836)), 65, 105);
            PointXComparer.SetHeader(this.menuItem58, this.localizer.GetText(StringDecoder.Decrypt(957506385)), 411, 435);
            PointXComparer.SetHeader(menuItem59, this.localizer.GetText(StringDecoder.DecodeString3(1540053235)), 776, 800);
            PointXComparer.SetHeader(this.alignMenuItem, this.localizer.GetText(StringDecoder.DecryptString(1890623992)), 363, 323);
            PointXComparer.SetHeader(menuItem61, this.localizer.GetText(StringDecoder.DecodeString4(1467999083)), 436, 412);
            PointXComparer.SetHeader(this.exportMenuItem2, this.localizer.GetText(StringDecoder.DecodeString(540081825)), 361, 321);
            PointXComparer.SetHeader(this.aboutMenuItem9, this.localizer.GetText(StringDecoder.DecodeString2(1906432956)), 370, 346);
            PointXComparer.SetHeader(this.importMenuItem, this.localizer.GetText(StringDecoder.DecryptString2(687115343)), 981, 1021);
            PointXComparer.SetHeader(this.alignLeftMenuItem, this.localizer.GetText(StringDecoder.DecodeString6(224053911)), 901, 941);
            PointXComparer.SetHeader(this.landscapeMenuItem2, this.localizer.GetText(StringDecoder.DecodeString5(1434660646)), 879, 839);
            PointXComparer.SetHeader(this.alignRightMenuItem, this.localizer.GetText(StringDecoder.ResolveString(1017064839)), 325, 365);
            PointXComparer.SetHeader(this.aboutMenuItem8, this.localizer.GetText(StringDecoder.Decrypt(957506384)), 226, 202);
            PointXComparer.SetHeader(this.aboutMenuItem11, this.localizer.GetText(StringDecoder.DecodeString3(1540053132)), 481, 457);
            PointXComparer.SetHeader(this.cleanMenu, this.localizer.GetText(StringDecoder.DecryptString(1890623993)), 279, 319);
            PointXComparer.SetHeader(this.helpMenuItem2, this.localizer.GetText(StringDecoder.DecodeString4(1467999082)), 194, 234);
            PointXComparer.SetHeader(this.aboutMenuItem10, this.localizer.GetText(StringDecoder.DecodeString(540081824)), 966, 1006);
            PointXComparer.SetHeader(this.menuItem88, this.localizer.GetText(StringDecoder.DecodeString2(1906432959)), 631, 607);
            PointXComparer.SetHeader(this.exitMenuItem2, this.localizer.GetText(StringDecoder.DecryptString2(687115342)), 555, 515);
            PointXComparer.SetHeader(this.checkMenuItem, this.localizer.GetText(StringDecoder.DecodeString6(224053910)), 106, 66);
            PointXComparer.SetHeader(this.closeWindowMenuItem, this.localizer.GetText(StringDecoder.DecodeString5(1434660647)), 307, 283);
            PointXComparer.SetHeader(this.inchMenuItem, this.localizer.GetText(StringDecoder.ResolveString(1017064838)), 81, 121);
            PointXComparer.SetHeader(this.ResourceLookup, this.localizer.GetText(StringDecoder.Decrypt(957506387)), 692, 668);
            PointXComparer.SetHeader(this.helpMenuItem3, this.localizer.GetText(StringDecoder.DecodeString3(1540053133)), 648, 672);
            PointXComparer.SetHeader(this.expandAllMenuItem, this.localizer.GetText(StringDecoder.DecryptString(1890623990)), 413, 437);
            PointXComparer.SetHeader(this.menuItem94, this.localizer.GetText(StringDecoder.DecodeString4(1467999081)), 383, 343);
            PointXComparer.SetHeader(this.menuItem96, this.localizer.GetText(StringDecoder.DecodeString(540081839)), 977, 1017);
            PointXComparer.SetHeader(this.fileOpenRecentMenuItem, this.localizer.GetText(StringDecoder.DecodeString2(1906432958)), 230, 206);
            PointXComparer.SetHeader(this.clearRecentMenuItem, this.localizer.GetText(StringDecoder.DecryptString2(687115329)), 170, 130);
            PointXComparer.SetHeader(this.fileSaveAsMenuItem, this.localizer.GetText(StringDecoder.DecodeString6(224053909)), 588, 612);
            PointXComparer.SetHeader(this.menuItem101, this.localizer.GetText(StringDecoder.DecodeString5(1434660640)), 721, 761);
            PointXComparer.SetHeader(this.menuItem103, this.localizer.GetText(StringDecoder.ResolveString(1017064841)), 1010, 986);
            PointXComparer.SetHeader(this.menuItem102, this.localizer.GetText(StringDecoder.Decrypt(957506386)), 131, 171);
            PointXComparer.SetHeader(this.collapseAllMenuItem, this.localizer.GetText(StringDecoder.DecodeString3(1540053134)), 357, 333);
            PointXComparer.SetHeader(this.fileCloseAllMenuItem, this.localizer.GetText(StringDecoder.DecryptString(1890623991)), 602, 626);
            PointXComparer.SetHeader(this.darkThemeMenuItem, this.localizer.GetText(StringDecoder.DecodeString4(1467999080)), 337, 377);
            PointXComparer.SetHeader(this.filterMenuItem, this.localizer.GetText(StringDecoder.DecodeString(540081838)), 817, 793);
            PointXComparer.SetHeader(this.exportPdfMenuItem, this.localizer.GetText(StringDecoder.DecodeString2(1906432953)), 81, 121);
            PointXComparer.SetHeader(this.menuItem109, this.localizer.GetText(StringDecoder.DecryptString2(687115328)), 868, 844);
            PointXComparer.SetHeader(this.bookmarkMenuItem2, this.localizer.GetText(StringDecoder.DecodeString6(224053908)), 808, 768);
            PointXComparer.SetHeader(this.collapseAllItem, this.localizer.GetText(StringDecoder.DecodeString5(1434660641)), 292, 268);
            PointXComparer.SetHeader(this.debugMenuItem, this.localizer.GetText(StringDecoder.ResolveString(1017064840)), 379, 339);
            PointXComparer.SetHeader(this.menuItem99, this.localizer.GetText(StringDecoder.Decrypt(957506381)), 255, 215);
            PointXComparer.SetHeader(this.checkAllItem, this.localizer.GetText(StringDecoder.DecodeString3(1540053135)), 118, 94);
            PointXComparer.SetHeader(this.ChildFinder, this.localizer.GetText(StringDecoder.DecryptString(1890623988)), 84, 124);
            // These three headers are built by SplineShape.SelectString. It receives the
            // translated text, two further decoded strings and two integers, and its result
            // becomes the header. Only the translated argument depends on the language.
            PointXComparer.SetHeader(this.findMenuItem3, SplineShape.SelectString(this.localizer.GetText(StringDecoder.DecodeString4(1467999079)), StringDecoder.DecodeString4(1467998954), StringDecoder.DecodeString5(1434660710), 985, 933), 992, 968);
            PointXComparer.SetHeader(this.alignBottomMenuItem, SplineShape.SelectString(this.localizer.GetText(StringDecoder.ResolveString(1017064843)), StringDecoder.ResolveString(1017064558), StringDecoder.DecodeString(540081900), 823, 843), 499, 475);
            PointXComparer.SetHeader(this.menuItem72, SplineShape.SelectString(this.localizer.GetText(StringDecoder.DecodeString2(1906432952)), StringDecoder.DecodeString2(1906432585), StringDecoder.Decrypt(957506320), 112, 12), 913, 953);
            PointXComparer.SetHeader(this.aboutMenuItem, this.localizer.GetText(StringDecoder.DecodeString3(1540053382)), 440, 400);
            PointXComparer.SetHeader(this.fitMenuItem, this.localizer.GetText(StringDecoder.DecryptString(1890623989)), 274, 314);
            PointXComparer.SetHeader(this.continuousMenuItem, this.localizer.GetText(StringDecoder.DecodeString4(1467999078)), 901, 941);
            PointXComparer.SetHeader(this.helpContentsMenuItem, this.localizer.GetText(StringDecoder.DecodeString(540081837)), 543, 567);
            PointXComparer.SetHeader(this.gridViewMenuItem, this.localizer.GetText(StringDecoder.DecodeString2(1906432955)), 597, 637);
            PointXComparer.SetHeader(this.checkUpdatesMenuItem, this.localizer.GetText(StringDecoder.DecryptString2(687115331)), 397, 421);
            PointXComparer.SetHeader(this.helpMenuItem, this.localizer.GetText(StringDecoder.DecodeString6(224053907)), 786, 826);
            PointXComparer.SetHeader(this.menuItem80, this.localizer.GetText(StringDecoder.DecodeString5(1434660642)), 363, 323);
            PointXComparer.SetHeader(this.menuItem81, this.localizer.GetText(StringDecoder.ResolveString(1017064703)), 1004, 964);
            PointXComparer.SetHeader(this.layoutMenuItem, this.localizer.GetText(StringDecoder.Decrypt(957506380)), 482, 458);
            PointXComparer.SetHeader(this.menuItem114, this.localizer.GetText(StringDecoder.DecodeString3(1540053128)), 131, 171);
            PointXComparer.SetHeader(this.exportPdfMenuItem3, this.localizer.GetText(StringDecoder.DecryptString(1890623986)), 200, 224);
            PointXComparer.SetHeader(this.findPreviousMenuItem, this.localizer.GetText(StringDecoder.DecodeString4(1467999077)), 392, 416);
            PointXComparer.SetHeader(this.exportPdfMenuItem2, this.localizer.GetText(StringDecoder.DecodeString(540081836)), 180, 156);
            PointXComparer.SetHeader(this.landscapeMenuItem, this.localizer.GetText(StringDecoder.DecodeString2(1906432954)), 892, 852);
            PointXComparer.SetHeader(this.exportHtmlMenuItem2, this.localizer.GetText(StringDecoder.DecryptString2(687115330)), 193, 233);
            PointXComparer.SetHeader(this.exportTextMenuItem, this.localizer.GetText(StringDecoder.DecodeString6(224053906)), 892, 852);
            PointXComparer.SetHeader(this.menuItem119, this.localizer.GetText(StringDecoder.DecodeString5(1434660643)), 903, 943);
            PointXComparer.SetHeader(this.fileRevertMenuItem, this.localizer.GetText(StringDecoder.ResolveString(1017064842)), 965, 1005);
            PointXComparer.SetHeader(this.menuItem115, this.localizer.GetText(StringDecoder.Decrypt(957506383)), 400, 440);
            PointXComparer.SetHeader(this.menuItem116, this.localizer.GetText(StringDecoder.DecodeString3(1540053129)), 885, 861);
            PointXComparer.SetHeader(this.aboutMenuItem4, this.localizer.GetText(StringDecoder.DecryptString(1890623987)), 786, 826);
            PointXComparer.SetHeader(this.menuItem118, this.localizer.GetText(StringDecoder.DecodeString4(1467999076)), 771, 811);
            PointXComparer.SetHeader(this.macroMenuItem, this.localizer.GetText(StringDecoder.DecodeString(540081835)), 838, 878);
            PointXComparer.SetHeader(this.menuItem129, this.localizer.GetText(StringDecoder.DecodeString2(1906432949)), 951, 927);
            PointXComparer.SetHeader(this.autoSaveMenuItem, this.localizer.GetText(StringDecoder.DecryptString2(687115333)), 849, 889);
            PointXComparer.SetHeader(this.layoutPanel, this.localizer.GetText(StringDecoder.DecodeString6(224053905)), 573, 533);
            PointXComparer.SetHeader(this.fontMenuItem, this.localizer.GetText(StringDecoder.DecodeString5(1434660636)), 563, 539);
            PointXComparer.SetHeader(this.menuItem133, this.localizer.GetText(StringDecoder.ResolveString(1017064845)), 451, 491);
            PointXComparer.SetHeader(this.menuItem134, this.localizer.GetText(StringDecoder.Decrypt(957506382)), 415, 439);
            PointXComparer.SetHeader(this.menuItem135, this.localizer.GetText(StringDecoder.DecodeString3(1540053130)), 154, 178);
            PointXComparer.SetHeader(this.colorMenuItem2, this.localizer.GetText(StringDecoder.DecryptString(1890623984)), 755, 731);
            PointXComparer.SetHeader(this.menuItem137, this.localizer.GetText(StringDecoder.DecodeString4(1467999075)), 58, 18);
            PointXComparer.SetHeader(this.fileReloadMenuItem, this.localizer.GetText(StringDecoder.DecodeString(540081834)), 698, 658);
            // From here the Header property of each item is assigned directly instead of going
            // through PointXComparer.SetHeader, again mostly with translated text.
            this.menuItem140.Header = this.localizer.GetText(StringDecoder.DecodeString2(1906432948));
            this.continuousMenuItem2.Header = this.localizer.GetText(StringDecoder.DecryptString2(687115332));
            this.colorMenuItem3.Header = this.localizer.GetText(StringDecoder.DecodeString6(224053904));
            this.dimensionMenuItem.Header = this.localizer.GetText(StringDecoder.DecodeString5(1434660637));
            this.customZoomMenuItem.Header = this.localizer.GetText(StringDecoder.ResolveString(1017064844));
            this.cropMenuItem.Header = this.localizer.GetText(StringDecoder.Decrypt(957506377));
            this.menuItem143.Header = this.localizer.GetText(StringDecoder.DecodeString3(1540053131));
            this.fontMenuItem2.Header = this.localizer.GetText(StringDecoder.DecryptString(1890623985));
            this.menuItem145.Header = this.localizer.GetText(StringDecoder.DecodeString4(1467999074));
            this.annotateMenuItem.Header = this.localizer.GetText(StringDecoder.DecodeString(540081833));
            this.menuItem150.Header = this.localizer.GetText(StringDecoder.DecodeString2(1906432951));
            this.menuItem151.Header = this.localizer.GetText(StringDecoder.DecryptString2(687115335));
            // InputGestureText is assigned directly on these two items. menuItem140 had its header
            // set just above, so it carries both a translated label and untranslated shortcut
            // text.
            this.menuItem139.InputGestureText = StringDecoder.ResolveString(1017064847);
            this.menuItem140.InputGestureText = StringDecoder.DecodeString6(224053903);
            // Headers of several top-level or grouping menus (alignItem, scriptsMenu, dynamicMenu,
            // groupMenu, favoritesMenu) are translated here. Their child items are handled by
            // their own assignments or by the refresh calls at the end.
            this.alignItem.Header = this.localizer.GetText(StringDecoder.DecodeString4(1467999073));
            this.scriptsMenu.Header = this.localizer.GetText(StringDecoder.DecodeString(540081832));
            this.dynamicMenu.Header = this.localizer.GetText(StringDecoder.DecodeString2(1906432950));
            this.groupMenu.Header = this.localizer.GetText(StringDecoder.DecryptString2(687115334));
            this.favoritesMenu.Header = this.localizer.GetText(StringDecoder.DecodeString6(224053902));
            this.menuItem156.Header = this.localizer.GetText(StringDecoder.DecodeString5(1434660638));
            // colorItem's header is set here. Its child entries are rebuilt from pane titles by
            // the second loop below.
            this.colorItem.Header = this.localizer.GetText(StringDecoder.ResolveString(1017064846));
            this.exportPdfMenuItem4.Header = this.localizer.GetText(StringDecoder.Decrypt(957506376));
            this.menuItem158.Header = this.localizer.GetText(StringDecoder.DecodeString3(1540053124));
            // These four headers use decoded strings as they are, without translation.
            this.menuItem160.Header = StringDecoder.DecodeString(540081815);
            this.firstPageMenuItem.Header = StringDecoder.DecryptString(1890623982);
            this.menuItem162.Header = StringDecoder.Decrypt(957506379);
            this.menuItem163.Header = StringDecoder.DecodeString5(1434660639);
            // menuItem159 is the menu whose child items the first loop below marks by language.
            // Only its own header is translated here, and the children keep their existing
            // headers.
            this.menuItem159.Header = this.localizer.GetText(StringDecoder.DecodeString(540081814));
            this.menuItem164.Header = this.localizer.GetText(StringDecoder.DecodeString2(1906432945));
            this.menuItem165.Header = this.localizer.GetText(StringDecoder.DecryptString2(687115353));
            this.menuItem166.Header = this.localizer.GetText(StringDecoder.DecodeString6(224054018));
            this.menuItem167.Header = this.localizer.GetText(StringDecoder.DecodeString5(1434660632));
            this.boldItem.Header = this.localizer.GetText(StringDecoder.ResolveString(1017064945));
            this.helpTopicsMenu.Header = this.localizer.GetText(StringDecoder.Decrypt(957506378));
            this.bookmarkMenuItem.Header = this.localizer.GetText(StringDecoder.DecodeString3(1540053125));
            this.aboutMenuItem3.Header = this.localizer.GetText(StringDecoder.DecryptString(1890623983));
            this.aboutScriptMenuItem.Header = this.localizer.GetText(StringDecoder.DecodeString4(1467999072));
            this.colorMenuItem.Header = this.localizer.GetText(StringDecoder.DecodeString(540081813));
            this.bookmarksMenuItem.Header = this.localizer.GetText(StringDecoder.DecodeString2(1906432944));
            // Titles of the dockable panes and documents are translated here. They must be
            // assigned before the colorItem loop below, which reads each pane's Title. Running
            // that loop first would copy the previous language's titles into the menu.
            this.previewDocument.Title = this.localizer.GetText(StringDecoder.DecryptString2(687115352));
            this.consolePane.Title = this.localizer.GetText(StringDecoder.DecodeString6(224053901));
            this.dockPanel.Title = this.localizer.GetText(StringDecoder.DecodeString5(1434660633));
            this.documentContent2.Title = this.localizer.GetText(StringDecoder.ResolveString(1017064944));
            this.consolePanel.Title = this.localizer.GetText(StringDecoder.Decrypt(957506373));
            this.dockPanel2.Title = this.localizer.GetText(StringDecoder.DecodeString3(1540053126));
            this.propertiesPane.Title = this.localizer.GetText(StringDecoder.DecryptString(1890623980));
            this.documentContent.Title = this.localizer.GetText(StringDecoder.DecodeString4(1467999092));
            this.TemplateHelper.Title = this.localizer.GetText(StringDecoder.DecodeString(540081812));
            this.layersPanel.Title = this.localizer.GetText(StringDecoder.DecodeString2(1906432947));
            this.libraryPanel.Title = this.localizer.GetText(StringDecoder.DecryptString2(687115355));
            // Marks exactly the language entries whose Tag string equals localizer.GetLanguage(),
            // which is called once per item. A Tag that is not a string becomes null via the as
            // cast and matches only if GetLanguage also returns null. The foreach casts every
            // child to MenuItem, so any other kind of child in this menu would raise
            // InvalidCastException.
            foreach (System.Windows.Controls.MenuItem languageItem in this.menuItem159.Items) {
                languageItem.IsChecked = (languageItem.Tag as string) == this.localizer.GetLanguage();
            }
            // Each child of colorItem is expected to carry its AvalonDock.DockableContent in Tag,
            // and its header is copied from that pane's Title, which was just translated above. A
            // child whose Tag is missing or of another type yields null from the as cast, and
            // reading Title then throws NullReferenceException. As in the loop above, every child
            // must be a MenuItem.
            foreach (System.Windows.Controls.MenuItem paneItem in this.colorItem.Items) {
                paneItem.Header = (paneItem.Tag as AvalonDock.DockableContent).Title;
            }
            // Once all labels are in place, the document view is asked to refresh its labels, and
            // the editor state for activeDocument is recomputed with false as its second argument.
            this.documentView.RefreshLabels(0);
            this.RefreshEditorState(this.activeDocument, false);
            // The script menu is rebuilt after the static headers are set. Entries it creates are
            // therefore not overwritten by any of the assignments above.
            this.RebuildScriptMenu();
            // Called last, after every header assignment in this method. Anything it writes to the
            // same menu items is not replaced by the translated text set earlier.
            this.UpdateHeaderForUnits();
        }
    }
}

#pragma warning restore 1591
