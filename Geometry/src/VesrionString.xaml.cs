/*
 * Shows two IPathElement sources side by side in a dialog, shading the rows whose values differ
 * and keeping both lists scrolled to the same row. The constructor fills each list through
 * FillList and AddItem, which share the currentSource and currentView fields, so a list is fully
 * built before the next FillList call changes them. It then compares both sources index by index.
 * Window_Loaded restores the saved position, widths and column width and fits the height to the
 * rows, Window_Closing saves the same settings, and the buttons set DialogResult.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class CompareWindow : Window
    {
        /// <summary>
        /// Kept so FillList can tell, by reference, which list a source belongs to.
        /// </summary>
        private IPathElement leftSource;
        private IPathElement rightSource;
        /// <summary>
        /// Working state for AddItem, set by FillList before each build. After the constructor it
        /// still points at the last filled list, which Window_Loaded uses for its row count.
        /// </summary>
        private IPathElement currentSource;
        private TrackView currentView;

        public CompareWindow( IPathElement left, IPathElement right, string caption = "" )
        {
            this.InitializeComponent();
            Localizer.Creator.AddLanguageChangedHandler( new EventHandler( this.OnLanguageChanged ) );
            this.ApplyLanguage();
            // Both sources are stored before FillList runs, because FillList picks the target list
            // by comparing against leftSource.
            this.leftSource = left;
            this.rightSource = right;
            this.FillList( left );
            this.FillList( right );
            // Rows are paired by index, and the count comes from the left source, so each right
            // row is matched with the left row at the same position.
            List<int> differences = new List<int>();
            for ( int i = 0; i < left.GetCount(); i++ )
            {
                object leftValue = left.GetValue( i );
                object rightValue = right.GetValue( i );
                // Values of different runtime types always count as a difference; a null value
                // matches only another null.
                if ( leftValue == null || rightValue == null ? leftValue == rightValue : leftValue.GetType() == rightValue.GetType() )
                {
                    // For arrays only the first element of each side is compared, so arrays that
                    // differ only after index 0 are not marked. An empty array compares as null.
                    if ( leftValue is Array )
                    {
                        leftValue = ( (Array) leftValue ).Length > 0 ? ( (Array) leftValue ).GetValue( 0 ) : null;
                        rightValue = ( (Array) rightValue ).Length > 0 ? ( (Array) rightValue ).GetValue( 0 ) : null;
                    }
                    if ( !object.Equals( leftValue, rightValue ) )
                    {
                        differences.Add( i );
                    }
                }
                else
                {
                    differences.Add( i );
                }
            }
            // Each differing index is shaded on both lists, with a separate brush for each side.
            foreach ( int index in differences )
            {
                this.LeftList.SetItemBackground( index, ShapeExtensions.PickBrush( 364, 268 ) );
                this.RightList.SetItemBackground( index, ShapeExtensions.PickBrush( 749, 653 ) );
            }
            this.LeftList.SetHighlighted( true );
            this.RightList.SetHighlighted( true );
            // Each list copies its first visible index to the other, so both lists scroll together
            // row for row.
            this.LeftList.AddLayoutChangedHandler( new EventHandler( this.OnLeftListScrolled ) );
            this.RightList.AddLayoutChangedHandler( new EventHandler( this.OnRightListScrolled ) );
            this.CaptionLabel.Content = caption;
        }

        private void OnLeftListScrolled( object sender, EventArgs e )
        {
            this.RightList.FirstVisibleIndex = this.LeftList.FirstVisibleIndex;
        }

        private void OnRightListScrolled( object sender, EventArgs e )
        {
            this.LeftList.FirstVisibleIndex = this.RightList.FirstVisibleIndex;
        }

        private void OnLanguageChanged( object sender, EventArgs e )
        {
            this.ApplyLanguage();
        }

        private void ApplyLanguage()
        {
            this.OkButton.Content = Localizer.Creator.GetText( StringDecoder.DecryptString2( 687115735 ) );
            this.CancelButton.Content = Localizer.Creator.GetText( StringDecoder.DecodeString( 540081935 ) );
            this.HeaderLabel.Content = Localizer.Creator.GetText( StringDecoder.DecryptString( 1890623586 ) );
            this.StatusLabel.Content = Localizer.Creator.GetText( StringDecoder.Decrypt( 957506241 ) );
        }

        private void FillList( IPathElement source )
        {
            this.currentSource = source;
            // The choice uses reference equality, so a source that is the same object as
            // leftSource fills LeftList. A null source also matches when leftSource is null.
            this.currentView = (object) source == (object) this.leftSource ? this.LeftList : this.RightList;
            if ( this.currentSource == null )
            {
                // A null source rebuilds the view with -1 and adds no rows.
                this.currentView.RebuildRows( -1 );
            }
            else
            {
                this.currentView.RebuildRows( this.currentSource.GetCount() );
                int count = this.currentSource.GetCount();
                for ( int i = 0; i < count; i++ )
                {
                    this.AddItem( i );
                }
            }
            this.currentView.RefreshAll();
        }

        /// <summary>
        /// Builds one row for the given index of currentSource. It reads the value and name, builds
        /// the label from the localized name and the index, and picks the view method by the
        /// value's runtime type.
        /// </summary>
        private void AddItem( int index )
        {
            // Paired with the EndUpdate call at the end, which every branch reaches unless a call
            // between them throws.
            AppInfo.BeginUpdate( false );
            object value = this.currentSource.GetValue( index );
            string name = this.currentSource.GetName( index );
            string label = SplineShape.SelectString( Localizer.Creator.GetText( name ), StringDecoder.DecodeString3( 1540053292 ), index.ToString(), 200, 180 );
            if ( value == null )
            {
                // A null value gets a fixed text instead of a call on the value.
                this.currentView.AddStringItem( label, StringDecoder.DecodeString2( 1906432652 ), index );
            }
            else if ( value is bool )
            {
                this.currentView.AddNumberItem( label, value, index );
            }
            else if ( value is string )
            {
                this.currentView.AddBoolItem( label, value, index );
            }
            else if ( value is Color )
            {
                this.currentView.AddDateItem( label, value, index );
            }
            else if ( value is Array )
            {
                this.currentView.AddLabelItem( label, value, index );
            }
            else if ( value is Point3D )
            {
                string text = value.ToString();
                // Drops everything from the last separator onward, so only the first two
                // coordinates are shown. For example, "1,2,3" becomes "1,2".
                text = text.Remove( text.LastIndexOf( System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.StartsWith( "," ) ? ';' : ',' ) );
                this.currentView.AddBoolItem( label, text, index );
            }
            else
            {
                this.currentView.AddBoolItem( label, value.ToString(), index );
            }
            // A per-row font is applied only when the source reports ready and returns a non-null
            // family. Otherwise the row keeps the view's font.
            if ( this.currentSource.IsReady() )
            {
                FontFamily font = this.currentSource.GetFontFamily( index );
                if ( (object) font != null )
                {
                    this.currentView.SetItemFontFamily( index, font );
                }
            }
            AppInfo.EndUpdate( false );
        }

        private void Window_Loaded( object sender, RoutedEventArgs e )
        {
            // Each saved setting is read with the current value as the fallback, so a missing
            // entry leaves the layout unchanged.
            DragSlider.SetControlBrush( this.RightList, PropertyEditorWindow2.SelectBrush( this.LeftList, 600, 576 ), 644, 767 );
            this.Left = SettingsStore2.FieldAccessor.Get( StringDecoder.ResolveString( 1017064557 ), this.Left );
            this.Top = SettingsStore2.FieldAccessor.Get( StringDecoder.Decrypt( 957506240 ), this.Top );
            this.Width = SettingsStore2.FieldAccessor.Get( StringDecoder.DecodeString3( 1540053293 ), this.Width );
            this.LayoutGrid.ColumnDefinitions[0].Width = new GridLength( SettingsStore2.FieldAccessor.Get( StringDecoder.Decrypt( 957506243 ), SettingsStore2.GetColumnWidthValue( this.LayoutGrid.ColumnDefinitions[0], 796, 890 ) ) );
            GridLength columnWidth = this.LayoutGrid.ColumnDefinitions[0].Width;
            // A restored column wider than the window is reset to 300. For example, with a window
            // width of 500 and a saved column width of 650, the column becomes 300.
            if ( columnWidth.Value > this.Width )
            {
                this.LayoutGrid.ColumnDefinitions[0].Width = new GridLength( 300 );
            }
            this.LeftList.ViewWidth = SettingsStore2.FieldAccessor.Get( StringDecoder.DecodeString3( 1540053294 ), this.LeftList.ViewWidth );
            this.RightList.ViewWidth = SettingsStore2.FieldAccessor.Get( StringDecoder.DecryptString( 1890623587 ), this.RightList.ViewWidth );
            // This is everything in the window except grid row 1, which holds the lists.
            double otherHeight = this.ActualHeight - this.LayoutGrid.RowDefinitions[1].ActualHeight;
            // The height is fitted to at most 20 rows. The rows are counted from currentView, the
            // list filled last.
            int rows = Math.Min( this.currentView.ItemCount, 20 );
            Thickness margin = this.LeftList.Margin;
            // For example, with otherHeight 120, RowHeight 20, 20 rows and margins of 5 and 5, the
            // height is 120 + 400 + 10 + 15 = 545.
            this.Height = otherHeight + this.LeftList.RowHeight * rows + margin.Top + margin.Bottom + 15;
            this.LeftList.RefreshAll();
            this.RightList.RefreshAll();
        }

        /// <summary>
        /// Stores the same six layout values that Window_Loaded restores: position, width, first
        /// column width and both list view widths.
        /// </summary>
        private void Window_Closing( object sender, CancelEventArgs e )
        {
            SettingsStore2.FieldAccessor.Set( StringDecoder.DecodeString4( 1467998926 ), this.Left );
            SettingsStore2.FieldAccessor.Set( StringDecoder.DecodeString3( 1540053295 ), this.Top );
            SettingsStore2.FieldAccessor.Set( StringDecoder.ResolveString( 1017064556 ), this.Width );
            SettingsStore2.FieldAccessor.Set( StringDecoder.DecodeString6( 224054064 ), SettingsStore2.GetColumnWidthValue( this.LayoutGrid.ColumnDefinitions[0], 660, 754 ) );
            SettingsStore2.FieldAccessor.Set( StringDecoder.DecodeString4( 1467998925 ), this.LeftList.ViewWidth );
            SettingsStore2.FieldAccessor.Set( StringDecoder.DecryptString2( 687115734 ), this.RightList.ViewWidth );
        }

        private void OkButton_Click( object sender, RoutedEventArgs e )
        {
            // Setting DialogResult gives true to the caller of ShowDialog. Cancel does the same
            // with false.
            this.DialogResult = true;
            this.Close();
        }

        private void CancelButton_Click( object sender, RoutedEventArgs e )
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
