/*
 * Builds a G-code program from a CAM document on a background worker and saves it to disk; a
 * ScriptElement supplies every block format, and a post command can run afterwards. DoWork writes
 * the header, then passes each operation to WriteOperation, which goes through WriteElement into
 * WritePasses or WriteDrilling, then WritePath and WriteSegment. The Format methods compare each
 * target with the currentX/Y/Z fields, so only axes that change are written. Append, NewLine and
 * FlushLine gather text into Output, with any pending feed word from SetFeed put in front.
 * SetControl must come before StartWorker: Stop pauses the run, StartWorker resumes it, and Reset
 * ends it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media.Media3D;
using TORVITRO.Cam;
using TORVITRO.Post.Script;
using TORVITRO.Script;

namespace Geometry
{
    /// <summary>
    /// The worker thread and outside callers share state only through the StopRequested, IsCutting
    /// and isBusy flags; the public Move, Plunge and Emit methods write through the same position
    /// fields that the worker uses.
    /// </summary>
    public class GCodeWriter
    {
        /// <summary>
        /// DoWork, Append and the write loops use this with no null check, so SetControl has to run
        /// before StartWorker. While IsReady() is false, generation stops once lineCount passes
        /// 150, and the saved program keeps only its first 35 lines.
        /// </summary>
        private FlagTracker control;
        protected BackgroundWorker Worker;
        /// <summary>
        /// Holds the whole program text. FlushLine is the only method that appends to it, and
        /// DoWork reads it once, after every operation has been written.
        /// </summary>
        protected StringBuilder Output;
        /// <summary>
        /// The block being built. FlushLine moves it into Output and sets it back to a fixed
        /// StringDecoder value.
        /// </summary>
        protected string Line;
        /// <summary>
        /// Set by SetFeed. FlushLine puts PendingText in front of the next Line it flushes, so a
        /// feed word goes at the start of the next emitted text instead of as a block of its own.
        /// </summary>
        protected bool HasPendingText;
        protected string PendingText;
        protected Document2 Operation;
        protected ScriptElement Writer;
        protected PostScriptInterface PostInterface;
        protected TORVITRO.Script.Script Script;
        /// <summary>
        /// The last position written, as rounded by the Format methods to Writer.GetPrecision().
        /// double.MinValue means the position is unknown: no real coordinate equals it, so the next
        /// move writes that axis.
        /// </summary>
        protected double currentX;
        protected double currentY;
        protected double currentZ;
        protected double offsetX;
        protected double offsetY;
        protected double offsetZ;
        /// <summary>
        /// Remember the last A, B and C words. FormatFeed*, FormatDrill*, FormatRotationXYZ and
        /// FormatBoring all use lastX for their A word, so they suppress each other's repeats.
        /// </summary>
        protected double lastX;
        protected double lastY;
        protected double lastZ;
        /// <summary>
        /// Taken from the document in the constructor and used by every method that builds axis
        /// words.
        /// </summary>
        protected char axisXName;
        protected char axisYName;
        protected char axisZName;
        /// <summary>
        /// Per-operation depth state set in WriteOperation. Passes start at StartDepth and step
        /// down by DepthStep until they reach TargetDepth. CutDepth is the bottom of the pass being
        /// written, and PreviousDepth is the level the previous pass ended at.
        /// </summary>
        protected double StartDepth;
        protected double CutDepth;
        protected double PreviousDepth;
        protected double DepthStep;
        protected double TargetDepth;
        /// <summary>
        /// ClearDepth and RetractDepth are only ever passed to SetFeed, so what they hold ends up
        /// in the pending feed word.
        /// </summary>
        protected double ClearDepth;
        protected double RetractDepth;
        /// <summary>
        /// The last value given to SetFeed. It is kept so that an unchanged value is not written
        /// again. double.MinValue forces the next call to write.
        /// </summary>
        protected double Depth;
        protected double FeedRate;
        /// <summary>
        /// The Z height that FormatSafeZ moves to. The constructor reads it from settings (default
        /// 5). DoWork raises it by the origin Z when the document does not use machine zero.
        /// Writer.SetSize and the RunScript placeholders also receive it.
        /// </summary>
        protected double elapsedTime;
        protected int ToolIndex;
        /// <summary>
        /// DoWork sets this true and Reset sets it false. Every write loop checks it, so clearing
        /// it lets the worker finish without emitting further moves.
        /// </summary>
        protected bool IsCutting;
        protected bool isBusy;
        /// <summary>
        /// The pause flag. Stop sets it; StartWorker (while busy) and Reset clear it.
        /// WaitWhilePaused, called for each segment, spins while it is set.
        /// </summary>
        protected bool StopRequested;
        /// <summary>
        /// One millimetre in document units: 1 for metric and 1/25.4 ≈ 0.03937 for inch. It is the
        /// small clearance added above depths before plunging.
        /// </summary>
        protected double UnitScale;
        protected double PlungeFeed;
        /// <summary>
        /// Turns on the extra rapid moves down to just above the cut before feeding in WritePath.
        /// DoWork reads it from one of two settings, depending on UsesMachineZero().
        /// </summary>
        protected bool EnableExtras;
        protected ToolLibrary ToolInfo;
        protected ToolOperation currentTool;
        protected ShapeElement PreviousTool;
        /// <summary>
        /// True when the last Append ended its line. The next Append then flushes its text together
        /// with the writer suffix straight away.
        /// </summary>
        private bool lineEnded;
        private string outputFile;
        private System.Windows.Media.Color color;
        /// <summary>
        /// The lowest Z seen in the current depth pass. It is reset to double.MaxValue before each
        /// pass and lowered by WriteSegment and WritePath. For elements whose CanMove() is true, it
        /// decides when the depth loop is finished.
        /// </summary>
        private double minimumDepth;
        /// <summary>
        /// The number of NewLine calls since DoWork started; it is compared with the 35-line and
        /// 150-line limits.
        /// </summary>
        private int lineCount;
        private string currentFile;
        /// <summary>
        /// While set, WriteOperation leaves out the CoolantOn-dependent string before each pass and
        /// the tooltip string after it.
        /// </summary>
        private bool skipFlag;
        /// <summary>
        /// Read once in the constructor; when it is false, DoWork returns without producing a
        /// program.
        /// </summary>
        private bool scriptEnabled;

        /// <summary>
        /// True from StartWorker until DoWork's finally block runs. Reset polls it.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
        }

        public double CurrentX
        {
            get
            {
                return currentX;
            }

            set
            {
                currentX = value;
            }
        }

        public double CurrentY
        {
            get
            {
                return currentY;
            }

            set
            {
                currentY = value;
            }
        }

        public double CurrentZ
        {
            get
            {
                return currentZ;
            }

            set
            {
                currentZ = value;
            }
        }

        public double LastX
        {
            get
            {
                return lastX;
            }

            set
            {
                lastX = value;
            }
        }

        public double LastY
        {
            get
            {
                return lastY;
            }

            set
            {
                lastY = value;
            }
        }

        public double LastZ
        {
            get
            {
                return lastZ;
            }

            set
            {
                lastZ = value;
            }
        }

        public double CurrentXValue
        {
            get
            {
                return currentX;
            }

            set
            {
                currentY = value;
            }
        }

        public void SetCurrentXValue(double value)
        {
            currentX = value;
        }

        public double CurrentYValue
        {
            get
            {
                return currentY;
            }

            set
            {
                currentZ = value;
            }
        }

        public double CurrentZValue
        {
            get
            {
                return currentZ;
            }

            set
            {
                offsetX = value;
            }
        }

        public double OffsetX
        {
            get
            {
                return offsetX;
            }

            set
            {
                offsetY = value;
            }
        }

        public double OffsetY
        {
            get
            {
                return offsetY;
            }

            set
            {
                offsetZ = value;
            }
        }

        public double OffsetZ
        {
            get
            {
                return offsetZ;
            }
        }

        public double ClearHeight
        {
            get
            {
                return ClearDepth;
            }
        }

        public double RetractHeight
        {
            get
            {
                return RetractDepth;
            }
        }

        public double ElapsedTime
        {
            get
            {
                return elapsedTime;
            }
        }

        public string CurrentFile
        {
            get
            {
                return currentFile;
            }
        }

        public ToolOperation CurrentTool
        {
            get
            {
                return currentTool;
            }
        }

        /// <summary>
        /// Write-only. The value is read in WriteOperation on each pass, so a change takes effect
        /// from the next pass onward.
        /// </summary>
        public bool SkipFlag
        {
            set
            {
                skipFlag = value;
            }
        }

        /// <summary>
        /// Needs a document, the writer script element and a tool library. It prepares the Python
        /// script session that the writer element and the post script share.
        /// </summary>
        public GCodeWriter(Document2 operation, ScriptElement writer, ToolLibrary toolInfo)
        {
            Output = new StringBuilder();
            Line = string.Empty;
            Operation = operation;
            Writer = writer;
            ToolInfo = toolInfo;
            axisXName = operation.XAxisLetter();
            axisYName = operation.YAxisLetter();
            axisZName = operation.ZAxisLetter();
            // Marks every axis, the A/B/C memories and the feed value as unknown, so the first
            // move writes all of its words and the first SetFeed always emits.
            currentX = double.MinValue;
            currentY = double.MinValue;
            currentZ = double.MinValue;
            lastX = double.MinValue;
            lastY = double.MinValue;
            lastZ = double.MinValue;
            Depth = double.MinValue;
            ToolIndex = -1;
            UnitScale = 1.0;
            // Backslashes are turned into forward slashes before the path goes into the script
            // header as PostScript, next to outputFolder. Both are written as Python raw string
            // literals (r'...').
            string postScript = AppPaths.GetApplicationFolder().Replace('\\', '/') + "/PostScripts/post.py";
            // PostInterface receives this writer and is bound in the script as the variable
            // PostProcessor, so script code can reach this instance.
            PostInterface = new PostScriptInterface(this);
            Script = new PythonScript();
            MultilineEditorForm.SetScriptVariable(Script, "PostProcessor", PostInterface, 729, 671);
            string[] array = new string[5];
            array[0] = "PostScript=r'";
            array[1] = postScript;
            array[2] = "'\r\noutputFolder=r'";
            array[3] = AppPaths.GetCncFolder();
            array[4] = "'\r\nimport sys\r\n";
            ToolTipSlider.SetHeader(Script, string.Concat(array), 317, 280);
            // Gives the script session to the writer element. The element's enabled state is then
            // taken once and not read again for the rest of this object's life.
            writer.SetOwner(Script);
            scriptEnabled = writer.IsEnabled();
            lineEnded = true;
            // The safe Z height, with a default of 5 when the setting is absent.
            elapsedTime = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString4(1188681058), 5d);
        }

        /// <summary>
        /// Blocks the worker thread while StopRequested is set. Only another thread (StartWorker or
        /// Reset) can clear the flag, so calling this on the thread that would clear it would never
        /// return.
        /// </summary>
        private void WaitWhilePaused()
        {
            while (StopRequested)
            {
                TimerHelper.Launch();
            }
        }

        /// <summary>
        /// Adds one piece of program text. With the default endLine, the text and the writer suffix
        /// are flushed, and then NewLine adds the line terminator and flushes again. Each call in
        /// this class uses that default.
        /// </summary>
        private void Append(string text, bool endLine = true)
        {
            // Text equal to this StringDecoder value is dropped. lineEnded is still set below, so
            // the call can still change how the next call behaves.
            if (text != StringDecoder.DecodeString4(978986909))
            {
                // After a finished line, FlushLine writes the text and the suffix at once, with
                // any pending feed word from SetFeed in front of them.
                if (lineEnded)
                {
                    Line = Line + text + Writer.GetSuffix();
                    FlushLine();
                }

                if (endLine)
                {
                    NewLine();
                }
                else if (control.IsReady() || lineCount < 35)
                {
                    Line += text;
                }
            }

            lineEnded = endLine;
        }

        /// <summary>
        /// Moves Line into Output. It is the only place where PendingText is used and cleared, so a
        /// SetFeed value appears in front of the next text flushed after it.
        /// </summary>
        private void FlushLine()
        {
            if (HasPendingText)
            {
                Line = PendingText + Line;
            }

            Output.Append(Line);
            Line = StringDecoder.DecodeString4(978986909);
            HasPendingText = false;
        }

        /// <summary>
        /// Each call counts one emitted line. The 35-line and 150-line limits in the rest of the
        /// class are all based on this counter.
        /// </summary>
        private void NewLine()
        {
            lineCount++;
            Line = Line + StringDecoder.DecodeString2(417595848);
            FlushLine();
        }

        /// <summary>
        /// Starts a run, or resumes one. When a worker is already busy, clearing StopRequested
        /// releases WaitWhilePaused, and Writer.Start is called again, without creating a second
        /// worker.
        /// </summary>
        public void StartWorker()
        {
            if (isBusy)
            {
                StopRequested = false;
                Writer.Start();
                return;
            }

            Worker = new BackgroundWorker();
            Worker.DoWork += DoWork;
            // isBusy is set before RunWorkerAsync, so a second call made while the worker is
            // starting takes the resume branch.
            isBusy = true;
            Worker.RunWorkerAsync();
        }

        public void SetControl(FlagTracker value)
        {
            control = value;
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread. It writes the header, every enabled operation and
        /// the footer, then saves the text (when Writer.CanRead()) and runs the post command. Every
        /// exception is caught and logged; the finally block clears the busy state for every exit
        /// path.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs args)
        {
            DateTime started = DateTime.Now;
            try
            {
                try
                {
                    // No program is built when the writer script was disabled at construction. The
                    // finally block below still runs and clears the busy state.
                    if (!scriptEnabled)
                    {
                        return;
                    }

                    DateTime today = DateTime.Today;
                    DateTime now = DateTime.Now;
                    // The header comment takes today's short date and the current time in a fixed
                    // format, joined by a StringDecoder separator.
                    string header = today.ToShortDateString() + StringDecoder.DecodeText(1401822734) + now.ToString(StringDecoder.DecryptString2(920047400));
                    AppPaths.SetCanceled(false);
                    FileLogger.Write(new object[] { StringDecoder.DecodeString3(1596658703) + Writer.GetDescription() + StringDecoder.DecodeString4(978986381) });
                    // Resets the pause flag, the cutting flag and the line counter, so that a new
                    // run does not inherit state left by a previous one.
                    StopRequested = false;
                    IsCutting = true;
                    lineCount = 0;
                    Writer.SetSize(elapsedTime);
                    if (Operation.UsesMachineZero())
                    {
                        EnableExtras = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecryptString(428062987), true);
                    }
                    else
                    {
                        EnableExtras = PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString(1390532672), true);
                    }

                    // The origin defaults to 0 on each axis and the stock to 100 × 100 × 10 when
                    // the settings are missing.
                    double originX = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString4(978986599), 0d);
                    double originY = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString(428063090), 0d);
                    double originZ = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString4(978986623), 0d);
                    double stockWidth = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecryptString4(1188681053), 100d);
                    double stockLength = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.DecodeString2(417595762), 100d);
                    double stockHeight = PropertyBag2.Instance.GetDoubleOrDefault(StringDecoder.ResolveCachedString(1265196425), 10d);
                    // A stock dimension over 9999 aborts the run before any text is produced. The
                    // busy state and Writer.End are handled here as well as in finally.
                    if (stockWidth > 9999d || stockLength > 9999d || stockHeight > 9999d)
                    {
                        MessageBox.Show(DocumentManager.Catalog.GetText(StringDecoder.DecryptString3(871139753)), DocumentManager.Catalog.GetText(StringDecoder.ResolveCachedString(1265196911)), MessageBoxButton.OK, MessageBoxImage.Hand);
                        FileLogger.Write(new object[] { StringDecoder.ResolveCachedString(1265196430) + DocumentManager.Catalog.GetText(StringDecoder.ResolveCachedString(1265196431)) });
                        isBusy = false;
                        AppPaths.SetBusy(false);
                        Writer.End();
                        return;
                    }

                    // The stock box is sent to the writer at the origin, and the writer's begin
                    // step runs before any text is appended.
                    Writer.DrawAt(new Point3D(originX, originY, originZ), stockWidth, stockLength, stockHeight);
                    Writer.Begin();
                    // When the document does not use machine zero, the safe height is raised by
                    // the origin Z. For example, a safe Z of 5 with origin Z 10 makes FormatSafeZ
                    // move to 15.
                    if (!Operation.UsesMachineZero())
                    {
                        elapsedTime += originZ;
                    }

                    // The header comments are, in order: the product name and version, the date
                    // and time, a fixed line, the writer description, the stock size and the
                    // origin.
                    Append(Writer.GetSymbol());
                    Append(Writer.FormatText(DocumentManager.Catalog.GetText(StringDecoder.DecryptString(428063373)).Replace(StringDecoder.DecryptString(428062822), AppPaths.GetProductName() + StringDecoder.DecryptString(428062856) + AppPaths.GetVersion())));
                    Append(Writer.FormatText(header));
                    Append(Writer.FormatText(StringDecoder.DecodeString2(417596065)));
                    Append(Writer.FormatText(StringDecoder.DecryptString(428063362) + Writer.GetDescription()));
                    Append(Writer.FormatText(string.Concat(new object[] { StringDecoder.DecryptString(428063363), stockWidth, StringDecoder.DecryptString(428063360), stockLength, StringDecoder.DecryptString(428063361), stockHeight, StringDecoder.DecryptString(428062961) })));
                    Append(Writer.FormatText(string.Concat(new object[] { StringDecoder.DecodeText(1401822321), originX, StringDecoder.DecryptString4(1188681061), originY, StringDecoder.DecryptString(428063361), originZ, StringDecoder.DecryptString(428062961) })));
                    NewLine();
                    // Operation.IsAbsolute() chooses between two writer strings.
                    Append(Operation.IsAbsolute() ? Writer.GetWarning() : Writer.GetStatus());
                    // Writes the plane-select string for XY, ZX or YZ. Any other value writes
                    // nothing here.
                    switch (Operation.GetWorkPlane())
                    {
                        case WorkPlane.XY:
                            Append(Writer.GetMode());
                            break;
                        case WorkPlane.ZX:
                            Append(Writer.GetKind());
                            break;
                        case WorkPlane.YZ:
                            Append(Writer.GetCategory());
                            break;
                    }

                    // Inch documents scale the millimetre clearances: 1 × 0.03937 means the tool
                    // stops 0.03937 in above a depth instead of 1 mm.
                    UnitScale = Operation.IsMetric() ? 1d : 0.03937007874015748;
                    Append(Operation.IsMetric() ? Writer.GetRegion() : Writer.GetGroup());
                    NewLine();
                    // The program starts at safe Z over the home position. WriteOperation retracts
                    // again at each tool change, because the positions are reset to unknown there.
                    Append(FormatSafeZ());
                    Append(FormatRapidXY(Operation.GetHomePosition().X, Operation.GetHomePosition().Y));

                    foreach (OperationList operation in Operation.GetCamData().GetOperations())
                    {
                        // IsCutting is checked for each operation, so Reset stops the run between
                        // operations. Disabled and empty operations are skipped.
                        if (IsCutting && operation.Enabled() && operation.Count > 0)
                        {
                            WriteOperation(operation);
                        }

                        // While control is not ready, the rest of the operations are skipped after
                        // 150 lines.
                        if (!control.IsReady() && lineCount > 150)
                        {
                            break;
                        }
                    }

                    // The footer retracts to safe Z, returns to the home position, and then
                    // appends two more writer strings.
                    NewLine();
                    Append(FormatSafeZ());
                    Append(FormatRapidXY(Operation.GetHomePosition().X, Operation.GetHomePosition().Y));
                    Append(Writer.GetHint());
                    Append(Writer.GetPrefix());
                    string program = Output.ToString();
                    // Removes the last two characters for as long as the text ends with this
                    // StringDecoder value, so repeated line endings at the end are cut off.
                    while (program.EndsWith(StringDecoder.DecodeString4(978986911)))
                    {
                        program = program.Remove(program.Length - 2, 2);
                    }

                    // While control is not ready, the saved program is rebuilt as four fixed
                    // comment lines followed by the first 35 lines of the generated text, split on
                    // a StringDecoder separator.
                    if (!control.IsReady())
                    {
                        string[] lines = program.Split(new string[] { StringDecoder.DecryptString2(920046974) }, StringSplitOptions.None);
                        program = StringDecoder.DecodeText(1401822842);
                        program = program + Writer.FormatText(StringDecoder.DecodeString2(417596064)) + StringDecoder.DecodeString2(417595848);
                        program = program + Writer.FormatText(StringDecoder.DecodeString2(417596067)) + StringDecoder.DecodeString2(417595848);
                        program = program + Writer.FormatText(StringDecoder.DecodeString2(417596066)) + StringDecoder.DecodeString2(417595848);
                        program = program + Writer.FormatText(StringDecoder.DecodeString2(417596069)) + StringDecoder.DecodeString2(417595848);
                        // Stops at 35 lines, or sooner when the program has fewer lines.
                        for (int index = 0; index < 35 && index < lines.Length; index++)
                        {
                            program = program + lines[index] + StringDecoder.DecryptString4(1188681675);
                        }
                    }

                    // Saving happens only when Writer.CanRead() is true. Otherwise the text is
                    // built but not written to any file.
                    if (Writer.CanRead())
                    {
                        // The output folder comes from settings; its default is a fixed subfolder
                        // of the user's documents folder.
                        string folder = PropertyBag2.Instance.GetStringOrDefault(StringDecoder.DecodeString(1390533415), AppPaths.GetDocumentsFolder() + StringDecoder.DecodeString(1390533414));
                        FileUtilities.TryRunCommandLine(folder);
                        try
                        {
                            // The file name is the folder, a separator and the writer's unit name.
                            // A failed write is logged, and the method continues with the folder
                            // and copy steps.
                            outputFile = folder + StringDecoder.DecodeText(1401822322) + Writer.GetUnitName();
                            File.WriteAllText(outputFile, program, Writer.GetEncoding());
                            FileLogger.Write(new object[] { StringDecoder.ResolveCachedString(1265196428) + outputFile + StringDecoder.DecodeString(1390533200) });
                            Operation.SetOutputFile(outputFile);
                            Operation.SetOutputFolder(StringExtensions2.TakeLeadingPart(outputFile));
                        }
                        catch (Exception ex)
                        {
                            FileLogger.Write(new object[] { StringDecoder.DecryptString2(920047403) + ex.Message });
                        }

                        // Makes sure the document's output folder exists. If creating it fails,
                        // the problem is logged and the folder falls back to the directory part of
                        // outputFile.
                        bool folderReady = true;
                        if (!Directory.Exists(Operation.GetOutputFolder()))
                        {
                            try
                            {
                                Directory.CreateDirectory(Operation.GetOutputFolder());
                            }
                            catch
                            {
                                FileLogger.Write(new object[] { StringDecoder.DecryptString4(1188681060) + DocumentManager.Catalog.GetText(StringDecoder.DecryptString4(1188681063)).Replace(StringDecoder.DecryptString4(1188681630), Operation.GetOutputFolder()) });
                                FileLogger.Write(new object[] { StringDecoder.DecryptString2(920047403) + DocumentManager.Catalog.GetText(StringDecoder.DecryptString2(920047402)).Replace(StringDecoder.DecryptString2(920047102), StringExtensions2.TakeLeadingPart(outputFile)) });
                                Operation.SetOutputFolder(StringExtensions2.TakeLeadingPart(outputFile));
                                folderReady = false;
                            }
                        }

                        // Uses the document's folder when it is available. Otherwise it tries to
                        // create the settings folder, and shows a message if that fails.
                        if (folderReady)
                        {
                            folder = Operation.GetOutputFolder();
                        }
                        else if (!Directory.Exists(folder))
                        {
                            try
                            {
                                Directory.CreateDirectory(folder);
                            }
                            catch
                            {
                                MessageBox.Show(DocumentManager.Catalog.GetText(StringDecoder.DecryptString4(1188681063)).Replace(StringDecoder.DecryptString4(1188681630), folder), DocumentManager.Catalog.GetText(StringDecoder.DecryptString3(871139976)), MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                        }

                        // With an existing folder and a non-empty project name, the program is
                        // moved to a name built from the folder, the project name's parent part
                        // and the unit name. It is copied first and deleted afterwards, so a
                        // failed copy leaves the first file where it was.
                        if (Directory.Exists(folder) && Operation.GetProjectName().Length > 0)
                        {
                            string[] parts = new string[5];
                            parts[0] = folder;
                            parts[1] = StringDecoder.DecryptString(428062868);
                            parts[2] = StringExtensions2.GetParent(Operation.GetProjectName());
                            parts[3] = StringDecoder.DecodeString3(1596659448);
                            parts[4] = Writer.GetUnitName();
                            string target = string.Concat(parts);
                            FileLogger.Write(new object[] { StringDecoder.DecryptString(428063366) + target });
                            try
                            {
                                File.Copy(outputFile, target, true);
                                File.Delete(outputFile);
                                outputFile = target;
                                Operation.SetOutputFile(target);
                            }
                            catch
                            {
                                MessageBox.Show(DocumentManager.Catalog.GetText(StringDecoder.DecodeString(1390532675)).Replace(StringDecoder.DecodeString(1390533301), target), DocumentManager.Catalog.GetText(StringDecoder.DecryptString4(1188681622)), MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                        }
                    }

                    // Logs how many lines NewLine counted, including lines that were cut off by
                    // the 35-line limit.
                    FileLogger.Write(new object[] { string.Concat(StringDecoder.ResolveCachedString(1265196430), lineCount, StringDecoder.DecodeString3(1596658688)) });
                    // The post command runs only when it is set and differs from a StringDecoder
                    // value. Two placeholders in it are replaced with the project name and the
                    // project path.
                    if (Operation.GetPostCommand() != null && Operation.GetPostCommand() != StringDecoder.DecodeString(1390533207))
                    {
                        string command = Operation.GetPostCommand();
                        command = command.Replace(StringDecoder.DecodeString(1390532674), Operation.GetProjectName());
                        command = command.Replace(StringDecoder.DecodeString3(1596658689), Operation.GetProjectPath());
                        string arguments = StringDecoder.DecodeText(1401822842);
                        // A command that starts with a StringDecoder marker is split by
                        // StringExtensions2 helpers around a second marker, and the first marker
                        // is added back at its front. Any other command is split at a single
                        // separator into the program and its arguments.
                        if (command.StartsWith(StringDecoder.DecryptString4(1188681062)))
                        {
                            command = StringExtensions2.TrimFirstChar(command);
                            arguments = StringExtensions2.DropThrough(command, StringDecoder.DecodeString(1390532733)).Trim();
                            command = StringDecoder.DecryptString4(1188681062) + StringExtensions2.TakeBefore(command, StringDecoder.DecryptString3(871139752)) + StringDecoder.DecryptString3(871139752);
                        }
                        else
                        {
                            arguments = StringExtensions2.DropThrough(command, StringDecoder.DecodeString(1390533239));
                            command = StringExtensions2.TakeBefore(command, StringDecoder.DecryptString3(871140317));
                        }

                        // Process.Start failures are logged together with the unprocessed command
                        // text; the run itself is not stopped by them.
                        try
                        {
                            Process.Start(command, arguments);
                            FileLogger.Write(new object[] { StringDecoder.DecryptString4(1188680985) + command });
                        }
                        catch (Exception ex)
                        {
                            FileLogger.Write(new object[] { StringDecoder.DecryptString2(920047413) + ex.Message });
                            FileLogger.Write(new object[] { StringDecoder.DecodeText(1401822323) + Operation.GetPostCommand() });
                        }
                    }
                }
                catch (Exception ex)
                {
                    FileLogger.Write(new object[] { StringDecoder.DecryptString3(871139759) + ex.Message });
                }
            }
            finally
            {
                // Runs for every exit from the try above, including the early returns, so isBusy
                // always drops back to false and Reset's wait loop ends.
                isBusy = false;
                AppPaths.SetBusy(false);
                Writer.End();
                // Minutes, Seconds and Milliseconds are TimeSpan components. For example, a run of
                // 1 min 5.25 s logs 1, 5 and 250.
                TimeSpan elapsed = DateTime.Now - started;
                FileLogger.Write(new object[] { string.Concat(new object[] { StringDecoder.DecodeString3(1596658690), elapsed.Minutes, StringDecoder.DecodeString(1390533129), elapsed.Seconds, StringDecoder.DecodeString3(1596659206), elapsed.Milliseconds }) });
            }
        }

        /// <summary>
        /// Ends a run and blocks the caller until the worker has finished. Clearing IsCutting makes
        /// every write loop stop, and clearing StopRequested releases a worker held in
        /// WaitWhilePaused.
        /// </summary>
        public void Reset()
        {
            IsCutting = false;
            StopRequested = false;
            Writer.Start();
            Writer.Stop();
            // Polls every 250 until DoWork's finally block clears isBusy. When no run is in
            // progress it returns at once.
            while (isBusy)
            {
                DispatcherPump.SleepFor(250);
            }
        }

        /// <summary>
        /// Pauses a run, but only while cutting. The worker blocks at its next segment in
        /// WaitWhilePaused until StartWorker or Reset clears the flag.
        /// </summary>
        public void Stop()
        {
            if (IsCutting)
            {
                StopRequested = true;
                Writer.Flush();
            }
        }

        /// <summary>
        /// Writes one operation as a grid of copies. Each copy gets the compensation string, an
        /// approach to the first point, the spindle and coolant strings and the script calls, and
        /// then passes every element to WriteElement. The grid offsets are added to every generated
        /// point.
        /// </summary>
        private void WriteOperation(OperationList operation)
        {
            double shiftX = 0d;
            double shiftY = 0d;
            // StartDepth is the larger of the two values, so passes never begin below TargetDepth.
            // PreviousDepth starts at the same level.
            StartDepth = PreviousDepth = Math.Max(operation.DwellTime(), operation.PlungeRate());
            TargetDepth = operation.PlungeRate();
            DepthStep = operation.RetractHeight();
            ClearDepth = operation.FeedRate();
            RetractDepth = operation.Clearance();
            // A zero value falls back to ClearDepth, so SetFeed always receives a set value.
            if (RetractDepth == 0d)
            {
                RetractDepth = ClearDepth;
            }

            FeedRate = operation.Stepover();
            PlungeFeed = operation.LeadIn();
            color = operation.DisplayColor();
            NewLine();
            FileLogger.Write(new object[] { StringDecoder.DecryptString2(920047412) + operation.Name() + StringDecoder.DecodeString2(417595602) });
            Append(Writer.FormatText(operation.Name()));
            // Tools are compared by reference. The same tool reached again after another one still
            // counts as a change, but two operations in a row with the same tool do not.
            bool toolChanged = currentTool == null || !ReferenceEquals(currentTool, operation.Tool());
            currentTool = operation.Tool();
            if (toolChanged)
            {
                // After a tool change the machine is lifted, the tool string is written, and every
                // position, A/B/C memory and feed value is set to unknown, so the next moves write
                // every word.
                ToolIndex = currentTool.GetPasses();
                Append(FormatSafeZ());
                Append(Writer.FormatUnit(currentTool));
                currentX = double.MinValue;
                currentY = double.MinValue;
                currentZ = double.MinValue;
                lastX = double.MinValue;
                lastY = double.MinValue;
                lastZ = double.MinValue;
                Depth = double.MinValue;
            }

            // Plasma tools cut in a single step size of 1, replacing the value taken from the
            // operation.
            if ((currentTool as MillTool).GetNotes() == MillType.Plasma)
            {
                DepthStep = 1d;
            }

            PreviousTool = null;
            // With a zero step the depth loops could never get past the first pass, so the
            // operation is refused with a log entry and a message box.
            if (DepthStep == 0d)
            {
                FileLogger.Write(new object[] { StringDecoder.DecodeString(1390532732) + DocumentManager.Catalog.GetText(StringDecoder.DecodeString(1390532735)).Replace(StringDecoder.DecodeString(1390533301), operation.Name()) });
                MessageBox.Show(DocumentManager.Catalog.GetText(StringDecoder.DecryptString3(871139758)).Replace(StringDecoder.DecryptString3(871140200), operation.Name()), DocumentManager.Catalog.GetText(StringDecoder.DecodeString3(1596659395)), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Rows come from Direction() and columns from PassCount(). shiftX goes back to 0 for
            // each row and grows by Pitch() per column; shiftY grows by Angle() per row and is
            // never reset. For example, 2 rows, 3 columns, Pitch 50 and Angle 30 give the offsets
            // (0,0), (50,0), (100,0), (0,30), (50,30) and (100,30).
            for (int row = 0; row < operation.Direction(); row++)
            {
                shiftX = 0d;
                for (int column = 0; column < operation.PassCount(); column++)
                {
                    bool allClosed = true;
                    double extent = double.MaxValue;
                    string openName = StringDecoder.DecryptString3(871140242);
                    // extent ends up as the lowest value of the closed elements. openName records
                    // the last closed element whose extent is double.MaxValue, for the error text.
                    foreach (ShapeElement element in operation)
                    {
                        if (element.IsClosed())
                        {
                            double elementExtent = element.GetExtent();
                            extent = Math.Min(extent, elementExtent);
                            if (elementExtent == double.MaxValue)
                            {
                                openName = element.IsReady();
                            }
                        }
                        else
                        {
                            allClosed = false;
                        }
                    }

                    // When every element is closed, the target depth becomes their lowest extent.
                    // One open element keeps the operation's own target depth.
                    if (allClosed)
                    {
                        TargetDepth = extent;
                    }

                    // A target still at double.MaxValue means no usable depth was found, so the
                    // operation stops and names the element recorded in openName.
                    if (TargetDepth == double.MaxValue)
                    {
                        FileLogger.Write(new object[] { StringDecoder.DecodeString(1390532732) + DocumentManager.Catalog.GetText(StringDecoder.DecodeString(1390532734)).Replace(StringDecoder.DecodeString(1390533301), openName) });
                        MessageBox.Show(DocumentManager.Catalog.GetText(StringDecoder.DecodeString(1390532734)).Replace(StringDecoder.DecodeString(1390533301), openName), DocumentManager.Catalog.GetText(StringDecoder.DecryptString4(1188681622)), MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }

                    Append(operation.UseCompensation() ? Writer.GetError() : Writer.GetNote());
                    // Generates only the first pass of the first element, to find its first point.
                    // The tool then goes to safe Z and rapids above that point before the spindle
                    // and coolant strings are written.
                    if (operation.Count > 0)
                    {
                        Point3D start = default(Point3D);
                        ShapeElement first = operation[0];
                        first.CollectResults();
                        bool hasStart = false;
                        if (first.IsClosedPath())
                        {
                            if (first.CountSegments() > 0)
                            {
                                // Math.Max(TargetDepth, StartDepth - DepthStep) is the first pass
                                // depth. For example, StartDepth 0, DepthStep 2 and TargetDepth -5
                                // give -2.
                                List<Polygon2> paths = first.SubdividePath(0, StartDepth, Math.Max(TargetDepth, StartDepth - DepthStep), operation.Offset(), TargetDepth);
                                paths = MeshExtensions.ScaleAll(paths, shiftX, shiftY);
                                if (paths.Count > 0 && paths[0].Count > 0)
                                {
                                    start = paths[0][0].GetStartPoint();
                                    hasStart = true;
                                }
                            }
                        }
                        else
                        {
                            List<Polygon2> hatches = first.GenerateHatchLines(StartDepth, Math.Max(TargetDepth, StartDepth - DepthStep), operation.Offset(), TargetDepth);
                            hatches = MeshExtensions.ScaleAll(hatches, shiftX, shiftY);
                            if (hatches.Count > 0 && hatches[0].Count > 0)
                            {
                                start = hatches[0][0].GetStartPoint();
                                hasStart = true;
                            }
                        }

                        if (hasStart)
                        {
                            Append(FormatSafeZ());
                            Append(FormatRapidXY(start.X, start.Y));
                        }
                    }

                    // A spindle word is written only for a positive speed.
                    if (operation.SpindleSpeed() > 0d)
                    {
                        Append(Writer.FormatDistance(operation.SpindleSpeed()));
                    }

                    // Flood and Mist each add their own writer string; any other cooling type adds
                    // nothing here.
                    if (operation.CoolingType() == CoolingType.Flood)
                    {
                        Append(Writer.GetRevision());
                    }
                    else if (operation.CoolingType() == CoolingType.Mist)
                    {
                        Append(Writer.GetVersion());
                    }

                    if (!skipFlag)
                    {
                        Append(operation.CoolantOn() ? Writer.GetHeader() : Writer.GetFooter());
                    }

                    // Runs the script named by ToolName() with ParamValues() before the elements.
                    // HolderName() with ParamNames() runs after them.
                    Append(RunScript(operation.ToolName(), operation.ParamValues()));
                    foreach (ShapeElement element in operation)
                    {
                        // After Reset the loop still goes on to the end of the elements, but
                        // writes nothing for them.
                        if (!IsCutting)
                        {
                            continue;
                        }

                        // Each element begins its depth passes from StartDepth.
                        PreviousDepth = StartDepth;
                        WriteElement(element, shiftX, shiftY);
                        if (!control.IsReady() && lineCount > 150)
                        {
                            break;
                        }
                    }

                    Append(RunScript(operation.HolderName(), operation.ParamNames()));
                    Append(Writer.GetCaption());
                    if (!skipFlag)
                    {
                        Append(Writer.GetTooltip());
                    }

                    // A cooling type other than the default adds one more writer string after the
                    // pass.
                    if (operation.CoolingType() != default(CoolingType))
                    {
                        Append(Writer.GetAuthor());
                    }

                    shiftX += operation.Pitch();
                }

                shiftY += operation.Angle();
            }
        }

        /// <summary>
        /// Writes one element: a comment with its name and its start script, the depth passes, then
        /// its end script and a retract. Text elements give only a comment and a script call. When
        /// the operation's StartDepth() is positive, a second pass follows, using a different
        /// segment source.
        /// </summary>
        private void WriteElement(ShapeElement element, double shiftX, double shiftY)
        {
            // CurrentFile becomes the writer description followed by the element's IsReady() text,
            // which also serves as the element's name in comments and log entries.
            currentFile = Writer.GetDescription() + StringDecoder.DecodeString4(978986727) + element.IsReady();
            FileLogger.Write(new object[] { StringDecoder.DecodeString4(978986380) + element.IsReady() + StringDecoder.DecryptString2(920047030) });
            if (element.ClearMarkers() == ChartState.Text)
            {
                Append(Writer.FormatText(string.Concat(element.IsReady(), StringDecoder.DecryptString2(920047415), element.ClearIslands(), StringDecoder.DecodeString2(417595602))));
                Append(RunScript(element.ClearIslands(), element.GetGroups2()));
                return;
            }

            Append(Writer.FormatText(element.IsReady()));
            Append(RunScript(element.ClearIslands(), element.GetGroups2()));
            // Closed paths go to WritePasses and open ones to WriteDrilling. The feed value comes
            // from the operation's FeedRate(); for the second pass it comes from EndDepth() when
            // that is positive.
            if (element.IsClosedPath())
            {
                ClearDepth = element.GetOperation().FeedRate();
                WritePasses(element, shiftX, shiftY, false);
                if (element.GetOperation().StartDepth() > 0d)
                {
                    if (element.GetOperation().EndDepth() > 0d)
                    {
                        ClearDepth = element.GetOperation().EndDepth();
                    }

                    WritePasses(element, shiftX, shiftY, true);
                }
            }
            else
            {
                ClearDepth = element.GetOperation().FeedRate();
                WriteDrilling(element, shiftX, shiftY, false);
                if (element.GetOperation().StartDepth() > 0d)
                {
                    if (element.GetOperation().EndDepth() > 0d)
                    {
                        ClearDepth = element.GetOperation().EndDepth();
                    }

                    WriteDrilling(element, shiftX, shiftY, true);
                }
            }

            Append(RunScript(element.ClearBosses(), element.GetEndArguments()));
            element.Complete();
            // Drill and drill-pattern elements do not retract here. Together with the PreviousTool
            // check in WriteDrilling, this lets a following drill element of the same kind start
            // its holes without going back to safe Z.
            if (element.ClearMarkers() != ChartState.Drill && element.ClearMarkers() != ChartState.DrillPattern)
            {
                Append(FormatSafeZ());
            }

            PreviousTool = element;
        }

        /// <summary>
        /// Writes the depth passes for an open element. Each pass either writes the generated hatch
        /// or alternate paths, or, when there are none and the element is a drill type, writes one
        /// cycle per hole. It repeats until CutDepth reaches TargetDepth.
        /// </summary>
        private void WriteDrilling(ShapeElement element, double shiftX, double shiftY, bool secondPass)
        {
            bool finished = false;
            double depth = StartDepth;
            // The first pass ends one step below StartDepth, and never below TargetDepth. For
            // example, with Start 0, Step 2 and Target -6, the passes end at -2, -4 and -6.
            CutDepth = Math.Max(TargetDepth, StartDepth - DepthStep);
            double firstDepth = CutDepth;
            bool plunged = false;
            bool positioned = false;
            // A second pass on a drill element is made only for drill operations not listed here.
            // The listed kinds return before anything is written.
            if ((element.ClearMarkers() == ChartState.Drill || element.ClearMarkers() == ChartState.DrillPattern) && secondPass)
            {
                DrillOperation drillOperation = DrillOperation.Drilling;
                if (element.ClearMarkers() == ChartState.Drill)
                {
                    drillOperation = (element as DrillToolpath).ClearConnectors();
                }

                if (element.ClearMarkers() == ChartState.DrillPattern)
                {
                    drillOperation = (element as DrillToolpath2).ClearConnectors();
                }

                if (drillOperation == default(DrillOperation) || drillOperation == DrillOperation.PeckDrilling || drillOperation == DrillOperation.Manual || drillOperation == DrillOperation.Target || drillOperation == DrillOperation.Boring)
                {
                    return;
                }
            }

            element.CollectResults();
            while (!finished && IsCutting)
            {
                DispatcherPump.DoEvents();
                List<Polygon2> paths = null;
                if (secondPass)
                {
                    paths = element.GetSegmentsAlternate(depth, CutDepth, element.GetOperation().Offset(), TargetDepth);
                }
                else
                {
                    paths = element.GenerateHatchLines(depth, CutDepth, element.GetOperation().Offset(), TargetDepth);
                }

                // Adds the grid offset, then removes empty paths; i-- keeps the index on the entry
                // that slid into the removed slot. Every remaining path is then reduced.
                paths = MeshExtensions.ScaleAll(paths, shiftX, shiftY);
                for (int i = 0; i < paths.Count; i++)
                {
                    if (paths[i].Count == 0)
                    {
                        paths.RemoveAt(i--);
                    }
                    else
                    {
                        paths[i].ReduceWithTimeBudget();
                    }
                }

                if (paths.Count != 0)
                {
                    double savedDepth = CutDepth;
                    minimumDepth = double.MaxValue;
                    foreach (Polygon2 path in paths)
                    {
                        // For movable elements, each path is cut at its own starting Z rather than
                        // at the pass depth.
                        if (element.CanMove())
                        {
                            CutDepth = path[0].GetStartPoint().Z;
                        }

                        if (IsCutting)
                        {
                            WritePath(path, element);
                        }

                        if (element.CanMove())
                        {
                            CutDepth = savedDepth;
                            CutDepth = minimumDepth;
                        }
                    }
                }
                else if (element.ClearMarkers() == ChartState.Drill || element.ClearMarkers() == ChartState.DrillPattern)
                {
                    List<Point3D> points = null;
                    DrillOperation drillOperation = DrillOperation.Drilling;
                    double dwell = 0d;
                    if (element.ClearMarkers() == ChartState.Drill)
                    {
                        points = (element as DrillToolpath).GetPointList();
                        drillOperation = (element as DrillToolpath).ClearConnectors();
                        dwell = (element as DrillToolpath).ClearEdges();
                    }

                    if (element.ClearMarkers() == ChartState.DrillPattern)
                    {
                        points = (element as DrillToolpath2).GetGroups2();
                        drillOperation = (element as DrillToolpath2).ClearConnectors();
                        dwell = (element as DrillToolpath2).ClearEdges();
                    }

                    foreach (Point3D point in points)
                    {
                        Point3D hole = new Point3D(point.X + shiftX, point.Y + shiftY, point.Z);
                        // Before the first hole of a pass, the tool goes to safe Z unless the
                        // previous element was a plain Drill with the same cycle kind.
                        if (!plunged && !positioned)
                        {
                            if (PreviousTool == null || PreviousTool.ClearMarkers() != ChartState.Drill)
                            {
                                Append(FormatSafeZ());
                            }
                            else if (((DrillToolpath)PreviousTool).ClearConnectors() != drillOperation)
                            {
                                Append(FormatSafeZ());
                            }
                        }

                        // The default cycle, Tapping and Boring each write one writer cycle block
                        // to CutDepth, and AxisLetters is evaluated before AxisValues changes the
                        // position. SetFeed first queues RetractDepth as the feed value.
                        if (drillOperation == default(DrillOperation))
                        {
                            SetFeed(RetractDepth);
                            Append(Writer.BuildTag(AxisLetters(hole.X, hole.Y, CutDepth), AxisValues(hole.X, hole.Y, CutDepth), PlungeFeed, FeedRate));
                            plunged = true;
                        }
                        else if (drillOperation == DrillOperation.PeckDrilling)
                        {
                            // The peck cycle goes to TargetDepth in one block, with DepthStep
                            // passed to the writer, and sets CutDepth to TargetDepth. The finish
                            // check below therefore ends the element after a single pass.
                            SetFeed(RetractDepth);
                            Append(Writer.BuildKey(AxisLetters(hole.X, hole.Y, TargetDepth), AxisValues(hole.X, hole.Y, TargetDepth), PlungeFeed, DepthStep));
                            plunged = false;
                            CutDepth = TargetDepth;
                        }
                        else if (drillOperation == DrillOperation.Tapping)
                        {
                            SetFeed(RetractDepth);
                            Append(Writer.BuildName(AxisLetters(hole.X, hole.Y, CutDepth), AxisValues(hole.X, hole.Y, CutDepth), PlungeFeed));
                            plunged = true;
                        }
                        else if (drillOperation == DrillOperation.Boring)
                        {
                            SetFeed(RetractDepth);
                            Append(Writer.BuildCode(AxisLetters(hole.X, hole.Y, CutDepth), AxisValues(hole.X, hole.Y, CutDepth), PlungeFeed, FeedRate));
                            plunged = true;
                        }
                        else if (drillOperation == DrillOperation.Manual)
                        {
                            // Manual holes are built from moves: a rapid over the hole, a move to
                            // PreviousDepth + UnitScale, a feed to CutDepth, an optional dwell
                            // word, then a rapid to the PlungeFeed height.
                            Append(FormatRapidXY(hole.X, hole.Y));
                            Append(FormatZ(PreviousDepth + UnitScale));
                            SetFeed(RetractDepth);
                            Append(FormatLinear(currentX, currentY, CutDepth));
                            if (dwell > 0d)
                            {
                                Append(Writer.FormatNumber(dwell));
                            }

                            Append(FormatRapid(currentX, currentY, PlungeFeed));
                            plunged = true;
                        }
                        else if (drillOperation == DrillOperation.Target)
                        {
                            // Target holes are only positioned, with no feed move. The rapid at
                            // the hole's Z comes first only when the DrillToolpath's IsReady() is
                            // true.
                            if ((element as DrillToolpath).IsReady())
                            {
                                Append(FormatRapid(currentX, currentY, hole.Z));
                            }

                            Append(FormatRapid(hole));
                            plunged = false;
                        }

                        positioned = true;
                    }
                }

                // The loop finishes once CutDepth is within 1e-12 of TargetDepth or below it.
                // Movable elements also finish once their lowest point equals the target or stays
                // above the first pass depth.
                finished = Math.Abs(CutDepth - TargetDepth) < 1e-12 || CutDepth < TargetDepth;
                if (element.CanMove() && (minimumDepth == TargetDepth || minimumDepth > firstDepth))
                {
                    finished = true;
                }

                // The next pass starts where this one ended and goes one step deeper, clamped to
                // TargetDepth. For example, at -4 with Step 3 and Target -6, the next value is -7,
                // which is clamped to -6.
                PreviousDepth = depth = CutDepth;
                CutDepth -= DepthStep;
                if (CutDepth < TargetDepth)
                {
                    CutDepth = TargetDepth;
                }

                // Leaves without the final retract once the line limit applies.
                if (!control.IsReady() && lineCount > 150)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Writes the depth passes of a closed element, one segment index after another at each
        /// level, and runs the element's end script after every level. For example, Start 0, Step 2
        /// and Target -5 give the passes -2, -4 and -5; the last one is clamped, and finished is
        /// then true.
        /// </summary>
        private void WritePasses(ShapeElement element, double shiftX, double shiftY, bool secondPass)
        {
            bool finished = false;
            double depth = StartDepth;
            CutDepth = Math.Max(TargetDepth, StartDepth - DepthStep);
            element.CollectResults();
            double passDepth = CutDepth;
            while (!finished && IsCutting)
            {
                DispatcherPump.DoEvents();
                int count = 0;
                if (secondPass)
                {
                    count = element.GetPassCount();
                }
                else
                {
                    count = element.CountSegments();
                }

                // An element with no segments writes nothing, but still gets the final retract
                // below.
                if (count == 0)
                {
                    break;
                }

                // minimumDepth is reset for each level, so the CanMove finish test looks only at
                // this pass.
                double savedDepth = CutDepth;
                minimumDepth = double.MaxValue;
                for (int index = 0; index < count; index++)
                {
                    List<Polygon2> paths = null;
                    if (secondPass)
                    {
                        paths = element.GetPassSegments(index, depth, passDepth, element.GetOperation().Offset(), TargetDepth);
                    }
                    else
                    {
                        paths = element.SubdividePath(index, depth, passDepth, element.GetOperation().Offset(), TargetDepth);
                    }

                    paths = MeshExtensions.ScaleAll(paths, shiftX, shiftY);
                    foreach (Polygon2 path in paths)
                    {
                        if (path.Count == 0)
                        {
                            continue;
                        }

                        path.ReduceWithTimeBudget();
                        if (element.CanMove())
                        {
                            CutDepth = path[0].GetStartPoint().Z;
                        }

                        if (IsCutting)
                        {
                            WritePath(path, element);
                        }

                        if (element.CanMove())
                        {
                            CutDepth = savedDepth;
                            CutDepth = minimumDepth;
                        }

                        if (!control.IsReady() && lineCount > 150)
                        {
                            break;
                        }
                    }
                }

                // Finishes only when the pass just written was at the target depth, within 1e-12.
                // Because the clamp below sets passDepth exactly to TargetDepth, the last pass
                // always meets this test.
                finished = Math.Abs(passDepth - TargetDepth) < 1e-12;
                if (element.CanMove() && (minimumDepth == TargetDepth || minimumDepth > passDepth))
                {
                    finished = true;
                }

                PreviousDepth = depth = CutDepth;
                // passDepth and CutDepth move together. Paths for the next level are generated
                // between depth (this level) and passDepth (one step lower).
                CutDepth = passDepth = CutDepth - DepthStep;
                if (CutDepth < TargetDepth)
                {
                    CutDepth = passDepth = TargetDepth;
                }

                // The element's end script runs after every depth level, not only once at the end.
                Append(RunScript(element.ClearBosses(), element.GetEndArguments()));
                if (!control.IsReady() && lineCount > 150)
                {
                    break;
                }
            }

            element.Complete();
            Append(FormatSafeZ());
            PreviousTool = element;
        }

        /// <summary>
        /// Writes one path. It first moves the tool to the path's start, choosing between a feed
        /// link and a retract by distance, then sets the feed value, and finally writes each
        /// segment through WriteSegment. minimumDepth and, for movable elements, PreviousDepth are
        /// then updated from the path's last point.
        /// </summary>
        private void WritePath(Polygon2 path, ShapeElement element)
        {
            MillTool tool = (MillTool)currentTool;
            // reach is the distance within which the tool links to the next start without
            // retracting. For example, a safe height of 3 and a spacing of 4 give min(3, 6) = 3,
            // then 3 × 1.5 = 4.5. A Triangle tool uses twice its thickness before the × 1.5
            // instead.
            double reach = Math.Min(tool.GetSafeHeight(), element.GetSpacing() * 1.5);
            if (tool.GetNotes() == MillType.Triangle)
            {
                reach = tool.GetThickness() * 2d;
            }

            reach *= 1.5;
            Point3D start = path[0].GetStartPoint();
            // Open paths get their corners smoothed when one unit-specific setting exceeds
            // another; the setting used depends on whether the document is in millimetres.
            if (!element.IsClosed())
            {
                if (Operation.GetUnits() == TORVITRO.GraphicsUnit.Millimeter)
                {
                    if (PropertyBag2.Instance.GetDouble(StringDecoder.DecodeString(1390533612)) > PropertyBag2.Instance.GetDouble(StringDecoder.DecodeString3(1596658691)))
                    {
                        path.SmoothCorners(PropertyBag2.Instance.GetDouble(StringDecoder.DecodeString2(417595606)));
                    }
                }
                else if (PropertyBag2.Instance.GetDouble(StringDecoder.DecodeString3(1596659303)) > PropertyBag2.Instance.GetDouble(StringDecoder.DecodeString(1390533579)))
                {
                    path.SmoothCorners(PropertyBag2.Instance.GetDouble(StringDecoder.DecodeText(1401822324)));
                }
            }

            if (element.CanMove())
            {
                PreviousDepth = start.Z;
            }

            bool plunged = false;
            bool lifted = false;
            // This snapshot of the position is used for every approach test below, even after the
            // approach moves have changed currentX/Y/Z.
            Point3D current = new Point3D(currentX, currentY, currentZ);
            // Cacheable elements always lift to UnitScale above CutDepth and rapid over the start.
            if (element.IsCacheable())
            {
                Append(FormatRapid(current.X, current.Y, CutDepth + UnitScale));
                Append(FormatRapidXY(start.X, start.Y));
                lifted = false;
            }
            else if (element.GetOperation().Offset() != 0d && PreviousDepth > start.Z)
            {
                if (Point3DExtensions.Distance3D(new Point3D(currentX, currentY, PreviousDepth), start) < reach)
                {
                    Append(FormatLinear(currentX, currentY, PreviousDepth));
                    Append(FormatLinearXY(start.X, start.Y));
                }
                else
                {
                    Append(FormatSafeZ());
                    Append(FormatRapidXY(start.X, start.Y));
                    if (EnableExtras)
                    {
                        Append(FormatRapid(start.X, start.Y, Math.Max(PreviousDepth, CutDepth) + UnitScale));
                    }
                }
            }
            else if (start.X != current.X || start.Y != current.Y || start.Z > current.Z)
            {
                Append(Writer.GetCaption());
                // A start above the tool and within reach is reached directly: a closed path by a
                // feed move, an open one by raising Z and rapiding across, with the tool counted
                // as lifted.
                if (start.Z > current.Z && Point3DExtensions.Distance3D(current, start) < reach)
                {
                    plunged = true;
                    if (element.IsClosed())
                    {
                        Append(FormatLinear(start));
                    }
                    else
                    {
                        lifted = true;
                        Append(FormatZ(start.Z));
                        Append(FormatRapidXY(start.X, start.Y));
                    }
                }
                else if (Point3DExtensions.Distance3D(current, start) > reach)
                {
                    plunged = true;
                    // Active elements approach in two rapids to the point OffsetTowards gives for
                    // the 2D distance minus UnitScale, first at UnitScale above the current Z and
                    // then at UnitScale above the start. A feed move to the start follows. When
                    // the 2D distance is UnitScale or less, this branch writes nothing.
                    if (element.IsActive())
                    {
                        if (Point3DExtensions.Distance2D(current, start) > UnitScale)
                        {
                            Point3D above = Point3DExtensions.OffsetTowards(current, start, Point3DExtensions.Distance2D(current, start) - UnitScale);
                            Append(FormatRapid(above.X, above.Y, current.Z + UnitScale));
                            Point3D approach = Point3DExtensions.OffsetTowards(current, start, Point3DExtensions.Distance2D(current, start) - UnitScale);
                            Append(FormatRapid(approach.X, approach.Y, start.Z + UnitScale));
                            Append(FormatLinear(start));
                        }
                    }
                    else
                    {
                        // Other far starts retract to safe Z and rapid over the start. With
                        // EnableExtras, closed paths rapid down to UnitScale above the higher of
                        // StartDepth and CutDepth, and open ones to UnitScale above the higher of
                        // PreviousDepth and CutDepth. Closed paths are then no longer counted as
                        // lifted.
                        lifted = true;
                        Append(FormatSafeZ());
                        Append(FormatRapidXY(start.X, start.Y));
                        if (element.IsClosed())
                        {
                            if (EnableExtras)
                            {
                                Append(FormatRapid(start.X, start.Y, Math.Max(StartDepth, CutDepth) + UnitScale));
                            }

                            lifted = false;
                        }
                        else if (EnableExtras)
                        {
                            Append(FormatRapid(start.X, start.Y, Math.Max(PreviousDepth, CutDepth) + UnitScale));
                        }
                    }
                }
                else
                {
                    // A start that is in reach but not above the tool is joined with a feed move
                    // in XY at the current Z.
                    Append(FormatLinearXY(start.X, start.Y));
                }
            }
            else if (PreviousDepth > CutDepth && PreviousDepth < currentZ)
            {
                lifted = true;
            }

            // Paths with an offset go in at the ClearDepth feed value straight to the start at
            // PreviousDepth. The plunge handling below is skipped for them.
            if (element.GetOperation().Offset() != 0d)
            {
                SetFeed(ClearDepth);
                if (start.X != currentX || start.Y != currentY || start.Z != currentZ)
                {
                    Append(FormatLinear(start.X, start.Y, PreviousDepth));
                }
            }
            else
            {
                if (start != current)
                {
                    Append(Writer.GetTitle());
                    if (lifted && PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString(1390533574), true))
                    {
                        Append(FormatZ(PreviousDepth + UnitScale));
                    }

                    // A tool with a positive cut depth and step over, and a cut depth below
                    // ClearDepth, first goes down at most one step over. For example, current Z 5,
                    // CutDepth -3, PreviousDepth 0 and step over 1 give min(5, max(-3, -1)) = -1.
                    if (((MillTool)currentTool).GetCutDepth() > 0d && ((MillTool)currentTool).GetStepOver() > 0d && ((MillTool)currentTool).GetCutDepth() < ClearDepth)
                    {
                        double rampDepth = Math.Min(currentZ, Math.Max(CutDepth, PreviousDepth - ((MillTool)currentTool).GetStepOver()));
                        if (rampDepth != currentZ)
                        {
                            SetFeed(((MillTool)currentTool).GetCutDepth());
                        }

                        Append(FormatLinear(start.X, start.Y, rampDepth));
                    }

                    // Closed paths feed to the start point's own Z; open paths feed to CutDepth.
                    // Both use the RetractDepth value, which open paths apply only when Z changes.
                    if (element.IsClosed())
                    {
                        if (lifted && PropertyBag2.Instance.GetBoolOrDefault(StringDecoder.DecodeString2(417596068), true))
                        {
                            Append(FormatZ(start.Z + UnitScale));
                        }

                        SetFeed(RetractDepth);
                        Append(FormatLinear(start.X, start.Y, start.Z));
                    }
                    else
                    {
                        Append(Writer.FormatValue(CutDepth));
                        if (CutDepth != currentZ)
                        {
                            SetFeed(RetractDepth);
                        }

                        Append(FormatLinear(start.X, start.Y, CutDepth));
                    }

                    // After a plunge, the FeedRate value is written as an extra number word when
                    // it is positive.
                    if (plunged && FeedRate > 0d)
                    {
                        Append(Writer.FormatNumber(FeedRate));
                    }
                }

                // The cutting moves of the path run with the ClearDepth value queued here.
                SetFeed(ClearDepth);
            }

            foreach (ArcSegment segment in path)
            {
                // After Reset, the remaining segments are skipped, but the depth bookkeeping below
                // still runs.
                if (IsCutting)
                {
                    WriteSegment(segment);
                }
            }

            // Only the last point's Z is checked here; start points are tracked by WriteSegment.
            if (path.Count > 0 && path[path.Count - 1].GetEndPoint().Z < minimumDepth)
            {
                minimumDepth = path[path.Count - 1].GetEndPoint().Z;
            }

            if (element.CanMove())
            {
                PreviousDepth = path[path.Count - 1].GetEndPoint().Z;
            }
        }

        /// <summary>
        /// Writes one segment: an arc through FormatArcClockwise or FormatArcCounterClockwise,
        /// otherwise a feed move to its end point. It is also the point where the worker lets the
        /// dispatcher run and where a requested pause takes effect.
        /// </summary>
        private void WriteSegment(ArcSegment segment)
        {
            // Past the line limit, the rest of the segments are dropped silently.
            if (!control.IsReady() && lineCount > 150)
            {
                return;
            }

            Point3D start = segment.GetStartPoint();
            if (start.Z < minimumDepth)
            {
                minimumDepth = start.Z;
            }

            // Running pending events and then checking the pause flag before each segment makes
            // Stop take effect between two moves, never in the middle of a block.
            DispatcherPump.DoEvents();
            WaitWhilePaused();
            Point3D end = segment.GetEndPoint();
            if (segment.IsArc)
            {
                Point3D center = segment.GetCenterPoint();
                if (segment.Clockwise)
                {
                    Append(FormatArcClockwise(start.X, start.Y, start.Z, end.X, end.Y, end.Z, center.X, center.Y));
                }
                else
                {
                    Append(FormatArcCounterClockwise(start.X, start.Y, start.Z, end.X, end.Y, end.Z, center.X, center.Y));
                }

                return;
            }

            Append(FormatLinear(end.X, end.Y, end.Z));
        }

        /// <summary>
        /// Returns the text for a named script call. An empty or matching name gives a fixed
        /// StringDecoder value; a name with no stored script is returned as literal text. Otherwise
        /// the script runs with the given arguments and the current position, and its output has
        /// the tool placeholders filled in.
        /// </summary>
        private string RunScript(string name, object[] arguments)
        {
            if (name == null || name == StringDecoder.DecodeText(1401822842))
            {
                return StringDecoder.DecodeString(1390533207);
            }

            ScriptSession session = SettingsCollection.Instance.FindScript(name);
            if (session == null)
            {
                return name;
            }

            // The shared Python session and the arguments are set before FormatCall, which also
            // receives the current X, Y and Z in that order.
            session.Engine = Script;
            session.Values = arguments;
            string result = session.FormatCall(new double[] { currentX, currentY, currentZ });
            // Each placeholder is replaced with the string form of a value from the current tool,
            // read both as a MillTool and through the ToolOperation members. The safe height is
            // also given halved, and elapsedTime is filled in as well.
            MillTool mill = (MillTool)currentTool;
            result = result.Replace(StringDecoder.DecodeString3(1596658692), elapsedTime.ToString());
            result = result.Replace(StringDecoder.DecodeText(1401822325), mill.GetSafeHeight().ToString());
            result = result.Replace(StringDecoder.DecryptString3(871139757), (mill.GetSafeHeight() / 2d).ToString());
            result = result.Replace(StringDecoder.DecodeString4(978986419), mill.GetEnabled().ToString());
            result = result.Replace(StringDecoder.DecodeText(1401822326), mill.GetOutputPath().ToString());
            result = result.Replace(StringDecoder.DecodeString3(1596658693), mill.GetPasses().ToString());
            result = result.Replace(StringDecoder.DecryptString2(920047414), mill.GetLabel().ToString());
            result = result.Replace(StringDecoder.ResolveCachedString(1265196429), currentTool.GetPasses().ToString());
            result = result.Replace(StringDecoder.DecryptString(428063367), currentTool.GetProgramName().ToString());
            result = result.Replace(StringDecoder.ResolveCachedString(1265196418), currentTool.GetStepOver().ToString());
            result = result.Replace(StringDecoder.DecryptString(428063364), currentTool.GetSafeHeight().ToString());
            result = result.Replace(StringDecoder.DecodeString2(417596071), currentTool.GetCutDepth().ToString());
            result = result.Replace(StringDecoder.DecodeString(1390532729), currentTool.GetEnabled().ToString());
            return result;
        }

        /// <summary>
        /// Lists the axis letters whose value would change. It must be evaluated before AxisValues,
        /// which moves the current position. In the BuildTag, BuildKey, BuildName and BuildCode
        /// calls this holds, because arguments are evaluated left to right.
        /// </summary>
        private char[] AxisLetters(double x, double y, double z)
        {
            List<char> letters = new List<char>();
            if (x != currentX)
            {
                letters.Add(axisXName);
            }

            if (y != currentY)
            {
                letters.Add(axisYName);
            }

            if (z != currentZ)
            {
                letters.Add(axisZName);
            }

            return letters.ToArray();
        }

        /// <summary>
        /// Values in the same order as AxisLetters, updating the position as it goes and without
        /// rounding. For example, from (10, 20, 5) to (10, 30, -2), the letters are Y, Z and the
        /// values 30, -2.
        /// </summary>
        private double[] AxisValues(double x, double y, double z)
        {
            List<double> values = new List<double>();
            if (x != currentX)
            {
                values.Add(x);
                currentX = x;
            }

            if (y != currentY)
            {
                values.Add(y);
                currentY = y;
            }

            if (z != currentZ)
            {
                values.Add(z);
                currentZ = z;
            }

            return values.ToArray();
        }

        private string FormatRapid(Point3D point)
        {
            return FormatRapid(point.X, point.Y, point.Z);
        }

        private string FormatRapidXY(double x, double y)
        {
            return FormatRapid(x, y, currentZ);
        }

        /// <summary>
        /// Builds a rapid move with the rounded coordinates and stores them as the new position. A
        /// move that changes nothing after rounding returns a fixed StringDecoder value, and the
        /// position stays as it was.
        /// </summary>
        private string FormatRapid(double x, double y, double z)
        {
            if (y == 0d)
            {
                FileLogger.Flush();
            }

            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            string result = StringDecoder.DecodeText(1401822842);
            // Rounding to the writer precision means later comparisons use the rounded value. For
            // example, at 3 places 1.23449 becomes 1.234, and a later 1.2341 also rounds to 1.234,
            // so no X word is written for it.
            double roundedX = Math.Round(x, Writer.GetPrecision());
            double roundedY = Math.Round(y, Writer.GetPrecision());
            double roundedZ = Math.Round(z, Writer.GetPrecision());
            if (roundedX == currentX && roundedY == currentY && roundedZ == currentZ)
            {
                return result;
            }

            // When Writer.IsHidden() is true, every axis is written even if unchanged.
            if (Writer.IsHidden() || roundedX != currentX)
            {
                letters.Add(axisXName);
                values.Add(roundedX);
            }

            if (Writer.IsHidden() || roundedY != currentY)
            {
                letters.Add(axisYName);
                values.Add(roundedY);
            }

            if (Writer.IsHidden() || roundedZ != currentZ)
            {
                letters.Add(axisZName);
                values.Add(roundedZ);
            }

            if (letters.Count > 0)
            {
                result = Writer.BuildFromChars(letters.ToArray(), values.ToArray());
            }
            else
            {
                result = StringDecoder.DecodeString2(417595552);
            }

            currentX = roundedX;
            currentY = roundedY;
            currentZ = roundedZ;
            return result;
        }

        private string FormatLinear(Point3D point)
        {
            return FormatLinear(point.X, point.Y, point.Z);
        }

        private string FormatLinearXY(double x, double y)
        {
            return FormatLinear(x, y, currentZ);
        }

        /// <summary>
        /// The same rules as FormatRapid, but built with BuildLabelChars, the builder used for feed
        /// moves.
        /// </summary>
        private string FormatLinear(double x, double y, double z)
        {
            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            string result = StringDecoder.DecryptString3(871140242);
            double roundedX = Math.Round(x, Writer.GetPrecision());
            double roundedY = Math.Round(y, Writer.GetPrecision());
            double roundedZ = Math.Round(z, Writer.GetPrecision());
            if (roundedX == currentX && roundedY == currentY && roundedZ == currentZ)
            {
                return result;
            }

            if (Writer.IsHidden() || roundedX != currentX)
            {
                letters.Add(axisXName);
                values.Add(roundedX);
            }

            if (Writer.IsHidden() || roundedY != currentY)
            {
                letters.Add(axisYName);
                values.Add(roundedY);
            }

            if (Writer.IsHidden() || roundedZ != currentZ)
            {
                letters.Add(axisZName);
                values.Add(roundedZ);
            }

            if (letters.Count > 0)
            {
                result = Writer.BuildLabelChars(letters.ToArray(), values.ToArray());
            }
            else
            {
                result = StringDecoder.ResolveCachedString(1265196957);
            }

            currentX = roundedX;
            currentY = roundedY;
            currentZ = roundedZ;
            return result;
        }

        private string FormatArcClockwise(double startX, double startY, double startZ, double endX, double endY, double endZ, double centerX, double centerY)
        {
            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            double x = Math.Round(endX, Writer.GetPrecision());
            double y = Math.Round(endY, Writer.GetPrecision());
            double z = Math.Round(endZ, Writer.GetPrecision());
            double i = 0d;
            double j = 0d;
            // When Writer.CanWrite() is true, all three axes are written even if unchanged.
            if (Writer.CanWrite() || x != currentX)
            {
                letters.Add(axisXName);
                values.Add(x);
            }

            if (Writer.CanWrite() || y != currentY)
            {
                letters.Add(axisYName);
                values.Add(y);
            }

            if (Writer.CanWrite() || z != currentZ)
            {
                letters.Add(axisZName);
                values.Add(z);
            }

            letters.Add('I');
            letters.Add('J');
            if (Writer.IsSupported())
            {
                i = Math.Round(centerX - startX, Writer.GetPrecision());
                j = Math.Round(centerY - startY, Writer.GetPrecision());
            }
            else
            {
                i = Math.Round(centerX, Writer.GetPrecision());
                j = Math.Round(centerY, Writer.GetPrecision());
            }

            values.Add(i);
            values.Add(j);
            string result = string.Empty;
            if (letters.Count > 0)
            {
                result = Writer.BuildTitleChars(letters.ToArray(), values.ToArray());
            }
            else
            {
                result = StringDecoder.ResolveCachedString(1265196957);
            }

            currentX = x;
            currentY = y;
            currentZ = z;
            offsetX = i;
            offsetY = j;
            return result;
        }

        /// <summary>
        /// Identical to FormatArcClockwise except for the builder, BuildCaptionChars.
        /// </summary>
        private string FormatArcCounterClockwise(double startX, double startY, double startZ, double endX, double endY, double endZ, double centerX, double centerY)
        {
            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            double x = Math.Round(endX, Writer.GetPrecision());
            double y = Math.Round(endY, Writer.GetPrecision());
            double z = Math.Round(endZ, Writer.GetPrecision());
            double i = 0d;
            double j = 0d;
            if (Writer.CanWrite() || x != currentX)
            {
                letters.Add(axisXName);
                values.Add(x);
            }

            if (Writer.CanWrite() || y != currentY)
            {
                letters.Add(axisYName);
                values.Add(y);
            }

            if (Writer.CanWrite() || z != currentZ)
            {
                letters.Add(axisZName);
                values.Add(z);
            }

            letters.Add('I');
            letters.Add('J');
            if (Writer.IsSupported())
            {
                i = Math.Round(centerX - startX, Writer.GetPrecision());
                j = Math.Round(centerY - startY, Writer.GetPrecision());
            }
            else
            {
                i = Math.Round(centerX, Writer.GetPrecision());
                j = Math.Round(centerY, Writer.GetPrecision());
            }

            values.Add(i);
            values.Add(j);
            string result = StringDecoder.DecryptString4(1188681552);
            if (letters.Count > 0)
            {
                result = Writer.BuildCaptionChars(letters.ToArray(), values.ToArray());
            }
            else
            {
                result = StringDecoder.DecodeString(1390533207);
            }

            currentX = x;
            currentY = y;
            currentZ = z;
            offsetX = i;
            offsetY = j;
            return result;
        }

        /// <summary>
        /// Writes only a Z word, with no rounding: the comparison is exact, and an unchanged height
        /// gives a fixed StringDecoder value.
        /// </summary>
        private string FormatZ(double z)
        {
            if (currentZ == z)
            {
                return StringDecoder.DecodeText(1401822842);
            }

            currentZ = z;
            return Writer.BuildFromChars(new char[] { axisZName }, new double[] { z });
        }

        /// <summary>
        /// Every retract in the class goes through here to the elapsedTime height.
        /// </summary>
        private string FormatSafeZ()
        {
            return FormatZ(elapsedTime);
        }

        /// <summary>
        /// Queues a feed word for the start of the next flushed text when the value differs from
        /// the last one. For example, SetFeed(600) twice in a row emits once, until a tool change
        /// resets Depth.
        /// </summary>
        private void SetFeed(double value)
        {
            if (Depth != value)
            {
                PendingText = Writer.FormatScale(value);
                HasPendingText = true;
            }

            Depth = value;
        }

        /// <summary>
        /// Writes an A word with the rapid builder, skipping a value equal to the last A after
        /// rounding.
        /// </summary>
        public string FormatFeedX(double value)
        {
            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            double rounded = Math.Round(value, Writer.GetPrecision());
            if (rounded == lastX)
            {
                return StringDecoder.DecodeString2(417595552);
            }

            letters.Add('A');
            values.Add(rounded);
            lastX = rounded;
            return Writer.BuildFromChars(letters.ToArray(), values.ToArray());
        }

        /// <summary>
        /// A B word, remembered in lastY, with the same rules as the A word.
        /// </summary>
        public string FormatFeedY(double value)
        {
            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            double rounded = Math.Round(value, Writer.GetPrecision());
            if (rounded == lastY)
            {
                return StringDecoder.DecryptString3(871140242);
            }

            letters.Add('B');
            values.Add(rounded);
            lastY = rounded;
            return Writer.BuildFromChars(letters.ToArray(), values.ToArray());
        }

        /// <summary>
        /// A C word, remembered in lastZ, with the same rules as the A word.
        /// </summary>
        public string FormatFeedZ(double value)
        {
            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            double rounded = Math.Round(value, Writer.GetPrecision());
            if (rounded == lastZ)
            {
                return StringDecoder.DecodeString3(1596659218);
            }

            letters.Add('C');
            values.Add(rounded);
            lastZ = rounded;
            return Writer.BuildFromChars(letters.ToArray(), values.ToArray());
        }

        public string FormatRotation(double angle, double x, double y)
        {
            return FormatRotationXYZ(angle, x, y, currentZ);
        }

        /// <summary>
        /// Writes an A word and the linear axes in one rapid block, each only when changed after
        /// rounding. When nothing changes, a fixed StringDecoder value is returned and no position
        /// is updated.
        /// </summary>
        public string FormatRotationXYZ(double angle, double x, double y, double z)
        {
            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            double roundedX = Math.Round(x, Writer.GetPrecision());
            double roundedY = Math.Round(y, Writer.GetPrecision());
            double roundedZ = Math.Round(z, Writer.GetPrecision());
            double roundedAngle = Math.Round(angle, Writer.GetPrecision());
            if (roundedAngle != lastX)
            {
                letters.Add('A');
                values.Add(roundedAngle);
                lastX = roundedAngle;
            }

            if (roundedX != currentX)
            {
                letters.Add(axisXName);
                values.Add(roundedX);
                currentX = roundedX;
            }

            if (roundedY != currentY)
            {
                letters.Add(axisYName);
                values.Add(roundedY);
                currentY = roundedY;
            }

            if (roundedZ != currentZ)
            {
                letters.Add(axisZName);
                values.Add(roundedZ);
                currentZ = roundedZ;
            }

            if (letters.Count > 0)
            {
                return Writer.BuildFromChars(letters.ToArray(), values.ToArray());
            }

            return StringDecoder.DecryptString3(871140242);
        }

        /// <summary>
        /// The same as FormatFeedX but built with BuildLabelChars, the feed-move builder; both
        /// share lastX, so each suppresses a repeat of the other's value.
        /// </summary>
        public string FormatDrillX(double value)
        {
            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            double rounded = Math.Round(value, Writer.GetPrecision());
            if (rounded == lastX)
            {
                return StringDecoder.DecodeText(1401822842);
            }

            letters.Add('A');
            values.Add(rounded);
            lastX = rounded;
            return Writer.BuildLabelChars(letters.ToArray(), values.ToArray());
        }

        public string FormatDrillY(double value)
        {
            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            double rounded = Math.Round(value, Writer.GetPrecision());
            if (rounded == lastY)
            {
                return StringDecoder.ResolveCachedString(1265196957);
            }

            letters.Add('B');
            values.Add(rounded);
            lastY = rounded;
            return Writer.BuildLabelChars(letters.ToArray(), values.ToArray());
        }

        public string FormatDrillZ(double value)
        {
            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            double rounded = Math.Round(value, Writer.GetPrecision());
            if (rounded == lastZ)
            {
                return StringDecoder.DecodeString(1390533207);
            }

            letters.Add('C');
            values.Add(rounded);
            lastZ = rounded;
            return Writer.BuildLabelChars(letters.ToArray(), values.ToArray());
        }

        public string FormatTapping(double angle, double x, double y)
        {
            return FormatBoring(angle, x, y, currentZ);
        }

        /// <summary>
        /// The same logic as FormatRotationXYZ, but built with BuildLabelChars.
        /// </summary>
        public string FormatBoring(double angle, double x, double y, double z)
        {
            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            double roundedX = Math.Round(x, Writer.GetPrecision());
            double roundedY = Math.Round(y, Writer.GetPrecision());
            double roundedZ = Math.Round(z, Writer.GetPrecision());
            double roundedAngle = Math.Round(angle, Writer.GetPrecision());
            if (roundedAngle != lastX)
            {
                letters.Add('A');
                values.Add(roundedAngle);
                lastX = roundedAngle;
            }

            if (roundedX != currentX)
            {
                letters.Add(axisXName);
                values.Add(roundedX);
                currentX = roundedX;
            }

            if (roundedY != currentY)
            {
                letters.Add(axisYName);
                values.Add(roundedY);
                currentY = roundedY;
            }

            if (roundedZ != currentZ)
            {
                letters.Add(axisZName);
                values.Add(roundedZ);
                currentZ = roundedZ;
            }

            if (letters.Count > 0)
            {
                return Writer.BuildLabelChars(letters.ToArray(), values.ToArray());
            }

            return StringDecoder.ResolveCachedString(1265196957);
        }

        /// <summary>
        /// These rapid-move helpers go through FormatRapid with the current position for any
        /// coordinate not passed in. Being public, they can be driven through the PostInterface
        /// that wraps this writer.
        /// </summary>
        public void MoveZ(double x)
        {
            Append(FormatRapid(x, currentY, currentZ));
        }

        public void MoveY(double y)
        {
            Append(FormatRapid(currentX, y, currentZ));
        }

        public void MoveXY(double x, double y)
        {
            Append(FormatRapid(x, y, currentZ));
        }

        public void MoveXYZ(double x, double y, double z)
        {
            Append(FormatRapid(x, y, z));
        }

        public void MoveZOnly(double z)
        {
            Append(FormatRapid(currentX, currentY, z));
        }

        /// <summary>
        /// Feed-move helpers: the same as the rapid ones, but through FormatLinear.
        /// </summary>
        public void PlungeX(double x)
        {
            Append(FormatLinear(x, currentY, currentZ));
        }

        public void PlungeY(double y)
        {
            Append(FormatLinear(currentX, y, currentZ));
        }

        public void PlungeXY(double x, double y)
        {
            Append(FormatLinear(x, y, currentZ));
        }

        public void PlungeXYZ(double x, double y, double z)
        {
            Append(FormatLinear(x, y, z));
        }

        public void PlungeZ(double z)
        {
            Append(FormatLinear(currentX, currentY, z));
        }

        /// <summary>
        /// Retracts to the safe height; nothing is written when the tool is already there.
        /// </summary>
        public void EmitCurrentZ()
        {
            Append(FormatSafeZ());
        }

        public void EmitDepthLine(double value)
        {
            Append(FormatFeedX(value));
        }

        public void EmitFeedY(double value)
        {
            Append(FormatFeedY(value));
        }

        public void EmitFeedZ(double value)
        {
            Append(FormatFeedZ(value));
        }

        public void EmitRotation(double angle, double x, double y)
        {
            Append(FormatRotation(angle, x, y));
        }

        public void EmitRotationXYZ(double angle, double x, double y, double z)
        {
            Append(FormatRotationXYZ(angle, x, y, z));
        }

        public void EmitDrillX(double value)
        {
            Append(FormatDrillX(value));
        }

        public void EmitDrillY(double value)
        {
            Append(FormatDrillY(value));
        }

        public void EmitDrillZ(double value)
        {
            Append(FormatDrillZ(value));
        }

        public void EmitTapping(double angle, double x, double y)
        {
            Append(FormatTapping(angle, x, y));
        }

        public void EmitBoring(double angle, double x, double y, double z)
        {
            Append(FormatBoring(angle, x, y, z));
        }

        /// <summary>
        /// The arguments come in the order start, centre, end, while the Format method takes start,
        /// end, centre. Both ends use the current Z, so the arc stays at the current height.
        /// </summary>
        public void ArcClockwise(double startX, double startY, double centerX, double centerY, double endX, double endY)
        {
            Append(FormatArcClockwise(startX, startY, currentZ, endX, endY, currentZ, centerX, centerY));
        }

        public void ArcCounterClockwise(double startX, double startY, double centerX, double centerY, double endX, double endY)
        {
            Append(FormatArcCounterClockwise(startX, startY, currentZ, endX, endY, currentZ, centerX, centerY));
        }

        /// <summary>
        /// Text passed here goes in as it is, with no comment formatting.
        /// </summary>
        public void EmitProgramName(string text)
        {
            Append(text);
        }

        public void EmitClearance(double value)
        {
            Append(Writer.FormatNumber(value));
        }

        /// <summary>
        /// IsMetric and IsImperial can both be false for a unit that is neither millimetre nor
        /// inch.
        /// </summary>
        public bool IsMetric
        {
            get
            {
                return Operation.GetUnits() == TORVITRO.GraphicsUnit.Millimeter;
            }
        }

        public bool IsImperial
        {
            get
            {
                return Operation.GetUnits() == TORVITRO.GraphicsUnit.Inch;
            }
        }

        /// <summary>
        /// The display colour of the operation most recently started by WriteOperation.
        /// </summary>
        public System.Windows.Media.Color Color
        {
            get
            {
                return color;
            }
        }

        public void EmitFile(string text)
        {
            Append(Writer.FormatText(text));
        }

        /// <summary>
        /// These methods each append one fixed writer string and change no position or feed state.
        /// </summary>
        public void EmitRapid()
        {
            Append(Writer.GetHeader());
        }

        public void EmitLinear()
        {
            Append(Writer.GetFooter());
        }

        public void EmitCoolantOn()
        {
            Append(Writer.GetTooltip());
        }

        public void EmitCoolantOff()
        {
            Append(Writer.GetRevision());
        }

        public void EmitSpindleOn()
        {
            Append(Writer.GetVersion());
        }

        public void EmitSpindleOff()
        {
            Append(Writer.GetAuthor());
        }

        public void EmitDwell()
        {
            Append(Writer.GetSection());
        }

        public void EmitToolChange()
        {
            Append(Writer.GetOrigin());
        }

        public void EmitHome()
        {
            Append(Writer.GetSource());
        }

        public void EmitPause()
        {
            Append(Writer.GetWarning());
        }

        public void EmitEnd()
        {
            Append(Writer.GetStatus());
        }

        public void EmitComment()
        {
            Append(Writer.GetMode());
        }

        public void EmitUnits()
        {
            Append(Writer.GetKind());
        }

        public void EmitAbsolute()
        {
            Append(Writer.GetCategory());
        }

        public void EmitIncremental()
        {
            Append(Writer.GetGroup());
        }

        public void EmitPlane()
        {
            Append(Writer.GetRegion());
        }

        public void EmitFeedRate()
        {
            Append(Writer.GetLocale());
        }

        public void EmitSpindleSpeed()
        {
            Append(Writer.GetCulture());
        }

        /// <summary>
        /// Writes a feed word at once, unlike SetFeed, which only queues it and skips repeats.
        /// </summary>
        public void EmitDepthValue(double value)
        {
            Append(Writer.FormatScale(value));
        }

        /// <summary>
        /// Ends the current line through NewLine, which also counts toward lineCount.
        /// </summary>
        public void EmitStart()
        {
            NewLine();
        }

        public void EmitPosition(int first, int second)
        {
            Append(Writer.FormatRange(first, second));
        }

        public void EmitStop()
        {
            Append(Writer.GetTarget());
        }

        public void EmitRetract()
        {
            Append(Writer.GetAlias());
        }

        /// <summary>
        /// Both keys are ignored; the element's own resource dictionary is returned.
        /// </summary>
        internal static System.Windows.ResourceDictionary GetResources(System.Windows.FrameworkElement element, int key1, int key2)
        {
            return element.Resources;
        }

        // The three below take no argument and give nothing back; like the other such helpers of the
        // program (Initializer) they let the dispatcher run what is pending.
        internal static void EndScriptCall(int key1, int key2)
        {
            Initializer.DoEvents();
        }

        internal static void Refresh(int key1, int key2)
        {
            Initializer.DoEvents();
        }

        internal static void Synchronize(int key1, int key2)
        {
            Initializer.DoEvents();
        }

        /// <summary>
        /// The operation's LeadIn() value, as stored by WriteOperation.
        /// </summary>
        public double PlungeRate
        {
            get { return PlungeFeed; }
        }
    }
}
