/*
 * Wraps one script file as a record source. LoadScript reads the file, runs it in the script
 * engine, creates an instance from it and asks that instance for metadata: description, title,
 * unit name, encoding, precision, writability and visibility. Most other public members forward
 * one call to a named member of that instance. They turn the reply into a string, use a fixed
 * string when the reply is null, and call ReportError and use another fixed string when the call
 * throws. Settings the script exposes by index are loaded from PropertyBag2 during LoadScript and
 * written back after each set call. Because every forwarding call uses scriptInstance, LoadScript
 * (directly or through SetOwner) has to run first.
 */
using System;
using System.Collections;
using System.Text;

namespace Geometry
{
    public class ScriptHost : ScriptElement, BaseRecordSource, IScriptEvents
    {
        /// <summary>
        /// Location of the script file. LoadScript reads its source from here and derives label
        /// from it.
        /// </summary>
        private string scriptPath;

        /// <summary>
        /// Script engine object that runs the source. Every forwarding call goes through it,
        /// together with scriptInstance.
        /// </summary>
        private TORVITRO.Script.Script script;

        /// <summary>
        /// Key prefix for this script's settings in PropertyBag2. It is set from scriptPath in
        /// LoadScript, before RestoreSettings uses it.
        /// </summary>
        private string label;

        private string unitName;

        /// <summary>
        /// Object created from the executed script. It is null until LoadScript gets past the
        /// script-error check, and every forwarding method passes it as the call target.
        /// </summary>
        private object scriptInstance;

        private string description;

        /// <summary>
        /// Full text read from scriptPath on the latest load. It is kept after the script has been
        /// executed.
        /// </summary>
        private string scriptSource;

        private string title;

        /// <summary>
        /// True only while RestoreSettings runs. SaveSettings checks it so that values pushed back
        /// during a restore are not written to the store again.
        /// </summary>
        private bool restoring;

        /// <summary>
        /// Filled from the script instance near the end of LoadScript. It keeps its previous value
        /// (false on the first load) when the script's reply can't be read as a bool.
        /// </summary>
        private bool canWrite;

        /// <summary>
        /// Follows the same rule as canWrite: if the query throws or the reply is not a bool, the
        /// old value stays.
        /// </summary>
        private bool isHidden;

        /// <summary>
        /// Chosen in LoadScript from the encoding name the script reports. It falls back to
        /// AppPaths.GetDefaultEncoding when that step fails.
        /// </summary>
        private Encoding encoding;

        /// <summary>
        /// Filled from ReadTimeout during LoadScript, so it is 6 whenever that query fails.
        /// </summary>
        private int precision;

        /// <summary>
        /// Set to true at the start of every load. It is cleared on a script error, on an encoding
        /// failure, or on any exception that escapes LoadScript's inner handlers.
        /// </summary>
        private bool isEnabled;

        public override string GetLabel()
        {
            return this.label;
        }

        public override string GetDescription()
        {
            return this.description;
        }

        public override string GetUnitName()
        {
            return this.unitName;
        }

        public string Title()
        {
            return this.title;
        }

        public string ScriptSource()
        {
            return this.scriptSource;
        }

        public string ScriptPath()
        {
            return this.scriptPath;
        }

        public void SetScriptPath(string path)
        {
            this.scriptPath = path;
        }

        public override TORVITRO.Script.Script GetOwner()
        {
            return this.script;
        }

        /// <summary>
        /// Replacing the owner always reloads the script into the new engine. LoadScript's result
        /// is thrown away here, so callers learn about a failed reload only through IsEnabled.
        /// </summary>
        public override void SetOwner(TORVITRO.Script.Script owner)
        {
            this.script = owner;
            this.LoadScript();
        }

        public override Encoding GetEncoding()
        {
            return this.encoding;
        }

        public override bool CanWrite()
        {
            return this.canWrite;
        }

        public override bool IsHidden()
        {
            return this.isHidden;
        }

        public override int GetPrecision()
        {
            return this.precision;
        }

        public override bool IsEnabled()
        {
            return this.isEnabled;
        }

        /// <summary>
        /// Stores the path and engine but does not load the script. Until LoadScript runs, unitName
        /// holds the default set here and scriptInstance stays null.
        /// </summary>
        public ScriptHost(string path, TORVITRO.Script.Script owner)
        {
            this.scriptPath = path;
            this.script = owner;
            this.unitName = StringDecoder.DecryptString2(920047409);
            this.isEnabled = true;
            // Registers the save handler for the host's whole lifetime. The handler relies on
            // scriptInstance, which is null until LoadScript has created the instance.
            DocumentManager.Instance.AddSaved(new EventHandler(this.OnDocumentSaved));
        }

