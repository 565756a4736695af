#pragma warning disable 1591

namespace Geometry {
    using ICSharpCode.AvalonEdit;
    using ICSharpCode.AvalonEdit.Document;
    using ICSharpCode.AvalonEdit.Editing;
    using ICSharpCode.AvalonEdit.Highlighting;
    using ICSharpCode.AvalonEdit.Highlighting.Xshd;
    using ICSharpCode.AvalonEdit.Rendering;
    using System;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    
    
    public partial class FilterPanel : System.Windows.Controls.ContentControl, System.Windows.Markup.IComponentConnector {

        private void HandleCommitFirst(object sender, global::System.Windows.RoutedEventArgs e) {
                     
                       if (!this.instanceMutex.WaitOne(50)) return;
                       this.KeyButtonThree.IsEnabled = false;
                       this.KeyButtonOne.IsEnabled = false;
                       this.ClearButton.IsEnabled = true;
                       OnPreviousRequested(EventArgs.Empty);
                       this.instanceMutex.ReleaseMutex();
                   }

        private void HandleCommitSecond(object sender, global::System.Windows.RoutedEventArgs e) {
                     
                       if (!this.instanceMutex.WaitOne(50)) return;
                       this.KeyButtonThree.IsEnabled = false;
                       this.KeyButtonOne.IsEnabled = false;
                       this.ClearButton.IsEnabled = true;
                       OnNextRequested(EventArgs.Empty);
                       this.instanceMutex.ReleaseMutex();
                   }

        private void HandleToggleFirst(object sender, global::System.Windows.RoutedEventArgs e) {
                     
                       if (!this.instanceMutex.WaitOne(50)) {
                           this.FirstToggle.IsChecked = !this.FirstToggle.IsChecked;
                           ThreadHelper.DoEvents();
                           return;
                       }
                       ThreadHelper.DoEvents();
                       OnMuteRequested(EventArgs.Empty);
                       this.instanceMutex.ReleaseMutex();
                   }

        private void HandleToggleSecond(object sender, global::System.Windows.RoutedEventArgs e) {
                     
                       if (!this.instanceMutex.WaitOne(50)) {
                           this.OptionToggleTwo.IsChecked = !this.OptionToggleTwo.IsChecked;
                           ThreadHelper.DoEvents();
                           return;
                       }
                       ThreadHelper.DoEvents();
                       OnFullscreenRequested(EventArgs.Empty);
                       this.instanceMutex.ReleaseMutex();
                   }

        private void HandleToggleThird(object sender, global::System.Windows.RoutedEventArgs e) {
                     
                       if (!this.instanceMutex.WaitOne(50)) {
                           this.OptionToggleThree.IsChecked = !this.OptionToggleThree.IsChecked;
                           ThreadHelper.DoEvents();
                           return;
                       }
                       ThreadHelper.DoEvents();
                       OnRecordRequested(EventArgs.Empty);
                       this.instanceMutex.ReleaseMutex();
                   }

        private void HandleChangedFirst(object sender, global::System.Windows.RoutedEventArgs e) {
                     
                       if (!this.instanceMutex.WaitOne(50)) {
                           this.OptionToggleThree.IsChecked = !this.OptionToggleThree.IsChecked;
                           ThreadHelper.DoEvents();
                           return;
                       }
                       ThreadHelper.DoEvents();
                       if (this.flipRequestedHandler != null) this.flipRequestedHandler(this, EventArgs.Empty);
                       this.instanceMutex.ReleaseMutex();
                   }

        private void HandleChangedSecond(object sender, global::System.Windows.RoutedEventArgs e) {
                     
                       if (!this.instanceMutex.WaitOne(50)) {
                           this.OptionToggleThree.IsChecked = !this.OptionToggleThree.IsChecked;
                           ThreadHelper.DoEvents();
                           return;
                       }
                       ThreadHelper.DoEvents();
                       if (this.snapshotRequestedHandler != null) this.snapshotRequestedHandler(this, EventArgs.Empty);
                       this.instanceMutex.ReleaseMutex();
                   }

