/*
 * Wraps one script file as a loaded document: Execute reads the file, runs it through the script
 * engine, creates an object from it and caches the title, filter header, tab size, extension, text
 * encoding and two feature flags by calling named methods on that object. Most other members
 * forward one call to a named script method and turn a null result or a thrown exception into a
 * fixed fallback, usually reporting the exception through ReportError. Indexed settings flow both
 * ways: RestoreSettings pushes stored values into the script through CallFunction, and
 * CallFunction writes current values back through SaveSettings, with isRestoring keeping the two
 * from feeding each other. scriptObject is only assigned in Execute, so Execute has to run before
 * the forwarding members are used.
 */
namespace Geometry
{
    using TORVITRO.Script;
    using Microsoft.Win32;
    using SlimDX;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// One instance per script file; the engine handle and the object created from it are kept
    /// together, and every script call below passes both.
    /// </summary>
    public class ScriptHost : KeyEventUnbinder, ItemNode, DocumentPane2
    {
        /// <summary>
        /// Full path of the script file; Execute reads the source from it and derives the name from
        /// it.
        /// </summary>
        private string sourcePath;
        private TORVITRO.Script.Script script;
        /// <summary>
        /// Set by Execute from the source path; used as the prefix of every stored settings key, so
        /// RestoreSettings and SaveSettings depend on it being set first.
        /// </summary>
        private string name;
        /// <summary>
        /// Starts as an empty string from the constructor, so Extension() does not return null
        /// before Execute has run.
        /// </summary>
        private string extension;
        /// <summary>
        /// The object Execute creates from the script; every forwarding member calls its methods,
        /// and it stays null until Execute gets past the syntax check.
        /// </summary>
        private object scriptObject;
        private string title;
        /// <summary>
        /// Full text of the script file as last read by Execute.
        /// </summary>
        private string source;
        private string header;
        /// <summary>
        /// True only while RestoreSettings is applying stored values, so that SaveSettings,
        /// triggered by each CallFunction, skips writing them back in the middle of the restore.
        /// </summary>
        private bool isRestoring;
        /// <summary>
        /// Left at its default false when the script's feature method throws or returns something
        /// other than a bool.
        /// </summary>
        private bool canCompile;
        private bool canDebug;
        /// <summary>
        /// Chosen by Execute from the script's "encoding" answer; falls back to the ANSI encoding
        /// when that lookup fails.
        /// </summary>
        private System.Text.Encoding encoding;
        /// <summary>
        /// Cached once per Execute from GetTabWidth, so it keeps the value it had at load time, 6
        /// if the script method failed.
        /// </summary>
        private int tabSize;
        /// <summary>
        /// Set to true at the start of every Execute and cleared by any failure path, including the
        /// encoding fallback, which does not stop the rest of Execute.
        /// </summary>
        private bool isLoaded;

        public override string Name()
        {
            return this.name;
        }

        public override string Title()
        {
            return this.title;
        }

        public override string Extension()
        {
            return this.extension;
        }

        public string Header()
        {
            return this.header;
        }

        public string Source()
        {
            return this.source;
        }

        public string SourcePath()
        {
            return this.sourcePath;
        }

        public void SetSourcePath(string path)
        {
            this.sourcePath = path;
        }

        public override TORVITRO.Script.Script Script()
        {
            return this.script;
        }

        /// <summary>
        /// Replacing the engine makes the cached values stale, so Execute runs again at once; its
        /// true or false result is not passed on.
        /// </summary>
        public override void AttachScript(TORVITRO.Script.Script script)
        {
            this.script = script;
            this.Execute();
        }

        public override System.Text.Encoding Encoding()
        {
            return this.encoding;
        }

        public override bool CanCompile()
        {
            return this.canCompile;
        }

        public override bool CanDebug()
        {
            return this.canDebug;
        }

        public override int TabSize()
        {
            return this.tabSize;
        }

        public override bool IsLoaded()
        {
            return this.isLoaded;
        }

        /// <summary>
        /// Starts out as loaded with an empty extension, but no script object exists until Execute
        /// runs. Subscribing to language changes here means OnResourcesChanged can fire for the
        /// whole life of the instance.
        /// </summary>
        public ScriptHost(string sourcePath, TORVITRO.Script.Script script)
        {
            this.sourcePath = sourcePath;
            this.script = script;
            this.extension = "";
            this.isLoaded = true;
            global::Geometry.Localizer.ResourceLookup.SubscribeLanguageChanged(new EventHandler(this.OnResourcesChanged));
        }

