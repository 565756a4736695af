/*
 * Wraps one Python script file as a record source. Reload reads the file, executes it when its
 * text has changed, looks up a module object by a name taken from the path and runs the module's
 * setup calls. The other methods then forward to named functions on that module. Most forwarders
 * first set collection.SelectedScript to this host, catch script exceptions, and turn them into a
 * fallback value, usually with a log entry through ReportError. The evaluate methods,
 * ConvertToIntArray and GetStringList also hold ScriptLock for the whole call. The module is
 * assigned only in Reload, so Reload must succeed before the forwarders have a module to call.
 */
using System;
using System.IO;
using TORVITRO.Script;

namespace Geometry
{
    public partial class ScriptHost2 : BaseRecordSource, IOptionDescriber, IScriptLoader, IScriptEvents
    {
        /// <summary>
        /// moduleName labels error messages. symbolName is the name looked up in the executed
        /// script, and Reload may rewrite its letter case.
        /// </summary>
        string filePath;
        string moduleName;
        string symbolName;

        /// <summary>
        /// loaded becomes true only at the end of a load attempt that logged no script error or
        /// lookup failure. loadFailed keeps its value between calls, so it decides loaded when the
        /// next Reload finds the same text.
        /// </summary>
        bool loaded;
        bool loadFailed;

        /// <summary>
        /// Captured from the file at construction and compared against the file's current time at
        /// the start of each Reload.
        /// </summary>
        DateTime lastWriteTime;
        FileInfo fileInfo;

        /// <summary>
        /// module stays null until a GetSymbol call in Reload succeeds, and every forwarder passes
        /// it to the script calls.
        /// </summary>
        PythonScript script;
        object module;

        /// <summary>
        /// sourceCode holds the last text read from the file; Reload compares against it so that an
        /// unchanged file is not executed again.
        /// </summary>
        string sourceCode;
        ScriptCollection collection;
        string displayName;
        string description;

        /// <summary>
        /// Set by RefreshDisplayName and RefreshDescription, and exposed as ValueAChanged and
        /// ValueBChanged.
        /// </summary>
        bool displayNameChanged;
        bool descriptionChanged;

        public string FilePath
        {
            get
            {
                return filePath;
            }
            // Setting the path re-derives both names, but it does not refresh fileInfo or
            // lastWriteTime and does not clear loaded, so the new file is not read until loaded is
            // false.
            set
            {
                filePath = value;
                moduleName = StringExtensions2.SkipLeadingPart(filePath);
                symbolName = StringExtensions2.GetParent(filePath);
            }
        }
        public string ModuleName
        {
            get
            {
                return moduleName;
            }
        }
        public bool IsLoaded
        {
            get
            {
                return loaded;
            }
        }
        public string SourceCode
        {
            get
            {
                return sourceCode;
            }
        }
        public bool ValueAChanged
        {
            get
            {
                return displayNameChanged;
            }
        }
        public bool ValueBChanged
        {
            get
            {
                return descriptionChanged;
            }
        }