        /// <summary>
        /// Returns true once the script has run without a reported script error and the instance
        /// was created. Returns false on a script error or on any exception outside the guarded
        /// sub-steps. Failures in the unit-name, encoding, writability and visibility steps are
        /// handled locally, so the method can return true even after the encoding step has set
        /// isEnabled to false.
        /// </summary>
        public bool LoadScript()
        {
            try
            {
                // Reset first so that reloading a script that failed before can enable it again.
                this.isEnabled = true;
                var loadMessage = new object[1];

                // The first log entry names the parent folder of scriptPath, taken through
                // StringExtensions2.GetParent, between two fixed text pieces.
                loadMessage[0] = ShapeBody.JoinThree(StringDecoder.DecodeString(1390532728), StringExtensions2.GetParent(this.scriptPath), StringDecoder.DecryptString(428063365), 197, 189);
                FileLogger.Write(loadMessage);
                // The source is read fresh on every load, so edits to the file take effect through
                // SetOwner or a direct LoadScript call.
                this.scriptSource = ArcGeometry.ReadTextFile(this.scriptPath, 661, 752);
                // Execution must happen before HasScriptError is checked, because that check
                // inspects the state this call leaves in the engine.
                SvgImporter.ExecuteScript(this.script, this.scriptSource, 886, 872);

                // On a script error, the engine's exception is formatted twice, as two coordinate
                // values plus its message. It goes once to FileLogger.Acknowledge and once to
                // FileLogger.Write, and then the load stops before any instance is created.
                if (RenderBridge.HasScriptError(this.script, 490, 492))
                {
                    var errorParts = new object[6];

                    errorParts[0] = StringDecoder.DecryptString(428063418);
                    errorParts[1] = ChartModel.GetSyntaxErrorCoordinate(StrokeGeometry.GetScriptException(this.script, 80, 20), 496, 501);
                    errorParts[2] = StringDecoder.DecodeString(1390533129);
                    errorParts[3] = ChartModel.GetSyntaxErrorCoordinate(StrokeGeometry.GetScriptException(this.script, 580, 512), 95, 89);
                    errorParts[4] = StringDecoder.DecryptString3(871139864);
                    errorParts[5] = AxisBuffer.GetExceptionMessage(StrokeGeometry.GetScriptException(this.script, 293, 353), 200, 180);
                    FileLogger.Acknowledge(YPointComparer.ConcatObjects(errorParts, 932, 955));

                    var logParts = new object[6];

                    logParts[0] = StringDecoder.DecryptString3(871140028);
                    logParts[1] = ChartModel.GetSyntaxErrorCoordinate(StrokeGeometry.GetScriptException(this.script, 706, 646), 121, 124);
                    logParts[2] = StringDecoder.DecodeText(1401822905);
                    logParts[3] = ChartModel.GetSyntaxErrorCoordinate(StrokeGeometry.GetScriptException(this.script, 693, 753), 329, 335);
                    logParts[4] = StringDecoder.DecryptString2(920047408);
                    logParts[5] = AxisBuffer.GetExceptionMessage(StrokeGeometry.GetScriptException(this.script, 966, 898), 520, 628);
                    FileLogger.Write(new object[] { YPointComparer.ConcatObjects(logParts, 720, 719) });
                    // Disables the host and leaves scriptInstance as it was. Forwarding calls made
                    // after a failed load therefore still use any instance left from an earlier
                    // successful load.
                    this.isEnabled = false;
                    return false;
                }

                // Every later call in this class passes this instance to the engine, so it has to
                // exist before the metadata queries below.
                this.scriptInstance = Route.InstantiateScript(this.script, StringDecoder.DecodeString3(1596658694), 297, 312);
                // label is derived from scriptPath by two string helpers, each given a fixed
                // marker. It must be set before RestoreSettings, whose store keys start with it.
                this.label = StringExtensions2.TakeBeforeMatch(StringExtensions2.SkipPast(this.scriptPath, StringDecoder.DecryptString4(1188681553)), StringDecoder.DecryptString4(1188681545));
                // Calls one member of the instance with no arguments, then another with the
                // current document's file path. This happens before description and title are
                // read.
                ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecryptString3(871139756), 785, 775);
                PrintSettings.InvokeScriptMethod(this.script, this.scriptInstance, StringDecoder.DecryptString4(1188680984), new object[] { DocumentManager.Instance.FilePath() }, 5, 46);
                // Description and title are read once here. OnDocumentSaved refreshes description
                // later, but title is not refreshed.
                this.description = ChangeNotifyingCollection.ItemToString(ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecodeString3(1596658695), 151, 129), 948, 974);
                this.title = ChangeNotifyingCollection.ItemToString(ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecodeText(1401822327), 531, 517), 141, 247);

                // Read before RestoreSettings, so the precision reflects the script's state before
                // stored setting values are applied.
                this.precision = this.ReadTimeout();
                // Needs both label and scriptInstance from the steps above. The values it applies
                // through InvokeChecked are not saved back, because the restoring flag makes
                // SaveSettings return early.
                this.RestoreSettings();

