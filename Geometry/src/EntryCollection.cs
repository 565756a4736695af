/*
 * Holds a list of OperationList entries, keeps their Context tied to one shared Document2, raises
 * events when entries are added or removed, and saves or loads entries in a binary stream. The
 * Options setter pushes the context to items already present, and AddEntry sets it on new ones.
 * WriteEntries writes a count and then each entry, which is the layout ReadEntries reads back.
 * ReadEntries builds each entry against Source, so Source must be set first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net;
using SlimDX;

namespace Geometry
{
    public class EntryCollection : List<OperationList>
    {
        /// <summary>
        /// Stays null until the write-only Source setter runs, and ReadEntries uses it without a
        /// check.
        /// </summary>
        private Workbook source = null;
        private Document2 options;

        public event OperationListEventHandler ItemAdded;
        public event OperationListEventHandler ItemRemoved;

        public Document2 Options
        {
            set
            {
                this.options = value;
                foreach (OperationList item in this)
                    item.Context = value;
            }
        }

        public Workbook Source
        {
            set
            {
                this.source = value;
            }
        }

        /// <summary>
        /// Scans in list order with ordinal, case-sensitive ==, so the first of any duplicate names
        /// wins; returns null when nothing matches.
        /// </summary>
        public OperationList this[string name]
        {
            get
            {
                //get an item by its name.
                foreach (OperationList item in this)
                    if (item.Name() == name)
                        return item;
                return null;
            }
        }

        public OperationList FindByName(string name)
        {
            return this[name];
        }

        public bool ContainsName(string name)
		{
			foreach (OperationList item in this)
				if (item.Name() == name)
					return true;
			return false;
		}

        protected virtual void OnItemAdded(OperationList item)
        {
            // The null check lets events be raised safely when there are no subscribers.
            if (this.ItemAdded != null)
            {
                this.ItemAdded(this, item);
            }
        }

        protected virtual void OnItemRemoved(OperationList item)
        {
            if (this.ItemRemoved != null)
            {
                this.ItemRemoved(this, item);
            }
        }

        public void AddEntry(OperationList item)
        {
            //add object to the list
			item.Context = this.options;
			// Context is assigned before Add and the event, so handlers see a configured item.
			Add(item);
			this.OnItemAdded(item);
        }

		public void RemoveEntry(OperationList item)
		{
            //remove object from the list
			Remove(item);
			item.ClearOperations();
			item.Dispose();
            // Handlers receive an item that is already cleared and disposed.
            this.OnItemRemoved(item);
		}

        public override string ToString()
        {
            //get string with all object names
            string result = StringDecoder.DecryptString4(1188681552);
            foreach (OperationList item in this)
            {
                result = ShapeBody.JoinThree(result, item.Name(), StringDecoder.DecryptString4(1188681675), 644, 764);
            }
            return result;
        }

        public void CloseEntries()
        {
            //reset all items
            foreach (OperationList item in this)
                item.RefreshAll();
            // Every item is refreshed before any item is reset.
            foreach (OperationList item in this)
                item.ResetItems();
        }

        public void ReadEntries(BinaryReader reader, Document2 options)
        {
            //read from file
            int count = MainWindow2.ReadInt(reader, 134, 172);
            // Only the current first entry's name is passed, and only when the list is not empty.
            if (Count > 0)
                this.source.ReloadSheets(this[0].Name());
            this.options = options;
            for (int i = 0; i < count; i++)
            {
                OperationList item = new OperationList(this.source, StringDecoder.DecryptString4(1188681552));
                item.Load(reader, options);
                // Entries go to source rather than through AddEntry, so this method raises no
                // ItemAdded.
                this.source.AddSheet(item);
                item.NotifyAll();
            }
        }

        public void WriteEntries(BinaryWriter writer)
        {
            //write to file
            writer.Write(base.Count);
            foreach (OperationList item in this)
                item.Save(writer);
        }

        internal static string FormatSingle(ref float value, string format, int key1, int key2)
        {
            return value.ToString(format);
        }

        internal static string GetFileName(FileSystemInfo info, int key1, int key2)
        {
            return info.Name;
        }

        internal static void SetProxyCredentials(WebProxy proxy, ICredentials credentials, int key1, int key2)
        {
            proxy.Credentials = credentials;
        }

        internal static void SetPortStopBits(SerialPort port, StopBits stopBits, int key1, int key2)
        {
            port.StopBits = stopBits;
        }

        internal static void ClosePort(SerialPort port, int key1, int key2)
        {
            port.Close();
        }
    }
}
