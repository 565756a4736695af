/*
 * Handlers for the tree panel's buttons that reorder, delete and add pages and sketch elements in
 * activeNode, and keep errorPanel.ItemTree in step with it. Each move handler asks activeNode to
 * move the selected page or element and gets back the indices of the two positions that traded
 * places. It then swaps the headers, tags and children of those two tree items, so the tree
 * matches the model without being rebuilt, and reselects the moved entry. ResetView runs before
 * any change and RefreshView after it. Deleting needs a confirmation, and a new page gets a
 * proposed name that no existing page uses.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Geometry
{
	public partial class MainWindow4 : Window
	{
		/// <summary>
		/// Moves the one selected tree entry by one position; when the model call returns an empty
		/// array, nothing in the tree is swapped, and a non-empty array is read as a pair of
		/// indices.
		/// </summary>
		private void OnMoveItemClick(object sender, EventArgs e)
		{
			// Does nothing while viewModel reports that it is running.
			if (viewModel != null && viewModel.IsRunning) return;

			// Acts only when exactly one item is selected; with zero or several items the click is
			// ignored.
			if (errorPanel.ItemTree.GetSelectedItems().Count == 1)
			{
				ResetView();

				System.Windows.Controls.TreeViewItem si = errorPanel.ItemTree.GetSelectedItems()[0];
				System.Windows.Controls.ItemCollection ic = null;
				int[] n = new int[] { };
				// Pages are top-level tree items, so their siblings are the tree's own items. An
				// element's siblings are the children of its page's item, found at the index of
				// Stroke2() in GetPages().
				if (CastHelper.GetTag(si, 115, 95) is DrillOperationList page)
				{
					ic = MainWindow.GetItems(errorPanel.ItemTree, 516, 586); n = activeNode.MovePageDown(page);
				}
				else
				{
					ic = MainWindow.GetItems((TreeViewItem)ElementGroup.GetItemAt(MainWindow.GetItems(errorPanel.ItemTree, 423, 489), activeNode.GetPages().IndexOf(((CastHelper.GetTag(si, 292, 264) as SketchElement)).Stroke2()), 476, 474), 924, 978);
					n = activeNode.MoveElementDown((CastHelper.GetTag(si, 59, 23) as SketchElement));
				}

				if (n.Length > 0)
				{
					// Both headers are read first, then both items are cleared to null before they
					// are reassigned. If a header is a UI element it can have only one parent at a
					// time, so attaching it to the other item while it is still set would clash.
					Object firstHeader = SpriteRenderer.GetHeaderContent((TreeViewItem)ElementGroup.GetItemAt(ic, n[0], 73, 79), 322, 356);
					Object secondHeader = SpriteRenderer.GetHeaderContent((TreeViewItem)ElementGroup.GetItemAt(ic, n[1], 780, 778), 964, 994);

					EventRegistry.SetHeader((TreeViewItem)ElementGroup.GetItemAt(ic, n[0], 352, 358), null, 64, 109);
					EventRegistry.SetHeader((TreeViewItem)ElementGroup.GetItemAt(ic, n[1], 237, 235), null, 374, 347);

					EventRegistry.SetHeader((TreeViewItem)ElementGroup.GetItemAt(ic, n[0], 416, 422), secondHeader, 271, 290);
					EventRegistry.SetHeader((TreeViewItem)ElementGroup.GetItemAt(ic, n[1], 709, 707), firstHeader, 761, 724);

					// The first tag is saved before item n[0] is overwritten with the second
					// item's tag.
					Object firstTag = CastHelper.GetTag((TreeViewItem)ElementGroup.GetItemAt(ic, n[0], 573, 571), 824, 788);


					AssimpModel.ApplyElementMetadata((TreeViewItem)ElementGroup.GetItemAt(ic, n[0], 134, 128), CastHelper.GetTag((TreeViewItem)ElementGroup.GetItemAt(ic, n[1], 192, 198), 572, 528), 858, 771);
					AssimpModel.ApplyElementMetadata((TreeViewItem)ElementGroup.GetItemAt(ic, n[1], 864, 870), firstTag, 744, 689);
					// Children are moved through two temporary ItemsControl holders because a
					// TreeViewItem can sit in only one collection at a time. For example, if A
					// holds [a1,a2] and B holds [b1], then afterwards A holds [b1] and B holds
					// [a1,a2].
					ItemsControl firstHolder = new ItemsControl();
					MoveChildren(MainWindow.GetItems(firstHolder, 918, 984), ((TreeViewItem)ic[n[0]]).Items);
					ItemsControl secondHolder = new ItemsControl();
					MoveChildren(secondHolder.Items, ((TreeViewItem)ic[n[1]]).Items);
					MoveChildren(((TreeViewItem)ic[n[0]]).Items, secondHolder.Items);
					MoveChildren(((TreeViewItem)ic[n[1]]).Items, firstHolder.Items);


					// The contents traded places, so the entry that was selected now sits in the
					// other item of the pair. If si is ic[n[0]], index 1 is used; otherwise index
					// 0 is used.
					int index = 0;
					if ((TreeViewItem)ic[n[0]] == si)
					{
						index = 1;
					}
					errorPanel.ItemTree.ClearSelection();
					TreeViewItem swapSI = ((TreeViewItem)ic[n[index]]);
					// Syncs the model's selection with the new tree selection: an element is
					// passed to AddElement, and a page is passed to SetSelectedPage.
					if (swapSI.Tag is SketchElement)
					{
						activeNode.AddElement((SketchElement)swapSI.Tag);
					}
					else
					{
						activeNode.SetSelectedPage((DrillOperationList)swapSI.Tag);
					}

					errorPanel.ItemTree.Select(swapSI);
				}
				RefreshView();
			}
		}

		/// <summary>
		/// Does the same swap as the handler above, but asks activeNode to move the page or element
		/// up.
		/// </summary>
		private void OnMoveDownClick(object sender, EventArgs e)
		{
			if (viewModel != null && viewModel.IsRunning) return;

			if (errorPanel.ItemTree.GetSelectedItems().Count == 1)
			{
				ResetView();

				System.Windows.Controls.TreeViewItem si = errorPanel.ItemTree.GetSelectedItems()[0];
				System.Windows.Controls.ItemCollection ic = null;
				int[] n = new int[] { };
				if (CastHelper.GetTag(si, 876, 832) is DrillOperationList page)
				{
					ic = MainWindow.GetItems(errorPanel.ItemTree, 292, 362);
					n = activeNode.MovePageUp(page);
				}
				else
				{
					ic = MainWindow.GetItems((TreeViewItem)ElementGroup.GetItemAt(MainWindow.GetItems(errorPanel.ItemTree, 54, 120), activeNode.GetPages().IndexOf(((CastHelper.GetTag(si, 548, 520) as SketchElement)).Stroke2()), 550, 544), 892, 818);
					n = activeNode.MoveElementUp((CastHelper.GetTag(si, 875, 839) as SketchElement));
				}


				if (n.Length > 0)
				{
					Object firstHeader = SpriteRenderer.GetHeaderContent((TreeViewItem)ElementGroup.GetItemAt(ic, n[0], 324, 322), 318, 280);
					Object secondHeader = SpriteRenderer.GetHeaderContent((TreeViewItem)ElementGroup.GetItemAt(ic, n[1], 555, 557), 656, 694);

					EventRegistry.SetHeader((TreeViewItem)ElementGroup.GetItemAt(ic, n[0], 769, 775), null, 833, 876);
					EventRegistry.SetHeader((TreeViewItem)ElementGroup.GetItemAt(ic, n[1], 302, 296), null, 117, 88);

					EventRegistry.SetHeader((TreeViewItem)ElementGroup.GetItemAt(ic, n[0], 96, 102), secondHeader, 764, 721);
					EventRegistry.SetHeader((TreeViewItem)ElementGroup.GetItemAt(ic, n[1], 468, 466), firstHeader, 890, 855);

					Object firstTag = CastHelper.GetTag((TreeViewItem)ElementGroup.GetItemAt(ic, n[0], 670, 664), 656, 700);


					AssimpModel.ApplyElementMetadata((TreeViewItem)ElementGroup.GetItemAt(ic, n[0], 49, 55), CastHelper.GetTag((TreeViewItem)ElementGroup.GetItemAt(ic, n[1], 968, 974), 65, 109), 909, 980);
					AssimpModel.ApplyElementMetadata((TreeViewItem)ElementGroup.GetItemAt(ic, n[1], 314, 316), firstTag, 381, 292);
					ItemsControl firstHolder = new ItemsControl();
					MoveChildren(MainWindow.GetItems(firstHolder, 930, 1004), ((TreeViewItem)ic[n[0]]).Items);
					ItemsControl secondHolder = new ItemsControl();
					MoveChildren(secondHolder.Items, ((TreeViewItem)ic[n[1]]).Items);
					MoveChildren(((TreeViewItem)ic[n[0]]).Items, secondHolder.Items);
					MoveChildren(((TreeViewItem)ic[n[1]]).Items, firstHolder.Items);


					int index = 0;
					if ((TreeViewItem)ic[n[0]] == si)
					{
						index = 1;
					}
					errorPanel.ItemTree.ClearSelection();
					TreeViewItem swapSI = ((TreeViewItem)ic[n[index]]);
					if (swapSI.Tag is SketchElement)
					{
						activeNode.AddElement((SketchElement)swapSI.Tag);
					}
					else
					{
						activeNode.SetSelectedPage((DrillOperationList)swapSI.Tag);
					}

					errorPanel.ItemTree.Select(swapSI);
				}

				RefreshView();
			}
		}

		/// <summary>
		/// Empties target, then repeatedly takes the first child of source, removes it and appends
		/// it to target, so order is kept and source ends empty. The removal must come before Add,
		/// because an item cannot belong to two collections.
		/// </summary>
		private void MoveChildren(ItemCollection target, ItemCollection source)
		{
			ItemSection.ClearItems(target, 874, 891);
			while (source.Count > 0)
			{
				TreeViewItem child = (TreeViewItem)ElementGroup.GetItemAt(source, 0, 457, 463);
				Line2.RemoveItemAt(source, 0, 635, 576);
				target.Add(child);
			}
		}

		/// <summary>
		/// Removes every selected page and element, but only after the user confirms with OK.
		/// </summary>
		private void OnDeleteClick(object sender, EventArgs e)//删除
		{
			if (ArcShape2.ShowMessage(this.documentManager.Translate(StringDecoder.ResolveString(1296867281)), this.applicationTitle, MessageBoxButton.OKCancel, MessageBoxImage.Question, 179, 245) == MessageBoxResult.OK)
			{
				ResetView();

				// The selection is copied into a new list, so the loop runs over a fixed snapshot
				// while the model removes entries.
				List<System.Windows.Controls.TreeViewItem> ls = new List<TreeViewItem>(errorPanel.ItemTree.GetSelectedItems());
				foreach (TreeViewItem si_ in ls)
				{
					// Pages are removed by name and elements by reference; a tag that is neither
					// is skipped.
					Object si = (ItemNode)CastHelper.GetTag(si_, 165, 137);
					if (si is DrillOperationList)
					{
						activeNode.RemovePageByName(((DrillOperationList)(si)).Name());
					}
					if (si is SketchElement)
					{
						activeNode.RemoveElement((SketchElement)(si));
					}
				}

				// Clears the selection, since the selected items may no longer exist.
				SelectItem(null);

				RefreshView();

			}
		}

		/// <summary>
		/// Only asks activeNode to create a snapshot; no tree item is collapsed here.
		/// </summary>
		private void OnCollapseAllClick(object sender, EventArgs e)
		{
			activeNode.CreateSnapshot();

		}

		/// <summary>
		/// Prompts for the name of a new page and creates and selects it if the name is accepted.
		/// </summary>
		private void OnNewItemClick(object sender, EventArgs e)
		{
			var lan = new InputDialog2();
			OptionsDialog.SetMinHeight(lan, ColorSchemeUpdater.GetElementSize(lan, 221, 140), 30, 117);
			OptionsDialog.SetMinWidth(lan, ModelView.GetWidth(lan, 308, 311), 910, 908);
			PririTra.Script.Face3D.SetMaxHeight(lan, ColorSchemeUpdater.GetElementSize(lan, 828, 877), 537, 635);
			lan.SetPromptText(CuboidModel.Concat(this.documentManager.Translate(StringDecoder.DecodeString3(1419167558)), StringDecoder.DecodeString3(1419167434), 368, 283));

			// The proposed name is built from a translated prefix, a separator and a number that
			// starts at 1 and rises until no page has that name. For example, if the names ending
			// in 1 and 2 exist, the number 3 is used.
			int number = 1;
			string name = SyntaxColorizer.JoinThree(Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209578)), StringDecoder.DecodeString2(673209475), number.ToString(), 522, 534);
			while (this.activeNode.GetPages().ContainsName(name))
			{
				string prefix = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591378));
				string separator = StringDecoder.DecodeString(1266591377);
				number = number + 1;
				name = SyntaxColorizer.JoinThree(prefix, separator, number.ToString(), 91, 71);
			}

			lan.SetInputText(name);
			lan.SelectAllInputText();
			if (lan.ShowDialog() == true)
			{
				// A page is created only if the dialog returns true, the text is not null and it
				// passes the MatchesName check.
				if (lan.GetInputText() != null && Drill2.MatchesName(lan.GetInputText(), StringDecoder.DecodeString2(673209530), 977, 1014))
				{
					activeNode.SetSelectedPage(this.activeNode.CreatePage(lan.GetInputText()));

					// When the setting read through GetBool is true, the new page's owner is set
					// to a named entry from PageCollection.
					if (FontFactory.Api.GetBool(StringDecoder.DecodeString3(1419167553), true))
					{
						this.activeNode.GetSelectedPage().Owner(PageCollection.Instance.FindByName(StringDecoder.Decode(1825513684)));
					}

					// Selects the last top-level tree item, which is taken to be the new page's
					// item.
					errorPanel.ItemTree.Select((TreeViewItem)errorPanel.TreeItems[errorPanel.TreeItems.Count - 1]);
				}
			}
		}
	}
}