        private void HandleChangedThird(object sender, global::System.Windows.RoutedEventArgs e) {
                     
                       if (!this.instanceMutex.WaitOne(50)) {
                           this.OptionToggleThree.IsChecked = !this.OptionToggleThree.IsChecked;
                           ThreadHelper.DoEvents();
                           return;
                       }
                       ThreadHelper.DoEvents();
                       if (this.rotateRequestedHandler != null) this.rotateRequestedHandler(this, EventArgs.Empty);
                       this.instanceMutex.ReleaseMutex();
                   }

        private void HandleCommitThird(object sender, global::System.Windows.RoutedEventArgs e) {
                       
                              if (!this.instanceMutex.WaitOne(50)) return;
                              ThreadHelper.DoEvents();
                              if (this.ButtonStateHelper != null) this.ButtonStateHelper(this, EventArgs.Empty);
                              this.instanceMutex.ReleaseMutex();
                       
                   }

        private void HandleCommitFourth(object sender, global::System.Windows.RoutedEventArgs e) {
                     
                       if (!this.instanceMutex.WaitOne(50)) return;
                       ThreadHelper.DoEvents();
                       if (this.VolumeDownRequested != null) this.VolumeDownRequested(this, EventArgs.Empty);
                       this.instanceMutex.ReleaseMutex();
                   }

        private void HandleCommitFifth(object sender, global::System.Windows.RoutedEventArgs e) {
                     
                       if (!this.instanceMutex.WaitOne(50)) return;
                       ThreadHelper.DoEvents();
                       if (this.loadedHandler != null) this.loadedHandler(this, EventArgs.Empty);
                       this.instanceMutex.ReleaseMutex();
                   }

        private void HandleFirstKeyDown(object sender, global::System.Windows.Input.KeyEventArgs e) {
                     
                       if (e.Key == Key.Return) {
                           AppInfo.SuspendUpdates(false);
                           try {
                               object newVal = ValueConverter2.ParseOrDefault(SplineShape.SelectString(SearchBox.Text, StringDecoder.ResolveString(1017064544), StringDecoder.DecodeString(540081945), 795, 871), 0d);
                               SurfacePlot2 plot = (object)this.filterModel.Clone() as SurfacePlot2;
                               plot.Model().SetParameter(0, (double)newVal);
                           } finally {
                               AppInfo.ResumeUpdates(false);
                           }
                           this.Focus();
                       }
                   }

        private void HandleFirstLoaded(object sender, global::System.Windows.RoutedEventArgs e) {
                   }

        private void HandleSecondKeyDown(object sender, global::System.Windows.Input.KeyEventArgs e) {
                     
                       if (e.Key == Key.Return) {
                           AppInfo.SuspendUpdates(false);
                           try {
                               object newVal = ValueConverter2.ParseOrDefault(SplineShape.SelectString(nameBox.Text, StringDecoder.DecodeString2(1906432621), StringDecoder.Decrypt(957506305), 327, 315), 0d);
                               SurfacePlot2 plot = (object)this.filterModel.Clone() as SurfacePlot2;
                               plot.Model().SetParameter(1, (double)newVal);
                           } finally {
                               AppInfo.ResumeUpdates(false);
                           }
                           this.Focus();
                       }
                   }

        private void HandleSecondLoaded(object sender, global::System.Windows.RoutedEventArgs e) {
                   }

