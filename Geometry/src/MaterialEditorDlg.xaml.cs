using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Input;

namespace Geometry
{
    /// <summary>
    /// Interaction logic for MaterialEditorDlg.xaml
    /// </summary>
    public partial class FaceEditorWindow : Window
    {
        Boolean bIsValidInput = false;
        /// <summary>
        /// The list is edited in place and is only rewritten on OK.
        /// </summary>
        ItemModel m_MatList;

        public FaceEditorWindow( ItemModel Mats )
        {
            InitializeComponent();
            this.m_MatList = Mats;

            // A DEBUG command-line switch, checked case-insensitively, gives the window the
            // tool-window style.
            if( GeneralModule.GetCommandLine().ToUpper().Contains( "DEBUG" ) )
                this.WindowStyle = System.Windows.WindowStyle.ToolWindow;

            this.InitWindow();
            this.BuildDialog();

            return;
        }

        //
        //  Im Konstruktor gerufen.  
        //

        private void InitWindow()
        {
            this.OkButton.Content = DocumentManager.Catalog.Translate( "OK" );
            this.CancelButton.Content = DocumentManager.Catalog.Translate( "Cancel" );
            this.AddButton.Content = DocumentManager.Catalog.Translate( "Add" );
            this.RemoveButton.Content = DocumentManager.Catalog.Translate( "Remove" );

            return;
        }

        //
        //  Im Konstruktor gerufen.  
        //

        private void BuildDialog()
        {
            // An empty list is seeded with three default entries, so the dialog never opens
            // without rows. These entries are written into the caller's list even if the dialog is
            // cancelled.
            if( m_MatList.Items.Count == 0 )
            {
                m_MatList.Items.SetProperty( "Color1", "RGBA" );
                m_MatList.Items.SetProperty( "Color2", "RGBA" );
                m_MatList.Items.SetProperty( "Reflection", "RGBA" );
            }

            foreach( NamedItem Mat in m_MatList.Items )
            {
                this.AddRow( Mat );
            }

            return;
        }

        //
        //  Add a row for one entry.
        //

        private void AddRow( NamedItem Mat )
        {
            Grid Row = new Grid();

            ColumnDefinition Col1 = new ColumnDefinition();
            Col1.Width = new GridLength( 100 );
            Row.ColumnDefinitions.Add( Col1 );

            TextBox tbMaterial = new TextBox();
            // These names are the keys used by ElementSearch.FindNamedElement in the edit,
            // selection and OK handlers. Renaming one here breaks those lookups.
            tbMaterial.Name = "txtbMaterial";
            tbMaterial.Width = 100;
            tbMaterial.Text = Mat.Name;
            // Each cell holds a collapsed TextBox over a visible Label in the same column.
            // FaceList_SelectionChanged swaps them, so only the selected row is editable.
            tbMaterial.Visibility = Visibility.Collapsed;
            tbMaterial.KeyUp += new KeyEventHandler( this.EditMaterial );
            Grid.SetColumn( tbMaterial, 0 );
            Row.Children.Add( tbMaterial );

            Label LabMaterial = new Label();
            LabMaterial.Name = "LabMaterial";
            LabMaterial.Width = 100;
            LabMaterial.Content = Mat.Name;
            Grid.SetColumn( LabMaterial, 0 );
            Row.Children.Add( LabMaterial );

            ColumnDefinition Col2 = new ColumnDefinition();
            Col2.Width = new GridLength( 1, GridUnitType.Star );
            Row.ColumnDefinitions.Add( Col2 );

            TextBox tbMaterialKey = new TextBox();
            tbMaterialKey.Name = "txtbMaterialKey";
            tbMaterialKey.Width = 200;
            tbMaterialKey.Text = Mat.Value;
            tbMaterialKey.Visibility = Visibility.Collapsed;
            tbMaterialKey.HorizontalAlignment = HorizontalAlignment.Stretch;
            tbMaterialKey.KeyUp += new KeyEventHandler( this.EditMaterialKey );
            Grid.SetColumn( tbMaterialKey, 1 );
            Row.Children.Add( tbMaterialKey );

            Label LabMaterialKey = new Label();
            LabMaterialKey.Name = "LabMaterialKey";
            LabMaterialKey.Content = Mat.Value;
            LabMaterialKey.HorizontalAlignment = HorizontalAlignment.Stretch;
            Grid.SetColumn( LabMaterialKey, 1 );
            Row.Children.Add( LabMaterialKey );

            this.FaceList.Items.Add( Row );

            return;
        }

        //
        //  Edit Material.
        //

        private void EditMaterial( object sender, KeyEventArgs e )
        {
            // This assumes the TextBox being typed in belongs to the selected row. That holds
            // because TextBoxes are only visible in the selected row.
            Label lb = ElementSearch.FindNamedElement( this.FaceList.SelectedItem as FrameworkElement, "LabMaterial" ) as Label;

            TextBox tb = sender as TextBox;
            // The label is updated on every key, so it already shows the edit when the row is
            // deselected.
            lb.Content = tb.Text;

            // Return moves focus to the name label and leaves the row selected.
            if( e.Key == Key.Return == true )
            {
                ( ElementSearch.FindNamedElement( this.FaceList.SelectedItem as FrameworkElement, "LabMaterial" ) as Label ).Focus();
            }

            return;
        }

        //
        //  Edit MaterialKey.
        //

