/*
 * Builds the window's menu bar in code. BuildMenu first creates every Menu, MenuItem and Separator
 * and nests each one by adding it to its parent's Items collection. It then attaches the finished
 * Menu to MainGrid and subscribes each action entry's Click event to a handler method on this same
 * partial MainWindow. Building and wiring are two separate passes, so every field is assigned
 * before any handler is attached to it. Apart from its own fields, the method reads MainGrid,
 * exportOptions and the StringDecoder strings used for gesture text, tags and two headers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Geometry;

namespace Geometry
{
	public partial class MainWindow : Window, System.Windows.Markup.IComponentConnector
	{
		/// <summary>
		/// Call this once, after MainGrid and exportOptions are set, because both are dereferenced
		/// here and a null in either throws NullReferenceException. A second call would overwrite
		/// every field with fresh items and add a second Menu to MainGrid beside the first. The
		/// first menu's items would keep their handlers, so both menus would respond to clicks.
		/// </summary>
		private void BuildMenu()
		{
			// Entries added to mainMenu.Items appear left to right in the order they are added.
			// This method adds twelve top-level entries, and three of them (menuItem58,
			// menuItem129 and backgroundItem) start Collapsed.
			this.mainMenu = new Menu();

			// First top-level entry. Its submenu, in Add order, holds six items, one hidden item,
			// separator02, the closeFileMenuItem and ProcessHelper submenus, a separator, four
			// items, another separator and aboutMenuItem5.
			this.fileMenuItem = new MenuItem();
			this.mainMenu.Items.Add(this.fileMenuItem);
			this.editMenuItem2 = new MenuItem();
			this.fileMenuItem.Items.Add(this.editMenuItem2);
			this.saveMenuItem3 = new MenuItem();
			this.fileMenuItem.Items.Add(this.saveMenuItem3);
			this.saveMenuItem = new MenuItem();
			this.fileMenuItem.Items.Add(this.saveMenuItem);
			this.printMenuItem = new MenuItem();
			this.fileMenuItem.Items.Add(this.printMenuItem);
			this.openMenuItem2 = new MenuItem();
			this.fileMenuItem.Items.Add(this.openMenuItem2);
			this.saveMenuItem2 = new MenuItem();
			this.fileMenuItem.Items.Add(this.saveMenuItem2);
			// Collapsed removes the entry from layout entirely rather than leaving an empty row,
			// so its neighbours close up around it.
			this.cutMenuItem2 = new MenuItem { Visibility = Visibility.Collapsed };
			this.fileMenuItem.Items.Add(this.cutMenuItem2);
			// This divider is kept in a field, unlike the anonymous separators added later, which
			// can only be reached through their parent's Items collection.
			this.separator02 = new Separator();
			this.fileMenuItem.Items.Add(this.separator02);
			// closeFileMenuItem acts as a nested submenu header: it gets no Click handler in this
			// method, and its ten children (nine items and one separator) carry the actions.
			this.closeFileMenuItem = new MenuItem();
			this.fileMenuItem.Items.Add(this.closeFileMenuItem);

			// Children are added in display order. Their handlers range from OpenDrawingClick down
			// to ExportAllPagesClick, as wired in the second pass.
			this.exitMenuItem = new MenuItem();
			this.closeFileMenuItem.Items.Add(this.exitMenuItem);
			this.exportMenuItem = new MenuItem();
			this.closeFileMenuItem.Items.Add(this.exportMenuItem);
			this.addDrillMenuItem = new MenuItem();
			this.closeFileMenuItem.Items.Add(this.addDrillMenuItem);
			this.undoMenuItem = new MenuItem();
			this.closeFileMenuItem.Items.Add(this.undoMenuItem);
			this.menuSeparator = new Separator();
			this.closeFileMenuItem.Items.Add(this.menuSeparator);
			this.menuItem18 = new MenuItem();
			this.closeFileMenuItem.Items.Add(this.menuItem18);
			this.viewMenuItem = new MenuItem();
			this.closeFileMenuItem.Items.Add(this.viewMenuItem);
			this.redoMenuItem = new MenuItem();
			this.closeFileMenuItem.Items.Add(this.redoMenuItem);
			this.menuItem21 = new MenuItem();
			this.closeFileMenuItem.Items.Add(this.menuItem21);
			this.cutMenuItem3 = new MenuItem();
			this.closeFileMenuItem.Items.Add(this.cutMenuItem3);

			// ProcessHelper holds a MenuItem. It is a two-entry submenu inside fileMenuItem,
			// placed directly after closeFileMenuItem, and its two children raise ExportPdfClick
			// and PreviewPagesClick.
			this.ProcessHelper = new MenuItem();
			this.fileMenuItem.Items.Add(this.ProcessHelper);
			this.copyMenuItem2 = new MenuItem();
			this.ProcessHelper.Items.Add(this.copyMenuItem2);
			this.aboutMenuItem6 = new MenuItem();
			this.ProcessHelper.Items.Add(this.aboutMenuItem6);

			// A new Separator is created for each divider because a WPF element can have only one
			// logical parent. Adding the same instance to a second Items collection throws
			// InvalidOperationException.
			this.fileMenuItem.Items.Add(new Separator());
			this.openMenuItem = new MenuItem();
			this.fileMenuItem.Items.Add(this.openMenuItem);
			this.cutMenuItem = new MenuItem();
			this.fileMenuItem.Items.Add(this.cutMenuItem);
			this.closeMenuItem = new MenuItem();
			this.fileMenuItem.Items.Add(this.closeMenuItem);
			this.pasteMenuItem = new MenuItem();
			this.fileMenuItem.Items.Add(this.pasteMenuItem);
			this.fileMenuItem.Items.Add(new Separator());
			this.aboutMenuItem5 = new MenuItem();
			this.fileMenuItem.Items.Add(this.aboutMenuItem5);

			// Second top-level entry. It holds two items, a separator, four items with gesture
			// text, another separator, findItem (also with gesture text) and two more items.
			this.ControlHelper = new MenuItem();
			this.mainMenu.Items.Add(this.ControlHelper);
			this.cutItem = new MenuItem();
			this.ControlHelper.Items.Add(this.cutItem);
			this.DirectoryHelper = new MenuItem();
			this.ControlHelper.Items.Add(this.DirectoryHelper);
			this.ControlHelper.Items.Add(new Separator());
			// InputGestureText only displays shortcut text beside the header and registers no key
			// binding, so pressing that keystroke does nothing through this property alone. The
			// displayed text is whatever StringDecoder returns for the given integer when the menu
			// is built.
			this.deleteMenuItem = new MenuItem { InputGestureText = StringDecoder.ResolveString(1017064848) };
			this.ControlHelper.Items.Add(this.deleteMenuItem);
			this.editMenuItem = new MenuItem { InputGestureText = StringDecoder.DecodeString6(224053919) };
			this.ControlHelper.Items.Add(this.editMenuItem);
			this.deleteItem = new MenuItem { InputGestureText = StringDecoder.DecodeString2(1906432932) };
			this.ControlHelper.Items.Add(this.deleteItem);
			this.addPageMenuItem = new MenuItem { InputGestureText = StringDecoder.ResolveString(1017064851) };
			this.ControlHelper.Items.Add(this.addPageMenuItem);
			this.ControlHelper.Items.Add(new Separator());
			// findItem is the fifth and last entry in this submenu with display-only gesture text,
			// and it is set apart from the other four by the separator above.
			this.findItem = new MenuItem { InputGestureText = StringDecoder.DecryptString(1890623940) };
			this.ControlHelper.Items.Add(this.findItem);
			this.copyMenuItem = new MenuItem();
			this.ControlHelper.Items.Add(this.copyMenuItem);
			this.findMenuItem = new MenuItem();
			this.ControlHelper.Items.Add(this.findMenuItem);

			// Third top-level entry. It mixes direct items, the closeProjectMenuItem submenu, two
			// hidden entries and three separator-delimited groups.
			this.hatchMenuItem = new MenuItem();
			this.mainMenu.Items.Add(this.hatchMenuItem);
			this.aboutMenuItem2 = new MenuItem();
			this.hatchMenuItem.Items.Add(this.aboutMenuItem2);
			this.findMenuItem2 = new MenuItem();
			this.hatchMenuItem.Items.Add(this.findMenuItem2);
			this.circleMenuItem = new MenuItem();
			this.hatchMenuItem.Items.Add(this.circleMenuItem);
			this.hatchMenuItem.Items.Add(new Separator());
			// closeProjectMenuItem is a four-entry submenu. Its children share their four
			// handlers, in the same order, with the children of menuItem94 under menuItem58.
			this.closeProjectMenuItem = new MenuItem();
			this.hatchMenuItem.Items.Add(this.closeProjectMenuItem);
			this.invertSelectionMenuItem = new MenuItem();
			this.closeProjectMenuItem.Items.Add(this.invertSelectionMenuItem);
			this.toolsMenu = new MenuItem();
			this.closeProjectMenuItem.Items.Add(this.toolsMenu);
			this.checkUpdatesMenuItem2 = new MenuItem();
			this.closeProjectMenuItem.Items.Add(this.checkUpdatesMenuItem2);
			this.arcMenuItem = new MenuItem();
			this.closeProjectMenuItem.Items.Add(this.arcMenuItem);
			this.aboutItem = new MenuItem();
			this.hatchMenuItem.Items.Add(this.aboutItem);
			// While this entry is Collapsed it cannot be clicked, so its OnResetAndCloseClick
			// handler runs from here only after some code makes it visible.
			this.duplicateMenuItem = new MenuItem { Visibility = Visibility.Collapsed };
			this.hatchMenuItem.Items.Add(this.duplicateMenuItem);
			this.menuItem56 = new MenuItem();
			this.hatchMenuItem.Items.Add(this.menuItem56);
			this.layersMenuItem = new MenuItem();
			this.hatchMenuItem.Items.Add(this.layersMenuItem);
			this.filterMenu = new MenuItem();
			this.hatchMenuItem.Items.Add(this.filterMenu);
			this.hatchMenuItem.Items.Add(new Separator());
			this.ellipseMenuItem = new MenuItem();
			this.hatchMenuItem.Items.Add(this.ellipseMenuItem);
			this.importItem = new MenuItem();
			this.hatchMenuItem.Items.Add(this.importItem);
			// Same situation as duplicateMenuItem: this entry starts hidden, yet it is still wired
			// to OnAboutClick.
			this.exportPdfMenuItem5 = new MenuItem { Visibility = Visibility.Collapsed };
			this.hatchMenuItem.Items.Add(this.exportPdfMenuItem5);
			this.hatchMenuItem.Items.Add(new Separator());
			this.gridMenuItem = new MenuItem();
			this.hatchMenuItem.Items.Add(this.gridMenuItem);
			this.deleteMenuItem2 = new MenuItem();
			this.hatchMenuItem.Items.Add(this.deleteMenuItem2);
			this.aboutMenuItem7 = new MenuItem();
			this.hatchMenuItem.Items.Add(this.aboutMenuItem7);

			// Collapsing a top-level entry hides its whole submenu tree, so nothing beneath
			// menuItem58 can be reached with the mouse from this menu while it stays Collapsed.
			// That includes the alignment, distribution, grouping and scene handlers wired below.
			this.menuItem58 = new MenuItem { Visibility = Visibility.Collapsed };
			this.mainMenu.Items.Add(this.menuItem58);
			this.actualSizeMenuItem = new MenuItem();
			this.menuItem58.Items.Add(this.actualSizeMenuItem);
			this.menuItem58.Items.Add(new Separator());
			this.menuItem59 = new MenuItem();
			this.menuItem58.Items.Add(this.menuItem59);
			this.importMenuItem = new MenuItem();
			this.menuItem58.Items.Add(this.importMenuItem);
			this.alignMenuItem = new MenuItem();
			this.menuItem58.Items.Add(this.alignMenuItem);
			this.menuItem61 = new MenuItem();
			this.alignMenuItem.Items.Add(this.menuItem61);
			this.exportMenuItem2 = new MenuItem();
			this.alignMenuItem.Items.Add(this.exportMenuItem2);
			this.aboutMenuItem9 = new MenuItem();
			this.alignMenuItem.Items.Add(this.aboutMenuItem9);
			this.alignLeftMenuItem = new MenuItem();
			this.menuItem58.Items.Add(this.alignLeftMenuItem);
			this.landscapeMenuItem2 = new MenuItem();
			this.alignLeftMenuItem.Items.Add(this.landscapeMenuItem2);
			this.alignRightMenuItem = new MenuItem();
			this.alignLeftMenuItem.Items.Add(this.alignRightMenuItem);
			this.aboutMenuItem8 = new MenuItem();
			this.alignLeftMenuItem.Items.Add(this.aboutMenuItem8);
			// ChildFinder holds a MenuItem with six children. The first three (findMenuItem3,
			// alignBottomMenuItem and menuItem72) get children of their own further down.
			this.ChildFinder = new MenuItem();
			this.menuItem58.Items.Add(this.ChildFinder);
			this.findMenuItem3 = new MenuItem();
			this.ChildFinder.Items.Add(this.findMenuItem3);
			this.alignBottomMenuItem = new MenuItem();
			this.ChildFinder.Items.Add(this.alignBottomMenuItem);
			this.menuItem72 = new MenuItem();
			this.ChildFinder.Items.Add(this.menuItem72);
			this.ResourceLookup = new MenuItem();
			this.ChildFinder.Items.Add(this.ResourceLookup);
			this.helpMenuItem3 = new MenuItem();
			this.ChildFinder.Items.Add(this.helpMenuItem3);
			this.collapseAllItem = new MenuItem();
			this.ChildFinder.Items.Add(this.collapseAllItem);
			// menuItem101 is a nine-entry submenu. Its entries raise show, hide, deselect,
			// select-all, clear, new, rename, ungroup and group handlers, in that order.
			this.menuItem101 = new MenuItem();
			this.menuItem58.Items.Add(this.menuItem101);
			this.menuItem103 = new MenuItem();
			this.menuItem101.Items.Add(this.menuItem103);
			this.menuItem102 = new MenuItem();
			this.menuItem101.Items.Add(this.menuItem102);
			this.collapseAllMenuItem = new MenuItem();
			this.menuItem101.Items.Add(this.collapseAllMenuItem);
			this.fileCloseAllMenuItem = new MenuItem();
			this.menuItem101.Items.Add(this.fileCloseAllMenuItem);
			this.darkThemeMenuItem = new MenuItem();
			this.menuItem101.Items.Add(this.darkThemeMenuItem);
			this.filterMenuItem = new MenuItem();
			this.menuItem101.Items.Add(this.filterMenuItem);
			this.exportPdfMenuItem = new MenuItem();
			this.menuItem101.Items.Add(this.exportPdfMenuItem);
			this.menuItem109 = new MenuItem();
			this.menuItem101.Items.Add(this.menuItem109);
			this.bookmarkMenuItem2 = new MenuItem();
			this.menuItem101.Items.Add(this.bookmarkMenuItem2);
			// Grandchildren of ChildFinder are added only here, after menuItem101's subtree. Each
			// Items collection keeps its own order, so adding them late does not change where they
			// appear: findMenuItem3 lists aboutMenuItem, fitMenuItem and continuousMenuItem.
			this.aboutMenuItem = new MenuItem();
			this.findMenuItem3.Items.Add(this.aboutMenuItem);
			this.fitMenuItem = new MenuItem();
			this.findMenuItem3.Items.Add(this.fitMenuItem);
			this.continuousMenuItem = new MenuItem();
			this.findMenuItem3.Items.Add(this.continuousMenuItem);
			// alignBottomMenuItem's three children are added in the order helpContentsMenuItem,
			// gridViewMenuItem, checkUpdatesMenuItem, matching the top, middle and bottom handlers
			// wired to them.
			this.helpContentsMenuItem = new MenuItem();
			this.alignBottomMenuItem.Items.Add(this.helpContentsMenuItem);
			this.gridViewMenuItem = new MenuItem();
			this.alignBottomMenuItem.Items.Add(this.gridViewMenuItem);
			this.checkUpdatesMenuItem = new MenuItem();
			this.alignBottomMenuItem.Items.Add(this.checkUpdatesMenuItem);
			// menuItem72's children run in the reverse order of alignBottomMenuItem's: bottom,
			// then middle, then top.
			this.helpMenuItem = new MenuItem();
			this.menuItem72.Items.Add(this.helpMenuItem);
			this.menuItem80 = new MenuItem();
			this.menuItem72.Items.Add(this.menuItem80);
			this.menuItem81 = new MenuItem();
			this.menuItem72.Items.Add(this.menuItem81);
			// Each divider here is a fresh Separator for the single-parent reason above.
			this.menuItem58.Items.Add(new Separator());
			this.aboutMenuItem11 = new MenuItem();
			this.menuItem58.Items.Add(this.aboutMenuItem11);
			this.menuItem58.Items.Add(new Separator());
			// cleanMenu holds two entries, which raise OnCreateSizedShapesClick and
			// OnCreateDefaultShapesClick.
			this.cleanMenu = new MenuItem();
			this.menuItem58.Items.Add(this.cleanMenu);
			this.helpMenuItem2 = new MenuItem();
			this.cleanMenu.Items.Add(this.helpMenuItem2);
			this.aboutMenuItem10 = new MenuItem();
			this.cleanMenu.Items.Add(this.aboutMenuItem10);
			this.menuItem88 = new MenuItem();
			this.menuItem58.Items.Add(this.menuItem88);
			this.menuItem94 = new MenuItem();
			this.menuItem58.Items.Add(this.menuItem94);
			// menuItem94's four children reuse the handlers of closeProjectMenuItem's children. A
			// change to any of those handlers therefore affects both submenus, although this one
			// sits under a Collapsed parent.
			this.clearRecentMenuItem = new MenuItem();
			this.menuItem94.Items.Add(this.clearRecentMenuItem);
			this.menuItem96 = new MenuItem();
			this.menuItem94.Items.Add(this.menuItem96);
			this.fileOpenRecentMenuItem = new MenuItem();
			this.menuItem94.Items.Add(this.fileOpenRecentMenuItem);
			this.fileSaveAsMenuItem = new MenuItem();
			this.menuItem94.Items.Add(this.fileSaveAsMenuItem);
			this.menuItem99 = new MenuItem();
			this.menuItem58.Items.Add(this.menuItem99);
			this.debugMenuItem = new MenuItem();
			this.menuItem58.Items.Add(this.debugMenuItem);
			this.exitMenuItem2 = new MenuItem();
			this.menuItem58.Items.Add(this.exitMenuItem2);
			this.checkMenuItem = new MenuItem();
			this.menuItem58.Items.Add(this.checkMenuItem);
			this.closeWindowMenuItem = new MenuItem();
			this.menuItem58.Items.Add(this.closeWindowMenuItem);
			this.inchMenuItem = new MenuItem();
			this.menuItem58.Items.Add(this.inchMenuItem);
			// This entry starts hidden inside a parent that is itself hidden, so it needs both its
			// own and menuItem58's Visibility changed before it shows.
			this.expandAllMenuItem = new MenuItem { Visibility = Visibility.Collapsed };
			this.menuItem58.Items.Add(this.expandAllMenuItem);
			this.checkAllItem = new MenuItem();
			this.menuItem58.Items.Add(this.checkAllItem);

			// Fifth top-level entry. menuItem115 is its only nested submenu, and it holds three
			// selection entries.
			this.layoutMenuItem = new MenuItem();
			this.mainMenu.Items.Add(this.layoutMenuItem);
			this.menuItem114 = new MenuItem();
			this.layoutMenuItem.Items.Add(this.menuItem114);
			this.menuItem115 = new MenuItem();
			this.layoutMenuItem.Items.Add(this.menuItem115);
			this.macroMenuItem = new MenuItem();
			this.layoutMenuItem.Items.Add(this.macroMenuItem);
			// Children of menuItem115 are added after menuItem115 itself is placed. The order of
			// Items.Add calls across parents does not matter; only the order within each parent
			// does.
			this.menuItem116 = new MenuItem();
			this.menuItem115.Items.Add(this.menuItem116);
			this.aboutMenuItem4 = new MenuItem();
			this.menuItem115.Items.Add(this.aboutMenuItem4);
			this.menuItem118 = new MenuItem();
			this.menuItem115.Items.Add(this.menuItem118);
			this.exportPdfMenuItem3 = new MenuItem();
			this.layoutMenuItem.Items.Add(this.exportPdfMenuItem3);
			// Two adjacent Collapsed entries sit before firstSeparator, so while both stay hidden,
			// macroMenuItem and the exportPdfMenuItem3 entry are followed directly by the
			// separator.
			this.menuItem119 = new MenuItem { Visibility = Visibility.Collapsed };
			this.layoutMenuItem.Items.Add(this.menuItem119);
			this.fileRevertMenuItem = new MenuItem { Visibility = Visibility.Collapsed };
			this.layoutMenuItem.Items.Add(this.fileRevertMenuItem);
			this.firstSeparator = new Separator();
			this.layoutMenuItem.Items.Add(this.firstSeparator);
			this.findPreviousMenuItem = new MenuItem();
			this.layoutMenuItem.Items.Add(this.findPreviousMenuItem);
			this.exportPdfMenuItem2 = new MenuItem();
			this.layoutMenuItem.Items.Add(this.exportPdfMenuItem2);
			this.landscapeMenuItem = new MenuItem();
			this.layoutMenuItem.Items.Add(this.landscapeMenuItem);
			this.layoutMenuItem.Items.Add(new Separator());
			this.exportHtmlMenuItem2 = new MenuItem();
			this.layoutMenuItem.Items.Add(this.exportHtmlMenuItem2);
			this.exportTextMenuItem = new MenuItem();
			this.layoutMenuItem.Items.Add(this.exportTextMenuItem);

			// Sixth top-level entry, hidden from the start together with all seven of its child
			// items.
			this.menuItem129 = new MenuItem { Visibility = Visibility.Collapsed };
			this.mainMenu.Items.Add(this.menuItem129);
			this.autoSaveMenuItem = new MenuItem();
			this.menuItem129.Items.Add(this.autoSaveMenuItem);
			this.layoutPanel = new MenuItem();
			this.menuItem129.Items.Add(this.layoutPanel);
			this.menuItem129.Items.Add(new Separator());
			this.fontMenuItem = new MenuItem();
			this.menuItem129.Items.Add(this.fontMenuItem);
			this.menuItem133 = new MenuItem();
			this.menuItem129.Items.Add(this.menuItem133);
			this.menuItem134 = new MenuItem();
			this.menuItem129.Items.Add(this.menuItem134);
			this.menuItem135 = new MenuItem();
			this.menuItem129.Items.Add(this.menuItem135);
			this.colorMenuItem2 = new MenuItem();
			this.menuItem129.Items.Add(this.colorMenuItem2);
			this.menuItem137 = new MenuItem();
			this.menuItem129.Items.Add(this.menuItem137);

			// Seventh top-level entry. Five Collapsed entries sit between its first two
			// separators.
			this.fileReloadMenuItem = new MenuItem();
			this.mainMenu.Items.Add(this.fileReloadMenuItem);
			this.menuItem139 = new MenuItem();
			this.fileReloadMenuItem.Items.Add(this.menuItem139);
			this.menuItem140 = new MenuItem();
			this.fileReloadMenuItem.Items.Add(this.menuItem140);
			this.continuousMenuItem2 = new MenuItem();
			this.fileReloadMenuItem.Items.Add(this.continuousMenuItem2);
			this.fileReloadMenuItem.Items.Add(new Separator());
			this.cropMenuItem = new MenuItem { Visibility = Visibility.Collapsed };
			this.fileReloadMenuItem.Items.Add(this.cropMenuItem);
			this.menuItem143 = new MenuItem { Visibility = Visibility.Collapsed };
			this.fileReloadMenuItem.Items.Add(this.menuItem143);
			this.fontMenuItem2 = new MenuItem { Visibility = Visibility.Collapsed };
			this.fileReloadMenuItem.Items.Add(this.fontMenuItem2);
			this.menuItem145 = new MenuItem { Visibility = Visibility.Collapsed };
			this.fileReloadMenuItem.Items.Add(this.menuItem145);
			this.annotateMenuItem = new MenuItem { Visibility = Visibility.Collapsed };
			this.fileReloadMenuItem.Items.Add(this.annotateMenuItem);
			this.fileReloadMenuItem.Items.Add(new Separator());
			this.colorMenuItem3 = new MenuItem();
			this.fileReloadMenuItem.Items.Add(this.colorMenuItem3);
			this.dimensionMenuItem = new MenuItem();
			this.fileReloadMenuItem.Items.Add(this.dimensionMenuItem);
			this.alignItem = new MenuItem();
			this.fileReloadMenuItem.Items.Add(this.alignItem);
			this.menuSeparatorBottom = new Separator();
			this.fileReloadMenuItem.Items.Add(this.menuSeparatorBottom);
			this.customZoomMenuItem = new MenuItem();
			this.fileReloadMenuItem.Items.Add(this.customZoomMenuItem);
			this.dimensionSeparator = new Separator();
			this.fileReloadMenuItem.Items.Add(this.dimensionSeparator);
			this.menuItem150 = new MenuItem();
			this.fileReloadMenuItem.Items.Add(this.menuItem150);
			this.menuItem151 = new MenuItem();
			this.fileReloadMenuItem.Items.Add(this.menuItem151);

			// The separator is added before any item, so it is the first row of this submenu,
			// above dynamicMenu.
			this.scriptsMenu = new MenuItem();
			this.mainMenu.Items.Add(this.scriptsMenu);
			this.scriptsMenu.Items.Add(new Separator());
			this.dynamicMenu = new MenuItem();
			this.scriptsMenu.Items.Add(this.dynamicMenu);
			this.groupMenu = new MenuItem();
			this.scriptsMenu.Items.Add(this.groupMenu);
			this.favoritesMenu = new MenuItem();
			this.scriptsMenu.Items.Add(this.favoritesMenu);
			this.menuItem156 = new MenuItem();
			this.scriptsMenu.Items.Add(this.menuItem156);

			// colorItem sits directly in the bar with no children added here.
			this.colorItem = new MenuItem();
			this.mainMenu.Items.Add(this.colorItem);

			// The submenu of exportPdfMenuItem4 nests two submenus of its own: menuItem158, whose
			// four items carry Tags, and menuItem164, which holds two items.
			this.exportPdfMenuItem4 = new MenuItem();
			this.mainMenu.Items.Add(this.exportPdfMenuItem4);
			this.menuItem158 = new MenuItem();
			this.exportPdfMenuItem4.Items.Add(this.menuItem158);
			this.menuItem159 = new MenuItem();
			this.exportPdfMenuItem4.Items.Add(this.menuItem159);
			// Each of the four items under menuItem158 carries a StringDecoder string in Tag. They
			// share handlers in pairs: menuItem160 and firstPageMenuItem raise OnRecentFileClick,
			// and menuItem162 and menuItem163 raise OnHelpLinkClick. Within this method, the
			// sender object and its Tag are the only things that set the two items of a pair
			// apart.
			this.menuItem160 = new MenuItem { Tag = StringDecoder.DecodeString5(1434660663) };
			this.menuItem158.Items.Add(this.menuItem160);
			this.firstPageMenuItem = new MenuItem { Tag = StringDecoder.DecodeString2(1906432935) };
			this.menuItem158.Items.Add(this.firstPageMenuItem);
			this.menuItem162 = new MenuItem { Tag = StringDecoder.DecryptString(1890623941) };
			this.menuItem158.Items.Add(this.menuItem162);
			this.menuItem163 = new MenuItem { Tag = StringDecoder.ResolveString(1017064850) };
			this.menuItem158.Items.Add(this.menuItem163);
			this.menuItem164 = new MenuItem();
			this.exportPdfMenuItem4.Items.Add(this.menuItem164);
			this.menuItem165 = new MenuItem();
			this.menuItem164.Items.Add(this.menuItem165);
			this.menuItem166 = new MenuItem();
			this.menuItem164.Items.Add(this.menuItem166);
			this.exportPdfMenuItem4.Items.Add(new Separator());
			this.menuItem167 = new MenuItem();
			this.exportPdfMenuItem4.Items.Add(this.menuItem167);
			this.boldItem = new MenuItem();
			this.exportPdfMenuItem4.Items.Add(this.boldItem);

			// Eleventh top-level entry. It holds four items, a separator and bookmarksMenuItem.
			this.helpTopicsMenu = new MenuItem();
			this.mainMenu.Items.Add(this.helpTopicsMenu);
			this.bookmarkMenuItem = new MenuItem();
			this.helpTopicsMenu.Items.Add(this.bookmarkMenuItem);
			this.aboutMenuItem3 = new MenuItem();
			this.helpTopicsMenu.Items.Add(this.aboutMenuItem3);
			this.aboutScriptMenuItem = new MenuItem();
			this.helpTopicsMenu.Items.Add(this.aboutScriptMenuItem);
			this.colorMenuItem = new MenuItem();
			// IsAvailable() is checked once, while the menu is built. The assigned Visibility is a
			// plain value, not a binding, so it does not follow later changes in exportOptions.
			this.colorMenuItem.Visibility = this.exportOptions.IsAvailable() ? Visibility.Visible : Visibility.Collapsed;
			this.helpTopicsMenu.Items.Add(this.colorMenuItem);
			this.helpTopicsMenu.Items.Add(new Separator());
			this.bookmarksMenuItem = new MenuItem();
			this.helpTopicsMenu.Items.Add(this.bookmarksMenuItem);

			// Last top-level entry, Collapsed, holding the two entries that raise the edit-mode
			// handlers.
			this.backgroundItem = new MenuItem { Visibility = Visibility.Collapsed };
			this.mainMenu.Items.Add(this.backgroundItem);
			this.exportHtmlMenuItem = new MenuItem();
			this.backgroundItem.Items.Add(this.exportHtmlMenuItem);
			this.EventBinder = new MenuItem();
			this.backgroundItem.Items.Add(this.EventBinder);
			// These are the only Header assignments in this method. Setting them after the items
			// were added to backgroundItem still takes effect, because Header is an ordinary
			// dependency property.
			this.exportHtmlMenuItem.Header = StringDecoder.ResolveString(1017064853);
			this.EventBinder.Header = StringDecoder.DecodeString6(224053918);

			// Attaching mainMenu here puts the whole tree into the window. Because no Grid.Row or
			// Grid.Column is set on it in this method, it takes the grid's default cell, row 0 and
			// column 0.
			this.MainGrid.Children.Add(this.mainMenu);

			// Handlers are attached only after the whole tree is built, so every field used below
			// is already assigned; moving a subscription above its field's creation would throw
			// NullReferenceException. Look up what an entry does from these lines rather than from
			// its field name. For example, the item in saveMenuItem raises OnOpenFileClick.
			this.editMenuItem2.Click += new RoutedEventHandler(this.OnResetLayoutClick);
			this.saveMenuItem3.Click += new RoutedEventHandler(this.OnSaveLayoutClick);
			this.saveMenuItem.Click += new RoutedEventHandler(this.OnOpenFileClick);
			this.printMenuItem.Click += new RoutedEventHandler(this.OnSaveFileClick);
			this.openMenuItem2.Click += new RoutedEventHandler(this.OnSaveFileClick2);
			this.saveMenuItem2.Click += new RoutedEventHandler(this.OnOpenFileClick2);
			// Each += adds to the event's invocation list, so subscribing the same handler twice
			// to one item would run it twice per click.
			this.openMenuItem.Click += new RoutedEventHandler(this.OnPageSetupClick);
			this.cutMenuItem.Click += new RoutedEventHandler(this.OnOptionsClicked);
			this.closeMenuItem.Click += new RoutedEventHandler(this.OnOpenInViewerClicked);
			this.pasteMenuItem.Click += new RoutedEventHandler(this.OnPrintClicked);
			// aboutMenuItem5 is the last entry of fileMenuItem, below its final separator, and it
			// raises OnExitClick.
			this.aboutMenuItem5.Click += new RoutedEventHandler(this.OnExitClick);
			this.exitMenuItem.Click += new RoutedEventHandler(this.OpenDrawingClick);
			this.exportMenuItem.Click += new RoutedEventHandler(this.OnLoadTextureClick);
			this.addDrillMenuItem.Click += new RoutedEventHandler(this.OnLoadMeshClick);
			this.undoMenuItem.Click += new RoutedEventHandler(this.OnLoadModelClick);
			this.menuItem18.Click += new RoutedEventHandler(this.ExportDrawingClick);
			this.viewMenuItem.Click += new RoutedEventHandler(this.OpenDrawingFromMenu);
			this.redoMenuItem.Click += new RoutedEventHandler(this.OpenTemplateFromMenu);
			this.menuItem21.Click += new RoutedEventHandler(this.ImportDrawingClick);
			this.cutMenuItem3.Click += new RoutedEventHandler(this.ExportAllPagesClick);
			this.copyMenuItem2.Click += new RoutedEventHandler(this.ExportPdfClick);
			this.aboutMenuItem6.Click += new RoutedEventHandler(this.PreviewPagesClick);
			// The ControlHelper group starts here. cutItem and DirectoryHelper raise the apply and
			// revert handlers above that submenu's first separator.
			this.cutItem.Click += new RoutedEventHandler(this.OnApplyClick);
			this.DirectoryHelper.Click += new RoutedEventHandler(this.OnRevertClick);
			// The four gesture-text items raise ReloadAndReport, RefreshView, ShowItemCount and
			// ExportShapes. Note that addPageMenuItem is wired before deleteItem even though it
			// appears after it in the submenu.
			this.deleteMenuItem.Click += new RoutedEventHandler(this.ReloadAndReport);
			this.editMenuItem.Click += new RoutedEventHandler(this.RefreshView);
			this.addPageMenuItem.Click += new RoutedEventHandler(this.ShowItemCount);
			this.deleteItem.Click += new RoutedEventHandler(this.ExportShapes);
			this.findItem.Click += new RoutedEventHandler(this.ResetDocument);
			this.copyMenuItem.Click += new RoutedEventHandler(this.ApplyLinkedSelection);
			this.findMenuItem.Click += new RoutedEventHandler(this.FilterSelectedElements);
			// These two items and the pair below are the only places in this method where one
			// handler serves two entries of the same submenu; the Tag set on each entry is the
			// only difference between the two.
			this.menuItem160.Click += new RoutedEventHandler(this.OnRecentFileClick);
			this.firstPageMenuItem.Click += new RoutedEventHandler(this.OnRecentFileClick);
			this.menuItem162.Click += new RoutedEventHandler(this.OnHelpLinkClick);
			this.menuItem163.Click += new RoutedEventHandler(this.OnHelpLinkClick);
			this.menuItem167.Click += new RoutedEventHandler(this.OnPageSetupClick2);
			this.boldItem.Click += new RoutedEventHandler(this.OnPrintClick);
			this.menuItem165.Click += new RoutedEventHandler(this.OnOpenFileClick3);
			this.menuItem166.Click += new RoutedEventHandler(this.OnSaveFileClick3);
			// The fileReloadMenuItem wiring starts here. Its five Collapsed entries get no Click
			// handler in this method.
			this.colorMenuItem3.Click += new RoutedEventHandler(this.OnOptionsClick);
			this.dimensionMenuItem.Click += new RoutedEventHandler(this.ShowActiveDocument);
			this.customZoomMenuItem.Click += new RoutedEventHandler(this.OpenOptionsDialog);
			this.menuItem139.Click += new RoutedEventHandler(this.LoadDocumentFromFile);
			this.menuItem140.Click += new RoutedEventHandler(this.OnRefreshClicked);
			this.continuousMenuItem2.Click += new RoutedEventHandler(this.OpenRecentFile);
			this.menuItem150.Click += new RoutedEventHandler(this.StartTransfer);
			this.menuItem151.Click += new RoutedEventHandler(this.NewDocumentClick);
			this.alignItem.Click += new RoutedEventHandler(this.OnExecuteClick);
			// Within scriptsMenu, only favoritesMenu and menuItem156 are wired, to
			// OnNewScriptClick and OnOpenFolderClick.
			this.favoritesMenu.Click += new RoutedEventHandler(this.OnNewScriptClick);
			this.menuItem156.Click += new RoutedEventHandler(this.OnOpenFolderClick);
			this.aboutMenuItem2.Click += new RoutedEventHandler(this.OnRunClick);
			this.findMenuItem2.Click += new RoutedEventHandler(this.OnRefreshClick);
			// closeProjectMenuItem's four children are wired in display order to
			// OnRefreshPagesClick, OnSortPagesClick, OnAddPageClick and OnRemovePageClick.
			// menuItem94's children receive the same four handlers further down.
			this.invertSelectionMenuItem.Click += new RoutedEventHandler(this.OnRefreshPagesClick);
			this.toolsMenu.Click += new RoutedEventHandler(this.OnSortPagesClick);
			this.checkUpdatesMenuItem2.Click += new RoutedEventHandler(this.OnAddPageClick);
			this.arcMenuItem.Click += new RoutedEventHandler(this.OnRemovePageClick);
			this.aboutItem.Click += new RoutedEventHandler(this.OnApplyAndCloseClick);
			this.duplicateMenuItem.Click += new RoutedEventHandler(this.OnResetAndCloseClick);
			this.ellipseMenuItem.Click += new RoutedEventHandler(this.OnRedoClick);
			this.importItem.Click += new RoutedEventHandler(this.OnImportItemClick);
			this.gridMenuItem.Click += new RoutedEventHandler(this.OnSaveAllClick);
			this.deleteMenuItem2.Click += new RoutedEventHandler(this.OnDeleteItemClick);
			// OnChooseItemClick is shared by a visible entry under hatchMenuItem and
			// actualSizeMenuItem under the Collapsed menuItem58, so only the first is reachable
			// while menuItem58 stays hidden.
			this.circleMenuItem.Click += new RoutedEventHandler(this.OnChooseItemClick);
			this.actualSizeMenuItem.Click += new RoutedEventHandler(this.OnChooseItemClick);
			this.exportPdfMenuItem5.Click += new RoutedEventHandler(this.OnAboutClick);
			this.aboutMenuItem7.Click += new RoutedEventHandler(this.OnApplyUnitsClick);
			this.layersMenuItem.Click += new RoutedEventHandler(this.OnLoadPagesClick);
			this.menuItem56.Click += new RoutedEventHandler(this.OnSavePagesClick);
			this.filterMenu.Click += new RoutedEventHandler(this.OnClearPagesClick);
			// These are menuItem94's children, wired to the same four handlers as
			// closeProjectMenuItem's children and in the same order.
			this.clearRecentMenuItem.Click += new RoutedEventHandler(this.OnRefreshPagesClick);
			this.menuItem96.Click += new RoutedEventHandler(this.OnSortPagesClick);
			this.fileOpenRecentMenuItem.Click += new RoutedEventHandler(this.OnAddPageClick);
			this.fileSaveAsMenuItem.Click += new RoutedEventHandler(this.OnRemovePageClick);
			this.menuItem99.Click += new RoutedEventHandler(this.OnEditValueClick);
			this.debugMenuItem.Click += new RoutedEventHandler(this.OnMoveDownClick);
			// findMenuItem3's children raise left, horizontal-centre and right alignment.
			// alignBottomMenuItem's children raise set-top, set-middle and set-bottom, and
			// menuItem72's children raise bottom, middle and top in that order.
			this.aboutMenuItem.Click += new RoutedEventHandler(this.OnAlignLeftClick);
			this.fitMenuItem.Click += new RoutedEventHandler(this.OnAlignHorizontalCenterClick);
			this.continuousMenuItem.Click += new RoutedEventHandler(this.OnAlignRightClick);
			this.helpContentsMenuItem.Click += new RoutedEventHandler(this.OnSetTopAlignClick);
			this.gridViewMenuItem.Click += new RoutedEventHandler(this.OnSetMiddleAlignClick);
			this.checkUpdatesMenuItem.Click += new RoutedEventHandler(this.OnSetBottomAlignClick);
			this.helpMenuItem.Click += new RoutedEventHandler(this.OnAlignBottomClick);
			this.menuItem80.Click += new RoutedEventHandler(this.OnAlignMiddleClick);
			this.menuItem81.Click += new RoutedEventHandler(this.OnAlignTopClick);
			// ResourceLookup and helpMenuItem3, both direct children of ChildFinder, raise
			// OnRedoClick3 and OnUndoClick2 respectively.
			this.ResourceLookup.Click += new RoutedEventHandler(this.OnRedoClick3);
			this.helpMenuItem3.Click += new RoutedEventHandler(this.OnUndoClick2);
			// alignLeftMenuItem's three children raise the even, vertical and horizontal
			// distribution handlers.
			this.landscapeMenuItem2.Click += new RoutedEventHandler(this.OnDistributeEvenlyClick);
			this.alignRightMenuItem.Click += new RoutedEventHandler(this.OnDistributeVerticallyClick);
			this.aboutMenuItem8.Click += new RoutedEventHandler(this.OnDistributeHorizontallyClick);
			this.menuItem59.Click += new RoutedEventHandler(this.OnEditShapeClick);
			this.importMenuItem.Click += new RoutedEventHandler(this.OnEditValuesClick);
			// alignMenuItem's three children raise OnEditTextClick, OnEditItemClick and
			// OnAddSceneItemClick.
			this.menuItem61.Click += new RoutedEventHandler(this.OnEditTextClick);
			this.exportMenuItem2.Click += new RoutedEventHandler(this.OnEditItemClick);
			this.aboutMenuItem9.Click += new RoutedEventHandler(this.OnAddSceneItemClick);
			this.aboutMenuItem11.Click += new RoutedEventHandler(this.OnRefreshSceneClick);
			this.helpMenuItem2.Click += new RoutedEventHandler(this.OnCreateSizedShapesClick);
			this.aboutMenuItem10.Click += new RoutedEventHandler(this.OnCreateDefaultShapesClick);
			this.menuItem88.Click += new RoutedEventHandler(this.OnEditBoundsClick);
			this.exitMenuItem2.Click += new RoutedEventHandler(this.OnCopyClick);
			this.checkMenuItem.Click += new RoutedEventHandler(this.OnPasteClick);
			this.closeWindowMenuItem.Click += new RoutedEventHandler(this.OnRebuildSceneClick);
			this.inchMenuItem.Click += new RoutedEventHandler(this.OnImportFileClick);
			// This subscription exists even though both the item and its parent start Collapsed.
			this.expandAllMenuItem.Click += new RoutedEventHandler(this.OnToggleTransformClick);
			// menuItem101's nine children are wired in display order, from OnShowClick through
			// OnGroupClick.
			this.menuItem103.Click += new RoutedEventHandler(this.OnShowClick);
			this.menuItem102.Click += new RoutedEventHandler(this.OnHideClick);
			this.collapseAllMenuItem.Click += new RoutedEventHandler(this.OnDeselectClick);
			this.fileCloseAllMenuItem.Click += new RoutedEventHandler(this.OnSelectAllClick);
			this.darkThemeMenuItem.Click += new RoutedEventHandler(this.OnClearSceneClick);
			this.filterMenuItem.Click += new RoutedEventHandler(this.OnNewSceneClick);
			this.exportPdfMenuItem.Click += new RoutedEventHandler(this.OnRenameClick);
			this.menuItem109.Click += new RoutedEventHandler(this.OnUngroupClick);
			this.bookmarkMenuItem2.Click += new RoutedEventHandler(this.OnGroupClick);
			this.collapseAllItem.Click += new RoutedEventHandler(this.OnDeleteClick);
			this.checkAllItem.Click += new RoutedEventHandler(this.OnApplyBoundsClick);
			// In layoutMenuItem, menuItem115 is left unwired because it is a submenu header; its
			// three children are wired to the select-all, select-current and select-all-pages
			// handlers a few lines below.
			this.menuItem114.Click += new RoutedEventHandler(this.ClearPagesClick);
			this.macroMenuItem.Click += new RoutedEventHandler(this.RefreshClick);
			this.exportPdfMenuItem3.Click += new RoutedEventHandler(this.RemoveSelectedClick);
			this.menuItem119.Click += new RoutedEventHandler(this.PlaceholderClick);
			this.fileRevertMenuItem.Click += new RoutedEventHandler(this.ReservedClick);
			this.findPreviousMenuItem.Click += new RoutedEventHandler(this.EditPageClick);
			this.exportPdfMenuItem2.Click += new RoutedEventHandler(this.AddPageClick);
			this.landscapeMenuItem.Click += new RoutedEventHandler(this.EditSettingsClick);
			this.exportHtmlMenuItem2.Click += new RoutedEventHandler(this.OpenSourceDocument);
			this.exportTextMenuItem.Click += new RoutedEventHandler(this.OpenHelpLink);
			this.menuItem116.Click += new RoutedEventHandler(this.SelectAllClick);
			this.aboutMenuItem4.Click += new RoutedEventHandler(this.SelectCurrentClick);
			this.menuItem118.Click += new RoutedEventHandler(this.SelectAllPagesClick);
			// All seven children of the Collapsed menuItem129 are wired here, covering the
			// hide-layout, show-layout, redo, undo, close, new, open and save-style handlers.
			this.autoSaveMenuItem.Click += new RoutedEventHandler(this.OnHideLayoutClick);
			this.layoutPanel.Click += new RoutedEventHandler(this.OnShowLayoutClick);
			this.fontMenuItem.Click += new RoutedEventHandler(this.OnRedoClick2);
			this.menuItem133.Click += new RoutedEventHandler(this.OnUndoClick);
			this.menuItem134.Click += new RoutedEventHandler(this.OnCloseClick);
			this.menuItem135.Click += new RoutedEventHandler(this.OnNewClick);
			this.colorMenuItem2.Click += new RoutedEventHandler(this.OnOpenClick);
			this.menuItem137.Click += new RoutedEventHandler(this.OnSaveClick2);
			// helpTopicsMenu's children are wired out of display order. bookmarkMenuItem comes
			// first in the submenu but is wired third, to OnAboutClick2.
			this.bookmarksMenuItem.Click += new RoutedEventHandler(this.OnReportClick);
			this.aboutMenuItem3.Click += new RoutedEventHandler(this.OnPrintClick2);
			this.bookmarkMenuItem.Click += new RoutedEventHandler(this.OnAboutClick2);
			this.aboutScriptMenuItem.Click += new RoutedEventHandler(this.OnRefreshClick2);
			// This subscription is made whatever IsAvailable returned, so showing colorMenuItem
			// later needs no rewiring.
			this.colorMenuItem.Click += new RoutedEventHandler(this.OnSaveClick);
			// These are the final subscriptions. When the method returns, mainMenu is attached to
			// MainGrid and every wired entry is live.
			this.exportHtmlMenuItem.Click += new RoutedEventHandler(this.OnExitEditMode);
			this.EventBinder.Click += new RoutedEventHandler(this.OnEnterEditMode);
		}

	}
}