        /// <summary>
        /// Stores the path, file timestamp, script engine and owning collection without loading
        /// anything, and registers OnDocumentSaved with DocumentManager so saves reach the module
        /// once it is loaded.
        /// </summary>
        public ScriptHost2(string path, ScriptCollection collection, PythonScript script)
        {
            filePath = path;
            fileInfo = new FileInfo(path);
            lastWriteTime = fileInfo.LastWriteTime;

            this.script = script;

            moduleName = StringExtensions2.SkipLeadingPart(path);
            symbolName = StringExtensions2.GetParent(path);

            this.collection = collection;

            DocumentManager.Instance.AddSaved(OnDocumentSaved);
        }
        /// <summary>
        /// Loads the script only while loaded is false, so a loaded host is a no-op unless the
        /// timestamp check below clears the flag first.
        /// </summary>
        public void Reload()
        {
            fileInfo = new FileInfo(filePath);
            // When the stored time is later than the file's current time, loaded is cleared and
            // the stored time is moved to the file's time, which forces the load branch below.
            if (lastWriteTime > fileInfo.LastWriteTime)
            {
                loaded = false;
                lastWriteTime = fileInfo.LastWriteTime;
            }

            if (!loaded)
            {
                // unchanged marks the path where the text matched sourceCode; in that case the
                // finally block logs nothing.
                bool unchanged = false;
                try
                {
                    collection.SelectedScript = this;

                    var text = File.ReadAllText(filePath);
                    // With identical text nothing is executed and loaded is set from the previous
                    // attempt's loadFailed; a text that failed with a script error stays unloaded
                    // until the file content changes.
                    if (text != sourceCode)
                    {
                        // sourceCode is stored before execution, so even a text that fails still
                        // counts as already seen on the next Reload.
                        sourceCode = text;
                        loadFailed = false;
                        script.Execute(sourceCode);

                        // A script error is logged and loaded is cleared here. Execution still
                        // continues, but loaded is not set true further down.
                        if (RenderBridge.HasScriptError(script, 27, 29))
                        {
                            ReportError(StrokeGeometry.GetScriptException(script, 246, 178));
                            loaded = false;
                            loadFailed = true;
                        }

                        // Module lookup tries the name from the path first. If that throws, it
                        // flips the case of the first letter: Capitalize when it is lowercase,
                        // ToLower on the whole name otherwise. Then it tries the whole name in
                        // upper case. If all three fail, symbolName is restored from the path, the
                        // failure is logged, and the load stops.
                        try { module = script.GetSymbol(symbolName); }
                        catch
                        {
                            try
                            {
                                // Example: a path name "shape" is tried as "shape", then "Shape",
                                // then "SHAPE"; a name "Shape" is tried as "Shape", then "shape",
                                // then "SHAPE".
                                if (char.IsLower(symbolName[0]))
                                    symbolName = StringExtensions2.Capitalize(symbolName);
                                else
                                    symbolName = symbolName.ToLower();
                                module = script.GetSymbol(symbolName);
                            }
                            catch
                            {
                                try
                                {
                                    symbolName = symbolName.ToUpper();
                                    module = script.GetSymbol(symbolName);
                                }
                                catch
                                {
                                    symbolName = StringExtensions2.GetParent(filePath);

                                    ReportError(new Exception(StringDecoder.DecryptString4(1188681427) + symbolName + StringDecoder.DecodeText(1401823182)));
                                    loadFailed = true;
                                    // This return still runs the finally block, which logs the
                                    // failure message because loaded is still false.
                                    return;
                                }
                            }
                        }

                        // These calls run on the module just looked up. An exception here goes to
                        // the outer catch.
                        script.Call(module, StringDecoder.DecryptString(428063033));
                        script.Call(module, StringDecoder.ResolveCachedString(1265196603));
                        // The third setup call receives the current document's file path as its
                        // only argument.
                        script.Method(module, StringDecoder.DecryptString2(920046729), new object[] { DocumentManager.Instance.FilePath });
                        // Refreshing after setup updates the cached display name and description
                        // and their changed flags for the new module.
                        RefreshDisplayName();
                        RefreshDescription();
                    }
                    else
                    {
                        unchanged = true;
                    }

                    // Reached only when no call above threw; a logged script error keeps loaded false.
                    loaded = !loadFailed;
                }
                catch (Exception e)
                {
                    // IO and access errors are not reported here and leave loaded unchanged (false
                    // in this branch), but the finally block still logs the not-loaded message.
                    if (!(e is IOException) && !(e is UnauthorizedAccessException))
                    {
                        ReportError(e);
                        loaded = false;
                    }
                }
                finally
                {
                    // A load attempt that read new text, or that threw before the comparison,
                    // always ends with exactly one status message: one when loaded and another
                    // when not.
                    if (!unchanged)
                    {
                        if (loaded)
                            ReportError(new Exception(StringDecoder.DecodeText(1401823183)));
                        else
                            ReportError(new Exception(StringDecoder.DecryptString(428063038)));
                    }
                }
            }
        }