        /// <summary>
        /// Returns false, with isLoaded cleared, when the script has a syntax error or any uncaught
        /// step throws; otherwise returns true. The steps are ordered: the object must exist before
        /// any script method is called, and name must be set before RestoreSettings builds its
        /// settings keys. Extension, encoding and feature-flag lookups each have their own try
        /// block, so a failure in one of them does not stop the later ones.
        /// </summary>
        public bool Execute()
        {
            try
            {
                // Set again on every run so that a failure in an earlier Execute does not stay
                // recorded after a successful reload.
                this.isLoaded = true;
                object[] loading = new object[] { SyntaxColorizer.JoinThree("Loading parameter file ", PathHelper.GetNameWithExtension(this.sourcePath), ". -110 (889x32)", 849, 845) };
                global::Geometry.Logger.WriteLog(loading);
                // The file text is stored in source before running it, so it is still available
                // when the parse fails.
                this.source = SplashWindow.ReadFileText(this.sourcePath, 555, 516);
                Document2.RunScript(this.script, this.source, 160, 147);
                // A syntax error ends the load here, before any object is created, so scriptObject
                // keeps whatever value it had before.
                if (LineRenderer2.HasScriptError(this.script, 404, 428))
                {
                    // Builds a log line from the syntax error's two location values and its
                    // message; the same error is queried again separately for each part.
                    object[] details = new object[] { StringDecoder.DecryptString(65597145), global::Geometry.ConvertHelper.GetLineOrColumn(global::Geometry.ValueConverter2.GetSyntaxError(this.script, 965, 1007), 567, 572), StringDecoder.ResolveString(1296867004), global::Geometry.ConvertHelper.GetLineOrColumn(global::Geometry.ValueConverter2.GetSyntaxError(this.script, 305, 283), 581, 585), StringDecoder.Decode(1825513905), TextEditor2.GetMessage(global::Geometry.ValueConverter2.GetSyntaxError(this.script, 23, 61), 391, 480) };
                    global::Geometry.Logger.LogMessage(ShapeChain.JoinParts(details, 605, 564));
                    object[] message = new object[1];
                    // The same error details are formatted a second time with a readable prefix
                    // for the other log channel.
                    object[] parts = new object[] { "Unable to parse script file:\n", global::Geometry.ConvertHelper.GetLineOrColumn(global::Geometry.ValueConverter2.GetSyntaxError(this.script, 838, 876), 731, 720), StringDecoder.ResolveString2(2082973761), global::Geometry.ConvertHelper.GetLineOrColumn(global::Geometry.ValueConverter2.GetSyntaxError(this.script, 771, 809), 983, 987), StringDecoder.DecodeString(1266591547), TextEditor2.GetMessage(global::Geometry.ValueConverter2.GetSyntaxError(this.script, 345, 371), 164, 195) };
                    message[0] = ShapeChain.JoinParts(parts, 192, 169);
                    global::Geometry.Logger.WriteLog(message);
                    this.isLoaded = false;
                    return false;
                }
                this.scriptObject = global::Geometry.ScriptFactory.Instantiate(this.script, StringDecoder.DecodeString3(1419166785), 386, 430);
                // The name is derived from the source path with PathHelper.AfterLast and then
                // PathHelper.BeforeFirst against the literal "ends"; settings keys depend on this
                // exact result.
                this.name = PathHelper.BeforeFirst(PathHelper.AfterLast(this.sourcePath, StringDecoder.DecodeString2(673209526)), "ends");
                // Called for its effect on the script object; its return value is discarded.
                ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "comMap", 680, 701);
                // Passes the current UI language to the script before the title is read, so the
                // title comes out in that language; OnResourcesChanged repeats this pairing later.
                RoundHandle.InvokeScript(this.script, this.scriptObject, StringDecoder.DecodeString2(673210041), new object[] { global::Geometry.Localizer.ResourceLookup.GetLanguage() }, 1011, 941);
                this.title = ValueConverter.ValueToString(ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, StringDecoder.DecodeString3(1419166784), 300, 313), 326, 282);
                this.header = ValueConverter.ValueToString(ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "fileFilter", 752, 741), 458, 406);
                // Must run after the object exists because GetTabWidth calls it; any failure gives
                // 6 rather than an error.
                this.tabSize = this.GetTabWidth();
                // Runs before the extension, encoding and flags are read, so stored settings are
                // applied to the script before those values are asked for.
                this.RestoreSettings();
                try
                {
                    this.extension = ValueConverter.ValueToString(ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "extensions", 58, 47), 187, 231);
                }
                catch (Exception extensionError)
                {
                    object[] extensionArgs = new object[] { TextEditor2.GetMessage(extensionError, 300, 331) };
                    global::Geometry.Logger.WriteLog(extensionArgs);
                    // A missing or failing extensions method is logged and replaced by a fixed
                    // fallback, and the load continues.
                    this.extension = StringDecoder.ResolveString2(2082974072);
                }
                try
                {
                    string encodingName = ValueConverter.ValueToString(ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "encoding", 587, 606), 492, 432);
                    // Each named tag is checked in turn and picks a fixed encoding: "R8" the ANSI
                    // encoding, "RR" the ASCII helper, "RU8" UTF-8, "RL16" UTF-16, "RL32" UTF-32.
                    // Any other value is read as a code page number.
                    if (encodingName != null && global::Geometry.MeshBuilder.StringEquals(encodingName, "R8", 851, 888))
                    {
                        this.encoding = global::Geometry.AppPaths.AnsiEncoding();
                    }
                    else if (encodingName != null && global::Geometry.MeshBuilder.StringEquals(encodingName, "RR", 394, 417))
                    {
                        this.encoding = RibbonMeshBuilder.GetAsciiEncoding(841, 814);
                    }
                    else if (encodingName != null && global::Geometry.MeshBuilder.StringEquals(encodingName, "RU8", 333, 358))
                    {
                        this.encoding = System.Text.Encoding.UTF8;
                    }
                    else if (encodingName != null && global::Geometry.MeshBuilder.StringEquals(encodingName, "RL16", 245, 222))
                    {
                        this.encoding = System.Text.Encoding.Unicode;
                    }
                    else if (encodingName != null && global::Geometry.MeshBuilder.StringEquals(encodingName, "RL32", 974, 997))
                    {
                        this.encoding = System.Text.Encoding.UTF32;
                    }
                    else
                    {
                        // 1252 is kept whenever the text does not parse: a null answer makes
                        // Int32.Parse throw, so null also ends up as code page 1252 after a
                        // warning. A value such as "437" parses and selects code page 437.
                        int codePage = 1252;
                        try
                        {
                            codePage = Int32.Parse(encodingName);
                        }
                        catch
                        {
                            object[] warning = new object[] { "Unable to parse read-encoding R" + encodingName + " -11 (38x21)" };
                            global::Geometry.Logger.WriteLog(warning);
                        }
                        // Encoding.GetEncoding throws for a number the runtime does not know; that
                        // lands in the catch below, which falls back to ANSI and marks the host as
                        // not loaded.
                        this.encoding = System.Text.Encoding.GetEncoding(codePage);
                    }
                }
                catch (Exception encodingError)
                {
                    object[] encodingArgs = new object[] { encodingError.Message };
                    global::Geometry.Logger.WriteLog(encodingArgs);
                    this.encoding = global::Geometry.AppPaths.AnsiEncoding();
                    this.isLoaded = false;
                }
                try
                {
                    // The cast requires a real boxed bool; any other result or a missing method
                    // throws, which is ignored and leaves canCompile unchanged.
                    this.canCompile = (bool) this.script.Method(this.scriptObject, "includeFeatureTFpoints");
                }
                catch (Exception)
                {
                }
                try
                {
                    // Same as above for canDebug: an exception is swallowed and the previous value
                    // stays.
                    this.canDebug = (bool) this.script.Method(this.scriptObject, "includeFeatureStartUp");
                }
                catch (Exception)
                {
                }
            }
            catch (Exception error)
            {
                // Any unexpected failure after the syntax check, such as instantiating the object,
                // ends the load; the message goes to both log channels.
                global::Geometry.Logger.LogMessage(error.Message);
                object[] errorArgs = new object[] { error.Message };
                global::Geometry.Logger.WriteLog(errorArgs);
                this.isLoaded = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs on each language change: sends the new language to the script first and then reads
        /// the title again, the same order Execute uses.
        /// </summary>
        private void OnResourcesChanged(object sender, EventArgs e)
        {
            object[] args = new object[] { global::Geometry.Localizer.ResourceLookup.GetLanguage() };
            RoundHandle.InvokeScript(this.script, this.scriptObject, StringDecoder.DecodeString3(1419166786), args, 446, 480);
            this.title = ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, StringDecoder.ResolveString(1296866542), 496, 485).ToString();
        }

        /// <summary>
        /// Reads the script's "view3dMinimumSize" list and copies it into an int array, with the
        /// BeginState and EndState calls around the work; EndState runs in finally so it is reached
        /// on every exit. Each element is unboxed with (int), so an element that is not a boxed
        /// int, or a result that is not an IList, is reported and gives an empty array. A failing
        /// script call gives an empty array without a report. A script list of 3 and 7 returns {3,
        /// 7}.
        /// </summary>
        public virtual int[] GetLineOffsets()
        {
            // BeginState and EndState are paired through the finally block below, so the state is
            // restored on every return path.
            global::Geometry.AppPaths.BeginState(false);
            try
            {
                object values = ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "view3dMinimumSize", 954, 943);
                try
                {
                    // A null result makes list.Count throw, which the inner catch reports like any
                    // other bad shape.
                    System.Collections.IList list = (System.Collections.IList) values;
                    int[] result = new int[list.Count];
                    int index = 0;
                    while (index < list.Count)
                    {
                        result[index] = (int) list[index];
                        index++;
                    }
                    return result;
                }
                catch (Exception error)
                {
                    this.ReportError(error);
                    return new int[] {  };
                }
            }
            catch
            {
                return new int[] {  };
            }
            finally
            {
                global::Geometry.AppPaths.EndState(false);
            }
        }

        /// <summary>
        /// Same conversion as GetLineOffsets, applied to the script's "view3dViewArea" list: bad
        /// element types are reported and give an empty array, and a failing call gives an empty
        /// array silently.
        /// </summary>
        public virtual int[] GetColumnOffsets()
        {
            global::Geometry.AppPaths.BeginState(false);
            try
            {
                object values = ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "view3dViewArea", 898, 919);
                try
                {
                    System.Collections.IList list = (System.Collections.IList) values;
                    int[] result = new int[list.Count];
                    int index = 0;
                    while (index < list.Count)
                    {
                        result[index] = (int) list[index];
                        index++;
                    }
                    return result;
                }
                catch (Exception error)
                {
                    this.ReportError(error);
                    return new int[] {  };
                }
            }
            catch
            {
                return new int[] {  };
            }
            finally
            {
                global::Geometry.AppPaths.EndState(false);
            }
        }

        /// <summary>
        /// Sends the value for setting number index to the script's "comCommand" and returns its
        /// bool answer. The settings are saved before the result is checked, so values are stored
        /// even when the script answers false or something that is not a bool. A non-bool answer is
        /// logged and counts as false; an exception is reported and also gives false.
        /// </summary>
        public bool CallFunction(int index, object value)
        {
            try
            {
                object result = RoundHandle.InvokeScript(this.script, this.scriptObject, "comCommand", new object[] { index, value }, 355, 317);
                // Skipped while RestoreSettings is running, so restoring does not write each value
                // back as it goes.
                this.SaveSettings();
                if (result is bool)
                {
                    return (bool) result;
                }
                global::Geometry.Logger.LogMessage(result);
                object[] args = new object[] { result };
                global::Geometry.Logger.WriteLog(args);
                return false;
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return false;
            }
        }

        /// <summary>
        /// Current value of setting number index from the script's "getVArray"; null on failure,
        /// which SaveSettings would then store as the value.
        /// </summary>
        public object GetValue(int index)
        {
            try
            {
                return global::Geometry.RoundHandle.InvokeScript(this.script, this.scriptObject, "getVArray", new object[] { index }, 688, 750);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return null;
            }
        }

        /// <summary>
        /// Label text of one setting; the string cast throws for a non-string answer, which is
        /// reported and gives an empty string.
        /// </summary>
        public string GetText(int index)
        {
            try
            {
                return (string) global::Geometry.RoundHandle.InvokeScript(this.script, this.scriptObject, "getV", new object[] { index }, 616, 566);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return "";
            }
        }

        /// <summary>
        /// Number of indexed settings, from the script's "numV". A failure gives 0, which makes the
        /// RestoreSettings and SaveSettings loops do nothing.
        /// </summary>
        public int GetIndent()
        {
            try
            {
                return (int) ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "numV", 131, 150);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return 0;
            }
        }

        /// <summary>
        /// Unlike the other getters, a failure here is not reported; the value 6 is returned
        /// quietly.
        /// </summary>
        public int GetTabWidth()
        {
            try
            {
                return (int) ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "dictionaryFileIndex", 216, 205);
            }
            catch (Exception)
            {
                return 6;
            }
        }

        /// <summary>
        /// Always false, so the IsModified interface slot that forwards here never reports changes.
        /// </summary>
        public bool CanSave()
        {
            return false;
        }

        public System.Windows.Media.FontFamily GetFont(int index)
        {
            return null;
        }

        /// <summary>
        /// Formats a script error with the cached title as the source name. A SyntaxErrorException
        /// from the scripting runtime adds its two location values on separate lines before the
        /// message; any other exception only contributes its Message. The text goes to both log
        /// channels.
        /// </summary>
        private void ReportError(Exception error)
        {
            string message = TextEditor2.GetMessage(error, 333, 298);
            if (error is Microsoft.Scripting.SyntaxErrorException)
            {
                object[] args = new object[] { "Error in script file: ", this.title, "\n", global::Geometry.ConvertHelper.GetLineOrColumn((Microsoft.Scripting.SyntaxErrorException) error, 197, 206), "\n", global::Geometry.ConvertHelper.GetLineOrColumn((Microsoft.Scripting.SyntaxErrorException) error, 343, 347), "\n", TextEditor2.GetMessage(error, 606, 569) };
                message = ShapeChain.JoinParts(args, 542, 631);
            }
            else
            {
                message = "Error in script file: " + this.title + "\n" + error.Message;
            }
            global::Geometry.Logger.LogMessage(message);
            object[] logArgs = new object[] { message };
            global::Geometry.Logger.WriteLog(logArgs);
        }

        /// <summary>
        /// A null answer gives "0", but an exception gives "-1", so callers can tell a missing
        /// value from a failing script.
        /// </summary>
        public override string GetHelpText()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "flagDouble", 643, 662);
                return value == null ? "0" : ValueConverter.ValueToString(value, 676, 760);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return "-1";
            }
        }

        /// <summary>
        /// A null answer gives a fixed fallback string, while an exception gives "0".
        /// </summary>
        public override string GetDescription()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "includeStartTime", 803, 822);
                return value == null ? StringDecoder.ResolveString(1296867048) : ValueConverter.ValueToString(value, 808, 884);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return "0";
            }
        }

        /// <summary>
        /// Passes text to the script's "comVFileNum"; both a null answer and an exception give
        /// "-1".
        /// </summary>
        public override string Format(string text)
        {
            try
            {
                object value = global::Geometry.RoundHandle.InvokeScript(this.script, this.scriptObject, "comVFileNum", new object[] { text }, 240, 174);
                return value == null ? "-1" : ValueConverter.ValueToString(value, 548, 632);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return "-1";
            }
        }

        /// <summary>
        /// Both a null answer and an exception give "-1".
        /// </summary>
        public override string GetSignature()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "includeDataPoints", 229, 240);
                return value == null ? "-1" : ValueConverter.ValueToString(value, 432, 492);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return "-1";
            }
        }

        /// <summary>
        /// Both a null answer and an exception give "-1".
        /// </summary>
        public override string GetSummary()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "oCheck", 970, 991);
                return value == null ? "-1" : ValueConverter.ValueToString(value, 906, 982);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return "-1";
            }
        }

        /// <summary>
        /// A null answer gives "0" and an exception gives "-1", the same split as GetHelpText.
        /// </summary>
        public override string GetCategory()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "includeTabletCheck", 379, 366);
                return value == null ? "0" : ValueConverter.ValueToString(value, 5, 89);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return "-1";
            }
        }

        /// <summary>
        /// Passes the number to "getActiveUnitTypeStringEx"; "UN" is returned both for a null
        /// answer and for an exception.
        /// </summary>
        public override string FormatNumber(double number)
        {
            try
            {
                object value = global::Geometry.RoundHandle.InvokeScript(this.script, this.scriptObject, "getActiveUnitTypeStringEx", new object[] { number }, 1017, 935);
                return value == null ? "UN" : ValueConverter.ValueToString(value, 555, 631);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return "UN";
            }
        }

        /// <summary>
        /// Passes both arrays to "getUnitTypeString" as two separate arguments; "UN" covers null
        /// and failure.
        /// </summary>
        public override string ParseBuffer(char[] codes, double[] values)
        {
            try
            {
                object value = global::Geometry.RoundHandle.InvokeScript(this.script, this.scriptObject, "getUnitTypeString", new object[] { codes, values }, 564, 618);
                return value == null ? "UN" : ValueConverter.ValueToString(value, 211, 143);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return "UN";
            }
        }

        /// <summary>
        /// Same argument shape as ParseBuffer but calls "getUnitTypeString2"; "UN" covers null and
        /// failure.
        /// </summary>
        public override string ParseFragment(char[] codes, double[] values)
        {
            try
            {
                object value = global::Geometry.RoundHandle.InvokeScript(this.script, this.scriptObject, "getUnitTypeString2", new object[] { codes, values }, 505, 423);
                return value == null ? "UN" : ValueConverter.ValueToString(value, 486, 442);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return "UN";
            }
        }

        /// <summary>
        /// Same argument shape as ParseBuffer but calls "getUnitTypeString3"; "UN" covers null and
        /// failure.
        /// </summary>
        public override string ParseRange(char[] codes, double[] values)
        {
            try
            {
                object value = global::Geometry.RoundHandle.InvokeScript(this.script, this.scriptObject, "getUnitTypeString3", new object[] { codes, values }, 820, 874);
                return value == null ? "UN" : ValueConverter.ValueToString(value, 141, 209);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return "UN";
            }
        }

        /// <summary>
        /// Same argument shape as ParseBuffer but calls "getUnitPropString"; "UN" covers null and
        /// failure.
        /// </summary>
        public override string ParseTokens(char[] codes, double[] values)
        {
            try
            {
                object value = global::Geometry.RoundHandle.InvokeScript(this.script, this.scriptObject, "getUnitPropString", new object[] { codes, values }, 922, 964);
                return value == null ? "UN" : ValueConverter.ValueToString(value, 692, 744);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return "UN";
            }
        }

        /// <summary>
        /// Passes the number to "getActiveUnitPoint"; an empty string covers both null and failure.
        /// </summary>
        public override string FormatDuration(double number)
        {
            try
            {
                object value = global::Geometry.RoundHandle.InvokeScript(this.script, this.scriptObject, "getActiveUnitPoint", new object[] { number }, 261, 347);
                return value == null ? "" : ValueConverter.ValueToString(value, 512, 604);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return "";
            }
        }

        /// <summary>
        /// Only index is sent to "getImageData"; the text parameter is accepted but not passed on.
        /// </summary>
        public override string FormatIndex(int index, string text = "")
        {
            try
            {
                object value = global::Geometry.RoundHandle.InvokeScript(this.script, this.scriptObject, "getImageData", new object[] { index }, 325, 283);
                return value == null ? "" : ValueConverter.ValueToString(value, 323, 287);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return "";
            }
        }

        /// <summary>
        /// Passes the number to "getActiveUnitLength"; an empty string covers both null and
        /// failure.
        /// </summary>
        public override string FormatRatio(double number)
        {
            try
            {
                object value = RoundHandle.InvokeScript(this.script, this.scriptObject, "getActiveUnitLength", new object[] { number }, 708, 666);
                return value == null ? "" : ValueConverter.ValueToString(value, 194, 158);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return "";
            }
        }

        /// <summary>
        /// The fallback for a null answer and the fallback for an exception come from two different
        /// decoder calls, so the two cases can return different text.
        /// </summary>
        public override string GetAuthor()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "handleNameStr", 536, 525);
                return value == null ? StringDecoder.DecodeString4(877434034) : ValueConverter.ValueToString(value, 124, 32);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.DecodeString5(1122166639);
            }
        }

        /// <summary>
        /// The null fallback and the exception fallback use different decoder calls, as in
        /// GetAuthor.
        /// </summary>
        public override string GetVersion()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "strOut", 885, 864);
                return value == null ? StringDecoder.Decode(1825513560) : ValueConverter.ValueToString(value, 867, 831);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.ResolveString(1296867048);
            }
        }

        /// <summary>
        /// Separate decoded fallbacks for a null answer and for an exception.
        /// </summary>
        public override string GetLicense()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "include3dPointGroup", 718, 731);
                return value == null ? StringDecoder.DecodeString3(1419167300) : ValueConverter.ValueToString(value, 45, 113);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.ResolveString3(1195819591);
            }
        }

        /// <summary>
        /// Passes the number to "getUnitLength"; an empty string covers both null and failure.
        /// </summary>
        public override string FormatAngle(double number)
        {
            try
            {
                object value = global::Geometry.RoundHandle.InvokeScript(this.script, this.scriptObject, "getUnitLength", new object[] { number }, 872, 822);
                return value == null ? "" : ValueConverter.ValueToString(value, 174, 242);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return "";
            }
        }

        /// <summary>
        /// Separate decoded fallbacks for a null answer and for an exception.
        /// </summary>
        public override string GetCopyright()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "image2", 614, 627);
                return value == null ? StringDecoder.DecodeString2(673209530) : ValueConverter.ValueToString(value, 548, 632);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.DecodeString4(877434034);
            }
        }

        /// <summary>
        /// Separate decoded fallbacks for a null answer and for an exception.
        /// </summary>
        public override string GetUrl()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "findPathStr", 5, 16);
                return value == null ? StringDecoder.ResolveString2(2082973737) : ValueConverter.ValueToString(value, 426, 502);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.Decode(1825513560);
            }
        }

        /// <summary>
        /// Separate decoded fallbacks for a null answer and for an exception.
        /// </summary>
        public override string GetNotes()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "include2dPointGroups", 612, 625);
                return value == null ? StringDecoder.DecodeString5(1122166639) : ValueConverter.ValueToString(value, 14, 82);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.DecodeString3(1419167300);
            }
        }

        /// <summary>
        /// Separate decoded fallbacks for a null answer and for an exception.
        /// </summary>
        public override string GetPath()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "strErr", 549, 560);
                return value == null ? StringDecoder.ResolveString(1296867048) : ValueConverter.ValueToString(value, 47, 115);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.DecryptString(65597238);
            }
        }

        /// <summary>
        /// Separate decoded fallbacks for a null answer and for an exception.
        /// </summary>
        public override string GetBody()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "include3dString", 518, 531);
                return value == null ? StringDecoder.ResolveString3(1195819591) : ValueConverter.ValueToString(value, 349, 257);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.DecodeString2(673209530);
            }
        }

        /// <summary>
        /// Separate decoded fallbacks for a null answer and for an exception.
        /// </summary>
        public override string GetFooter()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "includeDeltaArcs", 694, 675);
                return value == null ? StringDecoder.DecodeString(1266591437) : ValueConverter.ValueToString(value, 61, 97);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.ResolveString2(2082973737);
            }
        }

        /// <summary>
        /// Separate decoded fallbacks for a null answer and for an exception.
        /// </summary>
        public override string GetLabel()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "table2", 590, 603);
                return value == null ? StringDecoder.DecodeString4(877434034) : ValueConverter.ValueToString(value, 4, 88);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.DecodeString5(1122166639);
            }
        }

        /// <summary>
        /// Separate decoded fallbacks for a null answer and for an exception.
        /// </summary>
        public override string GetCaption()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "include2dString", 852, 833);
                return value == null ? StringDecoder.Decode(1825513560) : ValueConverter.ValueToString(value, 735, 643);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.ResolveString(1296867048);
            }
        }

        /// <summary>
        /// Separate decoded fallbacks for a null answer and for an exception.
        /// </summary>
        public override string GetKeywords()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "includeArrays", 546, 567);
                return value == null ? StringDecoder.DecodeString3(1419167300) : ValueConverter.ValueToString(value, 464, 396);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.ResolveString3(1195819591);
            }
        }

        /// <summary>
        /// Separate decoded fallbacks for a null answer and for an exception.
        /// </summary>
        public override string GetRemark()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "includeTapeMeasure", 643, 662);
                return value == null ? StringDecoder.DecryptString(65597238) : ValueConverter.ValueToString(value, 975, 915);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.DecodeString(1266591437);
            }
        }

        /// <summary>
        /// Separate decoded fallbacks for a null answer and for an exception.
        /// </summary>
        public override string GetTooltip()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "sketch2d", 414, 395);
                return value == null ? StringDecoder.DecodeString2(673209530) : ValueConverter.ValueToString(value, 290, 382);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.DecodeString4(877434034);
            }
        }

        /// <summary>
        /// Separate decoded fallbacks for a null answer and for an exception.
        /// </summary>
        public override string GetSubtitle()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "useDXForArcs", 483, 502);
                return value == null ? StringDecoder.ResolveString2(2082973737) : ValueConverter.ValueToString(value, 941, 1009);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.Decode(1825513560);
            }
        }

        /// <summary>
        /// Separate decoded fallbacks for a null answer and for an exception.
        /// </summary>
        public override string GetPrefix()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "strResHtml", 864, 885);
                return value == null ? StringDecoder.DecodeString5(1122166639) : ValueConverter.ValueToString(value, 34, 126);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.DecodeString3(1419167300);
            }
        }

        /// <summary>
        /// Sends both integers to "getComMap"; an empty string covers both null and failure.
        /// </summary>
        public override string FormatRange(int first, int second)
        {
            try
            {
                object value = global::Geometry.RoundHandle.InvokeScript(this.script, this.scriptObject, "getComMap", new object[] { first, second }, 919, 969);
                return value == null ? "" : ValueConverter.ValueToString(value, 845, 785);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return "";
            }
        }

        /// <summary>
        /// Separate decoded fallbacks for a null answer and for an exception.
        /// </summary>
        public override string GetSuffix()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "dictionariesFile", 21, 0);
                return value == null ? StringDecoder.ResolveString3(1195819591) : ValueConverter.ValueToString(value, 536, 580);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.DecodeString2(673209530);
            }
        }

        /// <summary>
        /// Separate decoded fallbacks for a null answer and for an exception.
        /// </summary>
        public override string GetAlias()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "includeDynamicArcs", 311, 290);
                return value == null ? StringDecoder.DecodeString(1266591437) : ValueConverter.ValueToString(value, 972, 912);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.ResolveString2(2082973737);
            }
        }

        /// <summary>
        /// Both the script method name and the fallbacks come from the decoder; the arrays and both
        /// numbers go through as four separate arguments.
        /// </summary>
        public override string ParseWindow(char[] codes, double[] values, double first, double second)
        {
            try
            {
                object value = global::Geometry.RoundHandle.InvokeScript(this.script, this.scriptObject, StringDecoder.ResolveString(1296866545), new object[] { codes, values, first, second }, 706, 668);
                return value == null ? StringDecoder.ResolveString2(2082973737) : ValueConverter.ValueToString(value, 390, 474);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.Decode(1825513560);
            }
        }

        /// <summary>
        /// Four-argument call like ParseWindow, with its own decoded method name and fallbacks.
        /// </summary>
        public override string ParseSpan(char[] codes, double[] values, double first, double second)
        {
            try
            {
                object value = global::Geometry.RoundHandle.InvokeScript(this.script, this.scriptObject, StringDecoder.ResolveString3(1195819107), new object[] { codes, values, first, second }, 620, 562);
                return value == null ? StringDecoder.DecodeString5(1122166639) : ValueConverter.ValueToString(value, 980, 904);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.DecodeString3(1419167300);
            }
        }

        /// <summary>
        /// Three-argument variant: the arrays plus one number, with a decoded method name.
        /// </summary>
        public override string ParseCurve(char[] codes, double[] values, double first)
        {
            try
            {
                object value = global::Geometry.RoundHandle.InvokeScript(this.script, this.scriptObject, StringDecoder.DecodeString(1266590915), new object[] { codes, values, first }, 480, 446);
                return value == null ? StringDecoder.ResolveString(1296867048) : ValueConverter.ValueToString(value, 394, 470);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.DecryptString(65597238);
            }
        }

        /// <summary>
        /// Four-argument call like ParseWindow, with its own decoded method name and fallbacks.
        /// </summary>
        public override string ParseGrid(char[] codes, double[] values, double first, double second)
        {
            try
            {
                object value = global::Geometry.RoundHandle.InvokeScript(this.script, this.scriptObject, StringDecoder.DecodeString4(877434214), new object[] { codes, values, first, second }, 552, 630);
                return value == null ? StringDecoder.ResolveString3(1195819591) : ValueConverter.ValueToString(value, 908, 976);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.DecodeString2(673209530);
            }
        }

        /// <summary>
        /// Separate decoded fallbacks for a null answer and for an exception.
        /// </summary>
        public override string GetToken()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "strArrow", 142, 155);
                return value == null ? StringDecoder.DecodeString2(673209530) : ValueConverter.ValueToString(value, 214, 138);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.DecodeString4(877434034);
            }
        }

        /// <summary>
        /// Separate decoded fallbacks for a null answer and for an exception.
        /// </summary>
        public override string GetMarker()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "strAbout", 1018, 1007);
                return value == null ? StringDecoder.ResolveString2(2082973737) : ValueConverter.ValueToString(value, 999, 955);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.Decode(1825513560);
            }
        }

        /// <summary>
        /// Separate decoded fallbacks for a null answer and for an exception.
        /// </summary>
        public override string GetSeparator()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "includeDrips", 652, 665);
                return value == null ? StringDecoder.DecodeString5(1122166639) : ValueConverter.ValueToString(value, 646, 730);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.DecodeString3(1419167300);
            }
        }

        /// <summary>
        /// Separate decoded fallbacks for a null answer and for an exception.
        /// </summary>
        public override string GetDelimiter()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "table3d", 627, 614);
                return value == null ? StringDecoder.ResolveString(1296867048) : ValueConverter.ValueToString(value, 532, 584);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.DecryptString(65597238);
            }
        }

        /// <summary>
        /// Separate decoded fallbacks for a null answer and for an exception.
        /// </summary>
        public override string GetPattern()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "includeUnsaved", 296, 317);
                return value == null ? StringDecoder.ResolveString3(1195819591) : ValueConverter.ValueToString(value, 150, 202);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return StringDecoder.DecodeString2(673209530);
            }
        }

        /// <summary>
        /// Read-only is the default: a null answer and a failure both give true. A non-bool answer
        /// fails the cast, is reported, and also gives true.
        /// </summary>
        public override bool IsReadOnly()
        {
            try
            {
                object value = global::Geometry.ScopeLookup.InvokeScriptMethod(this.script, this.scriptObject, "friction", 320, 341);
                return value == null ? true : ((bool) value);
            }
            catch (Exception error)
            {
                this.ReportError(error);
                return true;
            }
        }

        /// <summary>
        /// Applies each stored setting to the script: for index 0 to count - 1 it looks up the key
        /// built from name, "ScriptFileArray[" and the index, passes the script's current value as
        /// the second argument, and sends the result through CallFunction. With name "abc" and a
        /// count of 2, indexes 0 and 1 are restored in order. isRestoring stays true for the whole
        /// loop so that SaveSettings skips every write.
        /// </summary>
        private void RestoreSettings()
        {
            this.isRestoring = true;
            // The count is read once, so a setting that changes the count of settings does not
            // change how many are restored in this pass.
            int count = this.GetIndent();
            int index = 0;
            while (index < count)
            {
                object value = FontFactory.Api.GetValue(SyntaxColorizer.JoinThree(this.name, "ScriptFileArray[", index.ToString(), 253, 225), this.GetValue(index));
                this.CallFunction(index, value);
                index++;
            }
            this.isRestoring = false;
        }

        /// <summary>
        /// Writes each current script value under the same key scheme RestoreSettings reads; the
        /// two key builds must stay identical or saved values will not be found again. Does nothing
        /// while a restore is in progress.
        /// </summary>
        private void SaveSettings()
        {
            if (this.isRestoring)
            {
                return;
            }
            int count = this.GetIndent();
            int index = 0;
            while (index < count)
            {
                FontFactory.Api.StoreValue(SyntaxColorizer.JoinThree(this.name, "ScriptFileArray[", index.ToString(), 425, 437), this.GetValue(index));
                index++;
            }
        }

        /// <summary>
        /// Returns UTF-8 when the two arguments XOR to 74 and UTF-16 Unicode when they XOR to 75;
        /// for example 10 and 64 give 74 and so UTF-8. The loop only exits through these two
        /// returns.
        /// </summary>
        internal static System.Text.Encoding ResolveEncoding(int first, int second)
        {
            while (true)
            {
                switch (second ^ first)
                {
                    case 74:
                        return System.Text.Encoding.UTF8;
                    case 75:
                        return System.Text.Encoding.Unicode;
                }
            }
        }

        /// <summary>
        /// Returns info.FullName once the two integers XOR to 48; for example 16 and 32 qualify.
        /// </summary>
        internal static string GetFullPath(System.IO.FileSystemInfo info, int first, int second)
        {
            while (true)
            {
                if ((second ^ first) == 48)
                {
                    return info.FullName;
                }
            }
        }

        /// <summary>
        /// Compares the two vectors with the SlimDX == operator once the two integers XOR to 124;
        /// for example 100 and 24 qualify.
        /// </summary>
        internal static bool AreEqual(SlimDX.Vector3 left, SlimDX.Vector3 right, int first, int second)
        {
            while (true)
            {
                if ((second ^ first) == 124)
                {
                    return left == right;
                }
            }
        }

        /// <summary>
        /// The two integer arguments are not used; the result is the plain dot product of the two
        /// vectors.
        /// </summary>
        internal static double DotProductOf(System.Windows.Media.Media3D.Vector3D first, System.Windows.Media.Media3D.Vector3D second, int key1, int key2)
        {
            return System.Windows.Media.Media3D.Vector3D.DotProduct(first, second);
        }

        /// <summary>
        /// The two integer arguments are not used; only the height of the size is returned.
        /// </summary>
        internal static double ReadHeight(ref PdfSharp.Drawing.XSize size, int key1, int key2)
        {
            return size.Height;
        }

        // The property-source slots and the document slots, filled by the script host's own members:
        // the script's indexed settings are its properties.

        bool IFontProvider.SetValue(int index, object value) { return this.CallFunction(index, value); }

        /// <summary>
        /// Labels for the property slots are the script's "getV" texts, so a failing slot shows an
        /// empty string.
        /// </summary>
        string IFontProvider.GetLabel(int index) { return this.GetText(index); }

        /// <summary>
        /// The slot count is the script's "numV" count, 0 when that call fails.
        /// </summary>
        int IFontProvider.GetCount() { return this.GetIndent(); }

        /// <summary>
        /// Forwards to CanSave, so this slot is always false.
        /// </summary>
        bool IFontProvider.IsModified() { return this.CanSave(); }

        /// <summary>
        /// Forwards to GetFont, which returns null for every index.
        /// </summary>
        System.Windows.Media.FontFamily IFontProvider.GetFontFamily(int index) { return this.GetFont(index); }

        /// <summary>
        /// Takes its list from the script's "view3dMinimumSize" through GetLineOffsets, with an
        /// empty array on failure.
        /// </summary>
        int[] IFontProvider.GetIndexList() { return this.GetLineOffsets(); }

        /// <summary>
        /// Takes its list from the script's "view3dViewArea" through GetColumnOffsets, with an
        /// empty array on failure.
        /// </summary>
        int[] IFontProvider.FormatHelper() { return this.GetColumnOffsets(); }

        /// <summary>
        /// Both path slots of the document interface return the same script source path.
        /// </summary>
        string DocumentPane2.Path() { return this.SourcePath(); }

        string DocumentPane2.GetFilePath() { return this.SourcePath(); }

        /// <summary>
        /// Forwards to Extension(), which is an empty string before Execute and the fallback value
        /// when the script's extensions call fails.
        /// </summary>
        public string GetExtension()
        {
            return this.Extension();
        }
    }
}