                // A failing unit-name query only logs the exception message and uses a fixed
                // fallback. It does not disable the host.
                try
                {
                    this.unitName = ChangeNotifyingCollection.ItemToString(ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.ResolveCachedString(1265196419), 137, 159), 153, 227);
                }
                catch (Exception ex)
                {
                    FileLogger.Write(new object[] { AxisBuffer.GetExceptionMessage(ex, 977, 941) });
                    this.unitName = StringDecoder.DecodeText(1401822280);
                }

                try
                {
                    // The script reports an encoding as text. A null reply makes named false,
                    // which skips every named comparison and goes straight to the numeric
                    // code-page branch.
                    string encodingName = ChangeNotifyingCollection.ItemToString(ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecryptString2(920047411), 318, 296), 922, 992);
                    bool named = encodingName != null;

                    // Five fixed names are checked in order, and each maps to one encoding. The
                    // first two use app-provided encodings, and the rest use UTF-8, UTF-16
                    // (Encoding.Unicode) and UTF-32.
                    if (named && PolylineVisual3D.StringEquals(encodingName, StringDecoder.ResolveCachedString(1265196416), 191, 213))
                    {
                        this.encoding = AppPaths.GetDefaultEncoding();
                    }
                    else if (named && PolylineVisual3D.StringEquals(encodingName, StringDecoder.DecodeString2(417596070), 820, 862))
                    {
                        this.encoding = CompositeSegment.GetEncoding(387, 435);
                    }
                    else if (named && PolylineVisual3D.StringEquals(encodingName, StringDecoder.DecryptString4(1188680987), 167, 205))
                    {
                        this.encoding = Encoding.UTF8;
                    }
                    else if (named && PolylineVisual3D.StringEquals(encodingName, StringDecoder.DecodeString4(978986418), 840, 802))
                    {
                        this.encoding = Encoding.Unicode;
                    }
                    else if (named && PolylineVisual3D.StringEquals(encodingName, StringDecoder.DecodeString3(1596658744), 670, 756))
                    {
                        this.encoding = Encoding.UTF32;
                    }
                    else
                    {
                        // Any other text is treated as a code-page number. For example, a reply of
                        // "437" parses to 437 and Encoding.GetEncoding(437) is used. A reply that
                        // doesn't parse, including null, is logged, and 1252 is kept.
                        int codePage = 1252;
                        try
                        {
                            codePage = int.Parse(encodingName);
                        }
                        catch
                        {
                            FileLogger.Write(new object[] { StringDecoder.DecodeString4(978986417) + encodingName + StringDecoder.DecryptString4(1188680986) });
                        }

                        // Encoding.GetEncoding throws for an out-of-range or unsupported code
                        // page. That exception lands in the catch below, which uses the default
                        // encoding and disables the host.
                        this.encoding = Encoding.GetEncoding(codePage);
                    }
                }
                catch (Exception ex)
                {
                    FileLogger.Write(new object[] { ex.Message });
                    this.encoding = AppPaths.GetDefaultEncoding();
                    this.isEnabled = false;
                }

                try
                {
                    // Called straight through script.Method instead of the helper wrappers. A null
                    // or non-bool reply fails the unboxing cast, and the empty catch leaves
                    // canWrite as it was.
                    this.canWrite = (bool)(object)this.script.Method(this.scriptInstance, StringDecoder.DecodeString(1390532731));
                }
                catch (Exception)
                {
                }

                try
                {
                    // Same pattern as canWrite. Any failure silently keeps the previous isHidden
                    // value.
                    this.isHidden = (bool)(object)this.script.Method(this.scriptInstance, StringDecoder.DecodeText(1401822281));
                }
                catch (Exception)
                {
                }
            }
            catch (Exception ex)
            {
                // Reached by failures in reading the file, running the script, creating the
                // instance or the early metadata queries. The message goes to both Acknowledge and
                // Write.
                FileLogger.Acknowledge(ex.Message);
                FileLogger.Write(new object[] { ex.Message });
                this.isEnabled = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs on every document save. It passes the saved file's path to the script, then reads
        /// the description again. The reply must be non-null because ToString is called directly,
        /// and this handler has no catch, so a script failure reaches the code that raised the save
        /// event.
        /// </summary>
        private void OnDocumentSaved(object sender, EventArgs e)
        {
            PrintSettings.InvokeScriptMethod(this.script, this.scriptInstance, StringDecoder.DecodeString3(1596658745), new object[] { DocumentManager.Instance.FilePath() }, 639, 596);
            this.description = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecodeString(1390532730), 474, 460).ToString();
        }

        /// <summary>
        /// Wrapped in AppPaths.BeginScriptCall/EndScriptCall, and the finally block makes sure the
        /// end call runs on every path. A failed call returns an empty array without reporting. A
        /// reply that isn't an IList, is null, or has an element that isn't a boxed int is passed
        /// to ReportError and also returns an empty array. For example, a reply list holding 3 and
        /// 7 becomes new int[] { 3, 7 }.
        /// </summary>
        public virtual int[] ReadIntArray()
        {
            AppPaths.BeginScriptCall(false);
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecryptString2(920047410), 505, 495);
                try
                {
                    var values = new int[((IList)result).Count];
                    for (int i = 0; i < ((IList)result).Count; i++)
                    {
                        values[i] = (int)((IList)result)[i];
                    }

                    return values;
                }
                catch (Exception ex)
                {
                    this.ReportError(ex);
                    return new int[0];
                }
            }
            catch
            {
                return new int[0];
            }
            finally
            {
                AppPaths.EndScriptCall(false);
            }
        }

        /// <summary>
        /// Works like ReadIntArray but queries a different member of the script. It has the same
        /// bracketing, the same int-only unboxing and the same empty-array results.
        /// </summary>
        public virtual int[] ReadIntSequence()
        {
            AppPaths.BeginScriptCall(false);
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecodeString2(417596089), 383, 361);
                try
                {
                    var values = new int[((IList)result).Count];
                    for (int i = 0; i < ((IList)result).Count; i++)
                    {
                        values[i] = (int)((IList)result)[i];
                    }

                    return values;
                }
                catch (Exception ex)
                {
                    this.ReportError(ex);
                    return new int[0];
                }
            }
            catch
            {
                return new int[0];
            }
            finally
            {
                AppPaths.EndScriptCall(false);
            }
        }

        /// <summary>
        /// Passes a setting index and a new value to the script, then saves all settings before
        /// looking at the reply, even when the reply is not a bool. A non-bool reply is treated as
        /// an error text: it is acknowledged, logged and returns false. Exceptions go to
        /// ReportError and also return false.
        /// </summary>
        public bool InvokeFlag(int index, object value)
        {
            try
            {
                object result = PrintSettings.InvokeScriptMethod(this.script, this.scriptInstance, StringDecoder.DecodeText(1401822282), new object[] { index, value }, 173, 134);
                this.SaveSettings();
                if (result is bool)
                {
                    return (bool)result;
                }

                FileLogger.Acknowledge(result);
                FileLogger.Write(new object[] { result });
                return false;
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return false;
            }
        }

        /// <summary>
        /// Throwing counterpart of InvokeFlag with no catch of its own. A non-bool reply becomes an
        /// Exception carrying the reply's text, and a null reply fails at ToString. RestoreSettings
        /// depends on these throws to log a value the script rejected.
        /// </summary>
        public bool InvokeChecked(int index, object value)
        {
            object result = PrintSettings.InvokeScriptMethod(this.script, this.scriptInstance, StringDecoder.ResolveCachedString(1265196417), new object[] { index, value }, 511, 468);
            // During RestoreSettings this returns at once because of the restoring flag. After a
            // restore, every successful or failed call rewrites the whole settings block.
            this.SaveSettings();
            if (result is bool)
            {
                return (bool)result;
            }

            throw new Exception(result.ToString());
        }

        /// <summary>
        /// Current value of setting index. RestoreSettings uses it as the default when the store
        /// has no entry, and SaveSettings writes it to the store. It returns null after reporting a
        /// failure.
        /// </summary>
        public object InvokeObject(int index)
        {
            try
            {
                return PrintSettings.InvokeScriptMethod(this.script, this.scriptInstance, StringDecoder.DecodeString(1390532725), new object[] { index }, 723, 760);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return null;
            }
        }

        /// <summary>
        /// Setting name for an index, used only in RestoreSettings' failure log. A non-string reply
        /// fails the cast and is reported, and a fixed fallback string is returned.
        /// </summary>
        public string InvokeString(int index)
        {
            try
            {
                return (string)PrintSettings.InvokeScriptMethod(this.script, this.scriptInstance, StringDecoder.DecodeString4(978986416), new object[] { index }, 723, 760);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecryptString(428062858);
            }
        }

        /// <summary>
        /// Number of indexed settings. Returning 0 on failure turns the RestoreSettings and
        /// SaveSettings loops into no-ops. A reply that isn't a boxed int also counts as a failure.
        /// </summary>
        public int ReadCount()
        {
            try
            {
                return (int)ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecryptString2(920047421), 709, 723);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return 0;
            }
        }

        /// <summary>
        /// Used for precision during LoadScript. Unlike most queries, a failure is not reported; it
        /// falls back to 6 silently.
        /// </summary>
        public int ReadTimeout()
        {
            try
            {
                return (int)ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecodeString2(417596088), 604, 586);
            }
            catch (Exception)
            {
                return 6;
            }
        }

        public bool IsAvailable()
        {
            return false;
        }

        public System.Windows.Media.FontFamily GetFontFamily(int index)
        {
            return null;
        }

        /// <summary>
        /// Syntax errors get two coordinate values taken from the exception, between fixed text
        /// pieces. Other exceptions get only their message. Both forms include description, which
        /// is still null if the failure happens before LoadScript has read it. The same text is
        /// passed to Acknowledge and to Write.
        /// </summary>
        private void ReportError(Exception error)
        {
            string message;
            if (error is Microsoft.Scripting.SyntaxErrorException)
            {
                var parts = new object[8];

                parts[0] = StringDecoder.DecodeText(1401822283);
                parts[1] = this.description;
                parts[2] = StringDecoder.DecodeString3(1596658746);
                parts[3] = ChartModel.GetSyntaxErrorCoordinate((Microsoft.Scripting.SyntaxErrorException)error, 456, 461);
                parts[4] = StringDecoder.DecryptString2(920047054);
                parts[5] = ChartModel.GetSyntaxErrorCoordinate((Microsoft.Scripting.SyntaxErrorException)error, 1022, 1016);
                parts[6] = StringDecoder.ResolveCachedString(1265196422);
                parts[7] = AxisBuffer.GetExceptionMessage(error, 611, 543);
                message = YPointComparer.ConcatObjects(parts, 202, 213);
            }
            else
            {
                message = StringDecoder.DecodeString2(417596091) + this.description + StringDecoder.DecryptString3(871139747) + error.Message;
            }

            FileLogger.Acknowledge(message);
            FileLogger.Write(new object[] { message });
        }

        /// <summary>
        /// First of many getters that share one shape: call a named member with no arguments, turn
        /// a non-null reply into a string with ItemToString, and map a null reply and a thrown
        /// exception each to its own fixed string. Only the thrown case calls ReportError.
        /// </summary>
        public override string GetSymbol()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecryptString4(1188680989), 365, 379);
                return result == null ? StringDecoder.DecodeString(1390533207) : ChangeNotifyingCollection.ItemToString(result, 564, 590);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecryptString(428062858);
            }
        }

        /// <summary>
        /// Same query shape as GetSymbol. A null reply and a failure each return a fixed string.
        /// </summary>
        public override string GetPrefix()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecodeText(1401822774), 1022, 1000);
                return result == null ? StringDecoder.DecodeString4(978986909) : ChangeNotifyingCollection.ItemToString(result, 421, 479);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecryptString4(1188681552);
            }
        }

        /// <summary>
        /// Passes the given text as the only argument. A null reply and a failure each map to a
        /// fixed string, and only the failure is reported.
        /// </summary>
        public override string FormatText(string text)
        {
            try
            {
                object result = PrintSettings.InvokeScriptMethod(this.script, this.scriptInstance, StringDecoder.ResolveCachedString(1265196849), new object[] { text }, 46, 5);
                return result == null ? StringDecoder.DecryptString3(871140242) : ChangeNotifyingCollection.ItemToString(result, 737, 667);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecodeString(1390533207);
            }
        }

        /// <summary>
        /// Same query shape as GetSymbol, with its own pair of fallback strings.
        /// </summary>
        public override string GetSuffix()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecodeString(1390532724), 355, 373);
                return result == null ? StringDecoder.DecodeString2(417595552) : ChangeNotifyingCollection.ItemToString(result, 349, 295);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.ResolveCachedString(1265196957);
            }
        }

        /// <summary>
        /// Reads the title from the script on every call. The title field, which LoadScript fills
        /// once, is not used here.
        /// </summary>
        public override string GetTitle()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecodeString4(978986423), 966, 976);
                return result == null ? StringDecoder.DecryptString3(871140242) : ChangeNotifyingCollection.ItemToString(result, 342, 300);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecodeString(1390533207);
            }
        }

        /// <summary>
        /// Same query shape as GetSymbol, with its own null and failure fallbacks.
        /// </summary>
        public override string GetCaption()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecryptString2(920047420), 626, 612);
                return result == null ? StringDecoder.DecodeString3(1596659218) : ChangeNotifyingCollection.ItemToString(result, 801, 859);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecodeString4(978986909);
            }
        }

        /// <summary>
        /// Passes a single double to the script. A null reply and an exception each return a fixed
        /// string.
        /// </summary>
        public override string FormatValue(double value)
        {
            try
            {
                object result = PrintSettings.InvokeScriptMethod(this.script, this.scriptInstance, StringDecoder.DecodeString2(417596090), new object[] { value }, 395, 416);
                return result == null ? StringDecoder.DecodeString2(417595552) : ChangeNotifyingCollection.ItemToString(result, 8, 114);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.ResolveCachedString(1265196957);
            }
        }

        /// <summary>
        /// Sends both arrays to the script as two separate arguments, in the order chars, values.
        /// The three Build…Chars methods after this one use the same argument order and differ only
        /// in the script member and the fallbacks.
        /// </summary>
        public override string BuildFromChars(char[] chars, double[] values)
        {
            try
            {
                object result = PrintSettings.InvokeScriptMethod(this.script, this.scriptInstance, StringDecoder.DecryptString3(871139746), new object[] { chars, values }, 111, 68);
                return result == null ? StringDecoder.DecodeString2(417595552) : ChangeNotifyingCollection.ItemToString(result, 539, 609);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.ResolveCachedString(1265196957);
            }
        }

        /// <summary>
        /// Same argument order as BuildFromChars. Failures are reported before the fixed fallback
        /// is returned.
        /// </summary>
        public override string BuildLabelChars(char[] chars, double[] values)
        {
            try
            {
                object result = PrintSettings.InvokeScriptMethod(this.script, this.scriptInstance, StringDecoder.DecodeString3(1596658747), new object[] { chars, values }, 304, 283);
                return result == null ? StringDecoder.DecryptString3(871140242) : ChangeNotifyingCollection.ItemToString(result, 23, 109);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecodeString(1390533207);
            }
        }

        /// <summary>
        /// Same argument order as BuildFromChars, with its own pair of fallback strings.
        /// </summary>
        public override string BuildTitleChars(char[] chars, double[] values)
        {
            try
            {
                object result = PrintSettings.InvokeScriptMethod(this.script, this.scriptInstance, StringDecoder.DecryptString(428063419), new object[] { chars, values }, 965, 1006);
                return result == null ? StringDecoder.DecodeString3(1596659218) : ChangeNotifyingCollection.ItemToString(result, 326, 316);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecodeString4(978986909);
            }
        }

        /// <summary>
        /// Same argument order as BuildFromChars. The null reply and the failure map to different
        /// fixed strings.
        /// </summary>
        public override string BuildCaptionChars(char[] chars, double[] values)
        {
            try
            {
                object result = PrintSettings.InvokeScriptMethod(this.script, this.scriptInstance, StringDecoder.DecryptString4(1188680988), new object[] { chars, values }, 45, 6);
                return result == null ? StringDecoder.DecryptString(428062858) : ChangeNotifyingCollection.ItemToString(result, 215, 173);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecryptString2(920046895);
            }
        }

        /// <summary>
        /// Forwards one double to the script and follows the same null and failure handling as
        /// FormatValue.
        /// </summary>
        public override string FormatNumber(double value)
        {
            try
            {
                object result = PrintSettings.InvokeScriptMethod(this.script, this.scriptInstance, StringDecoder.DecodeText(1401822284), new object[] { value }, 938, 897);
                return result == null ? StringDecoder.DecodeText(1401822842) : ChangeNotifyingCollection.ItemToString(result, 612, 542);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecryptString3(871140242);
            }
        }

        /// <summary>
        /// Passes only operation.GetPasses() to the script, not the operation itself. GetPasses is
        /// evaluated inside the try, so an exception from it is also reported and replaced by the
        /// fallback.
        /// </summary>
        public override string FormatUnit(ToolOperation operation)
        {
            try
            {
                object result = PrintSettings.InvokeScriptMethod(this.script, this.scriptInstance, StringDecoder.ResolveCachedString(1265196423), new object[] { operation.GetPasses() }, 517, 558);
                return result == null ? StringDecoder.DecryptString3(871140242) : ChangeNotifyingCollection.ItemToString(result, 452, 446);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecodeString(1390533207);
            }
        }

        /// <summary>
        /// Single-double forwarding like FormatValue, with its own fallbacks.
        /// </summary>
        public override string FormatScale(double value)
        {
            try
            {
                object result = PrintSettings.InvokeScriptMethod(this.script, this.scriptInstance, StringDecoder.DecodeString(1390532727), new object[] { value }, 224, 203);
                return result == null ? StringDecoder.DecodeString(1390533207) : ChangeNotifyingCollection.ItemToString(result, 846, 820);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecryptString(428062858);
            }
        }

        /// <summary>
        /// No-argument query following the GetSymbol shape.
        /// </summary>
        public override string GetHeader()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecodeString4(978986422), 561, 551);
                return result == null ? StringDecoder.DecryptString3(871140242) : ChangeNotifyingCollection.ItemToString(result, 150, 236);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecodeString(1390533207);
            }
        }

        /// <summary>
        /// No-argument query. A null reply and a failure map to different fixed strings.
        /// </summary>
        public override string GetFooter()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecryptString2(920047423), 721, 711);
                return result == null ? StringDecoder.DecodeString3(1596659218) : ChangeNotifyingCollection.ItemToString(result, 978, 936);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecodeString4(978986909);
            }
        }

        /// <summary>
        /// No-argument query following the GetSymbol shape.
        /// </summary>
        public override string GetTooltip()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecodeString2(417596093), 731, 717);
                return result == null ? StringDecoder.DecryptString(428062858) : ChangeNotifyingCollection.ItemToString(result, 719, 693);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecryptString2(920046895);
            }
        }

        /// <summary>
        /// Forwards one double. A null reply and a failure return fixed strings, and only the
        /// failure is reported.
        /// </summary>
        public override string FormatDistance(double value)
        {
            try
            {
                object result = PrintSettings.InvokeScriptMethod(this.script, this.scriptInstance, StringDecoder.DecryptString3(871139745), new object[] { value }, 849, 890);
                return result == null ? StringDecoder.DecryptString3(871140242) : ChangeNotifyingCollection.ItemToString(result, 256, 378);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecodeString(1390533207);
            }
        }

        /// <summary>
        /// No-argument query following the GetSymbol shape.
        /// </summary>
        public override string GetHint()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecodeString3(1596658748), 168, 190);
                return result == null ? StringDecoder.DecodeText(1401822842) : ChangeNotifyingCollection.ItemToString(result, 419, 473);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecryptString3(871140242);
            }
        }

        /// <summary>
        /// No-argument query following the GetSymbol shape.
        /// </summary>
        public override string GetNote()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecryptString(428063416), 623, 633);
                return result == null ? StringDecoder.ResolveCachedString(1265196957) : ChangeNotifyingCollection.ItemToString(result, 673, 731);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecodeString3(1596659218);
            }
        }

        /// <summary>
        /// No-argument query. A script exception is turned into a fallback string here instead of
        /// being passed on.
        /// </summary>
        public override string GetError()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecryptString4(1188680991), 284, 266);
                return result == null ? StringDecoder.DecodeString(1390533207) : ChangeNotifyingCollection.ItemToString(result, 125, 7);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecryptString(428062858);
            }
        }

        /// <summary>
        /// No-argument query following the GetSymbol shape.
        /// </summary>
        public override string GetWarning()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecodeText(1401822285), 562, 548);
                return result == null ? StringDecoder.DecodeString4(978986909) : ChangeNotifyingCollection.ItemToString(result, 40, 82);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecryptString4(1188681552);
            }
        }

        /// <summary>
        /// No-argument query following the GetSymbol shape.
        /// </summary>
        public override string GetStatus()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.ResolveCachedString(1265196420), 570, 556);
                return result == null ? StringDecoder.DecryptString2(920046895) : ChangeNotifyingCollection.ItemToString(result, 734, 676);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecodeText(1401822842);
            }
        }

        /// <summary>
        /// No-argument query following the GetSymbol shape.
        /// </summary>
        public override string GetMode()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecodeString(1390532726), 328, 350);
                return result == null ? StringDecoder.DecodeString2(417595552) : ChangeNotifyingCollection.ItemToString(result, 714, 688);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.ResolveCachedString(1265196957);
            }
        }

        /// <summary>
        /// No-argument query following the GetSymbol shape.
        /// </summary>
        public override string GetKind()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecodeString4(978986421), 597, 579);
                return result == null ? StringDecoder.DecryptString3(871140242) : ChangeNotifyingCollection.ItemToString(result, 64, 58);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecodeString(1390533207);
            }
        }

        /// <summary>
        /// No-argument query following the GetSymbol shape.
        /// </summary>
        public override string GetCategory()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecryptString2(920047422), 705, 727);
                return result == null ? StringDecoder.DecodeString3(1596659218) : ChangeNotifyingCollection.ItemToString(result, 432, 458);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecodeString4(978986909);
            }
        }

        /// <summary>
        /// No-argument query following the GetSymbol shape.
        /// </summary>
        public override string GetGroup()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecodeString2(417596092), 56, 46);
                return result == null ? StringDecoder.DecryptString(428062858) : ChangeNotifyingCollection.ItemToString(result, 284, 358);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecryptString2(920046895);
            }
        }

        /// <summary>
        /// No-argument query following the GetSymbol shape.
        /// </summary>
        public override string GetRegion()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecryptString3(871139744), 156, 138);
                return result == null ? StringDecoder.DecryptString4(1188681552) : ChangeNotifyingCollection.ItemToString(result, 150, 236);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecodeString2(417595552);
            }
        }

        /// <summary>
        /// No-argument query following the GetSymbol shape.
        /// </summary>
        public override string GetSection()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecodeString3(1596658749), 650, 668);
                return result == null ? StringDecoder.DecodeText(1401822842) : ChangeNotifyingCollection.ItemToString(result, 410, 480);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecryptString3(871140242);
            }
        }

        /// <summary>
        /// No-argument query following the GetSymbol shape.
        /// </summary>
        public override string GetOrigin()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecryptString(428063417), 928, 950);
                return result == null ? StringDecoder.ResolveCachedString(1265196957) : ChangeNotifyingCollection.ItemToString(result, 618, 528);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecodeString3(1596659218);
            }
        }

        /// <summary>
        /// Queried live from the script instance. It does not return the scriptSource field read by
        /// LoadScript.
        /// </summary>
        public override string GetSource()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecryptString4(1188680990), 512, 534);
                return result == null ? StringDecoder.DecodeString(1390533207) : ChangeNotifyingCollection.ItemToString(result, 533, 623);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecryptString(428062858);
            }
        }

        /// <summary>
        /// Passes start and end as two boxed ints, in that order. No check is made here that start
        /// is not greater than end; the script receives both as given.
        /// </summary>
        public override string FormatRange(int start, int end)
        {
            try
            {
                object result = PrintSettings.InvokeScriptMethod(this.script, this.scriptInstance, StringDecoder.DecodeText(1401822286), new object[] { start, end }, 812, 775);
                return result == null ? StringDecoder.DecryptString4(1188681552) : ChangeNotifyingCollection.ItemToString(result, 816, 842);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecodeString2(417595552);
            }
        }

        /// <summary>
        /// No-argument query following the GetSymbol shape.
        /// </summary>
        public override string GetTarget()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.ResolveCachedString(1265196421), 644, 658);
                return result == null ? StringDecoder.DecryptString2(920046895) : ChangeNotifyingCollection.ItemToString(result, 672, 730);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecodeText(1401822842);
            }
        }

        /// <summary>
        /// No-argument query following the GetSymbol shape.
        /// </summary>
        public override string GetAlias()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecodeString(1390532721), 70, 80);
                return result == null ? StringDecoder.DecodeString2(417595552) : ChangeNotifyingCollection.ItemToString(result, 699, 705);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.ResolveCachedString(1265196957);
            }
        }

        /// <summary>
        /// Passes four arguments in the order chars, values, first, second. BuildKey and BuildCode
        /// use the same order and differ only in the script member and fallbacks.
        /// </summary>
        public override string BuildTag(char[] chars, double[] values, double first, double second)
        {
            try
            {
                object result = PrintSettings.InvokeScriptMethod(this.script, this.scriptInstance, StringDecoder.DecodeString4(978986420), new object[] { chars, values, first, second }, 183, 156);
                return result == null ? StringDecoder.ResolveCachedString(1265196957) : ChangeNotifyingCollection.ItemToString(result, 879, 789);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecodeString3(1596659218);
            }
        }

        /// <summary>
        /// Same four-argument order as BuildTag.
        /// </summary>
        public override string BuildKey(char[] chars, double[] values, double first, double second)
        {
            try
            {
                object result = PrintSettings.InvokeScriptMethod(this.script, this.scriptInstance, StringDecoder.DecryptString2(920047417), new object[] { chars, values, first, second }, 371, 344);
                return result == null ? StringDecoder.DecodeString(1390533207) : ChangeNotifyingCollection.ItemToString(result, 909, 1015);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecryptString(428062858);
            }
        }

        /// <summary>
        /// Three-argument version of the Build family: chars, values and first.
        /// </summary>
        public override string BuildName(char[] chars, double[] values, double first)
        {
            try
            {
                object result = PrintSettings.InvokeScriptMethod(this.script, this.scriptInstance, StringDecoder.DecodeString2(417596095), new object[] { chars, values, first }, 423, 396);
                return result == null ? StringDecoder.DecodeString4(978986909) : ChangeNotifyingCollection.ItemToString(result, 292, 350);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecryptString4(1188681552);
            }
        }

        /// <summary>
        /// Same four-argument order as BuildTag, with its own pair of fallbacks.
        /// </summary>
        public override string BuildCode(char[] chars, double[] values, double first, double second)
        {
            try
            {
                object result = PrintSettings.InvokeScriptMethod(this.script, this.scriptInstance, StringDecoder.DecryptString3(871139751), new object[] { chars, values, first, second }, 41, 2);
                return result == null ? StringDecoder.DecryptString2(920046895) : ChangeNotifyingCollection.ItemToString(result, 944, 970);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecodeText(1401822842);
            }
        }

        /// <summary>
        /// Queried from the script each time, so the result can change between calls if the
        /// script's reply changes.
        /// </summary>
        public override string GetVersion()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecodeString3(1596658750), 677, 691);
                return result == null ? StringDecoder.DecodeText(1401822842) : ChangeNotifyingCollection.ItemToString(result, 897, 1019);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecryptString3(871140242);
            }
        }

        /// <summary>
        /// No-argument query following the GetSymbol shape.
        /// </summary>
        public override string GetRevision()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecryptString(428063422), 41, 63);
                return result == null ? StringDecoder.ResolveCachedString(1265196957) : ChangeNotifyingCollection.ItemToString(result, 807, 861);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecodeString3(1596659218);
            }
        }

        /// <summary>
        /// No-argument query following the GetSymbol shape.
        /// </summary>
        public override string GetAuthor()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecryptString4(1188680977), 123, 109);
                return result == null ? StringDecoder.DecodeString(1390533207) : ChangeNotifyingCollection.ItemToString(result, 534, 620);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecryptString(428062858);
            }
        }

        /// <summary>
        /// No-argument query following the GetSymbol shape.
        /// </summary>
        public override string GetLocale()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecodeText(1401822287), 248, 238);
                return result == null ? StringDecoder.DecodeString4(978986909) : ChangeNotifyingCollection.ItemToString(result, 496, 394);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecryptString4(1188681552);
            }
        }

        /// <summary>
        /// No-argument query following the GetSymbol shape.
        /// </summary>
        public override string GetCulture()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.ResolveCachedString(1265196641), 468, 450);
                return result == null ? StringDecoder.DecryptString2(920046895) : ChangeNotifyingCollection.ItemToString(result, 289, 347);
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return StringDecoder.DecodeText(1401822842);
            }
        }

        /// <summary>
        /// Defaults to true in both the null-reply and the failure case. A non-bool reply fails the
        /// unboxing cast, is reported, and also yields true.
        /// </summary>
        public override bool IsSupported()
        {
            try
            {
                object result = ViewEventArgs.InvokeScript(this.script, this.scriptInstance, StringDecoder.DecodeString(1390532720), 922, 908);
                return result == null ? true : (bool)result;
            }
            catch (Exception ex)
            {
                this.ReportError(ex);
                return true;
            }
        }

        /// <summary>
        /// For each index from 0 to ReadCount()-1, it reads the stored value under a key built from
        /// label, a separator and the index. If the store has no such entry, it uses the script's
        /// current value. The result is then pushed back through InvokeChecked. With a count of 2,
        /// two keys are built, ending in "0" and "1". A rejected value is logged with its index,
        /// name and value, and the loop goes on with the next index.
        /// </summary>
        private void RestoreSettings()
        {
            // Set before the loop because InvokeChecked calls SaveSettings. Without the flag, each
            // restored index would rewrite the whole block while later indices still held
            // unrestored values.
            this.restoring = true;
            int count = this.ReadCount();
            for (int i = 0; i < count; i++)
            {
                // Given a fixed default before the try, so the failure log still has a name when
                // the failure happens before InvokeString returns.
                object name = StringDecoder.DecodeString(1390533207);
                object value = null;
                try
                {
                    name = this.InvokeString(i);
                    value = PropertyBag2.Instance.GetValueOrDefault(ShapeBody.JoinThree(this.label, StringDecoder.DecryptString4(1188680976), i.ToString(), 446, 454), this.InvokeObject(i));
                    this.InvokeChecked(i, value);
                }
                catch (Exception ex)
                {
                    var parts = new object[6];

                    parts[0] = StringDecoder.DecodeString3(1596658751);
                    parts[1] = i;
                    parts[2] = StringDecoder.DecryptString3(871139750);
                    parts[3] = name;
                    parts[4] = StringDecoder.DecodeText(1401822272);
                    parts[5] = value;
                    FileLogger.Write(new object[] { YPointComparer.ConcatObjects(parts, 563, 556) });
                    FileLogger.Write(new object[] { StringDecoder.DecodeString3(1596658736) });
                    FileLogger.Write(new object[] { AxisBuffer.GetExceptionMessage(ex, 699, 711) });
                }
            }

            this.restoring = false;
        }

        /// <summary>
        /// Writes the current value of every index to the store, then deletes entries for higher
        /// indices left from an earlier, larger count. For example, if the count drops from 5 to 3,
        /// indices 0 to 2 are written and the loop then removes 3 and 4. Removal stops at the first
        /// index that has no entry.
        /// </summary>
        private void SaveSettings()
        {
            // Returns without writing while RestoreSettings is applying stored values.
            if (this.restoring)
            {
                return;
            }

            int count = this.ReadCount();
            // Declared outside the loop so the cleanup below starts at the first index beyond the
            // current count.
            int i = 0;
            for (; i < count; i++)
            {
                PropertyBag2.Instance.SetValue(ShapeBody.JoinThree(this.label, StringDecoder.DecodeString3(1596659473), i.ToString(), 629, 525), this.InvokeObject(i));
            }

            // The existence check builds its key with string concatenation and its own separator,
            // while the write and removal keys go through ShapeBody.JoinThree. Removal continues
            // only while this check finds an entry.
            while (PropertyBag2.Instance.HasEntry(this.label + StringDecoder.DecryptString2(920046808) + i.ToString()))
            {
                PropertyBag2.Instance.RemoveEntry(ShapeBody.JoinThree(this.label, StringDecoder.DecodeString3(1596659473), i.ToString(), 781, 885));
                i++;
            }
        }

        /// <summary>
        /// Draws a straight line between (x1, y1) and (x2, y2) with the given pen through
        /// Graphics.DrawLine.
        /// </summary>
        internal static void DrawLineSegment(System.Drawing.Graphics graphics, System.Drawing.Pen pen, int x1, int y1, int x2, int y2, int key1, int key2)
        {
            graphics.DrawLine(pen, x1, y1, x2, y2);
        }

        /// <summary>
        /// Returns the scalar dot product of the two 3D vectors.
        /// </summary>
        internal static double DotProductOf(System.Windows.Media.Media3D.Vector3D first, System.Windows.Media.Media3D.Vector3D second, int key1, int key2)
        {
            return System.Windows.Media.Media3D.Vector3D.DotProduct(first, second);
        }

        /// <summary>
        /// Returns the Height component of the given XSize. The struct is passed by reference and
        /// is not changed.
        /// </summary>
        internal static double ReadHeight(ref PdfSharp.Drawing.XSize size, int key1, int key2)
        {
            return size.Height;
        }

        /// <summary>
        /// Assigns dataBits to SerialPort.DataBits. The setter throws ArgumentOutOfRangeException
        /// for values outside the range it accepts.
        /// </summary>
        internal static void SetDataBits(System.IO.Ports.SerialPort port, int dataBits, int key1, int key2)
        {
            port.DataBits = dataBits;
        }
    }
}