        /// <summary>
        /// Runs on each document save and forwards the document path to the module, but only while
        /// loaded is true; otherwise the save is ignored.
        /// </summary>
        private void OnDocumentSaved(object sender, EventArgs e)
        {
            if (loaded)
                script.Call(module, StringDecoder.DecryptString(428063039), DocumentManager.Instance.FilePath);
        }
        /// <summary>
        /// Holds ScriptLock for the call and always releases it in finally. A null result is logged
        /// and replaced by a fixed string, and an exception returns another fixed string without
        /// calling ReportError.
        /// </summary>
        public virtual string EvaluateText()
        {
            object result;
            collection.SelectedScript = this;
            ScriptLock.Enter(false);
            try
            {
                result = script.Call(module, StringDecoder.DecryptString4(1188681426));
                if (result != null)
                {
                    return result.ToString();
                }
                FileLogger.Write(new object[] { result });
                return StringDecoder.DecryptString4(1188681552);
            }
            catch
            {
                return StringDecoder.DecryptString(428062858);
            }
            finally
            {
                ScriptLock.Leave(false);
            }
        }
        /// <summary>
        /// Returns the script's answer only when it is a boxed bool. Any other result is logged and
        /// gives false, and an exception gives false without a report.
        /// </summary>
        public virtual bool EvaluateFlag(int index)
        {
            object result;
            collection.SelectedScript = this;
            ScriptLock.Enter(false);
            try
            {
                result = script.Call(module, StringDecoder.DecodeText(1401823168), index);
                if (result is bool)
                {
                    return (bool)result;
                }
                FileLogger.Write(new object[] { result });
                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                ScriptLock.Leave(false);
            }
        }
        /// <summary>
        /// Same pattern as EvaluateFlag, but it calls a different script function with the index.
        /// </summary>
        public virtual bool EvaluateCondition(int index)
        {
            object result;
            collection.SelectedScript = this;
            ScriptLock.Enter(false);
            try
            {
                result = script.Call(module, StringDecoder.ResolveCachedString(1265196600), index);
                if (result is bool)
                {
                    return (bool)result;
                }
                FileLogger.Write(new object[] { result });
                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                ScriptLock.Leave(false);
            }
        }
        /// <summary>
        /// Each element is unboxed with (int), so an element that is not a boxed int, a result that
        /// is not an IList, or a null result throws inside the inner try. That exception is
        /// reported and gives an empty array. A failure of the script call itself gives an empty
        /// array without a report.
        /// </summary>
        public virtual int[] ConvertToIntArray()
        {
            int[] values;
            object result;
            collection.SelectedScript = this;
            ScriptLock.Enter(false);
            try
            {
                result = script.Call(module, StringDecoder.DecodeString(1390533609));
                try
                {
                    var list = (System.Collections.IList)result;
                    values = new int[list.Count];
                    for (int i = 0; i < list.Count; i++)
                    {
                        values[i] = (int)list[i];
                    }
                    return values;
                }
                catch (Exception e)
                {
                    ReportError(e);
                    return new int[0];
                }
            }
            catch
            {
                return new int[0];
            }
            finally
            {
                ScriptLock.Leave(false);
            }
        }
        public virtual int[] EmptyIntArray()
        {
            return new int[0];
        }

