/*
 * Wraps a Python script file as a document item: it reads the file, runs it in the script engine,
 * looks up a global object by a name derived from the path, and answers the host's interface calls
 * by invoking methods on that object. Refresh has to load the script before the other calls have
 * an object to work on, and it reruns the script only when the file's write time changes and its
 * text differs from the last text run. Nearly every entry point first marks this runner as the
 * model's selected script, and failures are caught and passed to setInfo, which logs and shows
 * them. The last title and label are cached, so IsTextChanged and IsLabelChanged tell whether the
 * latest UpdateTitle or UpdateLabel produced a new value.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Media;
using Microsoft.Scripting;

namespace Geometry
{
    public class ScriptRunner : ItemNode, IValueProvider, IScriptTarget, DocumentPane2
    {
        private string path;
        /// <summary>
        /// Module name derived from the path; setInfo puts it in every error message.
        /// </summary>
        private string dir;
        /// <summary>
        /// Name of the global that Refresh looks up; the fallbacks in Refresh may rewrite it, and a
        /// rewritten name is kept for later loads.
        /// </summary>
        private string fname;
        private bool loaded = false;
        /// <summary>
        /// Set when the script reports an error or no lookup name works; Refresh copies its
        /// negation into loaded.
        /// </summary>
        private bool loadFailed = false;
        /// <summary>
        /// Write time seen at the last check; Refresh compares the file's current write time
        /// against it.
        /// </summary>
        private DateTime updated;
        private FileInfo info;
        private TORVITRO.Script.PythonScript script;
        /// <summary>
        /// Script object that every later method call targets; it is null until a lookup in Refresh
        /// succeeds.
        /// </summary>
        private object obj;
        /// <summary>
        /// Text of the script last run; Refresh compares new file text against it, and Title
        /// returns it.
        /// </summary>
        private string def;
        private ScriptFolder model;
        /// <summary>
        /// Last title from UpdateTitle, kept to detect a change on the next call.
        /// </summary>
        private string name;
        /// <summary>
        /// Last label from UpdateLabel, kept the same way.
        /// </summary>
        private string filter;
        private bool axisSelectable;
        private bool sketchSelectable;

        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                // Only the path-derived names are recomputed; the file info, write time and loaded
                // flag keep their old values until the next Refresh.
                this.path = value;
                this.dir = PathHelper.GetModuleName(this.path);
                this.fname = PathHelper.GetClassName(this.path);
            }
        }
        public string ModuleName
        {
            get
            {
                return dir;
            }
        }
        public bool IsLoaded
        {
            get
            {
                return loaded;
            }
        }

        public string Title
        {
            get
            {
                return def;
            }
        }
        public bool IsTextChanged
        {
            get
            {
                return axisSelectable;
            }
        }
        public bool IsLabelChanged
        {
            get
            {
                return sketchSelectable;
            }
        }
        /// <summary>
        /// The write time is captured here, so the first Refresh sees no change, but loaded starts
        /// false and the first Refresh still loads.
        /// </summary>
        public ScriptRunner(string path, ScriptFolder model, TORVITRO.Script.PythonScript ggsx)
        {
            this.path = path;
            info = new FileInfo(path);
            updated = info.LastWriteTime;
            script = ggsx;
            dir = PathHelper.GetModuleName(path);
            fname = PathHelper.GetClassName(path);
            this.model = model;

            // The handler forwards axis mode changes to the script object only while it is loaded.
            Localizer.ResourceLookup.AddAxisModeChanged(new EventHandler(AddOnModel_axisCommandChangedEvent));

        }

        public void Refresh()
        {
            string text;
            object[] args;
            bool unchanged;
            // A new FileInfo is created so that the write time is read fresh rather than taken
            // from the earlier instance.
            info = new FileInfo(path);
            // A newer write time clears loaded, which forces the load block below to run again.
            if (updated != info.LastWriteTime)
            {
                loaded = false;
                updated = info.LastWriteTime;
            }
            unchanged = false;
            if (loaded == false)
            {
                try
                {
                    try
                    {
                        this.model.SelectedScript = this;
                        text = File.ReadAllText(path);
                        // Touching the file without editing it leaves the text equal to def, so
                        // nothing is rerun; unchanged then keeps the finally block quiet, and
                        // loaded is restored from the earlier loadFailed.
                        if (text != def)
                        {
                            def = text;
                            loadFailed = false;
                            Document2.RunScript(script, def, 50, 1);
                            // A script error is reported and marks the load as failed, but the
                            // object lookup still runs below.
                            if (LineRenderer2.HasScriptError(script, 687, 663))
                            {
                                setInfo(ValueConverter2.GetScriptError(script, 623, 581));
                                loaded = false;
                                loadFailed = true;
                            }
                            try
                            {
                                // Lookup tries up to three names: the one from the path, then a
                                // capitalized or normalized form, then a repaired form. An empty
                                // name makes fname[0] throw, which moves straight on to the third
                                // attempt.
                                obj = BrushFactory.GetGlobal(script, fname, 503, 475);
                            }
                            catch
                            {
                                try
                                {
                                    if (char.IsLower(fname[0]))
                                        fname = PathHelper.Capitalize(fname);
                                    else
                                        fname = Encoder.Normalize(fname, 718, 658);
                                    obj = BrushFactory.GetGlobal(script, fname, 66, 110);
                                }
                                catch
                                {
                                    try
                                    {
                                        fname = TORVITRO.Motion.MotionScript.RepairFont(fname, 71, 118);
                                        obj = BrushFactory.GetGlobal(script, fname, 135, 171);
                                    }
                                    catch
                                    {
                                        // The name is reset from the path before the report. The
                                        // return still runs the finally block, and loaded is still
                                        // false there, so the generic failure message is shown as
                                        // well.
                                        fname = PathHelper.GetClassName(path);
                                        setInfo(new Exception("Error in " + fname + " recursion is too deep"));
                                        loadFailed = true;
                                        return;
                                    }
                                }
                            }
                            // These calls run in this order on every fresh load. They are skipped
                            // if every lookup failed.
                            ScopeLookup.CallMethod(script, obj, StringDecoder.DecryptString(65597110), 867, 886);
                            ScopeLookup.CallMethod(script, obj, StringDecoder.DecodeString5(1122166514), 837, 848);
                            // The object gets the current axis mode once on load; the event
                            // handler keeps it in step after that.
                            args = new Object[1];
                            args[0] = Localizer.ResourceLookup.GetAxisMode();
                            script.Method(obj, "AddAxisMode", args);
                            // These calls refresh the cached title and label and set the two
                            // changed flags for the new object.
                            UpdateTitle();
                            UpdateLabel();
                        }
                        else
                        {
                            unchanged = true;
                        }
                        // A script error reported above keeps loaded false even when an object was
                        // found.
                        loaded = !loadFailed;
                    }
                    catch (Exception e)
                    {
                        // IO and access errors are not reported. Because loaded stays false, the
                        // next Refresh tries again even if the write time has not changed.
                        if (!(e is IOException) && !(e is UnauthorizedAccessException))
                        {
                            setInfo(e);
                            loaded = false;
                        }
                    }
                }
                finally
                {
                    // A load or failure message is shown after each attempt that actually ran the
                    // script or hit an error, never after the text-unchanged path.
                    if (!unchanged)
                    {
                        if (loaded == false)
                            setInfo(new Exception("load()"));
                        else
                            setInfo(new Exception("load() success"));
                    }
                }
            }
        }

        private void AddOnModel_axisCommandChangedEvent(object sender, EventArgs e)
        {
            object[] oo;
            // Before the first successful load obj may be null, so events are ignored until then.
            if (loaded)
            {
                oo = new Object[1];
                oo[0] = Localizer.ResourceLookup.GetAxisMode();
                script.Method(obj, StringDecoder.DecryptString(65597108), oo);
            }
        }

        public virtual string GetDisplayText()
        {
            string s;
            object o;
            object[] args;
            model.SelectedScript = this;
            // BeginWait and EndWait bracket the script call; the finally block makes sure EndWait
            // runs on every exit.
            AppPaths.BeginWait(false);
            try
            {
                o = ScopeLookup.CallMethod(script, obj, "GetScriptType", 331, 350);
                // A null type is logged and shown as "None"; any exception gives "Error" with no
                // report.
                if (o != null)
                    s = ValueConverter.ToText(o, 452, 408);
                else
                {
                    args = new object[1] { o };
                    Logger.Show(args);
                    s = "None";
                }
            }
            catch
            {
                s = "Error";
            }
            finally
            {
                AppPaths.EndWait(false);
            }
            return s;
        }

        public virtual bool EvaluateFlag(int n)
        {
            bool result;
            object ob;
            object[] o;
            model.SelectedScript = this;
            AppPaths.BeginWait(false);
            try
            {
                // The script's Create method answers the host's IsHidden query; any non-bool
                // result is logged and counts as false.
                ob = script.Method(obj, "Create", new object[1] { n });
                if (ob is bool)
                    result = (bool)ob;
                else
                {
                    o = new object[1] { ob };
                    Logger.Show(o);
                    result = false;
                }
            }
            catch
            {
                result = false;
            }
            finally
            {
                AppPaths.EndWait(false);
            }
            return result;

        }
        public virtual bool EvaluateCondition(int n)
        {
            bool result;
            object ob;
            object[] o;
            model.SelectedScript = this;
            AppPaths.BeginWait(false);
            try
            {
                // Same contract as EvaluateFlag, but calls the script's Update method, which
                // answers IsReadOnly.
                ob = script.Method(obj, "Update", new object[1] { n });
                if (ob is bool)
                    result = (bool)ob;
                else
                {
                    o = new object[1] { ob };
                    Logger.Show(o);
                    result = false;
                }

            }
            catch
            {
                result = false;
            }
            finally
            {
                AppPaths.EndWait(false);
            }
            return result;
        }

        public virtual int[] GetIntArray()
        {
            int[] items;
            object objs;
            int n;
            model.SelectedScript = this;
            AppPaths.BeginWait(false);
            try
            {
                objs = ScopeLookup.CallMethod(script, obj, "GetItems", 659, 646);
                // Each element is unboxed to int, so a list holding, for example, a 64-bit or
                // floating value throws here. A null result fails on Count. Both cases are
                // reported and give an empty array, while a failed call itself gives an empty
                // array with no report.
                try
                {
                    items = new int[((IList)objs).Count];
                    n = 0;
                    while (n < ((IList)objs).Count)
                    {
                        items[n] = (int)((IList)objs)[n];
                        n++;
                    }
                }
                catch (Exception e)
                {
                    setInfo(e);
                    items = new int[0];
                }
            }
            catch
            {
                items = new int[0];
            }
            finally
            {
                AppPaths.EndWait(false);
            }
            return items;
        }

        public virtual int[] CreateEmptyIntArray()
        {
            return new int[0];
        }

        public bool SetValue(int n, object o)
        {
            object obn;
            object[] args;
            bool result;
            model.SelectedScript = this;
            AppPaths.BeginWait(false);
            try
            {
                // The script receives both the index and the value; any non-bool reply is traced
                // and shown, and the method returns false.
                obn = script.Method(obj, "GetINEItem", new object[2] { n, o });

                if (obn is bool)
                    result = (bool)obn;
                else
                {
                    Logger.Trace(obn);
                    args = new object[1] { obn };
                    Logger.Show(args);
                    result = false;
                }
            }
            catch(Exception e)
            {
                setInfo(e);
                result = false;
            }
            finally
            {
                AppPaths.EndWait(false);
            }
            return result;
        }
        public object GetCollection(int n)
        {
            object obn;
            string[] parameterTexts;
            int ct;
            model.SelectedScript = this;
            AppPaths.BeginWait(false);
            try
            {
                obn = script.Method(obj, "GetParams", new object[1] { n });

                // A list result becomes one display string per element, so a reply of [1, 2.5]
                // gives two strings. Any other result, including null, is returned unchanged, and
                // an exception returns null after a report.
                if (obn is IList)
                {
                    parameterTexts = new string[((IList)obn).Count];
                    ct = 0;
                    while (ct < ((IList)obn).Count)
                    {
                        parameterTexts[ct] = ValueConverter.ToText(((IList)obn)[ct], 58, 102);
                        ct++;
                    }
                    return parameterTexts;
                }
                else
                {
                    return obn;
                }
            }
            catch(Exception e)
            {
                setInfo(e);
                return null;
            }
            finally
            {
                AppPaths.EndWait(false);
            }
        }
        /// <summary>
        /// Unlike most entry points this does not call BeginWait. A result that is not a string
        /// throws on the cast and returns an empty string after a report, while a null result comes
        /// back as null.
        /// </summary>
        public string FormatValue(int n)
        {
            model.SelectedScript = this;
            try
            {
                return (string)script.Method(obj, "GetDetail", new object[1] { n });
            }
            catch (Exception e)
            {
                setInfo(e);
                return "";
            }

        }
        public int GetNumber()
        {
            model.SelectedScript = this;
            try
            {
                // Unboxing fails on null or on a non-int reply, and both are reported with 0
                // returned.
                return (int)ScopeLookup.CallMethod(script, obj, "GetImageWidth", 206, 219);
            }
            catch (Exception e)
            {
                setInfo(e);
                return 0;
            }
        }
        /// <summary>
        /// Both this and GetFontFamily only update the model's selection and return fixed values.
        /// </summary>
        public bool IsEnabled()
        {
            model.SelectedScript = this;
            return false;
        }
        public FontFamily GetFontFamily(int n)
        {
            model.SelectedScript = this;
            return null;
        }
        private void setInfo(Exception e)
        {
            string text;
            model.SelectedScript = this;
            text = e.Message;
            // Syntax errors get a position-based message. The first position has the line count of
            // the script header subtracted, so a position of 10 under a 3-line header is shown as
            // 7.
            if (e is SyntaxErrorException)
                text = string.Concat(new object[8]
                {
                    StringDecoder.Decode(1825513946),
                    this.dir,
                    StringDecoder.ResolveString3(1195819998),
                    ConvertHelper.GetErrorPosition((SyntaxErrorException)e, 627, 632) - PathHelper.SplitLines(InlineEditor.GetScriptHeader(script, 415, 450)).Count,
                    StringDecoder.ResolveString(1296867059),
                    ConvertHelper.GetErrorPosition((SyntaxErrorException)e, 48, 60),
                    StringDecoder.DecodeString2(673209565),
                    e.Message
                });
            else
                text = StringDecoder.ResolveString3(1195820001) + this.dir + StringDecoder.DecodeString(1266591415) + e.Message;
            // Each message goes both to the trace log and to the visible log.
            Logger.Trace(text);
            Logger.Show(new object[1] { text });
        }
        public string UpdateTitle()
        {
            object o;
            string s;
            model.SelectedScript = this;
            try
            {
                o = ScopeLookup.CallMethod(script, this.obj, "GetImageInfo", 447, 426);
                // This default is kept when the script returns null for its title.
                s = StringDecoder.Decode(1825513560);
                if (o != null)
                    s = ValueConverter.ToText(o, 633, 549);
                // Changed is true whenever the text differs from the previous call; the first
                // successful call always sets it because name starts null. On an exception neither
                // the flag nor the cached name changes.
                axisSelectable = s != name;
                name = s;
                return s;
            }
            catch (Exception e)
            {
                setInfo(e);
                return "None";
            }
        }
        public string UpdateLabel()
        {
            object o;
            string s;
            model.SelectedScript = this;
            try
            {
                o = ScopeLookup.CallMethod(script, this.obj, StringDecoder.Decode(1825513945), 861, 840);
                // Default label when the script returns null; the changed test then works as in
                // UpdateTitle.
                s = StringDecoder.DecodeString3(1419167300);
                if (o != null)
                    s = ValueConverter.ToText(o, 10, 86);
                sketchSelectable = s != filter;
                filter = s;
                return s;
            }
            catch (Exception e)
            {
                setInfo(e);
                return StringDecoder.ResolveString2(2082973737);
            }
        }
        public bool TryInitialize()
        {
            object o;
            bool initialized;
            model.SelectedScript = this;
            try
            {
                o = ScopeLookup.CallMethod(script, obj, StringDecoder.DecodeString3(1419167537), 914, 903);
                // Null counts as not initialized; a non-bool reply throws on the cast and is
                // reported as false.
                if (o != null)
                    initialized = (bool)o;
                else
                    initialized = false;
            }
            catch (Exception e)
            {
                setInfo(e);
                initialized = false;
            }
            return initialized;
        }
        /// <summary>
        /// The order is fixed: open hook, optional dialog, the open-click call, then the close
        /// hook, which runs on every path.
        /// </summary>
        public void ShowSettingsDialog()
        {
            Boolean bl;
            OverlayWindow dlg;
            Nullable<Boolean> result;

            model.SelectedScript = this;
            // When TryInitialize returns false no dialog is shown and bl stays true, so the
            // open-click call still runs.
            bl = true;
            HandleImageOpenClick0();
            if (TryInitialize())
            {
                dlg = new OverlayWindow();
                dlg.LoadSource(this);
                dlg.PageView.Height = 150.0;
                dlg.SetShowLabels(false);
                dlg.ShowDialog();
                result = dlg.DialogResult;
                bl = result.Value;
            }
            if (bl)
            {
                try
                {
                    try
                    {
                        ScopeLookup.CallMethod(script, obj, "XOnImageOpenClick", 135, 146);
                    }
                    catch(Exception e)
                    {
                        setInfo(e);
                    }
                }
                finally
                {
                    // The collection runs after the open-click call whether or not it failed.
                    GC.Collect();
                }
            }
            HandleImageOpenClick1();
        }
        /// <summary>
        /// A MissingMemberException is ignored without a report; other failures from the open hook
        /// are reported.
        /// </summary>
        private void HandleImageOpenClick0()
        {
            try
            {
                ScopeLookup.CallMethod(script, obj, "OnImageOpenService", 151, 130);
            }
            catch (System.MissingMemberException)
            {
            }
            catch (Exception e)
            {
                setInfo(e);
            }
        }
        /// <summary>
        /// Mirrors HandleImageOpenClick0 for the close hook.
        /// </summary>
        private void HandleImageOpenClick1()
        {
            try
            {
                ScopeLookup.CallMethod(script, obj, "OnImageCloseService", 297, 316);
            }
            catch (System.MissingMemberException)
            {

            }
            catch (Exception e)
            {
                setInfo(e);
            }
        }
        public bool IsReady()
        {
            object o;
            bool ready;
            model.SelectedScript = this;
            try
            {
                o = ScopeLookup.CallMethod(script, obj, "GetImageClickState", 419, 438);
                // Null counts as not ready; a reply that is not a bool is reported and gives
                // false.
                if (o != null)
                    ready = (bool)o;
                else
                    ready = false;
            }
            catch (Exception e)
            {
                setInfo(e);
                ready = false;
            }
            return ready;
        }
        public void Notify()
        {
            model.SelectedScript = this;
            try
            {
                ScopeLookup.CallMethod(script, obj, "OnImageClick", 793, 780);
            }
            catch (Exception e)
            {
                setInfo(e);
            }
        }


        /// <summary>
        /// Calls any method name on the script object with no arguments and reports failures
        /// instead of throwing them.
        /// </summary>
        public void SendMessage(String name)
        {
            try
            {
                model.SelectedScript = this;
                ScopeLookup.CallMethod(script, obj, name, 237, 248);
            }
            catch(Exception e)
            {
                setInfo(e);
            }
        }

        internal static void CollectGarbage(int key1, int key2)
        {
            // GC.Collect with no arguments forces a blocking collection of all generations.
            GC.Collect();
        }

        /// <summary>
        /// key1 XOR key2 of 21 gives a left-handed perspective projection (field of view, aspect, near,
        /// far); any other (22) a left-handed orthographic one (width, height, near, far).
        /// </summary>
        internal static SlimDX.Matrix CreateProjection(float first, float second, float nearPlane, float farPlane, int key1, int key2)
        {
            // For example, key1 5 and key2 16 give 5 ^ 16 = 21, which selects the perspective
            // case.
            switch (key2 ^ key1)
            {
                case 21:
                    return SlimDX.Matrix.PerspectiveFovLH(first, second, nearPlane, farPlane);
                default:
                    return SlimDX.Matrix.OrthoLH(first, second, nearPlane, farPlane);
            }
        }

        internal static void RotateMatrix(ref System.Windows.Media.Matrix matrix, double angle, int key1, int key2)
        {
            // WPF's Matrix.Rotate takes degrees, and because Matrix is a struct the ref parameter
            // is what makes the rotation reach the caller.
            matrix.Rotate(angle);
        }

        // The property-source, value-check, script-target and document slots, filled by the
        // runner's own calls into the script.

        object IFontProvider.GetValue(int index) { return this.GetCollection(index); }

        string IFontProvider.GetLabel(int index) { return this.FormatValue(index); }

        int IFontProvider.GetCount() { return this.GetNumber(); }

        bool IFontProvider.IsModified() { return this.IsEnabled(); }

        int[] IFontProvider.GetIndexList() { return this.GetIntArray(); }

        /// <summary>
        /// The index list used for formatting is always empty here.
        /// </summary>
        int[] IFontProvider.FormatHelper() { return this.CreateEmptyIntArray(); }

        /// <summary>
        /// The host's hidden and read-only queries end up in the script's Create and Update
        /// methods, with each index passed through.
        /// </summary>
        bool IValueProvider.IsHidden(int index) { return this.EvaluateFlag(index); }

        bool IValueProvider.IsReadOnly(int index) { return this.EvaluateCondition(index); }

        string IScriptTarget.GetDescription() { return this.GetDisplayText(); }

        /// <summary>
        /// Both document members return the same current path.
        /// </summary>
        string DocumentPane2.Path() { return this.Path; }

        string DocumentPane2.GetFilePath() { return this.Path; }
    }
}