        private void EditMaterialKey( object sender, KeyEventArgs e )
        {
            Label lb = ElementSearch.FindNamedElement( this.FaceList.SelectedItem as FrameworkElement, "LabMaterialKey" ) as Label;

            TextBox tb = sender as TextBox;
            lb.Content = tb.Text;

            if( e.Key == Key.Return == true )
            {
                // Return on the value clears the selection, which collapses the editors back to
                // labels.
                this.FaceList.SelectedIndex = -1;
            }

            return;
        }

        private void buCancel_Click_1( object sender, RoutedEventArgs e )
        {
            this.bIsValidInput = false;
            this.Close();
            return;
        }

        private void buOk_Click_1( object sender, RoutedEventArgs e )
        {
            // The caller's list is cleared and rebuilt from the rows. A row whose name or value is
            // empty is dropped. If every row is incomplete, the list ends up empty and the dialog
            // reports false.
            m_MatList.Items.Clear();

            foreach( FrameworkElement MatProps2 in this.FaceList.Items )
            {
                NamedItem Mat = new NamedItem
                (
                    ( ElementSearch.FindNamedElement( MatProps2, "txtbMaterial" ) as TextBox ).Text,
                    ( ElementSearch.FindNamedElement( MatProps2, "txtbMaterialKey" ) as TextBox ).Text
                );

                if( Mat.Name != "" && Mat.Value != "" )
                {
                    m_MatList.Items.Add( Mat );
                }
            }

            bIsValidInput = m_MatList.Items.Count > 0;

            this.Close();
            return;
        }

        private void OnAddItem( object sender, RoutedEventArgs e )
        {
            // New rows start with translated placeholder text. That text counts as non-empty, so
            // it is saved if left unchanged.
            this.AddRow( new NamedItem( DocumentManager.Catalog.Translate( "Name" ), DocumentManager.Catalog.Translate( "Value" ) ) );
            return;
        }

        private void OnRemoveItem( object sender, RoutedEventArgs e )
        {
            // SelectedIndex is -1 when nothing is selected, so Remove then does nothing.
            if( this.FaceList.SelectedIndex >= 0 )
            {
                this.FaceList.Items.RemoveAt( this.FaceList.SelectedIndex );
            }

            return;
        }

        private void Window_Loaded( object sender, RoutedEventArgs e )
        {
            // This runs on Loaded so that ActualHeight values have been measured.
            this.AdjustHeight();
            return;
        }

        //
        //  Fit the window to at most ten rows.
        //

        private void AdjustHeight()
        {
            this.InvalidateVisual();

            // OtherHeight is the window height minus the list's star row, i.e. the button bar, the
            // chrome and the margins. For example, 300 - 240 gives 60.
            double OtherHeight = this.ActualHeight - this.LayoutGrid.RowDefinitions[ 0 ].ActualHeight;
            double RowHeight = 8;

            // The row height is measured from the first rendered row. The value 8 only applies
            // when the caller's list is empty.
            if( m_MatList.Items.Count > 0 )
            {
                RowHeight = ( this.FaceList.Items[ 0 ] as Grid ).ActualHeight;
            }

            // With rows 26 high and 12 rows, this gives 60 + 26*10 + 5 + 5 + 3 + 240. Rows beyond
            // ten are reached by scrolling.
            this.Height = OtherHeight
                        + RowHeight * Math.Min( 10, this.FaceList.Items.Count )
                        + this.FaceList.Margin.Top
                        + this.FaceList.Margin.Bottom
                        + 3
                        + this.LayoutGrid.RowDefinitions[ 0 ].ActualHeight;

            if( this.Height != OtherHeight )
            {
                this.Top -= Math.Abs( this.Height - OtherHeight ) / 2;
            }

            return;
        }

        private void Window_Closing( object sender, CancelEventArgs e )
        {
            // DialogResult is set here rather than in the button handlers, so closing by the title
            // bar, Cancel or Escape all report false. OK reports true only if at least one
            // complete entry was kept.
            this.DialogResult = this.bIsValidInput;
        }

        private void Window_SizeChanged_1( object sender, SizeChangedEventArgs e )
        {
            // The 10 matches the list's margin of 5 on the top and 5 on the bottom.
            FaceList.Height = this.LayoutGrid.RowDefinitions[ 0 ].ActualHeight - 10;
        }

        private void FaceList_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            if( this.FaceList.SelectedItem != null )
            {
                ElementSearch.FindNamedElement( this.FaceList.SelectedItem as FrameworkElement, "txtbMaterial" ).Visibility = Visibility.Visible;
                ElementSearch.FindNamedElement( this.FaceList.SelectedItem as FrameworkElement, "txtbMaterialKey" ).Visibility = Visibility.Visible;
                ElementSearch.FindNamedElement( this.FaceList.SelectedItem as FrameworkElement, "LabMaterial" ).Visibility = Visibility.Collapsed;
                ElementSearch.FindNamedElement( this.FaceList.SelectedItem as FrameworkElement, "LabMaterialKey" ).Visibility = Visibility.Collapsed;
            }

            // Every row except the selected one falls back to labels, including the previously
            // selected row.
            foreach( FrameworkElement Row in this.FaceList.Items )
            {
                if( Row == this.FaceList.SelectedItem )
                    continue;

                ElementSearch.FindNamedElement( Row, "txtbMaterial" ).Visibility = Visibility.Collapsed;
                ElementSearch.FindNamedElement( Row, "txtbMaterialKey" ).Visibility = Visibility.Collapsed;
                ElementSearch.FindNamedElement( Row, "LabMaterial" ).Visibility = Visibility.Visible;
                ElementSearch.FindNamedElement( Row, "LabMaterialKey" ).Visibility = Visibility.Visible;
            }

            return;
        }
    }
}
