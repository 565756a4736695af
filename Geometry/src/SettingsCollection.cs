/*
 * Keeps a list of ScriptSession entries that persists to a binary settings file, and adds a small
 * shape element type with pass-through helpers. On construction the collection works out its file
 * paths and moves a legacy settings file into the data directory. Load reads the file into the
 * list and falls back to built-in defaults, and Save rewrites it. ReadItems and WriteItems share
 * one format: an item count followed by each entry's own serialized form. The first collection
 * constructed is published through the static Instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO.Ports;
using System.Drawing;
using System.Media;
using System.Reflection.Emit;
using Microsoft.Scripting.Hosting;
using System.Management;
using System.Windows.Threading;
using System.Runtime;


namespace Geometry {
    [DefaultMember("Item")]
    public class SettingsCollection : List<ScriptSession> {
        /// <summary>
        /// Set only by the first constructor to run, so later collections, including clones, never
        /// replace it.
        /// </summary>
        public static SettingsCollection Instance=null;
		/// <summary>
		/// Target file for Load and Save, fixed once in the constructor.
		/// </summary>
		string settingsPath;

        static SettingsCollection() {
            StringDecoder.Initialize();
        }

        public SettingsCollection() {
            if (Instance == null) Instance = this;

			// If a legacy file exists, it is copied to the new path only when no new file is there
			// yet, so existing data is never overwritten. The legacy file is then deleted in both
			// cases.
			string legacyPath =  PageEnumerator.JoinText(AppPaths.GetLegacyDirectory(), StringDecoder.DecodeString4(978987001), 518, 526);
            settingsPath = PageEnumerator.JoinText(AppPaths.GetDataDirectory(), StringDecoder.DecodeText(1401822728), 382, 374);
            if (ViewportController.FileExists(legacyPath, 761, 683)) {
	            if (!File.Exists(settingsPath)) File.Copy(legacyPath, settingsPath);
	            File.Delete(legacyPath);
	        }
        }

		/// <summary>
        /// 複製ㄧ份相同的對象
        /// </summary>
        /// <returns></returns>
        public SettingsCollection Clone() {
            // This runs the constructor, so a clone repeats the legacy-file check. Each entry is
            // cloned, so editing the copy leaves this list unchanged.
            SettingsCollection copy = new SettingsCollection();
            foreach (ScriptSession op in this) copy.Add(op.Clone());
            return copy;
        }

        /// <summary>
        /// Matches on the entry's Value, not its Name, and returns the first match or null.
        /// </summary>
        public ScriptSession Find(string key) {
            foreach (ScriptSession op in this)
                if (op.Value == key) return op;
            return null;
        }

        /// <summary>
        /// Despite its name, this matches on Name, and returns the first match or null.
        /// </summary>
        public ScriptSession FindByValue(string key) {
            foreach (ScriptSession op in this) 
                if (op.Name == key) return op;
            return null;
        }
		
        /// <summary>
        /// Appends ten fixed entries, each with its value and name set before Add.
        /// </summary>
        private void AddDefaults() {
            ScriptSession entry;

            entry = new ScriptSession(); entry.SetValue(StringDecoder.DecodeText(1401822729)); entry.SetName(StringDecoder.ResolveCachedString(1265197051)); Add(entry);
            entry = new ScriptSession(); entry.SetValue(StringDecoder.DecodeString2(417595597)); entry.SetName(StringDecoder.DecryptString3(871140324)); Add(entry);
            entry = new ScriptSession(); entry.SetValue(StringDecoder.DecodeText(1401822730)); entry.SetName(StringDecoder.ResolveCachedString(1265197048)); Add(entry);
            entry = new ScriptSession(); entry.SetValue(StringDecoder.DecodeString2(417595596)); entry.SetName(StringDecoder.DecryptString3(871140347)); Add(entry);
            entry = new ScriptSession(); entry.SetValue(StringDecoder.DecodeString(1390533180)); entry.SetName(StringDecoder.DecryptString2(920046915)); Add(entry);
            entry = new ScriptSession(); entry.SetValue(StringDecoder.ResolveCachedString(1265197049)); entry.SetName(StringDecoder.DecodeString4(978987000)); Add(entry);
            entry = new ScriptSession(); entry.SetValue(StringDecoder.DecodeText(1401822731)); entry.SetName(StringDecoder.DecodeString(1390533183)); Add(entry);
            entry = new ScriptSession(); entry.SetValue(StringDecoder.DecryptString4(1188681533)); entry.SetName(StringDecoder.ResolveCachedString(1265197054)); Add(entry);
            entry = new ScriptSession(); entry.SetValue(StringDecoder.DecryptString(428062963)); entry.SetName(StringDecoder.DecodeText(1401822732)); Add(entry);
            entry = new ScriptSession(); entry.SetValue(StringDecoder.DecodeString3(1596659271)); entry.SetName(StringDecoder.DecryptString4(1188681532)); Add(entry);
        }
		
		/// <summary>
		/// Items are appended to whatever the list already holds, so calling Load twice duplicates
		/// entries.
		/// </summary>
		public void Load() {
            
            if (ViewportController.FileExists(settingsPath, 875, 825)) {
                try {
                    // A read error is logged and not rethrown. Entries read before the failure
                    // stay in the list.
                    using (FileStream fs = new FileStream(settingsPath, FileMode.Open)) using (BinaryReader reader = new BinaryReader(fs)) this.ReadItems(reader);
                } catch (Exception barr) { FileLogger.Write(new object[] { StringDecoder.DecryptString(428062960) + AxisBuffer.GetExceptionMessage(barr, 249, 133) }); }
            }
            // Defaults apply only when nothing was loaded, whether the file was missing, empty or
            // failed at its first entry.
            if (Count == 0) this.AddDefaults();
        }

        
        /// <summary>
        /// Expects a leading count, then that many entries. A count of zero or less adds nothing.
        /// </summary>
        public void ReadItems(BinaryReader reader) {
            
            int len = MainWindow2.ReadInt(reader, 488, 450);
            
            for (int op = 0; op < len; op++) {
                ScriptSession asd = new ScriptSession();
                asd.Read(reader);
                Add(asd);
            }
        }

        /// <summary>
        /// FileMode.Create truncates an existing file, and errors are logged rather than thrown.
        /// </summary>
        public void Save() {
            try {
                using (FileStream fs = new FileStream(settingsPath, FileMode.Create))
                using (BinaryWriter writer = new BinaryWriter(fs))
                    this.WriteItems(writer);
            } catch (Exception barr) { FileLogger.Write(new object[] { StringDecoder.DecodeString3(1596659320) + AxisBuffer.GetExceptionMessage(barr, 294, 346) }); }
        }

        
        /// <summary>
        /// Writes Count first so ReadItems knows how many entries follow, e.g. 3 then three
        /// entries.
        /// </summary>
        public void WriteItems(BinaryWriter writer) {
            
            IntWriter.WriteInt(writer, Count, 24, 34);
            foreach (ScriptSession item in this) item.Write(writer);
        }


	}

    /// <summary>
    /// Shape element whose display name joins a looked-up label, a separator and the next workbook
    /// id.
    /// </summary>
    public class SettingsHelper : ShapeElement {
        private object[] items;

        static SettingsHelper() {
            StringDecoder.Initialize();
        }

        public SettingsHelper(BufferManager owner)
            : base(owner) {
            state = ChartState.Shortcut;
			name = ShapeBody.JoinThree(DocumentManager.Instance.GetText(StringDecoder.DecodeText(1401822733)), StringDecoder.DecodeText(1401822734), Workbook.NextId().ToString(), 886, 782);
			
        }

        /// <summary>
        /// The copy gets a fresh name and id from the constructor and does not share items.
        /// </summary>
        protected override ShapeElement CreateCopy() { SettingsHelper asd = new SettingsHelper(this.buffers); return asd; }

        /// <summary>
        /// Returns a one-element array holding 1 plus the item count, e.g. null items gives [1] and
        /// three items give [4].
        /// </summary>
        public override int[] GetDisplayOrder() {
            int len = 1;
            
            if (items != null) len += items.Length;
            return new int[] { len };
        }

        /// <summary>
        /// The key arguments do not affect the result; each helper only forwards to the framework
        /// member.
        /// </summary>
        internal static void SetVisible(Control control, bool visible, int key1, int key2) {
            control.Visible = visible;
        }

        internal static Color GetPixelColor(Bitmap bitmap, int x, int y, int key1, int key2) {
            return bitmap.GetPixel(x, y);
        }

        internal static object GetArgument(DoWorkEventArgs args, int key1, int key2) {
            return args.Argument;
        }
		
		
    }
}