        private void HandleThirdKeyDown(object sender, global::System.Windows.Input.KeyEventArgs e) {
                     
                       if (e.Key == Key.Return) {
                           AppInfo.SuspendUpdates(false);
                           try {
                               object newVal = ValueConverter2.ParseOrDefault(SplineShape.SelectString(sizeBox.Text, StringDecoder.DecodeString3(1540053287), StringDecoder.DecryptString2(687115317), 256, 380), 0d);
                               SurfacePlot2 plot = (object)this.filterModel.Clone() as SurfacePlot2;
                               plot.Model().SetParameter(2, (double)newVal);
                           } finally {
                               AppInfo.ResumeUpdates(false);
                           }
                           this.Focus();
                       }
                   }

        private void HandleThirdLoaded(object sender, global::System.Windows.RoutedEventArgs e) {
                   }

        private void HandleFourthKeyDown(object sender, global::System.Windows.Input.KeyEventArgs e) {
                     
                       if (e.Key == Key.Return) {
                           CommitFourthText(sender, e);
                           this.Focus();
                       } else if (e.Key == Key.Escape) {
                           startBox.Text = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString(540081635)).ToString();
                           this.Focus();
                       }
                   }

        private void CommitFourthText(object sender, global::System.Windows.RoutedEventArgs e) {
                     
                       try {
                           AppInfo.SuspendUpdates(false);
                           object newVal = ValueConverter2.ParseOrDefault(SplineShape.SelectString(startBox.Text, StringDecoder.DecodeString4(1467998942), StringDecoder.DecodeString5(1434660477), 671, 739), 0d);
                           AppInfo.ResumeUpdates(false);
                           SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString3(1540052999), newVal);
                       } finally {
                           startBox.Text = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString4(1467999190)).ToString();
                       }
                   }

        private void HandleFifthKeyDown(object sender, global::System.Windows.Input.KeyEventArgs e) {
                     
                       if (e.Key == Key.Return) {
                           CommitFifthText(sender, e);
                           this.Focus();
                       } else if (e.Key == Key.Escape) {
                           InputBox.Text = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.Decrypt(957506501)).ToString();
                           this.Focus();
                       }
                   }

        private void CommitFifthText(object sender, global::System.Windows.RoutedEventArgs e) {
                     
                       try {
                           AppInfo.SuspendUpdates(false);
                           object newVal = ValueConverter2.ParseOrDefault(SplineShape.SelectString(InputBox.Text, StringDecoder.ResolveString(1017064544), StringDecoder.DecodeString(540081945), 293, 345), 0d);
                           AppInfo.ResumeUpdates(false);
                           SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString6(224053771), newVal);
                       } finally {
                           InputBox.Text = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.ResolveString(1017064823)).ToString();
                       }
                   }

        private void HandleSixthKeyDown(object sender, global::System.Windows.Input.KeyEventArgs e) {
                     
                       if (e.Key == Key.Return) {
                           CommitSixthText(sender, e);
                           this.Focus();
                       } else if (e.Key == Key.Escape) {
                           stepBox.Text = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecryptString2(687115469)).ToString();
                           this.Focus();
                       }
                   }

        private void CommitSixthText(object sender, global::System.Windows.RoutedEventArgs e) {
                     
                       try {
                           AppInfo.SuspendUpdates(false);
                           object newVal = ValueConverter2.ParseOrDefault(SplineShape.SelectString(stepBox.Text, StringDecoder.DecodeString2(1906432621), StringDecoder.Decrypt(957506305), 512, 636), 0d);
                           AppInfo.ResumeUpdates(false);
                           SettingsStore2.FieldAccessor.SetValue(StringDecoder.DecodeString4(1467999189), newVal);
                       } finally {
                           stepBox.Text = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString2(1906432823)).ToString();
                       }
                   }

        private void HandleSeventhKeyDown(object sender, global::System.Windows.Input.KeyEventArgs e) {
                     
                       if (e.Key == Key.Return) {
                           RecalculateFirstField(sender, e);
                           this.Focus();
                       } else if (e.Key == Key.Escape) {
                           FirstValueBox.Text = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecryptString(1890623865)).ToString();
                           this.Focus();
                       }
                   }
    }
}

#pragma warning restore 1591
