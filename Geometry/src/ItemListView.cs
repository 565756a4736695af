using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using WinForms = System.Windows.Forms;
using Microsoft.Win32;
using SlimDX;
using AvalonDock;
using ICSharpCode.AvalonEdit;
using Assimp.ManagedAssimp;
using System.Xml.Serialization;
using System.Windows.Media.Media3D;
namespace Geometry
{
    public class ItemListView : ItemNode
    {
        private List<ItemNode> items;
        private int count;
        private List<string> names;
        private UndoManager undoManager;
        public ItemListView(UndoManager undoManager)
        {
            this.items = new List<ItemNode>();
            this.count = 0;
            this.names = new List<string>();
            this.undoManager = undoManager;
        }

        public void SetItems(List<ItemNode> items)
        {
            this.items.Clear();
            this.items.AddRange(items);
            this.RebuildNames();
        }

        public void RebuildNames()
        {
            this.names.Clear();
            //first, find duplicated
            Dictionary<string, int> strToCount = new Dictionary<string, int>();
            foreach (ItemNode tc in this.items)
            {
                int[] cols = tc.GetIndices();
                for (int i = 0; i < tc.GetCount(); i++)
                {
                    bool isHit = false;
                    for (int j = 0; j < cols.Length; j++)
                    {
                        if (cols[j] == i)
                        {
                            isHit = true;
                            break;
                        }
                    }
                    if (isHit)
                        continue;

                    if(strToCount.ContainsKey(tc.GetName(i)))
                    {
                        strToCount[tc.GetName(i)] += 1;
                    }
                    else
                    {
                        strToCount[tc.GetName(i)] = 1;
                    }
                }
            }
            foreach (KeyValuePair<string, int> it in strToCount)
            {
                if (it.Value == items.Count)
                    names.Add(it.Key);
            }

            count = names.Count;
        }

        public bool SetValueAt(int index, object value)
        {
            this.undoManager.BeginGroup();
            foreach (ItemNode node in items)
            {
                for (int i = 0; i < node.GetCount(); i++)
                {
                    if (MeshBuilder.StringEquals(node.GetName(i), names[index], 509, 470))
                    {
                        node.SetValueAt(i, value);
                        break;
                    }
                }
            }
            this.undoManager.EndGroup();
            this.RebuildNames();
            return false;
        }

        public object GetValue(int index)
        {
            for (int i = 0; i < items[0].GetCount(); ++i)
            {
                if (MeshBuilder.StringEquals(this.items[0].GetName(i), names[index], 486, 461))
                    return this.items[0].GetValue(i);
            }
            return null;
        }

        public string GetName(int index)
        {
            return names[index];
        }

        public int GetCount()
        {
            return count;
        }

        public bool IsExpanded()
        {
            return false;
        }

        public System.Windows.Media.FontFamily GetFontFamily(int index)
        {
            return null;
        }
		
		public int[] GetIndices()
        {
            return new int[]{};
        }

        public virtual int[] GetHiddenIndices()
        {
            return new int[]{};
        }

        internal static void WriteValue(BinaryWriter writer, int value, int keyA, int keyB)
        {
            writer.Write(value);
        }

        internal static Node GetRootNode(Scene scene, int keyA, int keyB)
        {
            return scene.getRootNode();
        }

        internal static void SetDepth(ref System.Windows.Media.Media3D.Point3D point, double depth, int keyA, int keyB)
        {
            point.Z = depth;
        }

        internal static ManagedContent GetActiveDocument(DockingManager manager, int keyA, int keyB)
        {
            return manager.ActiveDocument;
        }

        // The property-source slots, filled by the list's own members: the hidden rows and the rows
        // to select.

        bool IFontProvider.SetValue(int index, object value) { return this.SetValueAt(index, value); }

        string IFontProvider.GetLabel(int index) { return this.GetName(index); }

        bool IFontProvider.IsModified() { return this.IsExpanded(); }

        int[] IFontProvider.GetIndexList() { return this.GetHiddenIndices(); }

        int[] IFontProvider.FormatHelper() { return this.GetIndices(); }
    }

    public class DefaultItemSet : FontFactory, ItemNode, IValueProvider
    {
        public DefaultItemSet()
        {
            FontFactory store = FontFactory.Api;
            for (int index = 0; index < 10; ++index)
                base.SetSetting(CuboidModel.Concat(StringDecoder.Decode(1825513823), (index + 1).ToString(), 509, 406), FontFactory.Api.GetSetting(CuboidModel.Concat(StringDecoder.ResolveString(1296867324), (index + 1).ToString(), 486, 397)));
        }

        public void RegisterEntries()
        {
            for (int index = 0; index < 10; ++index)
                FontFactory.Api.SetSetting(CuboidModel.Concat(StringDecoder.DecodeString2(673209776), (index + 1).ToString(), 306, 345), this.ReadSetting(CuboidModel.Concat(StringDecoder.DecodeString5(1122166370), (index + 1).ToString(), 231, 140)));
        }

        public virtual int[] GetIndices()
        {
            return new int[]{};
        }

        public virtual int[] GetHiddenIndices()
        {
            return new int[]{};
        }

        public bool IsItemHidden(int index)
        {
            return false;
        }

