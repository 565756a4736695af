/*
 * Wraps a user script so the host can query it as a language provider. The constructor only stores
 * the path and script and subscribes to UI language changes. Initialize2, which the Script setter
 * also runs, reads and executes the source, creates the script instance and caches the name,
 * extension, identifier, indent size, comment prefix, encoding and flags. After that, each query
 * method calls one member on the shared instance and turns a null result or an exception into a
 * fixed fallback. Settings are addressed by index: they are restored from a settings store during
 * Initialize2 and written back after each TryInvoke. The IFontProvider members forward to those
 * indexed methods.
 */
using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using Microsoft.Scripting;
namespace Geometry {
    /// <summary>
    /// Adapts a user script to the LanguageProvider surface. Every script-backed query catches the
    /// script's exceptions, logs them through ReportError and returns a fallback value, so a faulty
    /// script degrades output instead of throwing into the host.
    /// </summary>
    public class ScriptPage : LanguageProvider, IPathElement, IEditable2 {
        /// <summary>
        /// Path given to the constructor or to SetSource. Initialize2 reads the source from it and
        /// derives languageName from it, and both Source and IEditable2.GetFilePath return it.
        /// </summary>
        string sourcePath;
        /// <summary>
        /// Script engine object passed with instance to every member call. Assigning through the
        /// Script property re-initializes the page, while the constructor assigns it without doing
        /// so.
        /// </summary>
        TORVITRO.Script.Script script;
        /// <summary>
        /// Derived from sourcePath in Initialize2 and used as the prefix of every stored settings
        /// key, so renaming the script file changes which stored values are found.
        /// </summary>
        string languageName;
        /// <summary>
        /// Starts with the fixed value set in the constructor. Initialize2 replaces it with the
        /// script's value, or with a different fixed value if that call fails.
        /// </summary>
        string commentPrefix;
        /// <summary>
        /// Script object created in Initialize2 and shared by every query. It stays null until a
        /// load gets past the error check, and a later load that fails before instantiation leaves
        /// the previous object in place.
        /// </summary>
        object instance;
        /// <summary>
        /// Set in Initialize2 and set again on every language change. ReportError puts it into each
        /// message to identify the script.
        /// </summary>
        string fileExtension;
        /// <summary>
        /// Holds what ReadSource returns for sourcePath; that value is what gets executed, and
        /// FilePath returns it.
        /// </summary>
        string filePath;
        /// <summary>
        /// Read once per Initialize2, after the current UI language has been sent to the script;
        /// language changes do not refresh it.
        /// </summary>
        string identifier;
        /// <summary>
        /// True only while LoadStoredValues is running; StoreValues does nothing while it is set.
        /// </summary>
        bool loading;
        /// <summary>
        /// Both flags start false and change only when the script returns a bool for them.
        /// </summary>
        bool caseSensitive;
        bool debugging;
        /// <summary>
        /// Stays null until Initialize2 reaches the encoding step. After a failure in that step it
        /// holds the default encoding.
        /// </summary>
        System.Text.Encoding encoding;
        /// <summary>
        /// Taken from GetCount, so it is 6 whenever the script does not supply an int.
        /// </summary>
        int indentSize;
        /// <summary>
        /// Set true by the constructor and at the start of each Initialize2, and cleared by a
        /// script error, an encoding failure or any uncaught failure during initialization.
        /// </summary>
        bool supported;
        [System.Runtime.CompilerServices.SpecialName]
        public override string GetLanguageName() {
            return this.languageName;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public override string GetFileExtension() {
            return this.fileExtension;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public override string GetCommentPrefix() {
            return this.commentPrefix;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public string Identifier() {
            return identifier;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public string FilePath() {
            return this.filePath;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public string Source() {
            return this.sourcePath;
        }
        /// <summary>
        /// Interface callers get sourcePath here, while the public FilePath returns the read
        /// result.
        /// </summary>
        string IEditable2.GetFilePath() {
            return this.sourcePath;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void SetSource(string path) {
            this.sourcePath = path;
        }
        /// <summary>
        /// Assigning a script re-runs Initialize2 at once, so every cached field (name, extension,
        /// encoding, flags, stored settings) is rebuilt from the new script before the setter
        /// returns.
        /// </summary>
        public override TORVITRO.Script.Script Script {
            get {
                return script;
            }
            set {
                // The field is assigned before Initialize2 because Initialize2 reads it. The bool
                // that Initialize2 returns is discarded, so callers of the setter learn the
                // outcome only through IsSupported.
                script = value;
                this.Initialize2();
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        public override System.Text.Encoding GetEncoding() {
            // Null before Initialize2 has reached the encoding step.
            return encoding;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public override bool IsCaseSensitive() {
            return caseSensitive;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public override bool SupportsDebugging() {
            return debugging;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public override int GetIndentSize() {
            // Holds the script's int, or 6 when GetCount falls back.
            return indentSize;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public override bool IsSupported() {
            // Can be false even when Initialize2 returned true, because an encoding failure clears
            // the flag without ending initialization.
            return supported;
        }
        [System.Security.SecuritySafeCritical]
        static ScriptPage() {
            // The runtime runs this once, before the first instance is constructed or any static
            // member is used, so the decoder is initialized before the constructor's first decoder
            // call.
            StringDecoder.Initialize();
        }
        /// <summary>
        /// The constructor does not run the script; until Initialize2 runs, the name, extension and
        /// encoding stay null and only the comment prefix and the supported flag have values.
        /// </summary>
        public ScriptPage(string path, TORVITRO.Script.Script script) {
            this.sourcePath = path;
            this.script = script;
            // Gives GetCommentPrefix a value before the script has been run.
            this.commentPrefix = StringDecoder.DecryptString2(687116084);
            supported = true;
            // The handler is added for the lifetime of the localizer, and nothing shown removes
            // it, so every constructed page keeps reacting to language changes.
            Localizer.Creator.AddChangedHandler(new System.EventHandler(this.OnLanguageChanged));
        }
        /// <summary>
        /// Loads and runs the script, then reads the dialect's properties in a fixed order. Returns
        /// false and clears the supported flag if the script has errors or any unguarded step
        /// throws; fields read before the failure keep their new values.
        /// </summary>
        public bool Initialize2() {
            try {
                // Reset first so a page that failed before can become supported again after a
                // successful reload.
                supported = true;
                // Logs a header line that includes the source's file name before any step that can
                // fail, so the messages that follow can be matched to this script.
                object[] header = new object[1];
                header[0] = SplineShape.SelectString(StringDecoder.Decrypt(957505546), PathHelper2.GetFileName(this.sourcePath), StringDecoder.DecodeString5(1434659934), 26, 97);
                Logger2.Log(header);
                // A failure while reading the source is not caught here and ends in the outer
                // catch, which clears supported and returns false.
                this.filePath = VertexBufferManager2.ReadSource(this.sourcePath, 624, 559);
                // The source is executed before the error check; the check reads the error the
                // execution recorded on the script.
                MotionBridge.ExecuteScript(script, this.filePath, 898, 950);
                // On a script error, the line, column and message are written to both log outputs,
                // and no instance is created, so the later queries run against a null or stale
                // instance and fall back through their catch blocks.
                if (SettingsStore2.HasError(script, 289, 319)) {
                    // The six parts alternate fixed text with the error's line, column and
                    // message. Each value fetches the exception from the script again, and
                    // Dot.Concat joins the parts; this version is printed.
                    object[] details = new object[6];
                    details[0] = StringDecoder.DecodeString5(1434659935);
                    details[1] = D3DIndexBuffer.GetErrorLine(SecondSampleEntries.GetException(script, 327, 324), 127, 38);
                    details[2] = StringDecoder.Decrypt(957506151);
                    details[3] = ActivationWindow.GetErrorColumn(SecondSampleEntries.GetException(script, 618, 617), 511, 481);
                    details[4] = StringDecoder.DecryptString(1890624138);
                    details[5] = MotionDevice.GetMessage(SecondSampleEntries.GetException(script, 771, 768), 460, 495);
                    Logger2.Print(PririTra.Script.Dot.Concat(details, 321, 378));
                    // A second message is built the same way from different fixed text and sent to
                    // Logger2.Log. Keep the two in step when the error format changes.
                    object[] message = new object[1];
                    object[] parts = new object[6];
                    parts[0] = StringDecoder.DecryptString(1890623917);
                    parts[1] = D3DIndexBuffer.GetErrorLine(SecondSampleEntries.GetException(script, 536, 539), 26, 67);
                    parts[2] = StringDecoder.DecodeString(540081645);
                    parts[3] = ActivationWindow.GetErrorColumn(SecondSampleEntries.GetException(script, 99, 96), 492, 498);
                    parts[4] = StringDecoder.DecryptString2(687116087);
                    parts[5] = MotionDevice.GetMessage(SecondSampleEntries.GetException(script, 1013, 1014), 39, 4);
                    message[0] = PririTra.Script.Dot.Concat(parts, 227, 216);
                    Logger2.Log(message);
                    // Leaves instance and the other cached fields as the previous load set them.
                    supported = false;
                    return false;
                }
                // The instance must exist before any of the calls below, since each one invokes a
                // member on it.
                instance = DrawingDocument2.InstantiateScript(script, StringDecoder.DecodeString2(1906432138), 662, 762);
                // The language name is the source path with fixed text removed and trimmed. It is
                // also the prefix of the settings keys, so it has to be set before
                // LoadStoredValues runs.
                this.languageName = PathHelper2.TrimText(PathHelper2.RemoveText(this.sourcePath, StringDecoder.DecodeString3(1540053447)), StringDecoder.DecodeString3(1540053443));
                // Calls a script member with no arguments and ignores its result. It runs after
                // the instance exists and before the UI language is sent.
                CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecryptString(1890624139), 258, 291);
                object[] language = new object[1];
                language[0] = Localizer.Creator.GetCurrentLanguage();
                // The current UI language is passed to the script before the extension and
                // identifier are read, so those values can depend on it.
                ShapeGroup3.InvokeScript(script, instance, StringDecoder.DecodeString3(1540053963), language, 220, 188);
                // The extension is converted with ObjectToString here. OnLanguageChanged uses
                // ToString instead, so a null result there throws rather than being converted.
                this.fileExtension = ImageAsset.ObjectToString(CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString2(1906432133), 536, 569), 982, 947);
                identifier = ImageAsset.ObjectToString(CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString(540081598), 860, 893), 528, 629);
                // GetCount falls back to 6 if the script call fails or returns a non-int.
                indentSize = this.GetCount();
                // Stored settings are applied only after the instance and language name exist;
                // applying them calls the script's setter for each index.
                this.LoadStoredValues();
                // A failure here only falls back to a fixed prefix; it does not mark the page
                // unsupported.
                try {
                    // The script's prefix replaces the constructor's value only if this call
                    // succeeds.
                    commentPrefix = ImageAsset.ObjectToString(CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString6(224053708), 522, 555), 123, 30);
                } catch (Exception error) {
                    object[] errorMessage = new object[1];
                    // The error goes only to Logger2.Log, not through ReportError, so it is not
                    // printed and carries no extension.
                    errorMessage[0] = MotionDevice.GetMessage(error, 58, 25);
                    Logger2.Log(errorMessage);
                    commentPrefix = StringDecoder.DecodeString(540081597);
                }
                try {
                    // The encoding value is matched against fixed names first. Any other value is
                    // taken as a numeric code page.
                    string value = ImageAsset.ObjectToString(CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecryptString2(687116086), 832, 865), 647, 738);
                    //set encoding
                    if (ArcSegment.StringsEqual(value, StringDecoder.DecodeString6(224053707), 960, 946)) {
                        encoding = AppInfo.GetDefaultEncoding();
                    } else if (ArcSegment.StringsEqual(value, StringDecoder.ResolveString(1017064778), 9, 123)) {
                        encoding = PathImporter.PickEncoding(309, 290);
                    } else if (ArcSegment.StringsEqual(value, StringDecoder.DecodeString3(1540053956), 552, 602)) {
                        // Encoding.UTF8 writes a byte order mark through writers that emit a
                        // preamble. Encoding.Unicode is UTF-16 little-endian and Encoding.UTF32 is
                        // UTF-32 little-endian.
                        encoding = System.Text.Encoding.UTF8;
                    } else if (ArcSegment.StringsEqual(value, StringDecoder.DecodeString4(1467998233), 705, 691)) {
                        encoding = System.Text.Encoding.Unicode;
                    } else if (ArcSegment.StringsEqual(value, StringDecoder.DecodeString2(1906432132), 350, 300)) {
                        encoding = System.Text.Encoding.UTF32;
                    } else {
                        // Code page 1252 is used if the value does not parse as an integer. A
                        // warning naming the bad value is logged.
                        int codePage = 1252;
                        try {
                            // int.Parse accepts a leading sign and surrounding white space. It
                            // throws FormatException for text that is not a number and
                            // OverflowException for a value outside the int range, and either one
                            // leaves 1252. Example: "65001" parses and selects UTF-8 below, while
                            // "abc" logs a warning and falls through with 1252.
                            codePage = int.Parse(value);
                        } catch {
                            // The warning wraps the raw value in fixed text and goes only to
                            // Logger2.Log.
                            object[] warning = { StringDecoder.DecodeString4(1467998232) + value + StringDecoder.DecodeString3(1540053957) };
                            Logger2.Log(warning);
                        }
                        // GetEncoding throws for an unknown code page number. That is caught
                        // below: the default encoding is used and the page is marked unsupported.
                        encoding = System.Text.Encoding.GetEncoding(codePage);
                    }
                } catch (Exception error) {
                    // Initialization continues after this block, so the method can still return
                    // true with supported now false.
                    object[] errorMessage = { error.Message };
                    Logger2.Log(errorMessage);
                    encoding = AppInfo.GetDefaultEncoding();
                    supported = false;
                }
                // Both flags are optional: if the member is missing or is not a bool, the
                // exception is swallowed and the flag keeps its earlier value (false on first
                // load).
                try {
                    // Calls script.Method directly rather than through InvokeScript. A null result
                    // fails the unboxing cast, just as a missing member or a non-bool value does,
                    // and leaves the flag unchanged.
                    caseSensitive = (bool)script.Method(instance, StringDecoder.Decrypt(957505541));
                } catch (Exception) {
                }
                try {
                    debugging = (bool)script.Method(instance, StringDecoder.DecodeString(540081596));
                } catch (Exception) {
                }
            } catch (Exception error) {
                // Reached by any exception that no inner block catches: reading, executing,
                // instantiating, deriving the name, sending the language, reading the extension or
                // identifier, or an exception that escapes LoadStoredValues. The message is both
                // printed and logged without ReportError's formatting.
                Logger2.Print(error.Message);
                object[] errorMessage = { error.Message };
                Logger2.Log(errorMessage);
                supported = false;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Re-sends the new UI language to the script and re-reads the extension. Unlike
        /// Initialize2, nothing here is caught, so a script failure propagates to whoever raises
        /// the change event. ToString on a null result also throws.
        /// </summary>
        void OnLanguageChanged(object sender, System.EventArgs e) {
            // The current language is wrapped in a one-element argument array, as in Initialize2.
            object[] language = { Localizer.Creator.GetCurrentLanguage() };
            ShapeGroup3.InvokeScript(script, instance, StringDecoder.DecodeString2(1906432135), language, 53, 85);
            // Only the extension is refreshed. The identifier, indent size, prefix and encoding
            // keep their values from the last initialization.
            this.fileExtension = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.Decrypt(957505540), 756, 725).ToString();
        }
        /// <summary>
        /// Converts the script's list to an int array. A non-list result or a non-int element is
        /// logged and gives an empty array. EnterScript and LeaveScript are always paired through
        /// the finally block.
        /// </summary>
        public virtual int[] GetTabStops() {
            // The false argument is passed to both EnterScript and LeaveScript. The finally block
            // makes the LeaveScript call run on every return path, including both early returns.
            AppInfo.EnterScript(false);
            try {
                // If this call itself throws, the outer bare catch returns an empty array without
                // logging. Only conversion failures reach ReportError.
                object values = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecryptString2(687116041), 58, 27);
                int[] result;
                try {
                    // Each element must be boxed exactly as an int; a script value of another
                    // numeric type fails the unboxing and yields an empty result.
                    int[] items = new int[ ((System.Collections.IList)values).Count ];
                    // Count is read again on every pass. The array was sized from the first read,
                    // so the list has to stay the same size during the copy.
                    for (int index = 0; index < ((System.Collections.IList)values).Count; index++) {
                        items[index] = (int)((System.Collections.IList)values)[index];
                        }
                    result = items;
                } catch (Exception error) {
                    ReportError(error);
                    result = new int[0];
                    }
                return result;
            } catch {
                return new int[0];
            } finally {
                AppInfo.LeaveScript(false);
                }
        }
        /// <summary>
        /// Same conversion and fallback rules as GetTabStops, for a different script member.
        /// </summary>
        public virtual int[] GetRowHeights() {
            AppInfo.EnterScript(false);
            try {
                // Uses the same paired EnterScript and LeaveScript calls as GetTabStops. A failing
                // call here also returns an empty array without logging.
                object values = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.ResolveString(1017064781), 823, 790);
                int[] result;
                try {
                    int[] items = new int[ ((System.Collections.IList)values).Count ];
                    for (int index = 0; index < ((System.Collections.IList)values).Count; index++) {
                        items[index] = (int)((System.Collections.IList)values)[index];
                        }
                    result = items;
                } catch (Exception error) {
                    ReportError(error);
                    result = new int[0];
                    }
                return result;
            } catch {
                return new int[0];
            } finally {
                AppInfo.LeaveScript(false);
                }
        }
        /// <summary>
        /// Sends one setting value to the script. Whatever the outcome, the current values are then
        /// persisted, except while loading. A non-bool result is logged and counts as failure.
        /// </summary>
        public bool TryInvoke(int index, object value) {
            try {
                // The index and the value travel as a two-element argument array, in that order.
                object result = ShapeGroup3.InvokeScript(script, instance, StringDecoder.DecodeString(540081595), new object[] {
                    index,
                    value
                }, 349, 317);
                // This runs before the result check, so values are stored even when the script
                // rejects the change.
                StoreValues();
                // A null result also fails this test, so a script that returns nothing makes the
                // call count as failed.
                if (!(result is bool)) {
                    Logger2.Print(result);
                    object[] message = { result };
                    Logger2.Log(message);
                    return false;
                    }
                // Unboxes the script's answer; true means the script accepted the value.
                return (bool)result;
            } catch (Exception error) {
                ReportError(error);
                return false;
                }
        }
        /// <summary>
        /// Reads one setting value from the script by index; null on failure.
        /// </summary>
        public object CallObject(int index) {
            try {
                // A null from the script cannot be told apart from a failure. LoadStoredValues
                // passes this result as the default for the store lookup.
                return ShapeGroup3.InvokeScript(script, instance, StringDecoder.DecodeString6(224053706), new object[] { index }, 550, 582);
            } catch (Exception error) {
                ReportError(error);
                return null;
                }
        }
        public string CallString(int index) {
            try {
                // Casting null to string succeeds, so a null result returns null. A non-null
                // result that is not a string throws InvalidCastException, which is logged and
                // replaced by the fallback.
                return (string)ShapeGroup3.InvokeScript(script, instance, StringDecoder.Decrypt(957505543), new object[] { index }, 831, 863);
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.ResolveString(1017064632);
                }
        }
        /// <summary>
        /// Number of settings that LoadStoredValues and StoreValues iterate over. 0 on failure, so
        /// no settings are read or written then.
        /// </summary>
        public int GetPriority() {
            try {
                // The unboxing cast needs an exact int. A long or double result throws, is logged
                // and gives 0, which disables settings loading and storing.
                return (int)CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString4(1467998231), 121, 88);
            } catch (Exception error) {
                ReportError(error);
                }
            return 0;
        }
        /// <summary>
        /// Falls back to 6 when the script does not supply an int.
        /// </summary>
        public int GetCount() {
            try {
                // Unlike GetPriority, failures here are not logged. Example: a result of 4 gives
                // 4, while 4.0 or null gives 6.
                return ((int)CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecryptString2(687116040), 485, 452));
            } catch (Exception) {
                }
            return 6;
        }
        public bool CanClose() {
            // Returns false every time; IFontProvider.IsModified forwards here, so it never
            // reports a change.
            return false;
        }
        public System.Windows.Media.FontFamily GetFontFamily(int index) {
            // Returns null for every index.
            return null;
        }
        /// <summary>
        /// Writes one message to both log outputs. Syntax errors include the line and column, and
        /// all messages carry the dialect's extension to identify the script.
        /// </summary>
        void ReportError(Exception error) {
            string message = MotionDevice.GetMessage(error, 277, 310);
            // Microsoft.Scripting.SyntaxErrorException carries a line and a column, which the
            // other exception types handled here do not.
            if ((error is Microsoft.Scripting.SyntaxErrorException)) {
                // The eight parts alternate fixed text with the extension, line, column and
                // message, and Dot.Concat joins them.
                object[] parts = { StringDecoder.DecodeString3(1540053958), this.fileExtension, StringDecoder.DecryptString(1890624136), D3DIndexBuffer.GetErrorLine((Microsoft.Scripting.SyntaxErrorException)error, 514, 603), StringDecoder.DecodeString4(1467998942), ActivationWindow.GetErrorColumn((Microsoft.Scripting.SyntaxErrorException)error, 802, 828), StringDecoder.DecodeString(540081594), MotionDevice.GetMessage(error, 106, 73) };
                message = PririTra.Script.Dot.Concat(parts, 70, 125);
            } else {
                // String concatenation treats a null fileExtension as empty, so an error raised
                // before Initialize2 has read the extension still yields a message.
                message = StringDecoder.DecryptString2(687116043) + this.fileExtension + StringDecoder.ResolveString(1017064780) + error.Message;
                }
            Logger2.Print(message);
            object[] messages = { message };
            Logger2.Log(messages);
        }
        /// <summary>
        /// The string getters below share a pattern: a null result and an exception each map to a
        /// fixed fallback string, and exceptions are also logged.
        /// </summary>
        public override string GetLineTerminator() {
            try {
                // The result is checked for null before ObjectToString is called, so a missing
                // value takes the fallback rather than being converted.
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString5(1434659928), 920, 953);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 698, 735);
                } else {
                    // The null case and the failure case use separate fallback expressions. Edit
                    // both when a fallback changes.
                    return StringDecoder.DecodeString6(224054228);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString2(1906432652);
                }
        }
        public override string GetTabText() {
            try {
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString3(1540053959), 423, 390);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 801, 836);
                } else {
                    return StringDecoder.Decrypt(957506102);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString5(1434660460);
                }
        }
        public override string FormatString(string text) {
            try {
                // The text is the only argument; a null text is passed to the script as is.
                object _ = ShapeGroup3.InvokeScript(script, instance, StringDecoder.DecodeString(540082008), new object[] { text }, 567, 599);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 513, 612);
                } else {
                    return StringDecoder.ResolveString(1017064632);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString6(224054228);
                }
        }
        public override string GetPromptText() {
            try {
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString6(224053705), 666, 699);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 37, 64);
                } else {
                    return StringDecoder.DecryptString2(687115555);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString(540082149);
                }
        }
        public override string GetErrorPrefix() {
            try {
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.Decrypt(957505542), 785, 816);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 829, 856);
                } else {
                    return StringDecoder.ResolveString(1017064632);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString6(224054228);
                }
        }
        public override string GetWarningPrefix() {
            try {
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString4(1467998230), 4, 37);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 559, 586);
                } else {
                    return StringDecoder.DecryptString(1890623625);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.Decrypt(957506102);
                }
        }
        /// <summary>
        /// The formatting methods pass C# values straight to the script; a null result or an
        /// exception returns a fixed fallback instead of a formatted number.
        /// </summary>
        public override string FormatNumber(double value) {
            try {
                // The double is boxed into the argument array and handed to the script unchanged.
                object _ = ShapeGroup3.InvokeScript(script, instance, StringDecoder.DecryptString2(687116042), new object[] { value }, 703, 735);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 124, 25);
                } else {
                    return StringDecoder.DecryptString2(687115555);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString(540082149);
                }
        }
        public override string FormatCharsA(char[] letters, double[] values) {
            try {
                // The two arrays go to the script as two separate arguments, not flattened into
                // one list.
                object result = ShapeGroup3.InvokeScript(script, instance, StringDecoder.ResolveString(1017064783), new object[] {
                    letters,
                    values
                }, 523, 619);
                if (result != null) {
                    return ImageAsset.ObjectToString(result, 311, 338);
                } else {
                    return StringDecoder.DecryptString2(687115555);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString(540082149);
                }
        }
        public override string FormatCharsB(char[] letters, double[] values) {
            try {
                object result = ShapeGroup3.InvokeScript(script, instance, StringDecoder.DecryptString(1890624137), new object[] {
                    letters,
                    values
                }, 1007, 911);
                if (result != null) {
                    return ImageAsset.ObjectToString(result, 345, 316);
                } else {
                    return StringDecoder.ResolveString(1017064632);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString6(224054228);
                }
        }
        public override string FormatCharsC(char[] letters, double[] values) {
            try {
                object result = ShapeGroup3.InvokeScript(script, instance, StringDecoder.DecodeString2(1906432992), new object[] {
                    letters,
                    values
                }, 773, 869);
                if (result != null) {
                    return ImageAsset.ObjectToString(result, 182, 211);
                } else {
                    return StringDecoder.DecryptString(1890623625);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.Decrypt(957506102);
                }
        }
        public override string FormatCharsD(char[] letters, double[] values) {
            try {
                object result = ShapeGroup3.InvokeScript(script, instance, StringDecoder.DecodeString5(1434659929), new object[] {
                    letters,
                    values
                }, 960, 928);
                if (result != null) {
                    return ImageAsset.ObjectToString(result, 306, 343);
                } else {
                    return StringDecoder.DecodeString2(1906432652);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString4(1467998781);
                }
        }
        public override string FormatNumberA(double value) {
            try {
                // Same pattern as FormatNumber, calling a different script member with its own
                // fallbacks.
                object result = ShapeGroup3.InvokeScript(script, instance, StringDecoder.DecodeString3(1540053952), new object[] { value }, 169, 201);
                if (result != null) {
                    return ImageAsset.ObjectToString(result, 863, 826);
                } else {
                    return StringDecoder.DecodeString3(1540053451);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.ResolveString(1017064632);
                }
        }
        /// <summary>
        /// The suffix parameter is never passed to the script; only the value is.
        /// </summary>
        public override string FormatIntWithSuffix(int value, string suffix = "") {
            try {
                object result = ShapeGroup3.InvokeScript(script, instance, StringDecoder.DecodeString(540081987), new object[] { value }, 932, 964);
                if (result != null) {
                    return ImageAsset.ObjectToString(result, 693, 720);
                } else {
                    return StringDecoder.DecodeString(540082149);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecryptString(1890623625);
                }
        }
        public override string FormatNumberB(double value) {
            try {
                // Differs from FormatNumberA only in the member called and the fallback strings.
                object result = ShapeGroup3.InvokeScript(script, instance, StringDecoder.DecodeString6(224053704), new object[] { value }, 729, 697);
                if (result != null) {
                    return ImageAsset.ObjectToString(result, 860, 825);
                } else {
                    return StringDecoder.DecodeString6(224054228);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString2(1906432652);
                }
        }
        public override string GetHelpText() {
            try {
                // Same pattern as the other getters: the result is converted when present, and
                // null or an exception gives a fixed fallback.
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.Decrypt(957505537), 375, 342);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 250, 159);
                } else {
                    return StringDecoder.ResolveString(1017064632);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString6(224054228);
                }
        }
        public override string GetNameA() {
            try {
                // GetNameA and GetNameB call different members and have separate fallback pairs.
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString4(1467998229), 7, 38);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 344, 317);
                } else {
                    return StringDecoder.DecryptString(1890623625);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.Decrypt(957506102);
                }
        }
        public override string GetNameB() {
            try {
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecryptString2(687116045), 975, 1006);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 761, 668);
                } else {
                    return StringDecoder.DecodeString2(1906432652);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString4(1467998781);
                }
        }
        public override string FormatDoubleA(double value) {
            try {
                // Passes one boxed double, like the FormatNumber variants.
                object result = ShapeGroup3.InvokeScript(script, instance, StringDecoder.ResolveString(1017064494), new object[] { value }, 751, 655);
                if (result != null) {
                    return ImageAsset.ObjectToString(result, 261, 352);
                } else {
                    return StringDecoder.ResolveString(1017064632);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString6(224054228);
                }
        }
        public override string GetSymbolA() {
            try {
                // GetSymbolA through GetSymbolU, apart from N, all follow this no-argument
                // pattern. Only the member called and the two fallback expressions differ.
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecryptString(1890624134), 610, 579);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 775, 866);
                } else {
                    return StringDecoder.DecodeString3(1540053451);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.ResolveString(1017064632);
                }
        }
        public override string GetSymbolB() {
            try {
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString2(1906432134), 137, 168);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 860, 825);
                } else {
                    return StringDecoder.DecodeString(540082149);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecryptString(1890623625);
                }
        }
        public override string GetSymbolC() {
            try {
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString5(1434659930), 666, 699);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 15, 106);
                } else {
                    return StringDecoder.DecodeString6(224054228);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString2(1906432652);
                }
        }
        public override string GetSymbolD() {
            try {
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString3(1540053953), 995, 962);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 253, 152);
                } else {
                    return StringDecoder.Decrypt(957506102);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString5(1434660460);
                }
        }
        public override string GetSymbolE() {
            try {
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString(540081593), 818, 787);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 813, 840);
                } else {
                    return StringDecoder.DecodeString4(1467998781);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString3(1540053451);
                }
        }
        public override string GetSymbolF() {
            try {
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString6(224053703), 871, 838);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 707, 678);
                } else {
                    return StringDecoder.DecryptString2(687115555);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString(540082149);
                }
        }
        public override string GetSymbolG() {
            try {
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.Decrypt(957505536), 621, 588);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 173, 200);
                } else {
                    return StringDecoder.ResolveString(1017064632);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString6(224054228);
                }
        }
        public override string GetSymbolH() {
            try {
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString4(1467998228), 293, 260);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 168, 205);
                } else {
                    return StringDecoder.DecryptString(1890623625);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.Decrypt(957506102);
                }
        }
        public override string GetSymbolI() {
            try {
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecryptString2(687116044), 29, 60);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 948, 977);
                } else {
                    return StringDecoder.DecodeString2(1906432652);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString4(1467998781);
                }
        }
        public override string GetSymbolJ() {
            try {
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.ResolveString(1017064782), 134, 167);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 613, 512);
                } else {
                    return StringDecoder.DecodeString5(1434660460);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecryptString2(687115555);
                }
        }
        public override string GetSymbolK() {
            try {
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecryptString(1890624135), 529, 560);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 584, 557);
                } else {
                    return StringDecoder.DecodeString3(1540053451);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.ResolveString(1017064632);
                }
        }
        public override string GetSymbolL() {
            try {
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString2(1906432129), 892, 861);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 898, 999);
                } else {
                    return StringDecoder.DecodeString(540082149);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecryptString(1890623625);
                }
        }
        public override string GetSymbolM() {
            try {
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString5(1434659931), 808, 777);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 829, 856);
                } else {
                    return StringDecoder.DecodeString6(224054228);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString2(1906432652);
                }
        }
        public override string GetSymbolN(int first, int second) {
            try {
                // The two ints are passed in the order given, first then second.
                object result = ShapeGroup3.InvokeScript(script, instance, StringDecoder.DecodeString3(1540053954), new object[] {
                    first,
                    second
                }, 685, 717);
                if (result != null) {
                    return ImageAsset.ObjectToString(result, 534, 627);
                } else {
                    return StringDecoder.DecodeString5(1434660460);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecryptString2(687115555);
                }
        }
        public override string GetSymbolO() {
            try {
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString(540081592), 821, 788);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 683, 718);
                } else {
                    return StringDecoder.DecodeString4(1467998781);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString3(1540053451);
                }
        }
        public override string GetSymbolP() {
            try {
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString6(224053702), 607, 638);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 965, 928);
                } else {
                    return StringDecoder.DecryptString2(687115555);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString(540082149);
                }
        }
        public override string FormatCharsE(char[] letters, double[] values, double first, double second) {
            try {
                // The argument order is letters, values, first, second, and the script member has
                // to accept four arguments in that order.
                object result = ShapeGroup3.InvokeScript(script, instance, StringDecoder.Decrypt(957505539), new object[] {
                    letters,
                    values,
                    first,
                    second
                }, 397, 493);
                if (result != null) {
                    return ImageAsset.ObjectToString(result, 262, 355);
                } else {
                    return StringDecoder.DecodeString(540082149);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecryptString(1890623625);
                }
        }
        public override string FormatCharsF(char[] letters, double[] values, double first, double second) {
            try {
                object result = ShapeGroup3.InvokeScript(script, instance, StringDecoder.DecodeString4(1467998227), new object[] {
                    letters,
                    values,
                    first,
                    second
                }, 725, 693);
                if (result != null) {
                    return ImageAsset.ObjectToString(result, 232, 141);
                } else {
                    return StringDecoder.DecodeString6(224054228);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString2(1906432652);
                }
        }
        public override string FormatCharsG(char[] letters, double[] values, double first) {
            try {
                // Passes three arguments, without the second double that FormatCharsE, F and H
                // take.
                object result = ShapeGroup3.InvokeScript(script, instance, StringDecoder.DecryptString2(687116047), new object[] {
                    letters,
                    values,
                    first
                }, 207, 175);
                if (result != null) {
                    return ImageAsset.ObjectToString(result, 936, 973);
                } else {
                    return StringDecoder.Decrypt(957506102);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString5(1434660460);
                }
        }
        public override string FormatCharsH(char[] letters, double[] values, double first, double second) {
            try {
                // Same four-argument order as FormatCharsE and FormatCharsF.
                object result = ShapeGroup3.InvokeScript(script, instance, StringDecoder.ResolveString(1017065137), new object[] {
                    letters,
                    values,
                    first,
                    second
                }, 539, 635);
                if (result != null) {
                    return ImageAsset.ObjectToString(result, 944, 981);
                } else {
                    return StringDecoder.DecodeString4(1467998781);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString3(1540053451);
                }
        }
        public override string GetSymbolQ() {
            try {
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecryptString(1890624132), 335, 366);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 939, 974);
                } else {
                    return StringDecoder.DecodeString3(1540053451);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.ResolveString(1017064632);
                }
        }
        public override string GetSymbolR() {
            try {
                // Another no-argument getter in the GetSymbol pattern.
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString2(1906432128), 44, 13);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 118, 19);
                } else {
                    return StringDecoder.DecodeString(540082149);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecryptString(1890623625);
                }
        }
        public override string GetSymbolS() {
            try {
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString5(1434659924), 845, 876);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 21, 112);
                } else {
                    return StringDecoder.DecodeString6(224054228);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString2(1906432652);
                }
        }
        public override string GetSymbolT() {
            try {
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString3(1540053955), 239, 206);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 202, 175);
                } else {
                    return StringDecoder.Decrypt(957506102);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString5(1434660460);
                }
        }
        public override string GetSymbolU() {
            try {
                // GetSymbolU is the last getter in that pattern, with its own fallback pair.
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString(540081575), 981, 1012);
                if (_ != null) {
                    return ImageAsset.ObjectToString(_, 862, 827);
                } else {
                    return StringDecoder.DecodeString4(1467998781);
                    }
            } catch (Exception error) {
                ReportError(error);
                return StringDecoder.DecodeString3(1540053451);
                }
        }
        /// <summary>
        /// Defaults to true both when the script returns null and when it fails. A non-bool result
        /// throws on the cast, which is caught, so it also gives true.
        /// </summary>
        public override bool SupportsFeatureX() {
            try {
                object _ = CheckBoxEditor.InvokeScript(script, instance, StringDecoder.DecodeString6(224053701), 315, 282);
                if (_ != null) {
                    // Unboxing a non-bool throws here; the catch turns that into true after
                    // logging it.
                    return (bool)_;
                } else {
                    return true;
                    }
            } catch (Exception error) {
                ReportError(error);
                return true;
                }
        }
        /// <summary>
        /// Restores each setting from the store, using the script's current value as the default
        /// when nothing is stored. The loading flag stops TryInvoke from writing back to the store
        /// in the middle of the loop; without it, each step would overwrite every key, including
        /// those not yet restored.
        /// </summary>
        void LoadStoredValues() {
            // Set before GetPriority so that every TryInvoke in the loop sees it.
            loading = true;
            int count = this.GetPriority();
            // Example: with a priority of 3, indices 0, 1 and 2 are read, each under a key built
            // from the language name and the index.
            for (int index = 0; index < count; index++) {
                // The script's current value is fetched first and used as the default, so a key
                // missing from the store re-applies the value the script already has. If the key
                // build or the store read throws, the loop stops and the exception reaches
                // Initialize2's outer catch.
                object value = SettingsStore2.FieldAccessor.GetValue(SplineShape.SelectString(this.languageName, StringDecoder.DecodeString3(1540053980), index.ToString(), 27, 96), this.CallObject(index));
                // TryInvoke's result is ignored; a rejected value leaves the script's own value in
                // place and continues with the next index.
                TryInvoke(index, value);
                }
            // Skipped when an exception leaves the loop early. loading then stays true, and
            // StoreValues writes nothing until a later LoadStoredValues completes.
            loading = false;
        }
        /// <summary>
        /// Writes every current script value under the same key pattern that LoadStoredValues
        /// reads. Skipped while loading.
        /// </summary>
        void StoreValues() {
            if (loading == false) {
                // The count is fetched from the script on every call. Example: with 3 settings,
                // one TryInvoke leads to 3 CallObject reads and 3 SetValue writes.
                int count = this.GetPriority();
                for (int index = 0; index < count; index++) {
                    // The separator here and the one in LoadStoredValues come from separate
                    // decoder calls; stored values round-trip only if both produce the same text.
                    SettingsStore2.FieldAccessor.SetValue(SplineShape.SelectString(this.languageName, StringDecoder.DecodeString6(224053700), index.ToString(), 626, 521), this.CallObject(index));
                    }
                }
        }
        /// <summary>
        /// The two int parameters are ignored; the same holds for the helpers below.
        /// </summary>
        internal static System.Windows.Forms.Control GetParentControl(System.Windows.Forms.Control control, int first, int second) {
            // Parent is null for a control that has not been added to a container.
            return control.Parent;
        }
        internal static SlimDX.Vector4 TransformVector(SlimDX.Vector3 vector, SlimDX.Matrix matrix, int first, int second) {
            // SlimDX's Vector3.Transform with a Matrix treats the vector as having w equal to 1
            // and returns the full four-component result, w included.
            return SlimDX.Vector3.Transform(vector, matrix);
        }
        internal static int GetFontCellDescent(System.Drawing.FontFamily family, System.Drawing.FontStyle style, int first, int second) {
            // GetCellDescent returns design units, not pixels; scaling by the font size over
            // GetEmHeight gives a size in the font's own units.
            return family.GetCellDescent(style);
        }

        /// <summary>
        /// Forwards to TryInvoke, so a value set through this interface is persisted unless loading
        /// is in progress.
        /// </summary>
        bool IFontProvider.SetValue(int index, object value) { return this.TryInvoke(index, value); }
        object IFontProvider.GetValue(int index) { return this.CallObject(index); }
        /// <summary>
        /// A label that is not a string becomes the fallback, while a null label is returned as
        /// null.
        /// </summary>
        string IFontProvider.GetLabel(int index) { return this.CallString(index); }
        bool IFontProvider.IsModified() { return this.CanClose(); }
        /// <summary>
        /// The interface's index list and FormatHelper map to the tab-stop and row-height lists,
        /// which follow the same conversion and empty-array rules.
        /// </summary>
        int[] IFontProvider.GetIndexList() { return this.GetTabStops(); }
        int[] IFontProvider.FormatHelper() { return this.GetRowHeights(); }
    }
}
