/*
 * Keeps a list of ScriptFunction entries and stores it in a binary file in the data folder. The
 * constructor works out that file's path and, if a legacy file exists, moves it into place first;
 * Load then reads count-prefixed entries from the file, and Save writes them back in the same
 * layout. Copy gives an independent list of cloned entries. ThemeVariant is a Shape3D subclass
 * that names itself and reports one index count, alongside static helpers that act only when two
 * integer arguments XOR to a fixed value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Geometry
{
    [DefaultMember("Item")]
    public class ThemeList : List<ScriptFunction>
    {
        // Fields
        public static ThemeList Instance;
        /// <summary>
        /// Set only in the constructor; Load and Save both use this path.
        /// </summary>
        private string filePath;

        // Methods
        public ThemeList()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            // The legacy path is used only during construction: if that file exists, it is copied
            // to filePath unless filePath already exists, and then it is deleted either way. An
            // existing new file therefore wins over the legacy one.
            string fileName = SyntaxColorizer.ConcatStrings(AppInfo.GetLegacyDataFolder(), StringDecoder.DecodeString4(1467998809), 663, 655);
            this.filePath = SyntaxColorizer.ConcatStrings(AppInfo.GetDataFolder(), StringDecoder.DecodeString(540082091), 589, 597);
            if (FileChecker.Exists(fileName, 731, 761))
            {
                if (!File.Exists(this.filePath))
                {
                    File.Copy(fileName, this.filePath);
                }
                File.Delete(fileName);
            }
        }

        public ThemeList Copy()
        {
            // The new list runs the constructor again, so the legacy-file check repeats, but Load
            // is not called; the copy holds only the clones added below.
            ThemeList copy = new ThemeList();
            foreach (ScriptFunction function in this)
            {
                // Each entry is cloned, so editing the copy's entries does not change this list.
                copy.Add(function.Clone());
            }
            return copy;
        }

        [SpecialName]
        public ScriptFunction FindByName(string name)
        {
            foreach (ScriptFunction function in this)
            {
                if (ArcSegment.StringsEqual(function.DisplayName(), name, 778, 888))
                {
                    return function;
                }
            }
            return null;
        }

        public ScriptFunction FindByValue(string value)
        {
            foreach (ScriptFunction function in this)
            {
                if (ArcSegment.StringsEqual(function.Name(), value, 348, 302))
                {
                    return function;
                }
            }
            return null;
        }

        private void CreateDefaults()
        {
            ScriptFunction item = new ScriptFunction();
            item.Name(StringDecoder.DecodeString(540082090));
            item.Signature(StringDecoder.DecodeString6(224054204));
            base.Add(item);
            ScriptFunction second = new ScriptFunction();
            second.Name(StringDecoder.ResolveString(1017064658));
            second.Signature(StringDecoder.DecryptString(1890623731));
            base.Add(second);
            ScriptFunction third = new ScriptFunction();
            third.Name(StringDecoder.DecodeString(540082089));
            third.Signature(StringDecoder.DecodeString6(224054203));
            base.Add(third);
            ScriptFunction fourth = new ScriptFunction();
            fourth.Name(StringDecoder.ResolveString(1017064661));
            fourth.Signature(StringDecoder.DecryptString(1890623728));
            base.Add(fourth);
            ScriptFunction fifth = new ScriptFunction();
            fifth.Name(StringDecoder.Decrypt(957506138));
            fifth.Signature(StringDecoder.DecryptString2(687115588));
            base.Add(fifth);
            item = new ScriptFunction();
            item.Name(StringDecoder.DecodeString6(224054202));
            item.Signature(StringDecoder.DecodeString4(1467998808));
            base.Add(item);
            second = new ScriptFunction();
            second.Name(StringDecoder.DecodeString(540082088));
            second.Signature(StringDecoder.Decrypt(957506133));
            base.Add(second);
            third = new ScriptFunction();
            third.Name(StringDecoder.DecodeString3(1540053420));
            third.Signature(StringDecoder.DecodeString6(224054201));
            base.Add(third);
            ScriptFunction ninth = new ScriptFunction();
            ninth.Name(StringDecoder.DecodeString5(1434660379));
            ninth.Signature(StringDecoder.DecodeString(540082071));
            base.Add(ninth);
            ScriptFunction tenth = new ScriptFunction();
            tenth.Name(StringDecoder.DecodeString2(1906432721));
            tenth.Signature(StringDecoder.DecodeString3(1540053421));
            base.Add(tenth);
        }

        public void Load()
        {
            if (FileChecker.Exists(this.filePath, 287, 317))
            {
                try
                {
                    FileStream fs = new FileStream(this.filePath, FileMode.Open);
                    BinaryReader reader = new BinaryReader(fs);
                    this.ReadEntries(reader);
                    SurfacePlot2.CloseReader(reader, 909, 957);
                    fs.Close();
                }
                catch (Exception ex)
                {
                    Logger2.Log(new object[] { StringDecoder.DecodeString5(1434660372) + ex.Message });
                }
            }
            if (base.Count == 0)
            {
                this.CreateDefaults();
            }
        }

        public void ReadEntries(BinaryReader reader)
        {
            // The stored count sets how many entries are read; a count of zero or below reads
            // nothing.
            int entryCount = Polyline3D.ReadInteger(reader, 540, 520);
            for (int i = 0; i < entryCount; i++)
            {
                ScriptFunction function = new ScriptFunction();
                function.Read(reader);
                this.Add(function);
            }
        }

        public void Save()
        {
            try
            {
                FileStream fs = new FileStream(this.filePath, FileMode.Create);
                BinaryWriter writer = new BinaryWriter(fs);
                this.WriteEntries(writer);
                ItemComparer.CloseWriter(writer, 56, 18);
                fs.Close();
            }
            catch (Exception ex)
            {
                Logger2.Log(new object[] { StringDecoder.DecodeString2(1906432720) + ex.Message });
            }
        }

        public void WriteEntries(BinaryWriter writer)
        {
            // Writes the count first and then each entry, the layout ReadEntries expects; changing
            // this order breaks reading files already saved.
            PrioritizedPlacement.WriteInt(writer, base.Count, 244, 187);
            foreach (ScriptFunction function in this)
            {
                function.Write(writer);
            }
        }
    }

    public class ThemeVariant : Shape3D
    {
        // Methods
        public ThemeVariant(VertexBufferManager manager)
            : base(manager)
        {
            // The name is built from a translated string, a second string and a fresh instance id,
            // so every construction, including one made by Clone, gets a new id.
            this.model = OperationKind.Variant;
            this.name = SplineShape.SelectString(Localizer.Creator.Translate(StringDecoder.DecodeString(540082070)), StringDecoder.DecodeString(540082069), Document2.NextInstanceId().ToString(), 663, 748);
        }

        protected override Shape3D Clone()
        {
            // Only the scene is carried over; the model and name come from the constructor, not
            // from this instance.
            return new ThemeVariant(this.scene);
        }

        public override int[] GetIndices()
        {
            // Returns a one-element array holding one plus the number of primaryValues: a null or
            // empty array gives [1], and three values give [4].
            int number = 1;
            if (this.primaryValues != null)
            {
                if (this.primaryValues.Length > 0)
                {
                    number += this.primaryValues.Length;
                }
            }
            return new int[] { number };
        }

        internal static Color ColorFromCode(int a, int b)
        {
            // Picks a color from a XOR b. For example, a = 1 and b = 0x80 give 0x81, which is Tan.
            // Any other result returns default(Color), which has all channels at zero.
            switch ((a ^ b))
            {
                case 0x7f:
                    {
                        return System.Windows.Media.Colors.Maroon;
                    }
                case 0x80:
                    {
                        return System.Windows.Media.Colors.BurlyWood;
                    }
                case 0x81:
                    {
                        return System.Windows.Media.Colors.Tan;
                    }
                case 130:
                    {
                        return System.Windows.Media.Colors.NavajoWhite;
                    }
                case 0x83:
                    {
                        return System.Windows.Media.Colors.Orange;
                    }
                case 0x84:
                    {
                        return System.Windows.Media.Colors.SteelBlue;
                    }
            }
            return default(Color);
        }
        internal static void ApplyBackground(Panel a, System.Windows.Media.Brush b, int c, int d)
        {
            // The background is set only when c XOR d equals 0x49; otherwise the panel is left
            // unchanged.
            if ((d ^ c) == 0x49)
            {
                a.Background = b;
            }
        }
        internal static void UnhookFocus(System.Windows.UIElement a, RoutedEventHandler b, int c, int d)
        {
            // The handler is removed from GotFocus only when c XOR d equals 0x76; otherwise
            // nothing happens.
            if ((d ^ c) == 0x76)
            {
                a.GotFocus -= b;
            }
        }
    }


}