        public bool IsItemDisabled(int index)
        {
            return false;
        }

        public virtual bool SetValueAt(int index, object value)
        {
            this.SetSetting(CuboidModel.Concat(StringDecoder.Decode(1825513823), (index + 1).ToString(), 830, 853), DelegateRemover.ToStoredValue(value));
            return true;
        }

        public virtual object GetValue(int index)
        {
            return this.GetSetting(CuboidModel.Concat(StringDecoder.DecodeString3(1419167410), (index + 1).ToString(), 330, 289));
        }

        public virtual string GetName(int index)
        {
            return SyntaxColorizer.JoinThree(Localizer.ResourceLookup.GetText(StringDecoder.ResolveString(1296866995)), StringDecoder.ResolveString(1296866841), (index + 1).ToString(), 798, 770);
        }

        public virtual int GetCount()
        {
            return 10;
        }

        public virtual bool IsExpanded()
        {
            return false;
        }

        public virtual System.Windows.Media.FontFamily GetFontFamily(int index)
        {
            return null;
        }

        internal static void RemoveCheckedHandler(ToggleButton button, RoutedEventHandler handler, int keyA, int keyB)
        {
            button.Checked -= handler;
        }

        bool IFontProvider.SetValue(int index, object value) { return this.SetValueAt(index, value); }
        string IFontProvider.GetLabel(int index) { return this.GetName(index); }
        bool IFontProvider.IsModified() { return this.IsExpanded(); }
        int[] IFontProvider.GetIndexList() { return this.GetIndices(); }
        int[] IFontProvider.FormatHelper() { return this.GetHiddenIndices(); }
        bool IValueProvider.IsHidden(int index) { return this.IsItemHidden(index); }
        bool IValueProvider.IsReadOnly(int index) { return this.IsItemDisabled(index); }
    }

    public class AlternateItemSet : FontFactory, ItemNode, IValueProvider
    {
        public AlternateItemSet()
        {
            FontFactory store = FontFactory.Api;
            for (int index = 0; index < 10; ++index)
                base.SetSetting(CuboidModel.Concat(StringDecoder.Decode(1825513822), (index + 1).ToString(), 876, 775), FontFactory.Api.GetSetting(CuboidModel.Concat(StringDecoder.ResolveString(1296867267), (index + 1).ToString(), 173, 198)));
        }

        public void RegisterEntries()
        {
            for (int index = 0; index < 10; ++index)
                FontFactory.Api.SetSetting(CuboidModel.Concat(StringDecoder.DecodeString2(673209779), (index + 1).ToString(), 494, 389), this.ReadSetting(CuboidModel.Concat(StringDecoder.DecodeString5(1122166612), (index + 1).ToString(), 656, 763)));
        }

        public virtual int[] GetIndices()
        {
            return new int[]{};
        }
		
		public virtual int[] GetHiddenIndices()
        {
            return new int[]{};
        }

        public bool IsItemHidden(int index)
        {
            return false;
        }

        public bool IsItemDisabled(int index)
        {
            return false;
        }

        public virtual bool SetValueAt(int index, object value)
        {
            this.SetSetting(CuboidModel.Concat(StringDecoder.Decode(1825513822), (index + 1).ToString(), 35, 72), DelegateRemover.ToStoredValue(value));
            return true;
        }

        public virtual object GetValue(int index)
        {
            return this.GetSetting(CuboidModel.Concat(StringDecoder.DecodeString3(1419167565), (index + 1).ToString(), 312, 339));
        }

        public virtual string GetName(int index)
        {
            return SyntaxColorizer.JoinThree(Localizer.ResourceLookup.GetText(StringDecoder.ResolveString(1296866995)), StringDecoder.ResolveString(1296866841), (index + 1).ToString(), 971, 983);
        }

        public virtual int GetCount()
        {
            return 10;
        }

        public virtual bool IsExpanded()
        {
            return false;
        }

        public virtual System.Windows.Media.FontFamily GetFontFamily(int index)
        {
            return null;
        }

        internal static string[] FindFiles(string path, string pattern, int keyA, int keyB)
        {
            return Directory.GetFiles(path, pattern);
        }

        internal static double ApplyMathFunction(double value, int selectorA, int selectorB)
        {
            switch (selectorB ^ selectorA)
            {
                case 92:
                    return Math.Tan(value);
                case 93:
                    return Math.Atan(value);
                default:
                    return Math.Ceiling(value);
            }
        }

        internal static Process FindProcessById(int processId, int keyA, int keyB)
        {
            return Process.GetProcessById(processId);
        }

        bool IFontProvider.SetValue(int index, object value) { return this.SetValueAt(index, value); }
        string IFontProvider.GetLabel(int index) { return this.GetName(index); }
        bool IFontProvider.IsModified() { return this.IsExpanded(); }
        int[] IFontProvider.GetIndexList() { return this.GetIndices(); }
        int[] IFontProvider.FormatHelper() { return this.GetHiddenIndices(); }
        bool IValueProvider.IsHidden(int index) { return this.IsItemHidden(index); }
        bool IValueProvider.IsReadOnly(int index) { return this.IsItemDisabled(index); }
    }
}
