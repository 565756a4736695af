using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Geometry
{
    public partial class MainWindow4 : Window
    {
        /// <summary>
        /// Fills the property list (detailsPanel) with the properties of source and makes it the
        /// current item. A null source leaves the list empty.
        /// </summary>
        private void ShowScriptTarget(ItemNode source, bool restore = false)
        {
            if (isLoading || isPreviewing)
                return;

            ItemNode previous = currentItem;
            // When restore is true, the list is rebuilt only if source is already the current
            // item; any other source returns without changing anything.
            if (restore && previous != source)
                return;

            currentItem = source;
            // RemoveFrom(-1) clears the rows here, and with a null source the list is then
            // laid out empty.
            detailsPanel.RemoveFrom(-1);
            if (currentItem != null)
            {
                // Only the first 100 properties are listed; an object with 250 values shows
                // indices 0 to 99.
                int count = Math.Min(currentItem.GetVersion(), 100);
                for (int i = 0; i < count; i++)
                    AppendProperty(i);

                int[] hidden = currentItem.GetHiddenIndices();
                for (int i = 0; i < hidden.Length; i++)
                    detailsPanel.HideItem(hidden[i]);

                detailsPanel.SetSelectedIndices(currentItem.GetCodes());
            }

            detailsPanel.RefreshLayout();
            outputPanel2.UpdateLayout();

            // With restore, the list is filled from source but currentItem is put back to the
            // object that was current before, so the selection itself does not change.
            if (restore)
                currentItem = previous;
        }

        private void AppendProperty(int index)
        {
            if (index < 0)
                return;

            // BeginUpdate and EndUpdate come in pairs around the item changes; every path through
            // this method reaches EndUpdate.
            AppPaths.BeginUpdate(false);
            object value = currentItem.GetParameter(index);
            string label = currentItem.GetParameterName(index);
            string text = documentManager.Translate(label);

            // Labels of PolylineShape are numbered from index 4 and those of SplineCurve from
            // index 3, so index 6 shows as 2 on a PolylineShape and as 3 on a SplineCurve.
            if (currentItem is PolylineShape)
                text = text.Replace(StringDecoder.DecryptString3(871139850), (index - 4).ToString());
            if (currentItem is SplineCurve)
                text = text.Replace(StringDecoder.DecodeString4(978986744), (index - 3).ToString());

            // File and folder options are tested before the value's type, so they take precedence
            // over the type-based rows below.
            IOptionDescriber describer = currentItem as IOptionDescriber;
            if (describer != null && describer.IsFrameOption(index))
            {
                detailsPanel.AddColorProperty(text, value, index);
            }
            else if (describer != null && describer.IsMarkerOption(index))
            {
                detailsPanel.AddDateProperty(text, value, index);
            }
            else if (value == null)
            {
                detailsPanel.AddProperty(text, StringDecoder.DecryptString(428062858), index);
            }
            else if (value is bool)
            {
                detailsPanel.AddTextProperty(text, value, index);
            }
            else if (value is string)
            {
                detailsPanel.AddChoiceProperty(text, value, index);
            }
            else if (value is Color)
            {
                detailsPanel.AddNumberProperty(text, value, index);
            }
            else if (value is Array)
            {
                detailsPanel.AddGroupProperty(text, value, index);
            }
            else if (value is Point3D)
            {
                Point3D point = (Point3D)value;
                // A Point3D shows only X and Y, formatted with CurveMath.NumberFormat; Z is left
                // out of the text.
                string coordinates = string.Concat(point.X.ToString(CurveMath.NumberFormat), StringDecoder.DecryptString(428062857), point.Y.ToString(CurveMath.NumberFormat));
                detailsPanel.AddChoiceProperty(text, coordinates, index);
            }
            else
            {
                string formatted = value.ToString();
                // Double and float use CurveMath.NumberFormat instead of plain ToString, so they
                // are shown in the same format as the point coordinates.
                if (value is double)
                    formatted = ((double)value).ToString(CurveMath.NumberFormat);
                else if (value is float)
                    formatted = ((float)value).ToString(CurveMath.NumberFormat);
                detailsPanel.AddChoiceProperty(text, formatted, index);
            }

            if (currentItem.HasFontFamilies())
            {
                FontFamily font = currentItem.GetFontFamily(index);
                if (font != null)
                    detailsPanel.SetItemFontFamily(index, font);
            }

            AppPaths.EndUpdate(false);
        }

        private void OnRunCommand(object sender, EventArgs e)
        {
            Shape2 node = currentItem as Shape2;
            // When the shape's layer is locked, the edit is not applied: the rows are rebuilt
            // from the shape's current values and a message naming the layer is logged.
            if (node != null && node.Renderer().GetIsLocked())
            {
                AppPaths.BeginUpdate(false);
                detailsPanel.RemoveFrom(0);
                ShowScriptTarget(currentItem, false);
                AppPaths.EndUpdate(false);
                activeDocument.RefreshView();
                object[] message = new object[1];
                message[0] = string.Concat(StringDecoder.DecodeText(1401823005), node.Renderer().GetName(), StringDecoder.DecryptString3(871139849));
                Logger.Write(message);
                return;
            }

            AppPaths.BeginUpdate(false);
            EditorBase valueEditor = sender as EditorBase;
            // SetParameter gets the edited row's index and the new value; the bool it returns
            // picks between refreshing one row and rebuilding the whole list.
            bool changed = currentItem.SetParameter(detailsPanel.IndexOfItem(valueEditor), valueEditor.GetValue());
            if (changed)
            {
                try
                {
                    // After a change only the edited row is re-added and the fonts are reapplied
                    // to all properties, because a change to one value may change other rows'
                    // fonts.
                    AppendProperty(detailsPanel.IndexOfItem(valueEditor));
                    if (currentItem.HasFontFamilies())
                    {
                        for (int i = 0; i < currentItem.GetVersion(); i++)
                        {
                            FontFamily font = currentItem.GetFontFamily(i);
                            if (font != null)
                                detailsPanel.SetItemFontFamily(i, font);
                        }
                    }
                }
                catch
                {
                }
            }
            else
            {
                // When SetParameter returns false, the rows are rebuilt from the object so the
                // editor does not keep a value the object did not take.
                detailsPanel.RemoveFrom(0);
                ShowScriptTarget(currentItem, false);
            }

            activeDocument.RefreshView();
            AppPaths.EndUpdate(false);
        }
    }
}
