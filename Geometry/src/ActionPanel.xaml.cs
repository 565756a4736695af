using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace Geometry 
{
	public partial class ActionPanel : global::System.Windows.Controls.UserControl
	{
        private bool treeFocused;

        public event EventHandler Opened;
        
        public event EventHandler Saved;
        
        public event EventHandler Printed;
        
        public event EventHandler Closed;
        
        public event EventHandler Undone;
        
        public event EventHandler Redone;
        
        public event EventHandler Reset;
        
        public event EventHandler HelpRequested;
        
        public event EventHandler SelectionChanged;
        
        public System.Windows.Controls.ItemCollection TreeItems { 
            get { 
                return this.ItemTree.Items;
            } 
        }
        
        private void ItemTree_SelectionChanged(object sender, EventArgs e)
        {
            this.RaiseSelectionChanged(sender);
        }

        private void RaiseSelectionChanged(object sender)
        {
            if (this.SelectionChanged != null) {
                this.SelectionChanged(sender, EventArgs.Empty);
            }
        }

        public ActionPanel()
        {
            this.InitializeComponent();
            Localizer.ResourceLookup.AddLanguageChanged(new System.EventHandler(this.UpdateTexts));
            this.ItemTree.AddSelectionChanged(new System.EventHandler(this.ItemTree_SelectionChanged));
        }
 
        private void UpdateTexts(object sender, EventArgs e)
        {
            this.OpenButton.ToolTip = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819919));
            this.CloseButton.ToolTip = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209446));
            this.PrintButton.ToolTip = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434173));
            this.UndoButton.ToolTip = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166495));
            this.RedoButton.ToolTip = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString3(1419167721));
            this.ResetButton.ToolTip = Localizer.ResourceLookup.Translate(StringDecoder.ResolveString3(1195819918));
            this.SaveButton.ToolTip = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209618));
            this.HelpButton.ToolTip = Localizer.ResourceLookup.Translate(StringDecoder.DecodeString4(877434172));
        }
        
        public void ApplyTheme(string theme)
        {
            string key = Encoder.Normalize(theme, 172, 240);
            if (ConfigCheck.Matches(key, StringDecoder.DecodeString5(1122166488), 456, 432))
            {
                this.Foreground = new System.Windows.Media.SolidColorBrush(TerrainRenderer.PickNamedColor(49, 99));
            }
            if (ConfigCheck.Matches(key, StringDecoder.ResolveString2(2082974086), 346, 290))
            {
                this.Foreground = new System.Windows.Media.SolidColorBrush(TerrainRenderer.PickNamedColor(680, 762));
            }
            if (ConfigCheck.Matches(key, StringDecoder.DecodeString2(673209613), 188, 196))
            {
                this.Foreground = new System.Windows.Media.SolidColorBrush(ValueChangedEventArgs.MapColor(702, 733));
            }
            if (ConfigCheck.Matches(key, StringDecoder.DecryptString(65597077), 649, 753))
            {
                this.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            }
            foreach (System.Windows.Controls.TreeViewItem item in this.ItemTree.Items)
            {
                this.ApplyItemStyle(item);
            }
        }
        
        private void OpenButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.Opened != null) {
                this.Opened(this, e);
            }
        }
        
        private void SaveButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.Saved != null) {
                this.Saved(this, e);
            }
        }
        
        private void PrintButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.Printed != null) {
                this.Printed(this, e);
            }
        }
        
        private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.Closed != null) {
                this.Closed(this, e);
            }
        }
        
        private void UndoButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.Undone != null) {
                this.Undone(this, e);
            }
        }
        
        private void RedoButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.Redone != null) {
                this.Redone(this, e);
            }
        }
        
        private void ApplyItemStyle(System.Windows.Controls.TreeViewItem item)
        {
            System.Windows.Controls.Border header = ((System.Windows.Controls.Border)(item.Header));
            header.Margin = new System.Windows.Thickness(0d);
            header.Background = null;
            System.Windows.Controls.WrapPanel panel = ((System.Windows.Controls.WrapPanel)(header.Child));
            foreach (System.Windows.UIElement element in panel.Children)
            {
                if ((element is System.Windows.Controls.TextBlock))
                {
                    ((System.Windows.Controls.TextBlock)(element)).Foreground = this.Foreground;
                }
            }
            foreach (System.Windows.Controls.TreeViewItem child in item.Items)
            {
                this.ApplyItemStyle(child);
            }
        }
        
        private void ResetButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.Reset != null) {
                this.Reset(this, e);
            }
        }
        
        private void HelpButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.HelpRequested != null) {
                this.HelpRequested(this, e);
            }
        }
        
        private void ActionPanel_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.IInputElement focused = System.Windows.Input.Keyboard.FocusedElement;
            if ((focused is MultiSelectTreeView))
            {
                this.treeFocused = true;
                return;
            }
            if ((focused is System.Windows.Controls.TreeViewItem))
            {
                if (this.treeFocused)
                {
                    this.treeFocused = false;
                    this.RaiseSelectionChanged(focused);
                }
            }
        }
    }
}