        /// <summary>
        /// Unlike EvaluateFlag, a non-bool result is both acknowledged and written to the log, and
        /// an exception is reported before returning false.
        /// </summary>
        public bool EvaluatePair(int index, object value)
        {
            object result;
            collection.SelectedScript = this;
            ScriptLock.Enter(false);
            try
            {
                result = script.Call(module, StringDecoder.DecryptString2(920046728), index, value);
                if (result is bool)
                {
                    return (bool)result;
                }
                FileLogger.Acknowledge(result);
                FileLogger.Write(new object[] { result });
                return false;
            }
            catch (Exception e)
            {
                ReportError(e);
                return false;
            }
            finally
            {
                ScriptLock.Leave(false);
            }
        }
        /// <summary>
        /// An IList result is copied into a string[] by calling ToString on each element, so a null
        /// element throws and is reported, and the method returns null. A result of any other type,
        /// including null, is returned unchanged.
        /// </summary>
        public object GetStringList(int index)
        {
            object result;
            string[] items;
            collection.SelectedScript = this;
            ScriptLock.Enter(false);
            try
            {
                result = script.Call(module, StringDecoder.DecodeString2(417595687), index);
                if (result is System.Collections.IList)
                {
                    var list = (System.Collections.IList)result;
                    items = new string[list.Count];
                    for (int i = 0; i < list.Count; i++)
                    {
                        items[i] = list[i].ToString();
                    }
                    return items;
                }
                return result;
            }
            catch (Exception e)
            {
                ReportError(e);
                return null;
            }
            finally
            {
                ScriptLock.Leave(false);
            }
        }
        /// <summary>
        /// Runs without ScriptLock. A result that is neither a string nor null fails the cast and
        /// is reported, and a fixed fallback string is returned.
        /// </summary>
        public string GetStringItem(int index)
        {
            collection.SelectedScript = this;
            try
            {
                return (string)script.Call(module, StringDecoder.DecodeText(1401823169), index);
            }
            catch (Exception e)
            {
                ReportError(e);
                return StringDecoder.DecodeString4(978986909);
            }
        }
        /// <summary>
        /// The result is unboxed to int, so null or any other numeric type throws; the error is
        /// reported and 0 is returned.
        /// </summary>
        public int GetCount()
        {
            collection.SelectedScript = this;
            try
            {
                return (int)script.Call(module, StringDecoder.ResolveCachedString(1265196601));
            }
            catch (Exception e)
            {
                ReportError(e);
                return 0;
            }
        }
        /// <summary>
        /// Always returns false without calling the script; only the selected script is updated.
        /// </summary>
        public bool SupportsReload()
        {
            collection.SelectedScript = this;
            return false;
        }
        /// <summary>
        /// Always returns null; no script function is called.
        /// </summary>
        public System.Windows.Media.FontFamily GetFontFamily(int index)
        {
            collection.SelectedScript = this;
            return null;
        }

        void ReportError(Exception exception)
        {
            string message;
            collection.SelectedScript = this;
            if (exception is Microsoft.Scripting.SyntaxErrorException)
            {
                var syntaxError = (Microsoft.Scripting.SyntaxErrorException)exception;
                message = string.Concat(new object[] {
                StringDecoder.DecryptString3(871139888),
                moduleName,
                StringDecoder.DecodeString4(978986509),
                syntaxError.Line - StringExtensions2.ReadLines(GeometryBuilder.GetHeader(script, 159, 180)).Count,
                StringDecoder.DecodeString(1390533202),
                syntaxError.Column,
                StringDecoder.DecryptString4(1188681531),
                exception.Message});
            }
            else
            {
                message = StringDecoder.DecodeString4(978986508) + moduleName + StringDecoder.DecryptString2(920046912) + exception.Message;
            }
            FileLogger.Acknowledge(message);
            FileLogger.Write(new object[] { message });
        }

        /// <summary>
        /// A null result falls back to a fixed text. displayNameChanged records whether the new
        /// text differs from the cached one before the cache is overwritten. If the call throws,
        /// the cache and the flag keep their old values and a fallback string is returned.
        /// </summary>
        public string RefreshDisplayName()
        {
            object result;
            string text;
            collection.SelectedScript = this;
            try
            {
                result = script.Call(module, StringDecoder.DecodeString2(417595686));
                text = StringDecoder.DecryptString3(871140242);
                if (result != null)
                {
                    text = result.ToString();
                }
                displayNameChanged = (text != displayName);
                displayName = text;
                return text;
            }
            catch (Exception e)
            {
                ReportError(e);
                return StringDecoder.DecryptString4(1188681552);
            }
        }
        /// <summary>
        /// Same pattern as RefreshDisplayName, applied to description and descriptionChanged.
        /// </summary>
        public string RefreshDescription()
        {
            object result;
            string text;
            collection.SelectedScript = this;
            try
            {
                result = script.Call(module, StringDecoder.DecryptString3(871139895));
                text = StringDecoder.DecodeString3(1596659218);
                if (result != null)
                {
                    text = result.ToString();
                }
                descriptionChanged = (text != description);
                description = text;
                return text;
            }
            catch (Exception e)
            {
                ReportError(e);
                return StringDecoder.DecodeText(1401822842);
            }
        }

