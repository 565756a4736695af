using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Geometry
{
    /// <summary>
    /// Merges the properties of several records, so that only names present on every record are
    /// shown and edited together.
    /// </summary>
    public class DataTable : BaseRecordSource
    {
        List<BaseRecordSource> items;
        int commonCount;
        List<string> commonNames;
        global::Geometry.UndoManager undo;

        public DataTable (global::Geometry.UndoManager  undoManager)
        {
            this.items = new List<BaseRecordSource>();
            commonCount = 0;
            commonNames = new List<string>();
            undo = undoManager;
        }

        public void SetItems(List<BaseRecordSource> sources)
        {
            this.items.Clear();
            this.items.AddRange(sources);
            Rebuild();
        }

        /// <summary>
        /// Counts how many records expose each visible property name. Indices listed by
        /// GetDisplayOrder are skipped.
        /// </summary>
        public void Rebuild()
        {
            commonNames.Clear();
            Dictionary<string, int> a = new Dictionary<string, int>();
            foreach (var it in items)
            {
                int[] index = it.GetDisplayOrder();
                for (int j = 0; j < it.GetPropertyCount(); j++)
                {
                    bool hidden = false;
                    for (int i = 0; i < index.Length; i++)
                    {
                        if (index[i] == j)
                        {
                            hidden = true;
                            break;
                        }
                    }
                    if (!hidden)
                    {
                        if (!a.ContainsKey(it.GetPropertyName(j)))
                        {
                            a[it.GetPropertyName(j)] = 1;
                        }
                        else
                        {
                            a[it.GetPropertyName(j)]++;
                        }
                    }
                }
            }

            foreach (var it in a)
            {
                // A name is common only when its count equals the number of records. With 3
                // records, a name counted 3 times is kept and one counted 2 times is dropped.
                if (it.Value == items.Count)
                {
                    commonNames.Add(it.Key);
                }
            }
            commonCount = commonNames.Count;
        }

        /// <summary>
        /// Sets the value on the first matching property of each record inside one undo batch, so
        /// the whole edit undoes as a single step.
        /// </summary>
        public bool SetField(int index, object value)
        {
            undo.BeginBatch();
            foreach (var it in this.items)
            {
                for (int i = 0; i < it.GetPropertyCount(); i++)
                {
                    if (it.GetPropertyName(i) == commonNames[index])
                    {
                        it.SetProperty(i, value);
                        break;
                    }
                }
            }
            undo.EndBatch();
            // Rebuilds afterwards because the set of visible names can change after an edit.
            Rebuild();
            return false;
        }

        public object GetValue(int index)
        {
            // Reads only the first record, so at least one record must be set. With none, items[0]
            // throws ArgumentOutOfRangeException.
            for (int i = 0; i < this.items[0].GetPropertyCount(); i++)
            {
                if (this.items[0].GetPropertyName(i) == commonNames[index])
                {
                    return this.items[0].GetPropertyValue(i);
                }
            }
            return null;
        }

        public string GetName(int index)
        {
            return commonNames[index];
        }

        public int GetCount()
        {
            return commonCount;
        }

        public bool IsReadOnly()
        {
            return false;
        }

        public FontFamily GetFontFamily(int index)
        {
            return null;
        }

        public int[] GetIndices()
        {
            return new int[] { };
        }

        public virtual int[] GetOffsets()
        {
            return new int[] { };
        }

        bool IFontProvider.SetValue(int index, object value) { return this.SetField(index, value); }
        string IFontProvider.GetLabel(int index) { return this.GetName(index); }
        int[] IFontProvider.GetIndexList() { return this.GetIndices(); }
        int[] IFontProvider.FormatHelper() { return this.GetOffsets(); }

        bool IFontProvider.IsModified() { return this.IsReadOnly(); }
    }
}
