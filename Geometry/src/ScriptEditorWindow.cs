/*
 * Edits a working copy of a script collection in a window. Each session gets a list box item whose
 * Tag holds it, and the selected session's text is shown in an AvalonEdit editor that writes every
 * change back to it. Add, duplicate, rename, remove and move act on the list and on the copy
 * together, keeping both in the same order. OK copies the result back into the caller's
 * collection, and Cancel leaves that collection alone. The window's position, size and first
 * column width are stored in PropertyBag2 when it closes and read back when it loads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;

namespace Geometry
{
	public partial class ScriptEditorWindow : Window
	{
		/// <summary>
		/// The caller's collection; it is changed only in OnOkClick, where it is cleared and
		/// refilled from scripts.
		/// </summary>
		private SettingsCollection settings;

		/// <summary>
		/// Working copy that all edits go to; item i of OutlineList must stay the item tagged with
		/// scripts[i], because the move handlers index both with the same number.
		/// </summary>
		private SettingsCollection scripts;

		private TextEditor editor;

		/// <summary>
		/// Calls StringDecoder.ႣႷ once, before any instance or static member of this window is
		/// used.
		/// </summary>
		static ScriptEditorWindow()
		{
			StringDecoder.ႣႷ();
		}

		/// <summary>
		/// num and num2 are not used; Enum.Parse throws ArgumentException when s matches no member
		/// name of type.
		/// </summary>
		internal static object ParseEnum(Type type, string s, int num, int num2)
		{
			return Enum.Parse(type, s);
		}

		public ScriptEditorWindow(SettingsCollection settings)
		{
			InitializeComponent();
			// Whenever DocumentManager invokes this handler, the button captions are rebuilt
			// through UpdateTexts.
			DocumentManager.Instance.AddSaved(new EventHandler(OnLanguageChanged));
			UpdateTexts();
			this.settings = settings;
			// Working on a clone lets Cancel close the window without touching settings.
			scripts = settings.Clone();
			// Items are added without selecting any, so OnOutlineSelectionChanged does not run
			// before editor exists; the first selection happens in OnWindowLoaded.
			foreach (ScriptSession item in scripts)
			{
				AddListItem(item);
			}
			ScriptEditorWindow obj = this;
			TextEditor val = new TextEditor();
			val.FontFamily = new FontFamily(StringDecoder.ResolveCachedString(1265197022));
			val.FontSize = 13.0;
			obj.editor = val;
			editor.TextChanged += new EventHandler(OnEditorTextChanged);
			// The editor starts with ScriptColorizer and no highlighting definition;
			// OnEditorTextChanged switches between the two.
			editor.TextArea.TextView.LineTransformers.Add(new ScriptColorizer());
			editor.Options.EnableHyperlinks = false;
			editor.ShowLineNumbers = true;
			EditorHost.Child = editor;
		}

		private void OnLanguageChanged(object sender, EventArgs e)
		{
			UpdateTexts();
		}

		private void UpdateTexts()
		{
			OkButton.Content = DocumentManager.Instance.Ⴄ(StringDecoder.DecodeString(1390533262));
			CancelButton.Content = DocumentManager.Instance.Ⴄ(StringDecoder.DecryptString(428062797));
			AddButton.Content = DocumentManager.Instance.Ⴄ(StringDecoder.DecryptString2(920047047));
			RemoveButton.Content = DocumentManager.Instance.Ⴄ(StringDecoder.DecodeText(1401822861));
			DuplicateButton.Content = DocumentManager.Instance.Ⴄ(StringDecoder.DecryptString3(871140193));
			RenameButton.Content = DocumentManager.Instance.Ⴄ(StringDecoder.DecodeString(1390533251));
		}

		private void OnNameBoxTextChanged(object sender, TextChangedEventArgs e)
		{
			if (OutlineList.SelectedItem != null)
			{
				ScriptSession script = (ScriptSession)((ListBoxItem)OutlineList.SelectedItem).Tag;
				if (sender == NameBox)
				{
					script.ႷႰ(NameBox.Text);
				}
			}
		}

		/// <summary>
		/// If the source contains either marker, all line transformers are cleared and a named
		/// highlighting definition is set; otherwise ScriptColorizer is added again and
		/// highlighting is removed. The null checks make each switch happen once per change of
		/// state, so the colorizer is not added over and over while typing.
		/// </summary>
		private void OnEditorTextChanged(object sender, EventArgs e)
		{
			if (OutlineList.SelectedItem != null)
			{
				ScriptSession script = (ScriptSession)((ListBoxItem)OutlineList.SelectedItem).Tag;
				// The sender is cast to TextEditor because this handler is attached only to
				// editor.
				script.ႷႨ((sender as TextEditor).Text);
				if (script.Source().Contains(StringDecoder.DecryptString4(1188681619)) || script.Source().Contains(StringDecoder.DecodeString3(1596659406)))
				{
					if (editor.SyntaxHighlighting == null)
					{
						editor.TextArea.TextView.LineTransformers.Clear();
						editor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinition(StringDecoder.DecryptString4(1188681618));
					}
				}
				else if (editor.SyntaxHighlighting != null)
				{
					editor.TextArea.TextView.LineTransformers.Add(new ScriptColorizer());
					editor.SyntaxHighlighting = null;
				}
			}
		}

		private void OnOutlineSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (OutlineList.SelectedItem != null)
			{
				ScriptSession script = (ScriptSession)((ListBoxItem)OutlineList.SelectedItem).Tag;
				// Setting editor.Text raises OnEditorTextChanged, which passes the same text back
				// to the newly selected session and re-evaluates highlighting.
				editor.Text = script.Source();
			}
			else
			{
				editor.Text = StringDecoder.DecryptString(428062858);
			}
		}

		private void OnWindowLoaded(object sender, RoutedEventArgs e)
		{
			NameBox.Background = OutlineList.Background;
			if (scripts.Count > 0)
			{
				// Selecting index 0 raises OnOutlineSelectionChanged, which loads the first
				// session into the editor.
				OutlineList.SelectedIndex = 0;
			}
			Left = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString4(1188681621), Left);
			Top = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString3(871140192), Top);
			Width = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString4(978986822), Width);
			Height = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeText(1401822862), Height);
			// The stored width is used if there is one; otherwise the column keeps its current
			// ActualWidth.
			LayoutGrid.ColumnDefinitions[0].Width = new GridLength(PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString4(978986821), LayoutGrid.ColumnDefinitions[0].ActualWidth));
			// A stored width wider than the window is replaced by 300; for example, a window 800
			// wide with a stored column width of 950 gets a column 300 wide.
			if (LayoutGrid.ColumnDefinitions[0].Width.Value > Width)
			{
				LayoutGrid.ColumnDefinitions[0].Width = new GridLength(300.0);
			}
		}

		private void OnWindowClosing(object sender, CancelEventArgs e)
		{
			// Both OK and Cancel end in Close, so these values are stored on either path.
			PropertyBag2.Instance.SetValue(StringDecoder.ResolveCachedString(1265196877), Left);
			PropertyBag2.Instance.SetValue(StringDecoder.DecodeString3(1596659407), Top);
			PropertyBag2.Instance.SetValue(StringDecoder.DecodeString4(978986822), Width);
			PropertyBag2.Instance.SetValue(StringDecoder.DecryptString4(1188681620), Height);
			PropertyBag2.Instance.SetValue(StringDecoder.DecodeString2(417595516), LayoutGrid.ColumnDefinitions[0].ActualWidth);
		}

		/// <summary>
		/// Other handlers cast Tag back to ScriptSession, so Tag must always hold the session.
		/// </summary>
		private ListBoxItem AddListItem(ScriptSession script)
		{
			ListBoxItem listBoxItem = new ListBoxItem();
			listBoxItem.Content = script.Value();
			listBoxItem.Tag = script;
			OutlineList.Items.Add(listBoxItem);
			return listBoxItem;
		}

		private void OnAddClick(object sender, RoutedEventArgs e)
		{
			InputDialog2 dialog = new InputDialog2();
			dialog.SetPromptText(DocumentManager.Instance.Ⴄ(StringDecoder.DecodeText(1401822863)) + StringDecoder.DecodeText(1401822809));
			if (dialog.ShowDialog() != true)
			{
				return;
			}
			bool flag = true;
			// The duplicate check compares the trimmed input with exact, case-sensitive string
			// equality, the form the name is stored in.
			foreach (ScriptSession current in scripts)
			{
				if (string.Equals(current.Name(), dialog.GetInputText().Trim()))
				{
					flag = false;
					break;
				}
			}
			// The empty check runs after the duplicate scan; input of only spaces, such as "   ",
			// trims to length 0 and is rejected, and the message shows the untrimmed input.
			if (dialog.GetInputText().Trim().Length == 0)
			{
				MessageBox.Show(DocumentManager.Instance.Ⴄ(StringDecoder.DecodeString4(978986820)).Replace(StringDecoder.DecodeString4(978986827), StringDecoder.DecryptString(428062842) + dialog.GetInputText() + StringDecoder.DecryptString4(1188681623)), DocumentManager.Instance.Ⴄ(StringDecoder.DecryptString4(1188681622)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			if (flag)
			{
				// The new session goes to the end of both scripts and the list, keeping their
				// indices aligned; selecting it raises the selection handler, which loads its
				// text.
				ScriptSession script = new ScriptSession();
				script.ႷႰ(dialog.GetInputText().Trim());
				scripts.Add(script);
				OutlineList.UnselectAll();
				AddListItem(script).IsSelected = true;
			}
			else
			{
				MessageBox.Show(DocumentManager.Instance.Ⴄ(StringDecoder.DecodeString3(1596659392)).Replace(StringDecoder.DecodeString3(1596659404), StringDecoder.DecodeString(1390533164) + dialog.GetInputText() + StringDecoder.DecodeString4(978986826)), DocumentManager.Instance.Ⴄ(StringDecoder.DecodeString4(978986825)), MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		private void OnDuplicateClick(object sender, RoutedEventArgs e)
		{
			InputDialog2 dialog = new InputDialog2();
			dialog.SetPromptText(DocumentManager.Instance.Ⴄ(StringDecoder.ResolveCachedString(1265196866)) + StringDecoder.ResolveCachedString(1265197037));
			if (dialog.ShowDialog() != true)
			{
				return;
			}
			// Uses the same validation as OnAddClick: no blank name and no exact match among the
			// existing names.
			bool flag = true;
			foreach (ScriptSession current in scripts)
			{
				if (string.Equals(current.Name(), dialog.GetInputText().Trim()))
				{
					flag = false;
					break;
				}
			}
			if (dialog.GetInputText().Trim().Length == 0)
			{
				MessageBox.Show(DocumentManager.Instance.Ⴄ(StringDecoder.DecryptString2(920047046)).Replace(StringDecoder.DecryptString2(920047102), StringDecoder.DecryptString4(1188681504) + dialog.GetInputText() + StringDecoder.DecodeText(1401822843)), DocumentManager.Instance.Ⴄ(StringDecoder.DecodeText(1401822848)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			if (!flag)
			{
				MessageBox.Show(DocumentManager.Instance.Ⴄ(StringDecoder.DecodeString3(1596659392)).Replace(StringDecoder.DecodeString3(1596659404), StringDecoder.DecodeString(1390533164) + dialog.GetInputText() + StringDecoder.DecodeString4(978986826)), DocumentManager.Instance.Ⴄ(StringDecoder.DecodeString4(978986825)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			ScriptSession source = null;
			// The loop keeps the last entry of SelectedItems, so that item becomes the source when
			// several are selected.
			foreach (ListBoxItem listBoxItem in OutlineList.SelectedItems)
			{
				source = (ScriptSession)listBoxItem.Tag;
			}
			if (source == null)
			{
				MessageBox.Show(DocumentManager.Instance.Ⴄ(StringDecoder.DecodeString3(1596659393)), DocumentManager.Instance.Ⴄ(StringDecoder.DecodeString(1390533250)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			// The trimmed input is handed to ႷႰ only after CopyFrom has run on the new session.
			ScriptSession script = new ScriptSession();
			scripts.Add(script);
			script.CopyFrom(source);
			script.ႷႰ(dialog.GetInputText().Trim());
			OutlineList.UnselectAll();
			AddListItem(script).IsSelected = true;
		}

		private void OnRemoveClick(object sender, RoutedEventArgs e)
		{
			// SelectedItems is copied first, because removing an item from Items also changes
			// SelectedItems, and changing a collection while enumerating it throws.
			List<ListBoxItem> list = new List<ListBoxItem>();
			foreach (ListBoxItem item in OutlineList.SelectedItems)
			{
				list.Add(item);
			}
			foreach (ListBoxItem item2 in list)
			{
				ScriptSession script = (ScriptSession)item2.Tag;
				// Removal is by reference, so only this session leaves the working copy.
				scripts.Remove(script);
				OutlineList.Items.Remove(item2);
			}
		}

		private void OnRenameClick(object sender, RoutedEventArgs e)
		{
			ListBoxItem listBoxItem = null;
			foreach (ListBoxItem listBoxItem2 in OutlineList.SelectedItems)
			{
				listBoxItem = listBoxItem2;
			}
			if (listBoxItem == null)
			{
				return;
			}
			ScriptSession script = (ScriptSession)listBoxItem.Tag;
			InputDialog2 dialog = new InputDialog2();
			dialog.SetPromptText(DocumentManager.Instance.Ⴄ(StringDecoder.DecodeString(1390533309)) + StringDecoder.DecodeString(1390533259));
			dialog.SetInputText(script.Name());
			if (dialog.ShowDialog() != true)
			{
				return;
			}
			bool flag = true;
			foreach (ScriptSession current in scripts)
			{
				// The session being renamed is skipped, so keeping its current name passes the
				// check.
				if (current != script && string.Equals(current.Name(), dialog.GetInputText().Trim()))
				{
					flag = false;
					break;
				}
			}
			if (dialog.GetInputText().Trim().Length == 0)
			{
				MessageBox.Show(DocumentManager.Instance.Ⴄ(StringDecoder.DecryptString3(871140199)).Replace(StringDecoder.DecryptString3(871140200), StringDecoder.ResolveCachedString(1265197026) + dialog.GetInputText() + StringDecoder.DecodeString(1390533200)), DocumentManager.Instance.Ⴄ(StringDecoder.DecodeString(1390533250)), MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			if (!flag)
			{
				MessageBox.Show(DocumentManager.Instance.Ⴄ(StringDecoder.ResolveCachedString(1265196867)).Replace(StringDecoder.ResolveCachedString(1265196864), StringDecoder.DecryptString3(871140102) + dialog.GetInputText() + StringDecoder.DecodeString3(1596659394)), DocumentManager.Instance.Ⴄ(StringDecoder.DecodeString3(1596659395)), MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			else
			{
				script.ႷႰ(dialog.GetInputText().Trim());
				// The list caption is updated by hand, because it does not follow the session.
				listBoxItem.Content = script.Name();
			}
		}

		private void OnMoveUpClick(object sender, RoutedEventArgs e)
		{
			ListBoxItem listBoxItem = null;
			foreach (ListBoxItem listBoxItem2 in OutlineList.SelectedItems)
			{
				listBoxItem = listBoxItem2;
			}
			if (listBoxItem == null)
			{
				return;
			}
			// The list index is also used as the index into scripts; for example, num 2 moves both
			// the item and scripts[2] to position 1.
			int num = OutlineList.Items.IndexOf(listBoxItem);
			if (num > 0)
			{
				OutlineList.Items.RemoveAt(num);
				OutlineList.Items.Insert(num - 1, listBoxItem);
				ScriptSession script = scripts[num];
				scripts.RemoveAt(num);
				scripts.Insert(num - 1, script);
				// The item is selected again because removing it from Items cleared its selection.
				listBoxItem.IsSelected = true;
			}
		}

		private void OnMoveDownClick(object sender, RoutedEventArgs e)
		{
			ListBoxItem listBoxItem = null;
			foreach (ListBoxItem listBoxItem2 in OutlineList.SelectedItems)
			{
				listBoxItem = listBoxItem2;
			}
			if (listBoxItem == null)
			{
				return;
			}
			int num = OutlineList.Items.IndexOf(listBoxItem);
			// The last index, Count - 1, cannot move down; with 4 sessions, num 3 leaves
			// everything in place.
			if (num < scripts.Count - 1)
			{
				OutlineList.Items.RemoveAt(num);
				OutlineList.Items.Insert(num + 1, listBoxItem);
				ScriptSession script = scripts[num];
				scripts.RemoveAt(num);
				scripts.Insert(num + 1, script);
				listBoxItem.IsSelected = true;
			}
		}

		private void OnOkClick(object sender, RoutedEventArgs e)
		{
			base.DialogResult = true;
			// The sessions go into settings in the list's order, so any reordering made here
			// reaches the caller.
			settings.Clear();
			settings.AddRange(scripts);
			Close();
		}

		private void OnCancelClick(object sender, RoutedEventArgs e)
		{
			// settings is not changed, so the edits in scripts are dropped when the window closes.
			base.DialogResult = false;
			Close();
		}
	}
}
