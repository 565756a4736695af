/*
 * Keeps named settings in memory as a list of PropertyBag entries, looked up by exact Title match,
 * and reads and writes them to the settings file under the settings lock. Every read through
 * GetValue or GetValueOrDefault adds an entry when the name is missing, so lookups can grow the
 * list, and later Saves persist whatever non-null values those entries hold. The typed getters
 * either cast the stored value or pass it to ValueConverter with a fallback. The first instance
 * constructed is published through the static Instance, and Changed is the notification hook that
 * RaiseChanged fires.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;

namespace Geometry
{
    public partial class PropertyBag2
    {
        /// <summary>
        /// Insertion-ordered and unkeyed, so duplicate titles can coexist; every lookup returns the
        /// first match.
        /// </summary>
        List<PropertyBag> entries;
        public static PropertyBag2 Instance;

        event EventHandler changedHandler;

        public event EventHandler Changed
        {
            add
            {
                EventHandler eventHandler = this.changedHandler;
                while (true)
                {
                    EventHandler eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)System.Delegate.Combine(eventHandler2, value);
                    // CompareExchange installs the combined delegate only if the field still holds
                    // the value read; otherwise it returns the newer handler and the loop
                    // recombines from that, so a concurrent subscribe is not lost.
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.changedHandler, value2, eventHandler2);
                    if (eventHandler == eventHandler2)
                    {
                        break;
                    }
                }
            }
            remove
            {
                EventHandler eventHandler = this.changedHandler;
                while (true)
                {
                    EventHandler eventHandler2 = eventHandler;
                    EventHandler value2 = (EventHandler)System.Delegate.Remove(eventHandler2, value);
                    // Same retry loop as add, applied to removal.
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.changedHandler, value2, eventHandler2);
                    if (eventHandler == eventHandler2)
                    {
                        break;
                    }
                }
            }
        }
        protected void RaiseChanged(string name)
        {
            if (this.changedHandler != null)
            {
                // The entry name, not this instance, is passed as the sender.
                this.changedHandler(name, EventArgs.Empty);
            }
        }

        public PropertyBag2()
        {
            this.entries = new List<PropertyBag>();
            // Only the first instance constructed becomes Instance; later ones never replace it.
            if (PropertyBag2.Instance == null)
            {
                PropertyBag2.Instance = this;
            }
        }
        public bool HasEntry(string name)
        {
            // Linear scan using string ==, which is ordinal and case-sensitive, so "Width" and
            // "width" are different entries.
            using (System.Collections.Generic.List<PropertyBag>.Enumerator enumerator = this.entries.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    PropertyBag current = enumerator.Current;
                    if (current.Title == name)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public void RemoveEntry(string name)
        {
            PropertyBag found = null;
            using (System.Collections.Generic.List<PropertyBag>.Enumerator enumerator = this.entries.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    PropertyBag current = enumerator.Current;
                    if (current.Title == name)
                    {
                        found = current;
                        // The match is only recorded here and removed after the loop, because
                        // removing from a List while enumerating it throws
                        // InvalidOperationException. Only the first matching entry is removed, and
                        // a missing name is ignored.
                        break;
                    }
                }
            }
            if (found != null)
            {
                this.entries.Remove(found);
            }
        }
        public virtual void OnEntryChanged(string name)
        {
        }
        public void SetValue(string name, object value)
        {
            // Overwrites the first matching entry or appends a new one; it does not raise Changed.
            this.GetOrCreateEntry(name).Value = value;
        }
        public object GetValue(string name)
        {
            // A missing name is not an error: a new entry is appended with no value assigned, and
            // that entry stays in the list.
            return this.GetOrCreateEntry(name).Value;
        }
        public int GetInt(string name)
        {
            // 0 is the fallback handed to ValueConverter; the bool and double getters do the same
            // with false and 0.0.
            return ValueConverter.ToInt32(this.GetValue(name), 0);
        }
        public double GetDouble(string name)
        {
            return ValueConverter.ToDouble(this.GetValue(name), 0.0);
        }
        public bool GetBool(string name)
        {
            return ValueConverter.ToBoolean(this.GetValue(name), false);
        }
        public string GetString(string name)
        {
            // Plain cast: a null value gives null, and a non-string value throws
            // InvalidCastException.
            return (string)this.GetValue(name);
        }
        public System.Windows.Media.Color GetColor(string name)
        {
            // Unboxing cast: a stored value that is not a Color throws InvalidCastException.
            return (System.Windows.Media.Color)this.GetValue(name);
        }
        public object GetValueOrDefault(string name, object defaultValue)
        {
            // The default is stored only when the entry is created. For an existing entry, even
            // one holding null, the stored value is returned, and a stored default is written out
            // by a later Save.
            return this.GetOrCreateEntry(name, defaultValue).Value;
        }
        public int GetIntOrDefault(string name, int defaultValue)
        {
            // Unlike GetValueOrDefault, the default only reaches the converter and is never
            // stored, though a missing name still adds an empty entry.
            return ValueConverter.ToInt32(this.GetValue(name), defaultValue);
        }
        public float GetFloat(string name, float defaultValue)
        {
            return ValueConverter.ToSingle(this.GetValue(name), defaultValue);
        }
        public double GetDoubleOrDefault(string name, double defaultValue)
        {
            return ValueConverter.ToDouble(this.GetValue(name), defaultValue);
        }
        public bool GetBoolOrDefault(string name, bool defaultValue)
        {
            return ValueConverter.ToBoolean(this.GetValue(name), defaultValue);
        }
        public string GetStringOrDefault(string name, object defaultValue)
        {
            // Uses GetValueOrDefault, so a missing name stores defaultValue, and it must be a
            // string or the cast throws.
            return (string)this.GetValueOrDefault(name, defaultValue);
        }
        public System.Windows.Media.Color GetColorOrDefault(string name, System.Windows.Media.Color defaultValue)
        {
            return (System.Windows.Media.Color)this.GetValueOrDefault(name, defaultValue);
        }
        public System.DateTime GetDateTime(string name, object defaultValue)
        {
            // As with the string and colour variants, the default is stored on first use and the
            // result is unboxed to DateTime.
            return (System.DateTime)this.GetValueOrDefault(name, defaultValue);
        }
        public int Count
        {
            get
            {
                return this.entries.Count;
            }
        }
        public string NameAt(int index)
        {
            // Index follows insertion order; an index outside 0..Count-1 throws
            // ArgumentOutOfRangeException.
            return this.entries[index].Title;
        }
        public object ValueAt(int index)
        {
            return this.entries[index].Value;
        }
        private PropertyBag GetOrCreateEntry(string name)
        {
            using (System.Collections.Generic.List<PropertyBag>.Enumerator enumerator = this.entries.GetEnumerator())
            {
                PropertyBag current;
                while (enumerator.MoveNext())
                {
                    current = enumerator.Current;
                    if (current.Title == name)
                    {
                        return current;
                    }
                }
            }
            PropertyBag entry = new PropertyBag();
            entry.Title = name;
            this.entries.Add(entry);
            return entry;
        }
        /// <summary>
        /// Same search as the one-argument overload; defaultValue is assigned only to a newly
        /// created entry.
        /// </summary>
        private PropertyBag GetOrCreateEntry(string name, object defaultValue)
        {
            using (System.Collections.Generic.List<PropertyBag>.Enumerator enumerator = this.entries.GetEnumerator())
            {
                PropertyBag current;
                while (enumerator.MoveNext())
                {
                    current = enumerator.Current;
                    if (current.Title == name)
                    {
                        return current;
                    }
                }
            }
            PropertyBag entry = new PropertyBag();
            entry.Title = name;
            entry.Value = defaultValue;
            this.entries.Add(entry);
            return entry;
        }
        public void Load()
        {
            // Entries read here are appended to any already in the list, and an earlier entry with
            // the same title keeps winning lookups.
            AppPaths.AcquireSettingsLock(false);
            try
            {
            DocumentFile document = new DocumentFile();
            // Seeds the user settings file from the default file only when the user file is
            // missing and the default exists; otherwise Open gets whatever is at the path.
            if (!File.Exists(AppPaths.SettingsFilePath()) && File.Exists(AppPaths.DefaultSettingsFilePath()))
            {
                File.Copy(AppPaths.DefaultSettingsFilePath(), AppPaths.SettingsFilePath());
            }
            document.Open(AppPaths.SettingsFilePath());
            // The section sits under a child named by the lower-cased application name.
            MarkupNode section = document.FindChild(AppPaths.ApplicationName().ToLower()).FindChild(StringDecoder.DecodeString2(417595554));
            System.Collections.IEnumerator enumerator = section.GetChildren().GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    MarkupNode node = (MarkupNode)enumerator.Current;
                    // Nodes with no attributes are skipped without creating an entry.
                    if (node.GetAttributes().Count > 0)
                    {
                        PropertyBag entry = new PropertyBag();
                        entry.Load(node);
                        // An entry is kept only if its value is non-null and its text differs from
                        // the string returned by StringDecoder.DecodeText.
                        if (entry.Value != null)
                        {
                            if (entry.Value.ToString() != StringDecoder.DecodeText(1401822842))
                            {
                                this.entries.Add(entry);
                            }
                        }
                    }
                }
            }
            finally
            {
                // A non-generic IEnumerator need not be IDisposable, so disposal depends on this
                // runtime check.
                System.IDisposable disposable = enumerator as System.IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            }
            finally
            {
                // The lock is released even if Open, FindChild or an entry's Load throws.
                AppPaths.ReleaseSettingsLock(false);
            }
        }
        public void Save()
        {
            AppPaths.AcquireSettingsLock(false);
            try
            {
            DocumentFile document = new DocumentFile();
            // Opens the existing file without the default-file copy that Load does, so the file
            // must already exist.
            document.Open(AppPaths.SettingsFilePath());
            MarkupNode section = document.FindChild(AppPaths.ApplicationName().ToLower()).FindChild(StringDecoder.DecodeString3(1596659220));
            // The section is cleared and fully rebuilt, so entries absent from the list disappear
            // from the file.
            section.GetChildren().Clear();
            using (System.Collections.Generic.List<PropertyBag>.Enumerator enumerator = this.entries.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    PropertyBag entry = enumerator.Current;
                    // An entry whose title equals the string from StringDecoder.DecryptString, or
                    // whose value is null, is left out of the file.
                    if (entry.Title != StringDecoder.DecryptString(428062858))
                    {
                        if (entry.Value != null)
                        {
                            // Each kept entry gets a new child element whose name comes from
                            // StringDecoder.DecryptString2, and SaveTo fills it.
                            MarkupNode node = section.GetChildren().AddNamed(StringDecoder.DecryptString2(920046888), SectionKind.Element);
                            entry.SaveTo(node);
                        }
                    }
                }
            }
            // Writes the whole document back to the same path it was read from.
            document.Save(AppPaths.SettingsFilePath());
            }
            finally
            {
                // As in Load, the settings lock is released even if an exception is thrown.
                AppPaths.ReleaseSettingsLock(false);
            }
        }
    }
}
