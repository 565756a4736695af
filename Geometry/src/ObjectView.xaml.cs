/*
 * Shows two record sources side by side in a dialog and highlights every property index whose
 * values differ. The constructor fills each pane through SetSelset, which stores the current
 * source and pane in shared fields that DrawItem then reads for every row. After both panes are
 * filled, the constructor compares values index by index and colours the differing rows in both
 * panes. Scrolling either pane moves the other to the same first row, so matched rows stay
 * aligned. Window position, width, column width and pane viewport sizes are read from PropertyBag2
 * on load and written back under the same keys on closing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using TORVITRO;

namespace Geometry
{
    /// <summary>
    /// ObjectView.xaml の相互作用ロジック
    /// </summary>
    public partial class CompareWindow
    {
        private BaseRecordSource selset1;
        private BaseRecordSource selset2;
        /// <summary>
        /// Source and pane being filled right now; SetSelset sets both before calling DrawItem,
        /// which reads them for each row.
        /// </summary>
        private BaseRecordSource targetSS;
        private PageStrip targetList;
        public CompareWindow(BaseRecordSource selset1, BaseRecordSource selset2,string title="")
        {
            InitializeComponent();
            DocumentManager.Instance.AddSaved(new EventHandler(Ins_LanguageChanged));
            DispText();

            // Both fields must be assigned before SetSelset runs, because it picks LeftPane only
            // when its argument is the stored selset1.
            this.selset1 = selset1;
            this.selset2 = selset2;
            SetSelset(selset1);
            SetSelset(selset2);
            List<int> diffList=new List<int>();
            // Rows are matched by position: each index counted on selset1 is read from both
            // sources at the same index.
            for (int i = 0; i < selset1.GetPropertyCount(); i++)
            {
                object v1 = selset1.GetPropertyValue(i);
                object v2 = selset2.GetPropertyValue(i);
                // If either value is null, they count as alike only when both are null; otherwise
                // their runtime types must match. For example, null against "a" is flagged at
                // once, while null against null reaches Equals and is not flagged.
                if (v1 == null || v2 == null ? v1 == v2 : v1.GetType() == v2.GetType())
                {
                    // Arrays are compared by their first element only, and an empty array counts
                    // as null, so {1,2} against {1,3} is not flagged.
                    if (v1 is Array)
                    {
                        v1 = ((Array)v1).Length > 0 ? ((Array)v1).GetValue(0) : null;
                        v2 = ((Array)v2).Length > 0 ? ((Array)v2).GetValue(0) : null;
                    }
                    if (!object.Equals(v1, v2))
                        diffList.Add(i);
                }
                else
                    diffList.Add(i);
            }
            // Each flagged index gets an accent brush in both panes so the difference shows on
            // either side.
            foreach (int index in diffList)
            {
                LeftPane.SetItemBrush(index, InputDialog2.GetAccentBrush(688, 699));
                RightPane.SetItemBrush(index, InputDialog2.GetAccentBrush(435, 440));
            }
            LeftPane.SetActive(true);
            RightPane.SetActive(true);
            // Each pane copies the other's first visible index, keeping rows with the same index
            // side by side.
            LeftPane.AddLayoutChangedHandler(new EventHandler(objListView1_SCrollChanged));
            RightPane.AddLayoutChangedHandler(new EventHandler(objListView2_SCrollChanged));
            CaptionLabel.Content = title;
        }

        void objListView1_SCrollChanged(object sender, EventArgs e)
        {
            RightPane.SetFirstVisibleIndex(LeftPane.GetFirstVisibleIndex());
        }

        void objListView2_SCrollChanged(object sender, EventArgs e)
        {
            LeftPane.SetFirstVisibleIndex(RightPane.GetFirstVisibleIndex());
        }

        void Ins_LanguageChanged(object sender, EventArgs e)
        {
            DispText();
        }

        private void DispText()
        {
            OkButton.Content = DocumentManager.Instance.Translate("IDOK");
            CancelButton.Content = DocumentManager.Instance.Translate("IDCANCEL");
            TitleLabel.Content = DocumentManager.Instance.Translate("IDS_Object1");
            StatusLabel.Content = DocumentManager.Instance.Translate("IDS_Object2");
        }

        private void SetSelset(BaseRecordSource selset)
        {
            targetSS = selset;
            targetList = selset == this.selset1 ? LeftPane : RightPane;
            if (targetSS == null)
            {
                // A null source gets RebuildRows(-1) and no items are drawn.
                targetList.RebuildRows(-1);
            }
            else
            {
                targetList.RebuildRows(targetSS.GetPropertyCount());
                int cnt = targetSS.GetPropertyCount();
                int seqcnt = 0;
                while (seqcnt < cnt)
                    DrawItem(seqcnt++);
            }
            targetList.Reload();
        }

        private void DrawItem(int index)
        {
            // BeginUpdate and EndUpdate bracket the work for one row.
            AppPaths.BeginUpdate(false);
            object v=targetSS.GetPropertyValue(index);
            string pn = targetSS.GetPropertyName(index);
            // Every "*" in the translated name is replaced by the row index, so a name translated
            // as "Point *" at index 3 shows as "Point 3".
            string header = DocumentManager.Instance.Translate(pn).Replace("*", index.ToString());
            // The runtime type chooses the kind of row: bool, string, Color, Array and Point3D
            // each have their own branch, and any other value is shown through ToString.
            if (v == null)
                targetList.AddTextItem(header, "null", index);
            else if (v is bool)
                targetList.AddShapeItem(header, v, index);
            else if (v is string)
                targetList.AddLinkItem(header, v, index);
            else if (v is System.Windows.Media.Color)
                targetList.AddImageItem(header, v, index);
            else if (v is Array)
                targetList.AddBoldItem(header, v, index);
            else if (v is System.Windows.Media.Media3D.Point3D)
            {
                string cstr = v.ToString();
                // This drops the text after the last separator, so a point printed as "1,2,3" is
                // shown as "1,2".
                cstr = cstr.Remove(cstr.LastIndexOf(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.StartsWith(",") ? ';' : ','));
                targetList.AddLinkItem(header, cstr, index);
            }
            else if( v != null )
                targetList.AddLinkItem(header, v.ToString(), index);
            // A font is applied only when the source reports font families and returns one for
            // this index.
            if (targetSS.HasFontFamily())
            {
                FontFamily fm = targetSS.GetFontFamily(index);
                if (fm != null)
                    targetList.SetItemFontFamily(index, fm);
            }
            AppPaths.EndUpdate(false);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.RightPane.Background = this.LeftPane.Background;
            this.Left = PropertyBag2.Instance.GetDoubleOrDefault("ObjectViewLeft", this.Left);
            this.Top = PropertyBag2.Instance.GetDoubleOrDefault("ObjectViewTop", this.Top);
            this.Width = PropertyBag2.Instance.GetDoubleOrDefault("ObjectViewWidth", this.Width);
            // The saved column width is used if present; a width larger than the window is
            // replaced by 300.
            LayoutGrid.ColumnDefinitions[0].Width = new GridLength(PropertyBag2.Instance.GetDoubleOrDefault("ObjectViewColumnWidth", LayoutGrid.ColumnDefinitions[0].ActualWidth));
            GridLength width = LayoutGrid.ColumnDefinitions[0].Width;
            if (width.Value > this.Width)
                LayoutGrid.ColumnDefinitions[0].Width = new GridLength(300);
            this.LeftPane.ViewportSize = PropertyBag2.Instance.GetDoubleOrDefault("ObjectViewWidth1", LeftPane.ViewportSize);
            this.RightPane.ViewportSize = PropertyBag2.Instance.GetDoubleOrDefault("ObjectViewWidth2", RightPane.ViewportSize);
            // Height is the window's chrome (current height minus the list row) plus room for at
            // most 20 rows; targetList here is the pane filled last by the constructor. With 30
            // visible rows of height 20, cnt is 20 and the list area is 400 plus margins plus 15.
            double height = this.ActualHeight - this.LayoutGrid.RowDefinitions[1].ActualHeight;
            int cnt = Math.Min(this.targetList.GetVisibleCount(), 20);
            this.Height = height + this.LeftPane.GetRowHeight() * cnt + LeftPane.Margin.Top + LeftPane.Margin.Bottom + 15;
            this.LeftPane.Reload();
            this.RightPane.Reload();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Keys match those read in Window_Loaded; the column saves its actual rendered width.
            PropertyBag2.Instance.SetValue("ObjectViewLeft", this.Left);
            PropertyBag2.Instance.SetValue("ObjectViewTop", this.Top);
            PropertyBag2.Instance.SetValue("ObjectViewWidth", this.Width);
            PropertyBag2.Instance.SetValue("ObjectViewColumnWidth", LayoutGrid.ColumnDefinitions[0].ActualWidth);
            PropertyBag2.Instance.SetValue("ObjectViewWidth1", this.LeftPane.ViewportSize);
            PropertyBag2.Instance.SetValue("ObjectViewWidth2", this.RightPane.ViewportSize);
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult tells the caller whether the dialog ended through OK or Cancel.
            this.DialogResult = true;
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        internal static void CopyListTo(ArrayList list, Array destination, int index, int key1, int key2)
        {
            list.CopyTo(destination, index);
        }

        /// <summary>
        /// The Vector is passed by ref, so the struct is not copied for the call; only its Y
        /// component is returned.
        /// </summary>
        internal static double GetVectorY(ref Vector vector, int key1, int key2)
        {
            return vector.Y;
        }

        internal static string GetFontSource(FontFamily fontFamily, int key1, int key2)
        {
            return fontFamily.Source;
        }

    }
}
