using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using ICSharpCode.AvalonEdit;
using PririTra.Script;

namespace Geometry
{
    public partial class MainWindow2 : Window
    {
        private void RefreshDocument(BaseRecordSource source, bool restore = false)
        {
            if (isDirty3 || isApplying)
                return;

            BaseRecordSource previous = activeScript;
            // When restore is true, the list is rebuilt only if source is already the active
            // object; any other source returns without changing anything.
            if (restore && previous != source)
                return;

            activeScript = source;
            // RebuildRows(-1) clears the rows here, and with a null source the list is then
            // reloaded empty.
            explorerView.RebuildRows(-1);
            if (activeScript != null)
            {
                // Only the first 100 properties are listed; an object with 250 values shows
                // indices 0 to 99.
                int count = Math.Min(activeScript.GetCount(), 100);
                for (int i = 0; i < count; i++)
                    AppendProperty(i);

                int[] pinned = activeScript.GetIndices();
                for (int i = 0; i < pinned.Length; i++)
                    explorerView.PinItem(pinned[i]);

                explorerView.SetPinnedIndices(activeScript.GetFlags());
            }

            explorerView.Reload();
            XmlPostClient.Refresh(searchPanel, 152, 241);

            // With restore, the list is filled from source but activeScript is put back to the
            // object that was active before, so the selection itself does not change.
            if (restore)
                activeScript = previous;
        }

        private void AppendProperty(int index)
        {
            if (index < 0)
                return;

            // BeginUpdate and EndUpdate come in pairs around the item changes; every path through
            // this method reaches EndUpdate.
            AppPaths.BeginUpdate(false);
            object value = activeScript.GetValue(index);
            string label = activeScript.GetLabel(index);
            string text = localizer.Translate(label);

            // Labels of PathShape are numbered from index 4 and those of SplineCurve from index 3,
            // so index 6 shows as 2 on a PathShape and as 3 on a SplineCurve.
            if (activeScript is PathShape)
                text = text.Replace(StringDecoder.DecryptString3(871139850), (index - 4).ToString());
            if (activeScript is SplineCurve)
                text = text.Replace(StringDecoder.DecodeString4(978986744), (index - 3).ToString());

            // Frame and marker options are tested before the value's type, so they take precedence
            // over the type-based item kinds below.
            IOptionDescriber describer = activeScript as IOptionDescriber;
            if (describer != null && describer.IsFrameOption(index))
            {
                explorerView.AddFrameItem(text, value, index);
            }
            else if (describer != null && describer.IsMarkerOption(index))
            {
                explorerView.AddMarkerItem(text, value, index);
            }
            else if (value == null)
            {
                explorerView.AddTextItem(text, StringDecoder.DecryptString(428062858), index);
            }
            else if (value is bool)
            {
                explorerView.AddShapeItem(text, value, index);
            }
            else if (value is string)
            {
                explorerView.AddLinkItem(text, value, index);
            }
            else if (value is Color)
            {
                explorerView.AddImageItem(text, value, index);
            }
            else if (value is Array)
            {
                explorerView.AddBoldItem(text, value, index);
            }
            else if (value is Point3D)
            {
                Point3D point = (Point3D)value;
                // A Point3D shows only X and Y, formatted with CurveGeometry.DefaultLabel; Z is
                // left out of the text.
                string coordinates = string.Concat(point.X.ToString(CurveGeometry.DefaultLabel), StringDecoder.DecryptString(428062857), point.Y.ToString(CurveGeometry.DefaultLabel));
                explorerView.AddLinkItem(text, coordinates, index);
            }
            else if (value is MeshTransformList)
            {
                explorerView.AddGroupItem(text, value, index);
            }
            else
            {
                string formatted = value.ToString();
                // Double and float use CurveGeometry.DefaultLabel instead of plain ToString, so
                // they are shown in the same format as the point coordinates.
                if (value is double)
                    formatted = ((double)value).ToString(CurveGeometry.DefaultLabel);
                else if (value is float)
                    formatted = ((float)value).ToString(CurveGeometry.DefaultLabel);
                explorerView.AddLinkItem(text, formatted, index);
            }

            if (activeScript.HasFill())
            {
                FontFamily font = activeScript.GetFont(index);
                if (font != null)
                    explorerView.SetItemFontFamily(index, font);
            }

            AppPaths.EndUpdate(false);
        }

        private void OnRunCommand(object sender, EventArgs e)
        {
            PathNode node = activeScript as PathNode;
            // When the object's host canvas is locked, the edit is not applied: the rows are
            // rebuilt from the object's current values and a message naming the canvas is logged.
            if (node != null && node.GetHostCanvas().IsLocked())
            {
                AppPaths.BeginUpdate(false);
                explorerView.RebuildRows(0);
                RefreshDocument(activeScript, false);
                AppPaths.EndUpdate(false);
                autoRecoveryService.RefreshView(false);
                object[] message = new object[1];
                message[0] = string.Concat(StringDecoder.DecodeText(1401823005), node.GetHostCanvas().GetName(), StringDecoder.DecryptString3(871139849));
                FileLogger.Write(message);
                return;
            }

            AppPaths.BeginUpdate(false);
            ValueEditor valueEditor = sender as ValueEditor;
            // Invalidate gets the edited row's index and the new value; the bool it returns picks
            // between refreshing one row and rebuilding the whole list.
            bool changed = activeScript.Invalidate(explorerView.IndexOfItem(valueEditor), valueEditor.Value);
            if (changed)
            {
                try
                {
                    // After a change only the edited row is re-added and the fonts are reapplied
                    // to all properties, because a change to one value may change other rows'
                    // fonts.
                    AppendProperty(explorerView.IndexOfItem(valueEditor));
                    if (activeScript.HasFill())
                    {
                        for (int i = 0; i < activeScript.GetCount(); i++)
                        {
                            FontFamily font = activeScript.GetFont(i);
                            if (font != null)
                                explorerView.SetItemFontFamily(i, font);
                        }
                    }
                }
                catch
                {
                }
            }
            else
            {
                // When Invalidate returns false, the rows are rebuilt from the object so the
                // editor does not keep a value the object did not take.
                explorerView.RebuildRows(0);
                RefreshDocument(activeScript, false);
            }

            activeTask.GetController().RefreshView(true);
            AppPaths.EndUpdate(false);
        }

        private void OnShowSettings(object sender, UploadEventArgs e)
        {
            SettingsDialog dialog = new SettingsDialog();
            dialog.Title = StringDecoder.DecryptString4(1188681229);
            dialog.ShowDialog();
        }
    }
}