        /// <summary>
        /// A null result gives false. A result that is not a bool throws on the unboxing cast and
        /// is reported, also giving false.
        /// </summary>
        public bool ReadBoolValue()
        {
            object result;
            collection.SelectedScript = this;
            try
            {
                result = script.Call(module, StringDecoder.DecodeString3(1596659607));
                if (result != null)
                {
                    return (bool)result;
                }
                return false;
            }
            catch (Exception e)
            {
                ReportError(e);
                return false;
            }
        }
        /// <summary>
        /// PrepareSettings always runs first and FinishSettings always runs last. The dialog is
        /// shown only when ReadBoolValue is true; otherwise accepted stays true and the apply call
        /// runs without asking the user.
        /// </summary>
        public void ShowSettingsDialog()
        {
            bool accepted;
            DialogWindow dialog;
            bool? dialogResult;
            collection.SelectedScript = this;
            accepted = true;
            PrepareSettings();
            if (ReadBoolValue())
            {
                dialog = new DialogWindow();
                dialog.SetSource(this);
                dialog.propertyGrid.LabelWidth = 150;
                dialog.SetAllowEdit(false);
                dialog.ShowDialog();
                dialogResult = dialog.DialogResult;
                // accepted comes from the dialog's nullable result, so cancelling the dialog skips
                // the apply call.
                accepted = dialogResult.Value;
            }
            if (accepted)
            {
                try
                {
                    script.Call(module, StringDecoder.DecryptString4(1188681429));
                }
                catch (Exception e)
                {
                    ReportError(e);
                }
                finally
                {
                    // EndScriptCall runs whether or not the apply call threw.
                    GCodeWriter.EndScriptCall(60, 94);
                }
            }
            FinishSettings();
        }

        /// <summary>
        /// A MissingMemberException is ignored, so a module without this function produces no
        /// report; any other exception is reported.
        /// </summary>
        void PrepareSettings()
        {
            try
            {
                script.Call(module, StringDecoder.DecodeString3(1596659592));
            }
            catch (MissingMemberException)
            {
            }
            catch (Exception e)
            {
                ReportError(e);
            }
        }
        void FinishSettings()
        {
            try
            {
                script.Call(module, StringDecoder.DecryptString(428062913));
            }
            catch (MissingMemberException)
            {
            }
            catch (Exception e)
            {
                ReportError(e);
            }
        }

        /// <summary>
        /// Same null and cast handling as ReadBoolValue, but it calls a different script function.
        /// </summary>
        public bool ReadEnabledFlag()
        {
            object result;
            collection.SelectedScript = this;
            try
            {
                result = script.Call(module, StringDecoder.ResolveCachedString(1265196606));
                if (result != null)
                {
                    return (bool)result;
                }
                return false;
            }
            catch (Exception e)
            {
                ReportError(e);
                return false;
            }
        }
        /// <summary>
        /// Calls one fixed script function for its side effect and ignores the return value; an
        /// exception is reported.
        /// </summary>
        public void NotifyChanged()
        {
            collection.SelectedScript = this;
            try
            {
                script.Call(module, StringDecoder.DecodeString(1390533608));
            }
            catch (Exception e)
            {
                ReportError(e);
            }
        }

        /// <summary>
        /// The caller supplies the function name, and an exception, including one for a missing
        /// name, is reported rather than thrown.
        /// </summary>
        public void InvokeNamedMethod(string name)
        {
            try
            {
                collection.SelectedScript = this;
                script.Call(module, name);
            }
            catch (Exception e)
            {
                ReportError(e);
            }
        }

        /// <summary>
        /// Explicit interface members forward to the public methods above, so those methods decide
        /// the return values and the error handling.
        /// </summary>
        bool IFontProvider.SetValue(int index, object value) { return this.EvaluatePair(index, value); }
        object IFontProvider.GetValue(int index) { return this.GetStringList(index); }
        string IFontProvider.GetLabel(int index) { return this.GetStringItem(index); }
        bool IFontProvider.IsModified() { return this.SupportsReload(); }
        string IScriptLoader.GetHeaderText() { return this.RefreshDescription(); }
        string IScriptEvents.ScriptPath() { return this.FilePath; }
        int[] IFontProvider.GetIndexList() { return this.ConvertToIntArray(); }
        int[] IFontProvider.FormatHelper() { return this.EmptyIntArray(); }
        bool IOptionDescriber.IsActive(int index) { return this.EvaluateFlag(index); }
        bool IOptionDescriber.IsBusy(int index) { return this.EvaluateCondition(index); }
    }
}
