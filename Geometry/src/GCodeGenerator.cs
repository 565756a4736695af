/*
 * Converts the visible CAM toolpaths of a DrawingDocument into a machine program on a background
 * worker, formatting every word through a LanguageProvider. Start runs Generate, which writes a
 * header, walks each toolpath through ProcessToolpath, ProcessShape, CutShape or CutLayers and
 * CutContour down to EmitEdge, writes a footer, saves the text and may launch a post-process
 * command. All text passes through AppendGCode into a line buffer and the output builder. The
 * minX/minY/minZ and lastX/lastY/lastZ fields hold the last written position, so moves emit only
 * changed axes. A Python post script reaches the same buffer and position state through the public
 * Rapid, Feed and Emit methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Geometry
{
    /// <summary>
    /// The worker thread running Generate and the callers of Start, Pause and Resume share state
    /// through the plain fields isPaused, isRunningPass and isWorkerActive; no lock is taken around
    /// them.
    /// </summary>
    public class GCodeGenerator
    {
        /// <summary>
        /// Set only through SetCancelToken; AppendGCode, Generate and the cutting loops call
        /// IsLicensed on it with no null check, so it has to be assigned before Start.
        /// </summary>
        private LicenseChecker licenseChecker;

        /// <summary>
        /// A new BackgroundWorker is created on each Start that finds no active worker; Generate is
        /// its only DoWork handler.
        /// </summary>
        protected BackgroundWorker worker;
        /// <summary>
        /// Finished text; FlushLine appends the current line buffer here and Generate turns it into
        /// the program string once all toolpaths are done.
        /// </summary>
        protected StringBuilder output;
        /// <summary>
        /// Line currently under construction; FlushLine moves it into output and resets it to the
        /// same decoded marker string the constructor starts it with.
        /// </summary>
        protected string gCode;
        /// <summary>
        /// Set by SetFeed when the feed changes; FlushLine puts pendingLine in front of the next
        /// flushed text and then clears this flag.
        /// </summary>
        protected bool hasPendingLine;
        protected string pendingLine;

        protected DrawingDocument job;
        protected LanguageProvider writer;

        // Post Interface
        protected TORVITRO.Post.Script.PostScriptInterface postInterface;
        /// <summary>
        /// Script engine shared with the writer and with every ScriptFunction used by
        /// FormatCommand; the constructor exposes postInterface to it as a script variable.
        /// </summary>
        protected TORVITRO.Script.Script script;

        /// <summary>
        /// Last X, Y and Z written to the program. double.MinValue means unknown, which makes the
        /// next move write every axis; the move builders compare rounded targets against these and
        /// overwrite them after each emitted move.
        /// </summary>
        protected double minX;
        protected double minY;
        protected double minZ;
        protected double maxA;
        protected double maxB;
        protected double maxC;

        /// <summary>
        /// Last rotary values written for the A, B and C words by the FormatFeed, FormatRetract,
        /// FormatSpeed and FormatDepth builders; double.MinValue forces the next one to be written.
        /// </summary>
        protected double lastX;
        protected double lastY;
        protected double lastZ;

        /// <summary>
        /// Axis letters come from the job, so every coordinate word uses the job's letters rather
        /// than fixed X, Y and Z.
        /// </summary>
        protected char xAxisLetter;
        protected char yAxisLetter;
        protected char zAxisLetter;

        /// <summary>
        /// topZ is where a toolpath starts cutting, the larger of its Offset and RetractHeight.
        /// </summary>
        protected double topZ;
        /// <summary>
        /// Z of the pass being cut; CutShape and CutLayers step it from topZ down by stepDown and
        /// clamp it at bottomZ.
        /// </summary>
        protected double depth;
        /// <summary>
        /// Z reached by the previous pass; CutContour uses it to decide where to plunge from and
        /// how high to lift before repositioning.
        /// </summary>
        protected double previousDepth;
        protected double stepDown;
        /// <summary>
        /// Final cutting depth of the toolpath: the smallest shape depth when every shape can
        /// render, otherwise the toolpath's RetractHeight.
        /// </summary>
        protected double bottomZ;
        protected double feedRate;
        protected double plungeRate;
        /// <summary>
        /// Last feed passed to SetFeed; starts at double.MinValue so the first SetFeed always
        /// queues a feed word.
        /// </summary>
        protected double currentFeed;
        protected double angle;
        /// <summary>
        /// Retract height read from settings with a default of 5; Generate adds the stock Z to it
        /// when the job does not use absolute heights.
        /// </summary>
        protected double safeZ;

        /// <summary>
        /// Order number of the tool in use; -1 makes the first toolpath always write its tool line.
        /// </summary>
        protected int currentOperationId;
        /// <summary>
        /// Cleared by Pause; every cutting loop checks it, so clearing it ends generation at the
        /// next check.
        /// </summary>
        protected bool isRunningPass;
        protected bool isWorkerActive;
        /// <summary>
        /// While true, EmitEdge blocks in WaitWhilePaused; Resume sets it, Start and Pause clear
        /// it.
        /// </summary>
        protected bool isPaused;

        /// <summary>
        /// Clearance added above a target before plunging: 1 in metric jobs and 0.03937007874015748
        /// in inch jobs, which is 1/25.4, so both mean one millimetre.
        /// </summary>
        protected double unitClearance;
        protected double dwell;
        /// <summary>
        /// When true, repositioning rapids down to just above the cut after crossing at safeZ; the
        /// setting read depends on whether the job uses absolute heights.
        /// </summary>
        protected bool rapidToClearance;

        protected ItemCollection2 toolLibrary;
        protected CamOperation currentTool;
        /// <summary>
        /// Last shape cut; the drilling code in CutShape checks its model and drill operation to
        /// decide whether to retract before the first hole.
        /// </summary>
        protected Shape3D previousShape;

        /// <summary>
        /// True when the next AppendGCode text starts a new line; updated at the end of every
        /// AppendGCode call.
        /// </summary>
        private bool atLineStart;
        private string outputFile;
        private System.Windows.Media.Color color;
        /// <summary>
        /// Lowest Z reached by the edges of the current pass; reset to double.MaxValue before each
        /// pass and lowered by CutContour and EmitEdge.
        /// </summary>
        private double lowestZ;
        /// <summary>
        /// Incremented by every EndLine; Generate resets it to zero, and without a license the
        /// loops stop once it passes 150.
        /// </summary>
        private int lineCount;
        /// <summary>
        /// Set by ProcessShape to the writer's file extension joined with the shape name.
        /// </summary>
        private string currentLabel;
        /// <summary>
        /// When true, ProcessToolpath leaves out its spindle start and stop lines.
        /// </summary>
        private bool skipOutput;
        /// <summary>
        /// Cached from writer.IsSupported in the constructor; Generate returns at once when it is
        /// false.
        /// </summary>
        private bool isSupported;

        public bool ReadWorkerActive()
        {
            return this.isWorkerActive;
        }

        public double ReadMinX()
        {
            return this.minX;
        }

        public void WriteMinX(double value)
        {
            this.minX = value;
        }

        public double ReadMinY()
        {
            return this.minY;
        }

        public void WriteMinY(double value)
        {
            this.minY = value;
        }

        public double ReadMinZ()
        {
            return this.minZ;
        }

        public void WriteMinZ(double value)
        {
            this.minZ = value;
        }

        public double ReadLastX()
        {
            return this.lastX;
        }

        public void WriteLastX(double value)
        {
            this.lastX = value;
        }

        public double ReadLastY()
        {
            return this.lastY;
        }

        public void WriteLastY(double value)
        {
            this.lastY = value;
        }

        public double ReadLastZ()
        {
            return this.lastZ;
        }

        public void WriteLastZ(double value)
        {
            this.lastZ = value;
        }

        /// <summary>
        /// These alias accessors read and write the same minX, minY and minZ fields as ReadMinX
        /// through WriteMinZ above.
        /// </summary>
        public double ReadMinXAlias()
        {
            return this.minX;
        }

        public void WriteMinXAlias(double value)
        {
            this.minX = value;
        }

        public double ReadMinYAlias()
        {
            return this.minY;
        }

        public void WriteMinYAlias(double value)
        {
            this.minY = value;
        }

        public double ReadMinZAlias()
        {
            return this.minZ;
        }

        public void WriteMinZAlias(double value)
        {
            this.minZ = value;
        }

        public double ReadMaxA()
        {
            return this.maxA;
        }

        public void WriteMaxA(double value)
        {
            this.maxA = value;
        }

        public double ReadMaxB()
        {
            return this.maxB;
        }

        public void WriteMaxB(double value)
        {
            this.maxB = value;
        }

        public double ReadMaxC()
        {
            return this.maxC;
        }

        public void WriteMaxC(double value)
        {
            this.maxC = value;
        }

        /// <summary>
        /// Returns feedRate, which ProcessToolpath sets from the toolpath and ProcessShape replaces
        /// from the shape's canvas.
        /// </summary>
        public double ReadUnitIsMetric()
        {
            return this.feedRate;
        }

        /// <summary>
        /// Returns plungeRate, which equals feedRate when the toolpath's plunge rate is zero.
        /// </summary>
        public double ReadCurrentDepth()
        {
            return this.plungeRate;
        }

        /// <summary>
        /// Returns safeZ, including the stock Z offset once Generate has added it.
        /// </summary>
        public double ReadFeedRate()
        {
            return this.safeZ;
        }

        /// <summary>
        /// Returns the label ProcessShape built for the shape being cut; null until the first
        /// shape.
        /// </summary>
        public string ReadUnitLabel()
        {
            return this.currentLabel;
        }

        public CamOperation ReadCurrentOperation()
        {
            return this.currentTool;
        }

        /// <summary>
        /// Lets a caller suppress the spindle start and stop lines that ProcessToolpath writes for
        /// each toolpath.
        /// </summary>
        public void WriteSkipOutput(bool value)
        {
            this.skipOutput = value;
        }

        /// <summary>
        /// Reads the axis letters from the job, puts every position and feed field at its unknown
        /// sentinel, and wires the script engine before asking the writer whether it is supported.
        /// writer.Script is assigned before writer.IsSupported runs, so that check sees the engine
        /// that carries postInterface.
        /// </summary>
        public GCodeGenerator(DrawingDocument job, LanguageProvider writer, ItemCollection2 toolLibrary)
        {
            this.output = new StringBuilder();
            this.gCode = StringDecoder.DecodeString5(1434660460);
            this.job = job;
            this.writer = writer;
            this.toolLibrary = toolLibrary;
            this.xAxisLetter = job.GetXAxisLetter();
            this.yAxisLetter = job.GetYAxisLetter();
            this.zAxisLetter = job.GetZAxisLetter();
            // double.MinValue is the unknown-position sentinel; no real coordinate equals it, so
            // the first move writes every axis.
            this.minX = double.MinValue;
            this.minY = double.MinValue;
            this.minZ = double.MinValue;
            this.lastX = double.MinValue;
            this.lastY = double.MinValue;
            this.lastZ = double.MinValue;
            this.currentFeed = double.MinValue;
            this.currentOperationId = -1;
            this.unitClearance = 1d;

            // Backslashes become forward slashes before the folder is embedded in the script
            // header text.
            string scriptFolder = string.Concat(AppInfo.GetApplicationFolder().Replace('\\', '/'), StringDecoder.DecryptString(1890624142));
            this.postInterface = new TORVITRO.Post.Script.PostScriptInterface(this);
            this.script = new TORVITRO.Script.PythonScript();
            // The post script reaches this generator only through postInterface, which wraps this
            // instance.
            this.script.SetVariable(StringDecoder.DecryptString(1890624143), this.postInterface);
            TORVITRO.Script.Script target = this.script;
            string header = string.Concat(new string[]
            {
                StringDecoder.DecodeString2(1906432883),
                scriptFolder,
                StringDecoder.DecodeString3(1540053966),
                AppInfo.GetModuleName(),
                StringDecoder.ResolveString(1017064773)
            });
            // The assembled header holds the script folder and the module name and is installed on
            // the script engine before the writer receives it.
            ResourceList.SetHeader(target, header, 106, 102);
            writer.Script = this.script;
            this.isSupported = writer.IsSupported();
            this.atLineStart = true;
            // Default retract height is 5 in job units when the setting is absent.
            this.safeZ = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString3(1540053967), 5d);
        }

        /// <summary>
        /// Busy-waits while isPaused is true; EmitEdge calls it between edges, so a pause takes
        /// effect before the next edge is written.
        /// </summary>
        private void WaitWhilePaused()
        {
            while (this.isPaused)
            {
                DelayHelper.Wait();
            }
        }

        private void AppendGCode(string text, bool newLine = true)
        {
            if (text == StringDecoder.DecodeString4(1467998781))
            {
                this.atLineStart = newLine;
                return;
            }

            if (this.atLineStart)
            {
                // The prompt text is added after every line-starting text and goes out in the same
                // flush.
                this.gCode = string.Concat(this.gCode, text, this.writer.GetPromptText());
                this.FlushLine();
            }

            if (newLine)
            {
                // EndLine counts the line and flushes the terminator, so each call with newLine
                // true adds one to lineCount.
                this.EndLine();
            }
            else if (this.licenseChecker.IsLicensed() || this.lineCount < 35)
            {
                this.gCode += text;
            }

            // Storing newLine here means the next call starts a fresh line exactly when this one
            // ended its line.
            this.atLineStart = newLine;
        }

        /// <summary>
        /// Example: after SetFeed(300) the next flush writes the writer's feed word for 300 and
        /// then the move text, in that order, and the flag is cleared so the word is written only
        /// once.
        /// </summary>
        private void FlushLine()
        {
            if (this.hasPendingLine)
                this.gCode = string.Concat(this.pendingLine, this.gCode);
            this.output.Append(this.gCode);
            this.gCode = StringDecoder.DecodeString4(1467998781);
            this.hasPendingLine = false;
        }

        /// <summary>
        /// Also called alone by Generate, ProcessToolpath and NewLine to write an empty line; each
        /// call still counts toward the line limit.
        /// </summary>
        private void EndLine()
        {
            this.lineCount++;
            this.gCode = string.Concat(this.gCode, StringDecoder.ResolveString(1017064930));
            this.FlushLine();
        }

        /// <summary>
        /// A second Start while the worker runs only clears isPaused and restarts the writer.
        /// isWorkerActive is set before RunWorkerAsync so a quick second call cannot start another
        /// worker; Generate's finally clears it again.
        /// </summary>
        public void Start()
        {
            if (this.isWorkerActive)
            {
                this.isPaused = false;
                this.writer.Restart();
                return;
            }

            this.worker = new BackgroundWorker();
            this.worker.DoWork += new DoWorkEventHandler(this.Generate);
            this.isWorkerActive = true;
            this.worker.RunWorkerAsync();
        }

        /// <summary>
        /// Stores the LicenseChecker used for the line limits; it must be called before Start
        /// because nothing else assigns that field.
        /// </summary>
        public void SetCancelToken(LicenseChecker value)
        {
            this.licenseChecker = value;
        }

        /// <summary>
        /// Worker body. Every return and every exception inside the outer try still reaches the
        /// finally, which clears isWorkerActive, clears the busy flag, shuts the writer down and
        /// logs the elapsed time.
        /// </summary>
        private void Generate(object sender, DoWorkEventArgs args)
        {
            DateTime startTime = DateTime.Now;
            try
            {
                try
                {
                    // An unsupported writer ends the run before anything is written; the finally
                    // block still runs.
                    if (!this.isSupported)
                        return;

                    string dateStamp = string.Concat(
                        DateTime.Now.ToShortDateString(),
                        StringDecoder.DecodeString(540082069),
                        DateTime.Now.ToString(StringDecoder.DecryptString2(687116092)));

                    // Clears the stop request and resets pause, pass and line count so every run
                    // starts from a clean state.
                    AppInfo.SetStopRequested(false);
                    Logger2.Log(new object[] { string.Concat(StringDecoder.DecodeString2(1906432882), this.writer.GetFileExtension(), StringDecoder.DecodeString4(1467998241)) });
                    this.isPaused = false;
                    this.isRunningPass = true;
                    this.lineCount = 0;

                    // The rapid-to-clearance setting is read under a different key for absolute
                    // and relative height jobs, both defaulting to true.
                    if (this.job.UsesAbsoluteHeights())
                        this.rapidToClearance = SettingsStore2.FieldAccessor.GetBool(StringDecoder.DecodeString6(224053718), true);
                    else
                        this.rapidToClearance = SettingsStore2.FieldAccessor.GetBool(StringDecoder.ResolveString(1017064772), true);

                    // Stock origin defaults to (0, 0, 0) and stock size to 100 by 100 by 10 when
                    // the settings are absent.
                    double stockX = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecryptString(1890623865), 0d);
                    double stockY = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString6(224053770), 0d);
                    double stockZ = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecryptString(1890624140), 0d);
                    double stockWidth = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.Decrypt(957505554), 100d);
                    double stockLength = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecodeString5(1434659942), 100d);
                    double stockHeight = SettingsStore2.FieldAccessor.GetDouble(StringDecoder.DecryptString2(687116095), 10d);

                    // Any stock dimension above 9999, for example a width of 10000, shows an
                    // error, logs it and ends the run before the stock is drawn or any program
                    // text exists.
                    if (stockWidth > 9999d || stockLength > 9999d || stockHeight > 9999d)
                    {
                        MessageBox.Show(
                            Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053960)),
                            Localizer.Creator.Translate(StringDecoder.DecryptString2(687115306)),
                            MessageBoxButton.OK,
                            MessageBoxImage.Hand);
                        Logger2.Log(new object[] { string.Concat(StringDecoder.DecryptString2(687116094), Localizer.Creator.Translate(StringDecoder.DecryptString2(687116081))) });
                        this.isWorkerActive = false;
                        AppInfo.SetBusy(false);
                        this.writer.Shutdown();
                        return;
                    }

                    // The stock box is drawn in the writer and the writer is initialized before
                    // the header is written.
                    this.writer.DrawPoint3D(new Point3D(stockX, stockY, stockZ), stockWidth, stockLength, stockHeight);
                    this.writer.Initialize();
                    // In relative height mode safeZ is measured from the stock origin; with safeZ
                    // 5 and stock Z 10 the retract height becomes 15.
                    if (!this.job.UsesAbsoluteHeights())
                        this.safeZ += stockZ;

                    // Header block: a terminator line, then comment lines with product name and
                    // version, the date stamp, a fixed line, the file extension, the stock size
                    // and the stock origin.
                    this.AppendGCode(this.writer.GetLineTerminator(), true);
                    this.AppendGCode(this.writer.FormatString(
                        Localizer.Creator.Translate(StringDecoder.DecodeString6(224053717)).Replace(
                            StringDecoder.DecodeString6(224054023),
                            string.Concat(AppInfo.GetProductName(), StringDecoder.DecodeString6(224054225), AppInfo.GetVersionText()))), true);
                    this.AppendGCode(this.writer.FormatString(dateStamp), true);
                    this.AppendGCode(this.writer.FormatString(StringDecoder.DecodeString5(1434659943)), true);
                    this.AppendGCode(this.writer.FormatString(string.Concat(StringDecoder.DecodeString6(224053716), this.writer.GetFileExtension())), true);
                    this.AppendGCode(this.writer.FormatString(string.Concat(new object[]
                    {
                        StringDecoder.DecodeString6(224053715), stockWidth,
                        StringDecoder.DecodeString6(224053714), stockLength,
                        StringDecoder.DecodeString6(224053713), stockHeight,
                        StringDecoder.DecodeString6(224054087)
                    })), true);
                    this.AppendGCode(this.writer.FormatString(string.Concat(new object[]
                    {
                        StringDecoder.DecodeString4(1467998240), stockX,
                        StringDecoder.Decrypt(957505549), stockY,
                        StringDecoder.DecodeString6(224053713), stockZ,
                        StringDecoder.DecodeString6(224054087)
                    })), true);
                    // Blank line between the header comments and the modal setup codes.
                    this.EndLine();

                    // Modal setup: distance mode, then working plane, with no plane line when the
                    // job's plane is none of the three cases, then units.
                    this.AppendGCode(this.job.IsAbsoluteMode() ? this.writer.GetSymbolD() : this.writer.GetSymbolE(), true);
                    switch (this.job.GetPlane())
                    {
                        case CoolingMode.XY:
                            this.AppendGCode(this.writer.GetSymbolF(), true);
                            break;
                        case CoolingMode.XZ:
                            this.AppendGCode(this.writer.GetSymbolG(), true);
                            break;
                        case CoolingMode.YZ:
                            this.AppendGCode(this.writer.GetSymbolH(), true);
                            break;
                    }

                    // Set together with the unit code so all later clearance moves use one
                    // millimetre in the job's units.
                    this.unitClearance = this.job.IsMetric() ? 1d : 0.03937007874015748;
                    this.AppendGCode(this.job.IsMetric() ? this.writer.GetSymbolJ() : this.writer.GetSymbolI(), true);
                    this.EndLine();
                    // Retract to safeZ and rapid to the home position before the first toolpath;
                    // with the position still unknown, both moves write all their axes.
                    this.AppendGCode(this.SafeZMove(), true);
                    Point3D home = this.job.GetHomePosition();
                    this.AppendGCode(this.RapidXY(home.X, home.Y), true);

                    // Hidden or empty toolpaths are skipped, and a cleared isRunningPass skips all
                    // later ones; without a license the loop stops after the toolpath that passed
                    // 150 lines.
                    foreach (Toolpath toolpath in this.job.GetCamSetup().GetToolpaths())
                    {
                        if (this.isRunningPass && toolpath.Visible && toolpath.Count > 0)
                            this.ProcessToolpath(toolpath);
                        if (!this.licenseChecker.IsLicensed() && this.lineCount > 150)
                            break;
                    }

                    // Footer: blank line, retract, rapid to home, then the writer's end symbol and
                    // tab text.
                    this.EndLine();
                    this.AppendGCode(this.SafeZMove(), true);
                    home = this.job.GetHomePosition();
                    this.AppendGCode(this.RapidXY(home.X, home.Y), true);
                    this.AppendGCode(this.writer.GetSymbolA(), true);
                    this.AppendGCode(this.writer.GetTabText(), true);

                    string program = this.output.ToString();
                    // While the text ends with the decoded suffix, two characters are removed per
                    // iteration.
                    while (program.EndsWith(StringDecoder.DecryptString(1890623659)))
                    {
                        program = program.Remove(program.Length - 2, 2);
                    }

                    // Without a license the saved program becomes four formatted notice lines
                    // followed by at most the first 35 lines of the generated text; a 200-line
                    // program yields 39 lines.
                    if (!this.licenseChecker.IsLicensed())
                    {
                        string[] lines = program.Split(new string[] { StringDecoder.DecodeString2(1906432626) }, StringSplitOptions.None);
                        program = StringDecoder.DecodeString4(1467998781);
                        program = string.Concat(program, this.writer.FormatString(StringDecoder.DecodeString5(1434659936)), StringDecoder.DecodeString5(1434660461));
                        program = string.Concat(program, this.writer.FormatString(StringDecoder.DecodeString5(1434659937)), StringDecoder.DecodeString5(1434660461));
                        program = string.Concat(program, this.writer.FormatString(StringDecoder.DecodeString5(1434659938)), StringDecoder.DecodeString5(1434660461));
                        program = string.Concat(program, this.writer.FormatString(StringDecoder.DecodeString5(1434659939)), StringDecoder.DecodeString5(1434660461));
                        for (int i = 0; i < 35 && i < lines.Length; i++)
                        {
                            program = string.Concat(program, lines[i], StringDecoder.Decrypt(957506329));
                        }
                    }

                    // Only interactive writers save a file. The program is first written under the
                    // settings folder, whose default lies in the data folder, and that path is
                    // stored on the job.
                    if (this.writer.SupportsInteractive())
                    {
                        string folder = SettingsStore2.FieldAccessor.GetString(
                            StringDecoder.ResolveString(1017064852),
                            (object)string.Concat(AppInfo.GetDataFolder(), StringDecoder.ResolveString(1017064855)));
                        FileHelper.EnsureFolder(folder);
                        try
                        {
                            this.outputFile = string.Concat(folder, StringDecoder.DecodeString4(1467998239), this.writer.GetFileExtension());
                            File.WriteAllText(this.outputFile, program, this.writer.GetEncoding());
                            Logger2.Log(new object[] { string.Concat(StringDecoder.DecryptString2(687116080), this.outputFile, StringDecoder.ResolveString(1017064652)) });
                            this.job.SetOutputFile(this.outputFile);
                            this.job.SetOutputFolder(PathHelper2.GetFolder(this.outputFile));
                        }
                        catch (Exception writeError)
                        {
                            Logger2.Log(new object[] { string.Concat(StringDecoder.DecodeString2(1906432141), writeError.Message) });
                        }

                        // If the job's output folder cannot be created, the error is logged and
                        // the job's folder falls back to the folder of the file just written.
                        bool folderReady = true;
                        if (!Directory.Exists(this.job.GetOutputFolder()))
                        {
                            try
                            {
                                Directory.CreateDirectory(this.job.GetOutputFolder());
                            }
                            catch
                            {
                                Logger2.Log(new object[]
                                {
                                    string.Concat(StringDecoder.Decrypt(957505548),
                                        Localizer.Creator.Translate(StringDecoder.Decrypt(957505551)).Replace(StringDecoder.Decrypt(957506259), this.job.GetOutputFolder()))
                                });
                                Logger2.Log(new object[]
                                {
                                    string.Concat(StringDecoder.DecodeString2(1906432141),
                                        Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432140)).Replace(StringDecoder.DecodeString2(1906432585), PathHelper2.GetFolder(this.outputFile)))
                                });
                                this.job.SetOutputFolder(PathHelper2.GetFolder(this.outputFile));
                                folderReady = false;
                            }
                        }

                        // The copy target is the job's output folder when it exists or was
                        // created, otherwise the settings folder, which is created here if needed.
                        if (folderReady)
                        {
                            folder = this.job.GetOutputFolder();
                        }
                        else if (!Directory.Exists(folder))
                        {
                            try
                            {
                                Directory.CreateDirectory(folder);
                            }
                            catch
                            {
                                MessageBox.Show(
                                    Localizer.Creator.Translate(StringDecoder.Decrypt(957505551)).Replace(StringDecoder.Decrypt(957506259), folder),
                                    Localizer.Creator.Translate(StringDecoder.DecodeString3(1540053250)),
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Hand);
                            }
                        }

                        // The file is copied to a name built from the document's base name and the
                        // writer's extension, and the first file is deleted; this step needs a
                        // non-empty document path.
                        if (Directory.Exists(folder) && this.job.GetDocumentPath().Length > 0)
                        {
                            string targetFile = string.Concat(new string[]
                            {
                                folder,
                                StringDecoder.DecodeString6(224054039),
                                PathHelper2.GetBaseName(this.job.GetDocumentPath()),
                                StringDecoder.DecodeString(540081945),
                                this.writer.GetFileExtension()
                            });
                            Logger2.Log(new object[] { string.Concat(StringDecoder.DecodeString6(224053712), targetFile) });
                            try
                            {
                                // Copy then delete, so a failed copy leaves the first file and the
                                // job's output file unchanged.
                                File.Copy(this.outputFile, targetFile, true);
                                File.Delete(this.outputFile);
                                this.outputFile = targetFile;
                                this.job.SetOutputFile(targetFile);
                            }
                            catch
                            {
                                MessageBox.Show(
                                    Localizer.Creator.Translate(StringDecoder.ResolveString(1017064775)).Replace(StringDecoder.ResolveString(1017064558), targetFile),
                                    Localizer.Creator.Translate(StringDecoder.Decrypt(957506264)),
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Hand);
                            }
                        }
                    }

                    Logger2.Log(new object[] { string.Concat(StringDecoder.DecryptString2(687116094), (object)this.lineCount, StringDecoder.DecodeString(540081587)) });

                    // A post command is run only when one is set and differs from the decoded
                    // empty marker; placeholders in it are replaced with the document path and the
                    // post argument.
                    if (this.job.GetPostCommand() != null && this.job.GetPostCommand() != StringDecoder.ResolveString(1017064632))
                    {
                        string command = this.job.GetPostCommand();
                        command = command.Replace(StringDecoder.ResolveString(1017064774), this.job.GetDocumentPath());
                        command = command.Replace(StringDecoder.DecodeString(540081586), this.job.GetPostArgument());
                        string arguments = StringDecoder.DecodeString4(1467998781);
                        // When the command begins with the decoded prefix, that first character is
                        // removed, arguments become the trimmed text after a separator, and the
                        // command is rebuilt between prefix and delimiter; otherwise it is cut at
                        // a separator into command and arguments.
                        if (command.StartsWith(StringDecoder.Decrypt(957505550)))
                        {
                            command = PathHelper2.RemoveFirstChar(command);
                            arguments = PathHelper2.TextAfter(command, StringDecoder.ResolveString(1017064777)).Trim();
                            command = StringDecoder.Decrypt(957505550) + PathHelper2.TextBefore(command, StringDecoder.DecodeString3(1540053961)) + StringDecoder.DecodeString3(1540053961);
                        }
                        else
                        {
                            arguments = PathHelper2.TextAfter(command, StringDecoder.ResolveString(1017064589));
                            command = PathHelper2.TextBefore(command, StringDecoder.DecodeString3(1540053488));
                        }

                        try
                        {
                            // A failure to start the process is logged together with the unedited
                            // post command for comparison.
                            Process.Start(command, arguments);
                            Logger2.Log(new object[] { StringDecoder.Decrypt(957505545) + command });
                        }
                        catch (Exception startError)
                        {
                            Logger2.Log(new object[] { StringDecoder.DecodeString2(1906432143) + startError.Message });
                            Logger2.Log(new object[] { StringDecoder.DecodeString4(1467998238) + this.job.GetPostCommand() });
                        }
                    }
                }
                catch (Exception error)
                {
                    Logger2.Log(new object[] { StringDecoder.DecodeString3(1540053962) + error.Message });
                }
            }
            finally
            {
                this.isWorkerActive = false;
                AppInfo.SetBusy(false);
                this.writer.Shutdown();
                // Logs the minutes, seconds and milliseconds components of the run time;
                // TimeSpan.Minutes ignores whole hours.
                TimeSpan elapsed = DateTime.Now - startTime;
                Logger2.Log(new object[]
                {
                    string.Concat(new object[]
                    {
                        StringDecoder.DecodeString(540081585), elapsed.Minutes,
                        StringDecoder.ResolveString(1017064674), elapsed.Seconds,
                        StringDecoder.DecodeString(540081645), elapsed.Milliseconds
                    })
                });
            }
        }

        /// <summary>
        /// Clears isRunningPass so every loop leaves at its next check and clears isPaused so a
        /// blocked EmitEdge can continue, then blocks the caller, polling every 250 ms, until
        /// Generate's finally clears isWorkerActive. Returns at once when no worker is active.
        /// </summary>
        public void Pause()
        {
            this.isRunningPass = false;
            this.isPaused = false;
            this.writer.Restart();
            this.writer.Suspend();
            while (this.isWorkerActive)
            {
                ThreadHelper.Sleep(250);
            }
        }

        /// <summary>
        /// Only acts during a pass: setting isPaused makes the worker block in WaitWhilePaused at
        /// its next edge until Start or Pause clears it.
        /// </summary>
        public void Resume()
        {
            if (this.isRunningPass)
            {
                this.isPaused = true;
                this.writer.Flush();
            }
        }

        /// <summary>
        /// Sets the per-toolpath depths and feeds, writes the tool change, entry position, spindle
        /// and coolant codes, cuts each shape, then writes the closing codes. Example: Offset 2 and
        /// RetractHeight 0 give topZ 2 and, if any shape cannot render, bottomZ 0.
        /// </summary>
        private void ProcessToolpath(Toolpath toolpath)
        {
            this.topZ = Math.Max(toolpath.Offset, toolpath.RetractHeight);
            this.previousDepth = this.topZ;
            this.bottomZ = toolpath.RetractHeight;
            this.stepDown = toolpath.StepOver;
            this.feedRate = toolpath.FeedRate;
            this.plungeRate = toolpath.PlungeRate;
            // A plunge rate of zero falls back to the cutting feed.
            if (this.plungeRate == 0d)
                this.plungeRate = this.feedRate;
            this.angle = toolpath.Angle;
            this.dwell = toolpath.Dwell;
            this.color = toolpath.Color;
            this.EndLine();
            Logger2.Log(new object[] { string.Concat(StringDecoder.DecryptString2(687116083), toolpath.Name, StringDecoder.ResolveString(1017064652)) });
            this.AppendGCode(this.writer.FormatString(toolpath.Name), true);

            // toolChanged is decided before currentTool is replaced, comparing the old tool's
            // label with the catalog name the toolpath asks for.
            bool toolChanged = this.currentTool == null || this.currentTool.GetLabel() != toolpath.CatalogName;
            this.currentTool = this.toolLibrary.FindTool(toolpath.CatalogName);
            // A catalog name with no tool in the library leaves the toolpath with only its name
            // comment.
            if (this.currentTool == null)
                return;
            // A new tool or operation order writes the tool line and resets all position and feed
            // sentinels, so the first moves after the change write every axis and the feed again.
            if (toolChanged || this.currentTool.GetOrder() != this.currentOperationId)
            {
                this.currentOperationId = this.currentTool.GetOrder();
                this.AppendGCode(this.writer.FormatIntWithSuffix(this.currentOperationId, this.currentTool.GetLabel()), true);
                this.minX = double.MinValue;
                this.minY = double.MinValue;
                this.minZ = double.MinValue;
                this.lastX = double.MinValue;
                this.lastY = double.MinValue;
                this.lastZ = double.MinValue;
                this.currentFeed = double.MinValue;
            }

            // Plasma cutters get a step-down of 1 so the pass loop always has a non-zero step.
            if ((this.currentTool as MillCutter).GetShapeType() == TORVITRO.Cam.MillType.Plasma)
                this.stepDown = 1d;

            this.previousShape = null;
            // With a zero step-down the pass loops would never move depth toward bottomZ, so the
            // toolpath is reported and skipped.
            if (this.stepDown == 0d)
            {
                Logger2.Log(new object[]
                {
                    string.Concat(StringDecoder.DecodeString2(1906432142),
                        Localizer.Creator.Translate(StringDecoder.DecodeString2(1906432137)).Replace(StringDecoder.DecodeString2(1906432585), toolpath.Name))
                });
                MessageBox.Show(
                    Localizer.Creator.Translate(StringDecoder.DecodeString6(224053711)).Replace(StringDecoder.DecodeString6(224054023), toolpath.Name),
                    Localizer.Creator.Translate(StringDecoder.Decrypt(957506264)),
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                return;
            }

            // bottomZ becomes the smallest depth among the shapes only when every shape can
            // render; any non-renderable shape leaves it at RetractHeight. A shape reporting
            // double.MaxValue is remembered by name for the error below.
            bool allRenderable = true;
            double shapeDepth = double.MaxValue;
            string missingName = StringDecoder.DecryptString2(687115555);
            foreach (Shape3D shape in toolpath)
            {
                if (!shape.CanRender())
                {
                    allRenderable = false;
                    continue;
                }
                double depthOfShape = shape.GetDepth();
                shapeDepth = Math.Min(shapeDepth, depthOfShape);
                if (depthOfShape == double.MaxValue)
                    missingName = shape.GetName();
            }

            if (allRenderable)
                this.bottomZ = shapeDepth;

            // bottomZ stays double.MaxValue only when every shape rendered and every depth was
            // double.MaxValue; the toolpath is then reported with the last such shape's name and
            // skipped.
            if (this.bottomZ == double.MaxValue)
            {
                Logger2.Log(new object[]
                {
                    string.Concat(StringDecoder.DecodeString4(1467998237),
                        Localizer.Creator.Translate(StringDecoder.DecodeString4(1467998236)).Replace(StringDecoder.DecodeString4(1467998954), missingName))
                });
                MessageBox.Show(
                    Localizer.Creator.Translate(StringDecoder.Decrypt(957505544)).Replace(StringDecoder.Decrypt(957506259), missingName),
                    Localizer.Creator.Translate(StringDecoder.DecodeString5(1434660493)),
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                return;
            }

            this.AppendGCode(toolpath.ShowPath ? this.writer.GetSymbolC() : this.writer.GetSymbolB(), true);

            // The first shape's first pass, from topZ to max(bottomZ, topZ - stepDown), is
            // computed only to find its entry point. With topZ 0, stepDown 2 and bottomZ -5 that
            // pass spans 0 to -2, and the tool retracts and rapids above its first contour before
            // spindle and coolant start.
            if (toolpath.Count > 0)
            {
                Point3D entry = new Point3D();
                Shape3D first = toolpath[0];
                first.FlattenFacets();
                bool hasEntry = false;
                if (first.HasLayers())
                {
                    if (first.GetLayerCount() > 0)
                    {
                        List<Contour> layers = first.CreateLayersByCount(0, this.topZ, Math.Max(this.bottomZ, this.topZ - this.stepDown), toolpath.ZOffset, this.bottomZ);
                        if (layers.Count > 0 && layers[0].Count > 0)
                        {
                            entry = layers[0][0].StartPoint();
                            hasEntry = true;
                        }
                    }
                }
                else
                {
                    List<Contour> contours = first.Tessellate(this.topZ, Math.Max(this.bottomZ, this.topZ - this.stepDown), toolpath.ZOffset, this.bottomZ);
                    if (contours.Count > 0 && contours[0].Count > 0)
                    {
                        entry = contours[0][0].StartPoint();
                        hasEntry = true;
                    }
                }

                if (hasEntry)
                {
                    this.AppendGCode(this.SafeZMove(), true);
                    this.AppendGCode(this.RapidXY(entry.X, entry.Y), true);
                }
            }

            // A positive lead-in, coolant choice, spindle start unless skipOutput is set, and the
            // toolpath's primary script command precede the first cut.
            if (toolpath.LeadIn > 0d)
                this.AppendGCode(this.writer.FormatDoubleA(toolpath.LeadIn), true);

            if (toolpath.Cooling == TORVITRO.Cam.CoolingType.Flood)
                this.AppendGCode(this.writer.GetSymbolR(), true);
            else if (toolpath.Cooling == TORVITRO.Cam.CoolingType.Mist)
                this.AppendGCode(this.writer.GetSymbolQ(), true);

            if (!this.skipOutput)
                this.AppendGCode(toolpath.AutoRetract ? this.writer.GetHelpText() : this.writer.GetNameA(), true);

            this.AppendGCode(this.FormatCommand(toolpath.PrimaryKey, toolpath.PrimaryValues), true);

            // Each shape starts with previousDepth at topZ; the loop skips the rest once the pass
            // is cancelled and stops after the 150-line limit without a license.
            foreach (Shape3D shape in toolpath)
            {
                if (this.isRunningPass)
                {
                    this.previousDepth = this.topZ;
                    this.ProcessShape(shape);
                    if (!this.licenseChecker.IsLicensed() && this.lineCount > 150)
                        break;
                }
            }

            // Closing order: secondary script command, the writer's warning prefix, spindle stop
            // unless suppressed, and coolant stop whenever a coolant other than the default value
            // was chosen.
            this.AppendGCode(this.FormatCommand(toolpath.SecondaryKey, toolpath.SecondaryValues), true);
            this.AppendGCode(this.writer.GetWarningPrefix(), true);
            if (!this.skipOutput)
                this.AppendGCode(this.writer.GetNameB(), true);
            if (toolpath.Cooling != default(TORVITRO.Cam.CoolingType))
                this.AppendGCode(this.writer.GetSymbolS(), true);
        }

        /// <summary>
        /// Custom code shapes write only a comment and their script command and return without
        /// cutting, retracting or becoming previousShape. Other shapes get a roughing pass with the
        /// canvas feed and, when the canvas TopHeight is positive, a second finishing pass.
        /// </summary>
        private void ProcessShape(Shape3D shape)
        {
            this.currentLabel = string.Concat(this.writer.GetFileExtension(), StringDecoder.DecodeString4(1467999091), shape.GetName());
            Logger2.Log(new object[] { string.Concat(StringDecoder.DecodeString4(1467998235), shape.GetName(), StringDecoder.DecryptString2(687115649)) });

            if (shape.GetModel() == OperationKind.CustomCode)
            {
                this.AppendGCode(this.writer.FormatString(string.Concat(shape.GetName(), StringDecoder.DecryptString2(687116082), shape.GetNameKey(), StringDecoder.ResolveString(1017064652))), true);
                this.AppendGCode(this.FormatCommand(shape.GetNameKey(), shape.GetDataArray()), true);
                return;
            }

            this.AppendGCode(this.writer.FormatString(shape.GetName()), true);
            this.AppendGCode(this.FormatCommand(shape.GetNameKey(), shape.GetDataArray()), true);

            if (shape.HasLayers())
            {
                this.feedRate = shape.GetCanvas().FeedRate;
                this.CutLayers(shape, false);
                if (shape.GetCanvas().TopHeight > 0d)
                {
                    // The finishing pass switches feedRate to the canvas BottomHeight when that is
                    // positive; otherwise it keeps the roughing feed.
                    if (shape.GetCanvas().BottomHeight > 0d)
                        this.feedRate = shape.GetCanvas().BottomHeight;
                    this.CutLayers(shape, true);
                }
            }
            else
            {
                this.feedRate = shape.GetCanvas().FeedRate;
                this.CutShape(shape, false);
                if (shape.GetCanvas().TopHeight > 0d)
                {
                    if (shape.GetCanvas().BottomHeight > 0d)
                        this.feedRate = shape.GetCanvas().BottomHeight;
                    this.CutShape(shape, true);
                }
            }

            // Drill shapes are not retracted here, so the drilling code for the next shape can
            // decide from previousShape whether to lift before its first hole.
            this.AppendGCode(this.FormatCommand(shape.GetNameKey2(), shape.GetDataArray2()), true);
            shape.Reset();
            if (shape.GetModel() != OperationKind.Drill && shape.GetModel() != OperationKind.DrillPattern)
                this.AppendGCode(this.SafeZMove(), true);
            this.previousShape = shape;
        }

        /// <summary>
        /// Cuts one shape in passes from topZ down to bottomZ. With topZ 0, stepDown 2 and bottomZ
        /// -5 the passes run at -2, -4 and -5, since -6 is clamped to -5; the loop ends when depth
        /// reaches or passes bottomZ.
        /// </summary>
        private void CutShape(Shape3D shape, bool finishing)
        {
            bool done = false;
            double previous = this.topZ;
            this.depth = Math.Max(this.bottomZ, this.topZ - this.stepDown);
            double firstDepth = this.depth;
            bool cycleActive = false;
            bool positioned = false;

            // The finishing pass of a drill shape is skipped when its operation is the default
            // value, PeckDrilling, Manual, Target or Boring.
            if ((shape.GetModel() == OperationKind.Drill || shape.GetModel() == OperationKind.DrillPattern) && finishing)
            {
                TORVITRO.Cam.DrillOperation finishOperation = TORVITRO.Cam.DrillOperation.Drilling;
                if (shape.GetModel() == OperationKind.Drill)
                    finishOperation = (shape as DrillToolpath2).IsInitialized();
                if (shape.GetModel() == OperationKind.DrillPattern)
                    finishOperation = (shape as DrillToolpath).IsInitialized();
                if (finishOperation == default(TORVITRO.Cam.DrillOperation)
                    || finishOperation == TORVITRO.Cam.DrillOperation.PeckDrilling
                    || finishOperation == TORVITRO.Cam.DrillOperation.Manual
                    || finishOperation == TORVITRO.Cam.DrillOperation.Target
                    || finishOperation == TORVITRO.Cam.DrillOperation.Boring)
                    return;
            }

            shape.FlattenFacets();

            // Each iteration is one pass; clearing isRunningPass ends the loop after the current
            // pass.
            while (!done && this.isRunningPass)
            {
                ThreadHelper.Yield();
                // A finishing pass slices with CreateLayersByCount and a roughing pass with
                // Tessellate, both between the previous pass Z and this pass's depth.
                List<Contour> contours = finishing
                    ? shape.CreateLayersByCount(previous, this.depth, shape.GetCanvas().ZOffset, this.bottomZ)
                    : shape.Tessellate(previous, this.depth, shape.GetCanvas().ZOffset, this.bottomZ);

                // Empty contours are removed with i-- so the element moved into slot i is checked
                // too; the rest get short segments merged before cutting.
                for (int i = 0; i < contours.Count; i++)
                {
                    if (contours[i].Count == 0)
                        contours.RemoveAt(i--);
                    else
                        contours[i].MergeShortSegments();
                }

                // A pass with no contours writes drill cycles for drill shapes and nothing for
                // other shapes, while depth still steps down below.
                if (contours.Count == 0)
                {
                    if (shape.GetModel() == OperationKind.Drill || shape.GetModel() == OperationKind.DrillPattern)
                    {
                        List<Point3D> points = null;
                        TORVITRO.Cam.DrillOperation operation = TORVITRO.Cam.DrillOperation.Drilling;
                        double dwellTime = 0d;
                        if (shape.GetModel() == OperationKind.Drill)
                        {
                            points = (shape as DrillToolpath2).Reset();
                            operation = (shape as DrillToolpath2).IsInitialized();
                            dwellTime = (shape as DrillToolpath2).GetModel();
                        }
                        if (shape.GetModel() == OperationKind.DrillPattern)
                        {
                            points = (shape as DrillToolpath).GetDataArray2();
                            operation = (shape as DrillToolpath).IsInitialized();
                            dwellTime = (shape as DrillToolpath).GetModel();
                        }

                        foreach (Point3D point in points)
                        {
                            // Before the first hole the tool retracts to safeZ unless the previous
                            // shape was a Drill shape with the same operation; positioned then
                            // stays true for the rest of this call.
                            if (!cycleActive && !positioned)
                            {
                                if (this.previousShape == null || this.previousShape.GetModel() != OperationKind.Drill)
                                {
                                    this.AppendGCode(this.SafeZMove(), true);
                                }
                                else if (this.previousShape.GetModel() == OperationKind.Drill && ((DrillToolpath2)this.previousShape).IsInitialized() != operation)
                                {
                                    this.AppendGCode(this.SafeZMove(), true);
                                }
                                else if (this.previousShape.GetModel() == OperationKind.DrillPattern && ((DrillToolpath)this.previousShape).IsInitialized() != operation)
                                {
                                    this.AppendGCode(this.SafeZMove(), true);
                                }
                            }

                            if (operation == default(TORVITRO.Cam.DrillOperation))
                            {
                                this.SetFeed(this.plungeRate);
                                // AxisLetters is evaluated before AxisValues, so it compares
                                // against the old position while AxisValues then records the new
                                // one; swapping the two calls would drop every changed axis
                                // letter.
                                this.AppendGCode(this.writer.FormatCharsE(this.AxisLetters(point.X, point.Y, this.depth), this.AxisValues(point.X, point.Y, this.depth), this.dwell, this.angle), true);
                                cycleActive = true;
                            }
                            else if (operation == TORVITRO.Cam.DrillOperation.PeckDrilling)
                            {
                                // Peck drilling goes straight to bottomZ in one cycle with
                                // stepDown as the peck increment, and depth is set to bottomZ so
                                // the pass loop ends after this pass.
                                this.SetFeed(this.plungeRate);
                                this.AppendGCode(this.writer.FormatCharsF(this.AxisLetters(point.X, point.Y, this.bottomZ), this.AxisValues(point.X, point.Y, this.bottomZ), this.dwell, this.stepDown), true);
                                cycleActive = false;
                                this.depth = this.bottomZ;
                            }
                            else if (operation == TORVITRO.Cam.DrillOperation.Tapping)
                            {
                                this.SetFeed(this.plungeRate);
                                this.AppendGCode(this.writer.FormatCharsG(this.AxisLetters(point.X, point.Y, this.depth), this.AxisValues(point.X, point.Y, this.depth), this.dwell), true);
                                cycleActive = true;
                            }
                            else if (operation == TORVITRO.Cam.DrillOperation.Boring)
                            {
                                this.SetFeed(this.plungeRate);
                                this.AppendGCode(this.writer.FormatCharsH(this.AxisLetters(point.X, point.Y, this.depth), this.AxisValues(point.X, point.Y, this.depth), this.dwell, this.angle), true);
                                cycleActive = true;
                            }
                            else if (operation == TORVITRO.Cam.DrillOperation.Manual)
                            {
                                this.AppendGCode(this.RapidXY(point.X, point.Y), true);
                                this.AppendGCode(this.RapidZ(this.previousDepth + this.unitClearance), true);
                                this.SetFeed(this.plungeRate);
                                this.AppendGCode(this.FeedMove(this.minX, this.minY, this.depth), true);
                                if (dwellTime > 0d)
                                    this.AppendGCode(this.writer.FormatNumberA(dwellTime), true);
                                this.AppendGCode(this.RapidMove(this.minX, this.minY, this.dwell), true);
                                cycleActive = true;
                            }
                            else if (operation == TORVITRO.Cam.DrillOperation.Target)
                            {
                                // Target positions rapid to the point itself, first at the point's
                                // Z over the current XY when the shape's canvas flag is set.
                                if ((shape as DrillToolpath2).GetCanvas())
                                    this.AppendGCode(this.RapidMove(this.minX, this.minY, point.Z), true);
                                this.AppendGCode(this.RapidMove3D(point), true);
                                cycleActive = false;
                            }
                            positioned = true;
                        }
                    }
                }
                else
                {
                    // For IsActive shapes each contour is cut from its own start Z, and depth then
                    // follows lowestZ so the done test sees the deepest point reached.
                    double savedDepth = this.depth;
                    this.lowestZ = double.MaxValue;
                    foreach (Contour contour in contours)
                    {
                        if (shape.IsActive())
                            this.depth = contour[0].StartPoint().Z;
                        if (this.isRunningPass)
                            this.CutContour(contour, shape);
                        if (shape.IsActive())
                        {
                            this.depth = savedDepth;
                            this.depth = this.lowestZ;
                        }
                    }
                }

                // Within 1e-12 counts as reaching bottomZ so floating rounding cannot force an
                // extra pass. IsActive shapes also stop when the lowest point hit bottomZ or
                // stayed above the first pass depth.
                done = Math.Abs(this.depth - this.bottomZ) < 1e-12 || this.depth < this.bottomZ;
                if (shape.IsActive() && (this.lowestZ == this.bottomZ || this.lowestZ > firstDepth))
                    done = true;

                // The pass just cut becomes the starting Z of the next slice, then depth steps
                // down and is clamped so the last pass lands exactly on bottomZ.
                this.previousDepth = previous = this.depth;
                this.depth -= this.stepDown;
                if (this.depth < this.bottomZ)
                    this.depth = this.bottomZ;

                // Without a license, passing 150 lines ends the shape immediately.
                if (!this.licenseChecker.IsLicensed() && this.lineCount > 150)
                    return;
            }
        }

        /// <summary>
        /// Cuts a layered shape pass by pass: each pass slices every layer between the previous Z
        /// and passDepth. A layer count of zero ends at once; after each pass the shape's closing
        /// script command is written, and at the end the shape is reset, the tool retracted and the
        /// shape kept as previousShape.
        /// </summary>
        private void CutLayers(Shape3D shape, bool finishing)
        {
            bool done = false;
            double previous = this.topZ;
            this.depth = Math.Max(this.bottomZ, this.topZ - this.stepDown);
            shape.FlattenFacets();
            double passDepth = this.depth;

            while (!done && this.isRunningPass)
            {
                ThreadHelper.Yield();
                int layerCount = finishing ? shape.GetFinishLayerCount() : shape.GetLayerCount();
                if (layerCount == 0)
                    break;

                double savedDepth = this.depth;
                this.lowestZ = double.MaxValue;
                for (int layer = 0; layer < layerCount; layer++)
                {
                    List<Contour> contours = finishing
                        ? shape.CreateFinishLayers(layer, previous, passDepth, shape.GetCanvas().ZOffset, this.bottomZ)
                        : shape.CreateLayersByCount(layer, previous, passDepth, shape.GetCanvas().ZOffset, this.bottomZ);

                    foreach (Contour contour in contours)
                    {
                        // Empty contours are skipped here instead of being removed from the list
                        // as CutShape does.
                        if (contour.Count == 0)
                            continue;
                        contour.MergeShortSegments();
                        if (shape.IsActive())
                            this.depth = contour[0].StartPoint().Z;
                        if (this.isRunningPass)
                            this.CutContour(contour, shape);
                        if (shape.IsActive())
                        {
                            this.depth = savedDepth;
                            this.depth = this.lowestZ;
                        }
                        // This break leaves only the contour loop; the check after the pass stops
                        // the outer loop.
                        if (!this.licenseChecker.IsLicensed() && this.lineCount > 150)
                            break;
                    }
                }

                // The pass that was just cut at bottomZ ends the loop; the clamp below makes sure
                // the last passDepth equals bottomZ.
                done = Math.Abs(passDepth - this.bottomZ) < 1e-12;
                if (shape.IsActive() && (this.lowestZ == this.bottomZ || this.lowestZ > passDepth))
                    done = true;

                // passDepth follows depth so the next pass slices from this pass's Z down by one
                // step, clamped at bottomZ.
                this.previousDepth = previous = this.depth;
                this.depth = this.depth - this.stepDown;
                passDepth = this.depth;
                if (this.depth < this.bottomZ)
                {
                    this.depth = this.bottomZ;
                    passDepth = this.depth;
                }

                this.AppendGCode(this.FormatCommand(shape.GetNameKey2(), shape.GetDataArray2()), true);
                if (!this.licenseChecker.IsLicensed() && this.lineCount > 150)
                    break;
            }

            shape.Reset();
            this.AppendGCode(this.SafeZMove(), true);
            this.previousShape = shape;
        }

        /// <summary>
        /// Moves the tool from the last written position to the contour start, choosing between
        /// staying put, feeding across, ramping or retracting, then plunges and writes every edge.
        /// Callers pass only non-empty contours, which the final index uses rely on.
        /// </summary>
        private void CutContour(Contour contour, Shape3D shape)
        {
            MillCutter cutter = (MillCutter)this.currentTool;
            // Example: tolerance 6 and shape max value 3 give min(6, 4.5) = 4.5, then 6.75 after
            // the 1.5 factor; a triangle cutter with a second tolerance of 3 gives 6 and then 9.
            // Starts closer than this in XY avoid a full retract.
            double plungeLimit = Math.Min(cutter.GetTolerance(), shape.GetMaxValue() * 1.5);
            if (cutter.GetShapeType() == TORVITRO.Cam.MillType.Triangle)
                plungeLimit = cutter.GetTolerance2() * 2d;
            plungeLimit *= 1.5;

            Point3D start = contour[0].StartPoint();
            if (shape.IsActive())
                this.previousDepth = start.Z;

            bool entered = false;
            bool retracted = false;
            // The current position is the last written one, so an unknown axis stays at
            // double.MinValue and counts as far away.
            Point3D current = new Point3D(this.minX, this.minY, this.minZ);

            // Editable shapes lift to one clearance above depth over the current XY and rapid
            // across, with no plunge check.
            if (shape.SupportsEditing())
            {
                this.AppendGCode(this.RapidMove(current.X, current.Y, this.depth + this.unitClearance), true);
                this.AppendGCode(this.RapidXY(start.X, start.Y), true);
                retracted = false;
            }
            else if (shape.GetCanvas().ZOffset != 0d && this.previousDepth > start.Z)
            {
                if (VectorMath.DistanceXY(new Point3D(this.minX, this.minY, this.previousDepth), start) < plungeLimit)
                {
                    this.AppendGCode(this.FeedMove(this.minX, this.minY, this.previousDepth), true);
                    this.AppendGCode(this.FeedXY(start.X, start.Y), true);
                }
                else
                {
                    this.AppendGCode(this.SafeZMove(), true);
                    this.AppendGCode(this.RapidXY(start.X, start.Y), true);
                    if (this.rapidToClearance)
                        this.AppendGCode(this.RapidMove(start.X, start.Y, Math.Max(this.previousDepth, this.depth) + this.unitClearance), true);
                }
            }
            else if (start.X == current.X && start.Y == current.Y && start.Z <= current.Z)
            {
                if (this.previousDepth > this.depth && this.previousDepth < this.minZ)
                    retracted = true;
            }
            else
            {
                this.AppendGCode(this.writer.GetWarningPrefix(), true);
                // A start above the current Z and within the limit is reached by a straight feed
                // when the shape can render, otherwise by a rapid up then across.
                if (start.Z > current.Z && VectorMath.DistanceXY(current, start) < plungeLimit)
                {
                    entered = true;
                    if (shape.CanRender())
                    {
                        this.AppendGCode(this.FeedMove3D(start), true);
                    }
                    else
                    {
                        retracted = true;
                        this.AppendGCode(this.RapidZ(start.Z), true);
                        this.AppendGCode(this.RapidXY(start.X, start.Y), true);
                    }
                }
                else if (VectorMath.DistanceXY(current, start) > plungeLimit)
                {
                    entered = true;
                    if (shape.UsesRampEntry())
                    {
                        if (VectorMath.Distance(current, start) > this.unitClearance)
                        {
                            // Both intermediate points lie one clearance short of the start along
                            // the line from the current position: for a distance of 10 and
                            // clearance 1 they sit 9 units along, first at current Z plus
                            // clearance, then at start Z plus clearance.
                            Point3D approach = VectorMath.PointAlong(current, start, VectorMath.Distance(current, start) - this.unitClearance);
                            this.AppendGCode(this.RapidMove(approach.X, approach.Y, current.Z + this.unitClearance), true);
                            Point3D descent = VectorMath.PointAlong(current, start, VectorMath.Distance(current, start) - this.unitClearance);
                            this.AppendGCode(this.RapidMove(descent.X, descent.Y, start.Z + this.unitClearance), true);
                            this.AppendGCode(this.FeedMove3D(start), true);
                        }
                    }
                    else
                    {
                        retracted = true;
                        this.AppendGCode(this.SafeZMove(), true);
                        this.AppendGCode(this.RapidXY(start.X, start.Y), true);
                        if (shape.CanRender())
                        {
                            if (this.rapidToClearance)
                                this.AppendGCode(this.RapidMove(start.X, start.Y, Math.Max(this.topZ, this.depth) + this.unitClearance), true);
                            retracted = false;
                        }
                        else if (this.rapidToClearance)
                        {
                            this.AppendGCode(this.RapidMove(start.X, start.Y, Math.Max(this.previousDepth, this.depth) + this.unitClearance), true);
                        }
                    }
                }
                else
                {
                    this.AppendGCode(this.FeedXY(start.X, start.Y), true);
                }
            }

            // Without a Z offset the tool plunges to the start. Point3D inequality compares X, Y
            // and Z, so any changed coordinate triggers the plunge block.
            if (shape.GetCanvas().ZOffset == 0d)
            {
                if (start != current)
                {
                    this.AppendGCode(this.writer.GetErrorPrefix(), true);
                    if (retracted && SettingsStore2.FieldAccessor.GetBool(StringDecoder.Decrypt(957506458), true))
                        this.AppendGCode(this.RapidZ(this.previousDepth + this.unitClearance), true);

                    // A cutter with a positive depth rate slower than feedRate ramps first.
                    // Example: current Z 5, depth -4, previousDepth 0, stepover 1 gives max(-4,
                    // -1) = -1 and min(5, -1) = -1, so it feeds to Z -1 at that rate.
                    if (cutter.GetDepth() > 0d && cutter.GetStepover() > 0d && cutter.GetDepth() < this.feedRate)
                    {
                        double rampZ = Math.Min(this.minZ, Math.Max(this.depth, this.previousDepth - cutter.GetStepover()));
                        if (rampZ != this.minZ)
                            this.SetFeed(cutter.GetDepth());
                        this.AppendGCode(this.FeedMove(start.X, start.Y, rampZ), true);
                    }

                    // Renderable shapes plunge to the contour's own start Z at the plunge rate;
                    // other shapes write a depth comment and plunge to the pass depth.
                    if (shape.CanRender())
                    {
                        if (retracted && SettingsStore2.FieldAccessor.GetBool(StringDecoder.ResolveString(1017064776), true))
                            this.AppendGCode(this.RapidZ(start.Z + this.unitClearance), true);
                        this.SetFeed(this.plungeRate);
                        this.AppendGCode(this.FeedMove(start.X, start.Y, start.Z), true);
                    }
                    else
                    {
                        this.AppendGCode(this.writer.FormatNumber(this.depth), true);
                        if (this.depth != this.minZ)
                            this.SetFeed(this.plungeRate);
                        this.AppendGCode(this.FeedMove(start.X, start.Y, this.depth), true);
                    }

                    if (entered && this.angle > 0d)
                        this.AppendGCode(this.writer.FormatNumberA(this.angle), true);
                }
                // The cutting feed is queued after the plunge so the first edge line carries it
                // when it differs.
                this.SetFeed(this.feedRate);
            }
            else
            {
                // With a Z offset the tool feeds to the start XY at previousDepth instead of
                // plunging to the start Z.
                this.SetFeed(this.feedRate);
                if (start.X != this.minX || start.Y != this.minY || start.Z != this.minZ)
                    this.AppendGCode(this.FeedMove(start.X, start.Y, this.previousDepth), true);
            }

            foreach (ArcEdge edge in contour)
            {
                if (this.isRunningPass)
                    this.EmitEdge(edge);
            }

            // The end of the last edge can be lower than any edge start, so it also updates
            // lowestZ; IsActive shapes start their next contour from that Z.
            if (contour.Count > 0 && contour[contour.Count - 1].EndPoint().Z < this.lowestZ)
                this.lowestZ = contour[contour.Count - 1].EndPoint().Z;
            if (shape.IsActive())
                this.previousDepth = contour[contour.Count - 1].EndPoint().Z;
        }

        /// <summary>
        /// Writes one contour edge as an arc or a straight feed. The license check, yield and pause
        /// wait run before any text, so a pause stops the program between edges.
        /// </summary>
        private void EmitEdge(ArcEdge edge)
        {
            if (!this.licenseChecker.IsLicensed() && this.lineCount > 150)
                return;

            // Only the edge start is recorded here; CutContour adds the end of the last edge.
            if (edge.StartPoint().Z < this.lowestZ)
                this.lowestZ = edge.StartPoint().Z;

            ThreadHelper.Yield();
            this.WaitWhilePaused();

            if (edge.IsArc)
            {
                Point3D start = edge.StartPoint();
                Point3D end = edge.EndPoint();
                Point3D center = edge.Center();
                if (edge.IsClockwise)
                    this.AppendGCode(this.ClockwiseArc(start.X, start.Y, start.Z, end.X, end.Y, end.Z, center.X, center.Y), true);
                else
                    this.AppendGCode(this.CounterClockwiseArc(start.X, start.Y, start.Z, end.X, end.Y, end.Z, center.X, center.Y), true);
                return;
            }

            Point3D target = edge.EndPoint();
            this.AppendGCode(this.FeedMove(target.X, target.Y, target.Z), true);
        }

        /// <summary>
        /// A null or decoded-empty key yields another decoded marker. A key with no script function
        /// is returned unchanged, so it is written as literal text. Otherwise the function is
        /// formatted with the current position and placeholders are filled from safeZ and the
        /// current cutter, which must be set.
        /// </summary>
        private string FormatCommand(string key, object[] values)
        {
            if (key == null || key == StringDecoder.DecodeString(540082149))
                return StringDecoder.Decrypt(957506102);

            ScriptFunction function = ThemeList.Instance.FindByName(key);
            if (function == null)
                return key;

            function.Script = this.script;
            function.Values = values;
            string command = function.Format(new double[] { this.minX, this.minY, this.minZ });

            MillCutter cutter = (MillCutter)this.currentTool;
            command = command.Replace(StringDecoder.DecodeString2(1906432136), this.safeZ.ToString());
            command = command.Replace(StringDecoder.DecodeString(540081584), cutter.GetTolerance().ToString());
            // One placeholder gets half the cutter tolerance: a tolerance of 6 writes 3. Numbers
            // use ToString with the current culture.
            command = command.Replace(StringDecoder.DecryptString(1890624141), (cutter.GetTolerance() / 2d).ToString());
            command = command.Replace(StringDecoder.DecodeString4(1467998234), cutter.GetEnabled().ToString());
            command = command.Replace(StringDecoder.DecodeString(540081599), cutter.GetOutputPath().ToString());
            command = command.Replace(StringDecoder.DecodeString2(1906432139), cutter.GetOrder().ToString());
            command = command.Replace(StringDecoder.DecryptString2(687116085), cutter.Clone().ToString());
            command = command.Replace(StringDecoder.DecodeString6(224053710), ((CamOperation)cutter).GetOrder().ToString());
            command = command.Replace(StringDecoder.DecodeString5(1434659932), ((CamOperation)cutter).GetLabel().ToString());
            command = command.Replace(StringDecoder.DecodeString6(224053709), ((CamOperation)cutter).GetStepover().ToString());
            command = command.Replace(StringDecoder.DecodeString5(1434659933), ((CamOperation)cutter).GetTolerance().ToString());
            command = command.Replace(StringDecoder.ResolveString(1017064779), ((CamOperation)cutter).GetDepth().ToString());
            command = command.Replace(StringDecoder.Decrypt(957505547), ((CamOperation)cutter).GetEnabled().ToString());
            return command;
        }

        /// <summary>
        /// Lists the letter of each axis whose value differs from the last written position; must
        /// be called before AxisValues, which moves that position.
        /// </summary>
        private char[] AxisLetters(double x, double y, double z)
        {
            List<char> letters = new List<char>();
            if (x != this.minX)
                letters.Add(this.xAxisLetter);
            if (y != this.minY)
                letters.Add(this.yAxisLetter);
            if (z != this.minZ)
                letters.Add(this.zAxisLetter);
            return letters.ToArray();
        }

        /// <summary>
        /// Returns the changed values in X, Y, Z order and records each one, matching the letters
        /// AxisLetters returned for the same point.
        /// </summary>
        private double[] AxisValues(double x, double y, double z)
        {
            List<double> values = new List<double>();
            if (x != this.minX)
            {
                values.Add(x);
                this.minX = x;
            }
            if (y != this.minY)
            {
                values.Add(y);
                this.minY = y;
            }
            if (z != this.minZ)
            {
                values.Add(z);
                this.minZ = z;
            }
            return values.ToArray();
        }

        private string RapidMove3D(Point3D point)
        {
            return this.RapidMove(point.X, point.Y, point.Z);
        }

        /// <summary>
        /// Keeps Z at the last written value so only X and Y can change.
        /// </summary>
        private string RapidXY(double x, double y)
        {
            return this.RapidMove(x, y, this.minZ);
        }

        /// <summary>
        /// Rounds each target to GetIndentSize decimals before comparing. With 3 decimals, 10.00049
        /// rounds to 10.0, so if the last X was 10.0 the X word is left out. An unchanged target
        /// returns the decoded marker and leaves the position alone; SupportsDebugging forces all
        /// three axes. A trace entry is logged whenever y is exactly zero.
        /// </summary>
        private string RapidMove(double x, double y, double z)
        {
            if (y == 0d)
                Logger2.Trace();

            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            string line = StringDecoder.DecodeString(540082149);
            double roundedX = Math.Round(x, this.writer.GetIndentSize());
            double roundedY = Math.Round(y, this.writer.GetIndentSize());
            double roundedZ = Math.Round(z, this.writer.GetIndentSize());

            if (roundedX == this.minX && roundedY == this.minY && roundedZ == this.minZ)
                return line;

            if (this.writer.SupportsDebugging() || roundedX != this.minX)
            {
                letters.Add(this.xAxisLetter);
                values.Add(roundedX);
            }
            if (this.writer.SupportsDebugging() || roundedY != this.minY)
            {
                letters.Add(this.yAxisLetter);
                values.Add(roundedY);
            }
            if (this.writer.SupportsDebugging() || roundedZ != this.minZ)
            {
                letters.Add(this.zAxisLetter);
                values.Add(roundedZ);
            }

            // Only the letters that differ are written; the position is then set to the rounded
            // target either way.
            if (letters.Count > 0)
                line = this.writer.FormatCharsA(letters.ToArray(), values.ToArray());
            else
                line = StringDecoder.ResolveString(1017064632);

            this.minX = roundedX;
            this.minY = roundedY;
            this.minZ = roundedZ;
            return line;
        }

        private string FeedMove3D(Point3D point)
        {
            return this.FeedMove(point.X, point.Y, point.Z);
        }

        private string FeedXY(double x, double y)
        {
            return this.FeedMove(x, y, this.minZ);
        }

        /// <summary>
        /// Same rounding and changed-axis rules as RapidMove, formatted as a feed move through
        /// FormatCharsB.
        /// </summary>
        private string FeedMove(double x, double y, double z)
        {
            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            string line = StringDecoder.DecryptString(1890623625);
            double roundedX = Math.Round(x, this.writer.GetIndentSize());
            double roundedY = Math.Round(y, this.writer.GetIndentSize());
            double roundedZ = Math.Round(z, this.writer.GetIndentSize());

            if (roundedX == this.minX && roundedY == this.minY && roundedZ == this.minZ)
                return line;

            if (this.writer.SupportsDebugging() || roundedX != this.minX)
            {
                letters.Add(this.xAxisLetter);
                values.Add(roundedX);
            }
            if (this.writer.SupportsDebugging() || roundedY != this.minY)
            {
                letters.Add(this.yAxisLetter);
                values.Add(roundedY);
            }
            if (this.writer.SupportsDebugging() || roundedZ != this.minZ)
            {
                letters.Add(this.zAxisLetter);
                values.Add(roundedZ);
            }

            if (letters.Count > 0)
                line = this.writer.FormatCharsB(letters.ToArray(), values.ToArray());
            else
                line = StringDecoder.DecodeString6(224054228);

            this.minX = roundedX;
            this.minY = roundedY;
            this.minZ = roundedZ;
            return line;
        }

        private string ClockwiseArc(double startX, double startY, double startZ, double endX, double endY, double endZ, double centerX, double centerY)
        {
            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            double roundedX = Math.Round(endX, this.writer.GetIndentSize());
            double roundedY = Math.Round(endY, this.writer.GetIndentSize());
            double roundedZ = Math.Round(endZ, this.writer.GetIndentSize());
            double offsetI = 0d;
            double offsetJ = 0d;

            if (this.writer.IsCaseSensitive() || roundedX != this.minX)
            {
                letters.Add(this.xAxisLetter);
                values.Add(roundedX);
            }
            if (this.writer.IsCaseSensitive() || roundedY != this.minY)
            {
                letters.Add(this.yAxisLetter);
                values.Add(roundedY);
            }
            if (this.writer.IsCaseSensitive() || roundedZ != this.minZ)
            {
                letters.Add(this.zAxisLetter);
                values.Add(roundedZ);
            }

            letters.Add('I');
            letters.Add('J');
            if (this.writer.SupportsFeatureX())
            {
                offsetI = Math.Round(centerX - startX, this.writer.GetIndentSize());
                offsetJ = Math.Round(centerY - startY, this.writer.GetIndentSize());
                values.Add(offsetI);
                values.Add(offsetJ);
            }
            else
            {
                offsetI = Math.Round(centerX, this.writer.GetIndentSize());
                offsetJ = Math.Round(centerY, this.writer.GetIndentSize());
                values.Add(offsetI);
                values.Add(offsetJ);
            }

            string line = StringDecoder.DecodeString5(1434660460);
            if (letters.Count > 0)
                line = this.writer.FormatCharsC(letters.ToArray(), values.ToArray());
            else
                line = StringDecoder.DecodeString6(224054228);

            this.minX = roundedX;
            this.minY = roundedY;
            this.minZ = roundedZ;
            this.maxA = offsetI;
            this.maxB = offsetJ;
            return line;
        }

        /// <summary>
        /// Mirror of ClockwiseArc formatted with FormatCharsD; same axis, center and state rules.
        /// </summary>
        private string CounterClockwiseArc(double startX, double startY, double startZ, double endX, double endY, double endZ, double centerX, double centerY)
        {
            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            double roundedX = Math.Round(endX, this.writer.GetIndentSize());
            double roundedY = Math.Round(endY, this.writer.GetIndentSize());
            double roundedZ = Math.Round(endZ, this.writer.GetIndentSize());
            double offsetI = 0d;
            double offsetJ = 0d;

            if (this.writer.IsCaseSensitive() || roundedX != this.minX)
            {
                letters.Add(this.xAxisLetter);
                values.Add(roundedX);
            }
            if (this.writer.IsCaseSensitive() || roundedY != this.minY)
            {
                letters.Add(this.yAxisLetter);
                values.Add(roundedY);
            }
            if (this.writer.IsCaseSensitive() || roundedZ != this.minZ)
            {
                letters.Add(this.zAxisLetter);
                values.Add(roundedZ);
            }

            letters.Add('I');
            letters.Add('J');
            if (this.writer.SupportsFeatureX())
            {
                offsetI = Math.Round(centerX - startX, this.writer.GetIndentSize());
                offsetJ = Math.Round(centerY - startY, this.writer.GetIndentSize());
                values.Add(offsetI);
                values.Add(offsetJ);
            }
            else
            {
                offsetI = Math.Round(centerX, this.writer.GetIndentSize());
                offsetJ = Math.Round(centerY, this.writer.GetIndentSize());
                values.Add(offsetI);
                values.Add(offsetJ);
            }

            string line = StringDecoder.DecodeString3(1540053451);
            if (letters.Count > 0)
                line = this.writer.FormatCharsD(letters.ToArray(), values.ToArray());
            else
                line = StringDecoder.Decrypt(957506102);

            this.minX = roundedX;
            this.minY = roundedY;
            this.minZ = roundedZ;
            this.maxA = offsetI;
            this.maxB = offsetJ;
            return line;
        }

        /// <summary>
        /// Compares the exact unrounded Z with the last written Z; an equal value returns the
        /// decoded marker and writes nothing.
        /// </summary>
        private string RapidZ(double z)
        {
            if (this.minZ == z)
                return StringDecoder.DecodeString(540082149);

            this.minZ = z;
            return this.writer.FormatCharsA(new char[] { this.zAxisLetter }, new double[] { z });
        }

        private string SafeZMove()
        {
            return this.RapidZ(this.safeZ);
        }

        /// <summary>
        /// Queues a feed word only when the value changes; calling SetFeed(300) twice queues it
        /// once, and FlushLine writes it in front of the next line.
        /// </summary>
        private void SetFeed(double feed)
        {
            if (this.currentFeed != feed)
            {
                this.pendingLine = this.writer.FormatNumberB(feed);
                this.hasPendingLine = true;
            }
            this.currentFeed = feed;
        }

        /// <summary>
        /// Rapid word for the rotary A axis, tracked in lastX; an unchanged rounded value returns
        /// the decoded marker.
        /// </summary>
        public string FormatFeedX(double a)
        {
            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            double rounded = Math.Round(a, this.writer.GetIndentSize());
            if (rounded == this.lastX)
                return StringDecoder.ResolveString(1017064632);

            letters.Add('A');
            values.Add(rounded);
            this.lastX = rounded;
            return this.writer.FormatCharsA(letters.ToArray(), values.ToArray());
        }

        /// <summary>
        /// Rapid word for the B axis, tracked in lastY.
        /// </summary>
        public string FormatFeedY(double b)
        {
            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            double rounded = Math.Round(b, this.writer.GetIndentSize());
            if (rounded == this.lastY)
                return StringDecoder.DecryptString(1890623625);

            letters.Add('B');
            values.Add(rounded);
            this.lastY = rounded;
            return this.writer.FormatCharsA(letters.ToArray(), values.ToArray());
        }

        /// <summary>
        /// Rapid word for the C axis, tracked in lastZ.
        /// </summary>
        public string FormatFeedZ(double c)
        {
            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            double rounded = Math.Round(c, this.writer.GetIndentSize());
            if (rounded == this.lastZ)
                return StringDecoder.DecodeString2(1906432652);

            letters.Add('C');
            values.Add(rounded);
            this.lastZ = rounded;
            return this.writer.FormatCharsA(letters.ToArray(), values.ToArray());
        }

        /// <summary>
        /// Keeps Z at the last written value.
        /// </summary>
        public string FormatSpeedA(double a, double x, double y)
        {
            return this.FormatSpeedB(a, x, y, this.minZ);
        }

        /// <summary>
        /// One rapid combining A with X, Y and Z; each word appears only when its rounded value
        /// changed, and there is no SupportsDebugging override here.
        /// </summary>
        public string FormatSpeedB(double a, double x, double y, double z)
        {
            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            double roundedX = Math.Round(x, this.writer.GetIndentSize());
            double roundedY = Math.Round(y, this.writer.GetIndentSize());
            double roundedZ = Math.Round(z, this.writer.GetIndentSize());
            double roundedA = Math.Round(a, this.writer.GetIndentSize());

            if (roundedA != this.lastX)
            {
                letters.Add('A');
                values.Add(roundedA);
                this.lastX = roundedA;
            }
            if (roundedX != this.minX)
            {
                letters.Add(this.xAxisLetter);
                values.Add(roundedX);
                this.minX = roundedX;
            }
            if (roundedY != this.minY)
            {
                letters.Add(this.yAxisLetter);
                values.Add(roundedY);
                this.minY = roundedY;
            }
            if (roundedZ != this.minZ)
            {
                letters.Add(this.zAxisLetter);
                values.Add(roundedZ);
                this.minZ = roundedZ;
            }

            if (letters.Count > 0)
                return this.writer.FormatCharsA(letters.ToArray(), values.ToArray());
            return StringDecoder.DecryptString(1890623625);
        }

        /// <summary>
        /// Same as FormatFeedX but formatted as a feed through FormatCharsB.
        /// </summary>
        public string FormatRetractX(double a)
        {
            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            double rounded = Math.Round(a, this.writer.GetIndentSize());
            if (rounded == this.lastX)
                return StringDecoder.DecodeString(540082149);

            letters.Add('A');
            values.Add(rounded);
            this.lastX = rounded;
            return this.writer.FormatCharsB(letters.ToArray(), values.ToArray());
        }

        /// <summary>
        /// Feed word for B, tracked in lastY.
        /// </summary>
        public string FormatRetractY(double b)
        {
            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            double rounded = Math.Round(b, this.writer.GetIndentSize());
            if (rounded == this.lastY)
                return StringDecoder.DecodeString6(224054228);

            letters.Add('B');
            values.Add(rounded);
            this.lastY = rounded;
            return this.writer.FormatCharsB(letters.ToArray(), values.ToArray());
        }

        /// <summary>
        /// Feed word for C, tracked in lastZ.
        /// </summary>
        public string FormatRetractZ(double c)
        {
            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            double rounded = Math.Round(c, this.writer.GetIndentSize());
            if (rounded == this.lastZ)
                return StringDecoder.Decrypt(957506102);

            letters.Add('C');
            values.Add(rounded);
            this.lastZ = rounded;
            return this.writer.FormatCharsB(letters.ToArray(), values.ToArray());
        }

        public string FormatDepthA(double a, double x, double y)
        {
            return this.FormatDepthB(a, x, y, this.minZ);
        }

        /// <summary>
        /// Feed version of FormatSpeedB with the same changed-word rules.
        /// </summary>
        public string FormatDepthB(double a, double x, double y, double z)
        {
            List<char> letters = new List<char>();
            List<double> values = new List<double>();
            double roundedX = Math.Round(x, this.writer.GetIndentSize());
            double roundedY = Math.Round(y, this.writer.GetIndentSize());
            double roundedZ = Math.Round(z, this.writer.GetIndentSize());
            double roundedA = Math.Round(a, this.writer.GetIndentSize());

            if (roundedA != this.lastX)
            {
                letters.Add('A');
                values.Add(roundedA);
                this.lastX = roundedA;
            }
            if (roundedX != this.minX)
            {
                letters.Add(this.xAxisLetter);
                values.Add(roundedX);
                this.minX = roundedX;
            }
            if (roundedY != this.minY)
            {
                letters.Add(this.yAxisLetter);
                values.Add(roundedY);
                this.minY = roundedY;
            }
            if (roundedZ != this.minZ)
            {
                letters.Add(this.zAxisLetter);
                values.Add(roundedZ);
                this.minZ = roundedZ;
            }

            if (letters.Count > 0)
                return this.writer.FormatCharsB(letters.ToArray(), values.ToArray());
            return StringDecoder.DecodeString6(224054228);
        }

        /// <summary>
        /// Script entry points: axes not given are filled with the last written values, so only the
        /// requested axes can appear in the move.
        /// </summary>
        public void RapidToX(double x)
        {
            this.AppendGCode(this.RapidMove(x, this.minY, this.minZ), true);
        }

        public void RapidToY(double y)
        {
            this.AppendGCode(this.RapidMove(this.minX, y, this.minZ), true);
        }

        public void AddCoordinate(double x, double y)
        {
            this.AppendGCode(this.RapidMove(x, y, this.minZ), true);
        }

        public void RapidTo(double x, double y, double z)
        {
            this.AppendGCode(this.RapidMove(x, y, z), true);
        }

        public void RapidToZ(double z)
        {
            this.AppendGCode(this.RapidMove(this.minX, this.minY, z), true);
        }

        public void FeedToX(double x)
        {
            this.AppendGCode(this.FeedMove(x, this.minY, this.minZ), true);
        }

        public void FeedToY(double y)
        {
            this.AppendGCode(this.FeedMove(this.minX, y, this.minZ), true);
        }

        public void FeedToXY(double x, double y)
        {
            this.AppendGCode(this.FeedMove(x, y, this.minZ), true);
        }

        public void FeedTo(double x, double y, double z)
        {
            this.AppendGCode(this.FeedMove(x, y, z), true);
        }

        public void FeedToZ(double z)
        {
            this.AppendGCode(this.FeedMove(this.minX, this.minY, z), true);
        }

        public void MoveToSafeZ()
        {
            this.AppendGCode(this.SafeZMove(), true);
        }

        /// <summary>
        /// Rotary rapids for the post script, sharing the lastX, lastY and lastZ tracking with the
        /// builders above.
        /// </summary>
        public void RapidToA(double a)
        {
            this.AppendGCode(this.FormatFeedX(a), true);
        }

        public void RapidToB(double b)
        {
            this.AppendGCode(this.FormatFeedY(b), true);
        }

        public void RapidToC(double c)
        {
            this.AppendGCode(this.FormatFeedZ(c), true);
        }

        public void RapidToAXY(double a, double x, double y)
        {
            this.AppendGCode(this.FormatSpeedA(a, x, y), true);
        }

        public void RapidToAXYZ(double a, double x, double y, double z)
        {
            this.AppendGCode(this.FormatSpeedB(a, x, y, z), true);
        }

        /// <summary>
        /// Rotary feeds for the post script.
        /// </summary>
        public void FeedToA(double a)
        {
            this.AppendGCode(this.FormatRetractX(a), true);
        }

        public void FeedToB(double b)
        {
            this.AppendGCode(this.FormatRetractY(b), true);
        }

        public void FeedToC(double c)
        {
            this.AppendGCode(this.FormatRetractZ(c), true);
        }

        public void FeedToAXY(double a, double x, double y)
        {
            this.AppendGCode(this.FormatDepthA(a, x, y), true);
        }

        public void FeedToAXYZ(double a, double x, double y, double z)
        {
            this.AppendGCode(this.FormatDepthB(a, x, y, z), true);
        }

        /// <summary>
        /// Z stays at the last written value. The parameters come as start, center, end, while
        /// ClockwiseArc takes start, end, center, so they are reordered here.
        /// </summary>
        public void ArcClockwise(double startX, double startY, double centerX, double centerY, double endX, double endY)
        {
            this.AppendGCode(this.ClockwiseArc(startX, startY, this.minZ, endX, endY, this.minZ, centerX, centerY), true);
        }

        public void ArcCounterClockwise(double startX, double startY, double centerX, double centerY, double endX, double endY)
        {
            this.AppendGCode(this.CounterClockwiseArc(startX, startY, this.minZ, endX, endY, this.minZ, centerX, centerY), true);
        }

        /// <summary>
        /// Text passes through AppendGCode unchanged and is counted as one line.
        /// </summary>
        public void EmitRawText(string text)
        {
            this.AppendGCode(text, true);
        }

        /// <summary>
        /// Passes the value to the writer's FormatNumberA, the same call used for dwell times and
        /// the entry angle.
        /// </summary>
        public void EmitZDepth(double value)
        {
            this.AppendGCode(this.writer.FormatNumberA(value), true);
        }

        /// <summary>
        /// Compares the job's unit directly, independent of the IsMetric check used for the unit
        /// code in Generate.
        /// </summary>
        public bool ReadIsMillimeter()
        {
            return this.job.GetUnit() == TORVITRO.GraphicsUnit.Millimeter;
        }

        public bool ReadIsInch()
        {
            return this.job.GetUnit() == TORVITRO.GraphicsUnit.Inch;
        }

        /// <summary>
        /// Color of the toolpath most recently started by ProcessToolpath.
        /// </summary>
        public System.Windows.Media.Color ReadColor()
        {
            return this.color;
        }

        public void EmitComment(string text)
        {
            this.AppendGCode(this.writer.FormatString(text), true);
        }

        /// <summary>
        /// The same spindle codes ProcessToolpath writes for AutoRetract and non-AutoRetract
        /// toolpaths, available to the post script.
        /// </summary>
        public void EmitSpindleClockwise()
        {
            this.AppendGCode(this.writer.GetHelpText(), true);
        }

        public void EmitSpindleCounterClockwise()
        {
            this.AppendGCode(this.writer.GetNameA(), true);
        }

        public void EmitSpindleStop()
        {
            this.AppendGCode(this.writer.GetNameB(), true);
        }

        /// <summary>
        /// Coolant codes matching the Flood, Mist and stop codes ProcessToolpath writes.
        /// </summary>
        public void EmitFloodCoolant()
        {
            this.AppendGCode(this.writer.GetSymbolR(), true);
        }

        public void EmitMistCoolant()
        {
            this.AppendGCode(this.writer.GetSymbolQ(), true);
        }

        public void EmitCoolantStop()
        {
            this.AppendGCode(this.writer.GetSymbolS(), true);
        }

        public void EmitCodeK()
        {
            this.AppendGCode(this.writer.GetSymbolK(), true);
        }

        public void EmitCodeL()
        {
            this.AppendGCode(this.writer.GetSymbolL(), true);
        }

        public void EmitCodeM()
        {
            this.AppendGCode(this.writer.GetSymbolM(), true);
        }

        /// <summary>
        /// Modal setup codes matching those Generate writes in its header.
        /// </summary>
        public void EmitAbsoluteMode()
        {
            this.AppendGCode(this.writer.GetSymbolD(), true);
        }

        public void EmitIncrementalMode()
        {
            this.AppendGCode(this.writer.GetSymbolE(), true);
        }

        public void EmitPlaneXY()
        {
            this.AppendGCode(this.writer.GetSymbolF(), true);
        }

        public void EmitPlaneXZ()
        {
            this.AppendGCode(this.writer.GetSymbolG(), true);
        }

        public void EmitPlaneYZ()
        {
            this.AppendGCode(this.writer.GetSymbolH(), true);
        }

        public void EmitInchUnits()
        {
            this.AppendGCode(this.writer.GetSymbolI(), true);
        }

        public void EmitMetricUnits()
        {
            this.AppendGCode(this.writer.GetSymbolJ(), true);
        }

        public void EmitCodeT()
        {
            this.AppendGCode(this.writer.GetSymbolT(), true);
        }

        public void EmitCodeU()
        {
            this.AppendGCode(this.writer.GetSymbolU(), true);
        }

        /// <summary>
        /// Writes the feed word as its own line without going through SetFeed, so currentFeed is
        /// unchanged and a later SetFeed with the earlier value still writes nothing.
        /// </summary>
        public void EmitFeedRate(double value)
        {
            this.AppendGCode(this.writer.FormatNumberB(value), true);
        }

        /// <summary>
        /// Writes an empty line and counts it toward the line limit.
        /// </summary>
        public void NewLine()
        {
            this.EndLine();
        }

        public void EmitToolCode(int number, int offset)
        {
            this.AppendGCode(this.writer.GetSymbolN(number, offset), true);
        }

        public void EmitPlaneSwitch()
        {
            this.AppendGCode(this.writer.GetSymbolO(), true);
        }

        public void EmitCoolantOff()
        {
            this.AppendGCode(this.writer.GetSymbolP(), true);
        }
    }
}
