/*
 * Turns a drill document's operation lists into program text on a background thread, writes it to
 * a file and can then run a follow-up command. GenerateWork writes the header,
 * ProcessOperationList handles each list, ProcessElement each element, ProcessDrill or
 * ProcessContour each depth pass, and ProcessPath and ProcessSegment each path; all text flows
 * through Emit into OutputBuilder. Every move formatter compares its rounded target with lastX to
 * lastC and writes only the axes that changed, so these fields are the shared modal state; they
 * are reset to double.MinValue whenever every axis must be written again. A Python script bound to
 * a PostScriptInterface of this generator supplies named snippets through RunScript. SetHost must
 * be called before Start, because generation reads the host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using TORVITRO.Cam;
using TORVITRO.Post.Script;

namespace Geometry
{
    public class PostGenerator
    {
        /// <summary>
        /// Read during generation through IsActive(). When it reports false, output stops growing
        /// after 35 or 150 written lines and the final program is cut down. Only SetHost sets it.
        /// </summary>
        private StateTracker host;
        /// <summary>
        /// Created again by each Start that is not a resume, and runs GenerateWork.
        /// </summary>
        protected BackgroundWorker Worker;
        /// <summary>
        /// Collects every flushed line of the program, and GenerateWork turns it into the file text
        /// at the end. Nothing in this class clears it, so one instance builds one program.
        /// </summary>
        protected StringBuilder OutputBuilder;
        /// <summary>
        /// The line being built. Emit appends to it and FlushLine moves it into OutputBuilder.
        /// </summary>
        protected string OutputText;
        /// <summary>
        /// Set by SetFeed when the feed changes. FlushLine puts PendingText in front of the next
        /// flushed text and clears this flag, so a feed word appears ahead of the output that
        /// follows it.
        /// </summary>
        protected bool HasPendingOutput;
        protected string PendingText;
        protected DrillDocument Settings;
        protected KeyEventUnbinder Formatter;
        protected PostScriptInterface PostInterface;
        protected TORVITRO.Script.Script Script;
        /// <summary>
        /// Last written coordinates, in rounded output units. double.MinValue means the position is
        /// unknown; it differs from any real coordinate, so that axis is always written.
        /// </summary>
        protected double lastX;
        protected double lastY;
        protected double lastZ;
        protected double lastA;
        protected double lastB;
        protected double lastC;
        protected double offsetX;
        protected double offsetY;
        protected double offsetZ;
        /// <summary>
        /// Axis letters from the document settings, used in place of fixed letters for the three
        /// linear axes.
        /// </summary>
        protected char XAxisLetter;
        protected char YAxisLetter;
        protected char ZAxisLetter;
        /// <summary>
        /// Depth state for each list and pass. topDepth is the starting level, finalDepth the
        /// deepest level, stepDown the drop per pass, currentDepth the bottom of the pass being
        /// written and previousDepth the level before it.
        /// </summary>
        protected double topDepth;
        protected double currentDepth;
        protected double previousDepth;
        protected double stepDown;
        protected double finalDepth;
        /// <summary>
        /// feedRate is the cutting feed and plungeRate the vertical feed, which falls back to
        /// feedRate when zero. currentFeed is the last feed that SetFeed queued.
        /// </summary>
        protected double feedRate;
        protected double plungeRate;
        protected double currentFeed;
        protected double dwellTime;
        protected double safeZ;
        /// <summary>
        /// Width of the tool for which the last tool change was written. It is -1 until the first
        /// list, so the first change is decided by toolChanged or by a Width other than -1.
        /// </summary>
        protected int CurrentOperationKind;
        /// <summary>
        /// Also acts as the run flag: GenerateWork sets it, Stop clears it, and every loop ends at
        /// its next check. Pause only acts while it is set.
        /// </summary>
        protected bool IsFirstPass;
        protected bool isRunning;
        /// <summary>
        /// Polled by WaitWhilePaused between segments.
        /// </summary>
        protected bool IsPaused;
        /// <summary>
        /// One millimetre in output units: 1, or 1/25.4 for inches. It is used as a small clearance
        /// above a level or before a start point.
        /// </summary>
        protected double UnitScale;
        /// <summary>
        /// Retract height passed to canned cycles, read from the list's Tolerance().
        /// </summary>
        protected double retractLevel;
        /// <summary>
        /// When set, approaches drop by rapid to just above the working level instead of feeding
        /// all the way down from safe Z.
        /// </summary>
        protected bool fastApproach;
        protected ToolLibrary OperationFactoryRef;
        /// <summary>
        /// Tool found for the current list by OperationFactoryRef.FindByName. ProcessPath and
        /// RunScript cast it to MillTool.
        /// </summary>
        protected CamOperation currentOperation;
        /// <summary>
        /// Element written last. ProcessDrill uses it to skip the climb to safe Z between drill
        /// elements of the same cycle type.
        /// </summary>
        protected SketchElement PreviousOperation;
        /// <summary>
        /// True when the previous Emit ended its line, so the next text starts a fresh line.
        /// </summary>
        private bool isLineStart;
        private string outputFilePath;
        private Color toolColor;
        /// <summary>
        /// Lowest Z reached in the current pass. It is reset to double.MaxValue before each pass
        /// and lowered by ProcessPath and ProcessSegment, and it lets passes of CanDelete2 elements
        /// end early.
        /// </summary>
        private double lowestZ;
        /// <summary>
        /// Number of NewLine calls in this run, reset by GenerateWork. The host line limits compare
        /// against it.
        /// </summary>
        private int lineCount;
        /// <summary>
        /// Program name and title of the current element, exposed through OutputLine.
        /// </summary>
        private string outputLine;
        /// <summary>
        /// Set from outside. While true, the lists' own coolant on/off and coolant end words are
        /// left out.
        /// </summary>
        private bool isCoolantOn;
        /// <summary>
        /// Result of Formatter.CanGenerate() cached at construction. When false, GenerateWork
        /// returns at once.
        /// </summary>
        private bool canGenerate;

        /// <summary>
        /// True from Start until GenerateWork's finally block runs; Stop waits on it.
        /// </summary>
        public bool IsRunning
        {
            get { return isRunning; }
        }

        /// <summary>
        /// Writable so callers can change the modal position. Setting an axis makes the next move
        /// treat the tool as already there, and double.MinValue forces that axis to be written.
        /// </summary>
        public double LastX
        {
            get { return lastX; }
            set { lastX = value; }
        }

        public double LastY
        {
            get { return lastY; }
            set { lastY = value; }
        }

        public double LastZ
        {
            get { return lastZ; }
            set { lastZ = value; }
        }

        public double LastA
        {
            get { return lastA; }
            set { lastA = value; }
        }

        public double LastB
        {
            get { return lastB; }
            set { lastB = value; }
        }

        public double LastC
        {
            get { return lastC; }
            set { lastC = value; }
        }

        // I, J and K of a post script (PostScriptInterface), held as GCodeWriter holds them.
        public double OffsetX
        {
            get { return offsetX; }
            set { offsetX = value; }
        }

        public double OffsetY
        {
            get { return offsetY; }
            set { offsetY = value; }
        }

        public double OffsetZ
        {
            get { return offsetZ; }
            set { offsetZ = value; }
        }

        /// <summary>
        /// Cutting feed as last set by ProcessOperationList or ProcessElement.
        /// </summary>
        public double FeedRate
        {
            get { return feedRate; }
        }

        /// <summary>
        /// Returns plungeRate, the feed used for plunges and drill cycles.
        /// </summary>
        public double Depth
        {
            get { return plungeRate; }
        }

        /// <summary>
        /// Returns safeZ, the height RapidToSafeZ climbs to.
        /// </summary>
        public double Offset
        {
            get { return safeZ; }
        }

        public string OutputLine
        {
            get { return outputLine; }
        }

        public CamOperation CurrentOperation
        {
            get { return currentOperation; }
        }

        public bool IsCoolantOn
        {
            set { isCoolantOn = value; }
        }

        /// <summary>
        /// Caches the axis letters and sets every modal value to double.MinValue so the first move
        /// writes all axes. Binds a Python script whose interface holds this generator, hands that
        /// script to the formatter, and reads safeZ with a default of 5.
        /// </summary>
        public PostGenerator(DrillDocument settings, KeyEventUnbinder formatter, ToolLibrary tools)
        {
            OutputBuilder = new StringBuilder();
            OutputText = StringDecoder.Decode(1825513560);
            Settings = settings;
            Formatter = formatter;
            OperationFactoryRef = tools;
            XAxisLetter = settings.GetAxisX();
            YAxisLetter = settings.GetAxisY();
            ZAxisLetter = settings.GetAxisZ();
            // A coordinate never equals double.MinValue, so the first move writes every axis.
            lastX = double.MinValue;
            lastY = double.MinValue;
            lastZ = double.MinValue;
            lastA = double.MinValue;
            lastB = double.MinValue;
            lastC = double.MinValue;
            // Makes the first SetFeed call queue a feed word.
            currentFeed = double.MinValue;
            CurrentOperationKind = -1;
            UnitScale = 1d;
            // Install folder with forward slashes, extended by a decoded subpath; it becomes part
            // of the script header below.
            string scriptFolder = AppPaths.GetInstallFolder().Replace('\\', '/') + StringDecoder.DecodeString(1266591741);
            PostInterface = new PostScriptInterface(this);
            Script = new TORVITRO.Script.PythonScript();
            // Exposes the PostScriptInterface to the Python script under a decoded variable name,
            // so the script can reach the interface that holds this generator.
            ElementGroup.SetScriptVariable(Script, StringDecoder.DecodeString(1266591528), PostInterface, 996, 972);
            // The header is five pieces joined in order, two of them script folders. It is set on
            // the script before the formatter attaches it.
            string[] header = new string[5];
            header[0] = StringDecoder.DecodeString4(877434225);
            header[1] = scriptFolder;
            header[2] = StringDecoder.DecodeString3(1419166798);
            header[3] = AppPaths.GetScriptFolder();
            header[4] = StringDecoder.ResolveString3(1195819090);
            OffsetGenerator.SetHeader(Script, string.Concat(header), 736, 719);
            formatter.AttachScript(Script);
            // Read only once here; a later change in the formatter's answer is not picked up.
            canGenerate = formatter.CanGenerate();
            isLineStart = true;
            // safeZ starts from a stored setting with a default of 5. GenerateWork may add the
            // workpiece origin Z to it.
            safeZ = FontFactory.Api.GetDouble(StringDecoder.DecodeString3(1419166792), 5d);
        }

        /// <summary>
        /// Blocks the worker thread while IsPaused is set, calling DelayHelper.Wait each round. A
        /// resuming Start or Stop clears the flag.
        /// </summary>
        private void WaitWhilePaused()
        {
            while (IsPaused)
                DelayHelper.Wait();
        }

        /// <summary>
        /// Adds formatted text to the program. endLine decides whether the line is closed now or
        /// left open for more text.
        /// </summary>
        private void Emit(string text, bool endLine = true)
        {
            // Text is written only when Drill2.MatchesName accepts it against a decoded value;
            // otherwise only isLineStart changes.
            if (Drill2.MatchesName(text, StringDecoder.DecodeString5(1122166639), 585, 622))
            {
                // At the start of a line, the text plus the formatter's line suffix is moved out
                // at once through FlushLine, together with any queued feed word.
                if (isLineStart)
                {
                    OutputText = OutputText + text + Formatter.LineSuffix();
                    FlushLine();
                }
                // With endLine, NewLine closes the line. Without it, the text stays in OutputText,
                // but only while the host is active or fewer than 35 lines have been written.
                if (endLine)
                    NewLine();
                else if (host.IsActive() || lineCount < 35)
                    OutputText += text;
            }
            // Records whether this call closed its line, which decides how the next call begins.
            isLineStart = endLine;
        }

        /// <summary>
        /// Moves OutputText into OutputBuilder with any feed word queued by SetFeed in front of it,
        /// then resets OutputText and clears the queue.
        /// </summary>
        private void FlushLine()
        {
            if (HasPendingOutput)
                OutputText = PendingText + OutputText;
            OutputBuilder.Append(OutputText);
            OutputText = StringDecoder.DecodeString5(1122166639);
            HasPendingOutput = false;
        }

        /// <summary>
        /// Every line end passes through here, so lineCount counts finished lines for the 35-line
        /// and 150-line host limits.
        /// </summary>
        private void NewLine()
        {
            lineCount++;
            OutputText = OutputText + StringDecoder.ResolveString3(1195819597);
            FlushLine();
        }

        /// <summary>
        /// A second call while running acts as a resume: it clears IsPaused and notifies the
        /// formatter instead of starting another worker.
        /// </summary>
        public void Start()
        {
            if (isRunning)
            {
                IsPaused = false;
                Formatter.NotifyResumed();
                return;
            }
            Worker = new BackgroundWorker();
            Worker.DoWork += new DoWorkEventHandler(GenerateWork);
            // isRunning is set before the worker starts, so a Start that arrives in the meantime
            // resumes instead of launching a second run.
            isRunning = true;
            Worker.RunWorkerAsync();
        }

        /// <summary>
        /// Must be called before Start, because Emit, GenerateWork and the pass loops all call
        /// host.IsActive().
        /// </summary>
        public void SetHost(StateTracker host)
        {
            this.host = host;
        }

        /// <summary>
        /// Runs on the worker thread. Writes the header, the modal settings and the first
        /// positioning, processes each enabled non-empty list, and writes the closing moves. It
        /// then post-processes the text, writes and moves the file, and runs a follow-up command.
        /// The finally block always clears isRunning, ends the generating state, notifies the
        /// formatter and logs the elapsed time; Stop depends on this.
        /// </summary>
        private void GenerateWork(object sender, DoWorkEventArgs args)
        {
            DateTime started = DateTime.Now;
            // The outer finally also runs for the early returns below, so isRunning is always
            // cleared.
            try
            {
                try
                {
                    // Returning here writes nothing, but the finally block still reports the run
                    // as finished.
                    if (!canGenerate)
                        return;

                    DateTime today = DialogResultReader.GetToday(439, 479);
                    DateTime now = DateTime.Now;
                    // Date and time line for the header comment. The separator and the time format
                    // are decoded strings.
                    string dateLine = today.ToShortDateString() + StringDecoder.DecryptString(65597236) + now.ToString(StringDecoder.ResolveString(1296866529));

                    AppPaths.SetCanEdit(false);
                    Logger.Log(new object[] { StringDecoder.DecodeString4(877434224) + Formatter.ProgramName() + StringDecoder.DecodeString5(1122166098) });
                    // Run state is reset here so the instance can be started again after Stop: not
                    // paused, loops allowed to run, line count at zero.
                    IsPaused = false;
                    IsFirstPass = true;
                    lineCount = 0;
                    // The fast-approach choice comes from one of two settings, picked by
                    // GetIsAlternate. Both default to true.
                    if (Settings.GetIsAlternate())
                        fastApproach = FontFactory.Api.GetBool(StringDecoder.DecodeString2(673209673), true);
                    else
                        fastApproach = FontFactory.Api.GetBool(StringDecoder.ResolveString3(1195819093), true);

                    // The workpiece origin defaults to 0,0,0 and its size to 100 by 100 by 10.
                    double originX = FontFactory.Api.GetDouble(StringDecoder.DecodeString(1266591542), 0d);
                    double originY = FontFactory.Api.GetDouble(StringDecoder.DecodeString2(673209672), 0d);
                    double originZ = FontFactory.Api.GetDouble(StringDecoder.DecodeString(1266591541), 0d);
                    double sizeX = FontFactory.Api.GetDouble(StringDecoder.ResolveString2(2082974191), 100d);
                    double sizeY = FontFactory.Api.GetDouble(StringDecoder.Decode(1825513913), 100d);
                    double sizeZ = FontFactory.Api.GetDouble(StringDecoder.ResolveString(1296866528), 10d);

                    // Any size above 9999 ends the run with an error box before anything is
                    // written. The cleanup here repeats what the finally block does.
                    if (sizeX > 9999d || sizeY > 9999d || sizeZ > 9999d)
                    {
                        MessageBox.Show(Localizer.ResourceLookup.GetText(StringDecoder.DecodeString3(1419166794)), Localizer.ResourceLookup.GetText(StringDecoder.ResolveString(1296866817)), MessageBoxButton.OK, MessageBoxImage.Hand);
                        Logger.Log(new object[] { StringDecoder.ResolveString(1296866535) + Localizer.ResourceLookup.GetText(StringDecoder.ResolveString(1296866534)) });
                        isRunning = false;
                        AppPaths.SetGenerating(false);
                        Formatter.NotifyFinished();
                        return;
                    }

                    Formatter.SetWorkpiece(new Point3D(originX, originY, originZ), sizeX, sizeY, sizeZ);
                    Formatter.NotifyStarted();
                    // Outside the alternate mode, safe Z is measured from the workpiece origin Z.
                    // Origin Z 2 with safeZ 5 gives a safe height of 7.
                    if (!Settings.GetIsAlternate())
                        safeZ += originZ;

                    // Header block: formatter header, product and version, date, program name,
                    // workpiece size and origin, each written as a comment line.
                    Emit(Formatter.FormatHeader());
                    Emit(Formatter.FormatComment(Localizer.ResourceLookup.GetText(StringDecoder.DecodeString2(673209675)).Replace(StringDecoder.DecodeString2(673209455), AppPaths.GetProductName() + StringDecoder.DecodeString2(673209475) + AppPaths.GetVersionText())));
                    Emit(Formatter.FormatComment(dateLine));
                    Emit(Formatter.FormatComment(StringDecoder.Decode(1825513912)));
                    Emit(Formatter.FormatComment(StringDecoder.DecodeString2(673209674) + Formatter.ProgramName()));
                    Emit(Formatter.FormatComment(string.Concat(new object[]
                    {
                        StringDecoder.DecodeString2(673209669), sizeX,
                        StringDecoder.DecodeString2(673209668), sizeY,
                        StringDecoder.DecodeString2(673209671), sizeZ,
                        StringDecoder.DecodeString2(673209541)
                    })));
                    Emit(Formatter.FormatComment(string.Concat(new object[]
                    {
                        StringDecoder.DecodeString5(1122166108), originX,
                        StringDecoder.ResolveString2(2082974149), originY,
                        StringDecoder.DecodeString2(673209671), originZ,
                        StringDecoder.DecodeString2(673209541)
                    })));

                    // Closes the header block. The modal words follow: absolute or incremental
                    // mode (chosen by GetIsEditable), working plane and units.
                    NewLine();
                    Emit(Settings.GetIsEditable() ? Formatter.FormatAbsolute() : Formatter.FormatIncremental());
                    // Measure modes other than the three planes write no plane word.
                    switch (Settings.GetMeasureMode())
                    {
                        case ProcessingMode.PlaneXY:
                            Emit(Formatter.FormatPlaneXY());
                            break;
                        case ProcessingMode.PlaneXZ:
                            Emit(Formatter.FormatPlaneXZ());
                            break;
                        case ProcessingMode.PlaneYZ:
                            Emit(Formatter.FormatPlaneYZ());
                            break;
                    }
                    // 0.03937007874015748 is 1/25.4, so in inch mode UnitScale is one millimetre
                    // in inches. A 1 mm clearance becomes about 0.0394 in.
                    UnitScale = Settings.GetIsMetric() ? 1d : 0.03937007874015748;
                    Emit(Settings.GetIsMetric() ? Formatter.FormatMetric() : Formatter.FormatInch());
                    NewLine();
                    // Starts at safe Z above the document origin. lastX and lastY are still
                    // double.MinValue here, so both axes are written.
                    Emit(RapidToSafeZ());
                    Emit(FormatRapidXY(Settings.GetOrigin().X, Settings.GetOrigin().Y));

                    // Lists run in body order. After Stop, IsFirstPass is false, so the remaining
                    // lists are skipped; disabled and empty lists are passed over.
                    foreach (DrillOperationList list in Settings.GetCurrentBody().GetOperationLists())
                    {
                        if (IsFirstPass && list.IsEnabled() && list.Count > 0)
                            ProcessOperationList(list);
                        // With an inactive host, no new list is started once more than 150 lines
                        // have been written.
                        if (!host.IsActive() && lineCount > 150)
                            break;
                    }

                    // Closing moves: back to safe Z and the document origin, then the footer and
                    // the program end.
                    NewLine();
                    Emit(RapidToSafeZ());
                    Emit(FormatRapidXY(Settings.GetOrigin().X, Settings.GetOrigin().Y));
                    Emit(Formatter.FormatFooter());
                    Emit(Formatter.FormatProgramEnd());

                    // While Drill2.MatchesName accepts the text against a decoded value, the last
                    // two characters are cut off, one pair per round.
                    string program = OutputBuilder.ToString();
                    while (Drill2.MatchesName(program, StringDecoder.DecodeString(1266591655), 859, 883))
                        program = PathOutline.SliceText(program, program.Length - 2, 2, 913, 935);

                    // With an inactive host, the program is rebuilt from four decoded comment
                    // lines followed by at most the first 35 lines of the generated text.
                    if (!host.IsActive())
                    {
                        string[] lines = program.Split(new string[] { StringDecoder.DecodeString4(877434231) }, StringSplitOptions.None);
                        program = StringDecoder.DecodeString5(1122166639);
                        program = program + Formatter.FormatComment(StringDecoder.Decode(1825513911)) + StringDecoder.Decode(1825513595);
                        program = program + Formatter.FormatComment(StringDecoder.Decode(1825513910)) + StringDecoder.Decode(1825513595);
                        program = program + Formatter.FormatComment(StringDecoder.Decode(1825513909)) + StringDecoder.Decode(1825513595);
                        program = program + Formatter.FormatComment(StringDecoder.Decode(1825513908)) + StringDecoder.Decode(1825513595);
                        for (int i = 0; i < 35 && i < lines.Length; i++)
                            program = program + lines[i] + StringDecoder.ResolveString2(2082973738);
                    }

                    // A file is written only for formatters that report they write files.
                    if (Formatter.WritesFile())
                    {
                        // The output folder comes from a stored setting, with a decoded subfolder
                        // of the documents folder as the default. It is created if missing.
                        string folder = FontFactory.Api.GetString(StringDecoder.ResolveString3(1195819783), AppPaths.GetDocumentsFolder() + StringDecoder.ResolveString3(1195819782));
                        FileHelper.EnsureDirectory(folder);
                        try
                        {
                            // The first write goes to a fixed decoded name in that folder, using
                            // the formatter's extension and encoding. The path is stored as the
                            // document's description and its folder as the author value.
                            outputFilePath = folder + StringDecoder.DecodeString5(1122166109) + Formatter.FileExtension();
                            File.WriteAllText(outputFilePath, program, Formatter.FileEncoding());
                            Logger.Log(new object[] { StringDecoder.ResolveString(1296866533) + outputFilePath + StringDecoder.ResolveString3(1195819729) });
                            Settings.SetDescription(outputFilePath);
                            Settings.SetAuthor(PathHelper.GetDirectoryName(outputFilePath));
                        }
                        catch (Exception writeError)
                        {
                            // A failed write is only logged; the steps below still run with
                            // whatever outputFilePath holds.
                            Logger.Log(new object[] { StringDecoder.DecodeString4(877434230) + writeError.Message });
                        }

                        // folderReady tells whether the folder stored through SetAuthor exists or
                        // could be created. If it could not be created, the author value falls
                        // back to the output file's folder.
                        bool folderReady = true;
                        if (!Directory.Exists(Settings.GetAuthor()))
                        {
                            try
                            {
                                Directory.CreateDirectory(Settings.GetAuthor());
                            }
                            catch
                            {
                                Logger.Log(new object[] { StringDecoder.ResolveString2(2082974266) + Localizer.ResourceLookup.GetText(StringDecoder.ResolveString2(2082974265)).Replace(StringDecoder.ResolveString2(2082973935), Settings.GetAuthor()) });
                                Logger.Log(new object[] { StringDecoder.DecodeString4(877434230) + Localizer.ResourceLookup.GetText(StringDecoder.DecodeString4(877434229)).Replace(StringDecoder.DecodeString4(877433964), PathHelper.GetDirectoryName(outputFilePath)) });
                                Settings.SetAuthor(PathHelper.GetDirectoryName(outputFilePath));
                                folderReady = false;
                            }
                        }

                        // Picks the target folder: the author folder when it is ready, otherwise
                        // the default output folder, which is created here if needed, with an
                        // error box if that fails.
                        if (folderReady)
                        {
                            folder = Settings.GetAuthor();
                        }
                        else if (!Directory.Exists(folder))
                        {
                            try
                            {
                                Directory.CreateDirectory(folder);
                            }
                            catch
                            {
                                MessageBox.Show(Localizer.ResourceLookup.GetText(StringDecoder.ResolveString2(2082974265)).Replace(StringDecoder.ResolveString2(2082973935), folder), Localizer.ResourceLookup.GetText(StringDecoder.DecodeString3(1419167388)), MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                        }

                        // Only when the document has a file path is the output copied to a name
                        // built from the folder, the file stem and the extension, overwriting any
                        // existing file. The first file is deleted and the description updated
                        // only after the copy succeeds.
                        if (Directory.Exists(folder) && Settings.GetFilePath().Length > 0)
                        {
                            string[] parts = new string[5];
                            parts[0] = folder;
                            parts[1] = StringDecoder.DecodeString2(673209526);
                            parts[2] = PathHelper.GetFileStem(Settings.GetFilePath());
                            parts[3] = StringDecoder.DecryptString(65597226);
                            parts[4] = Formatter.FileExtension();
                            string target = string.Concat(parts);
                            Logger.Log(new object[] { StringDecoder.DecodeString2(673209665) + target });
                            try
                            {
                                File.Copy(outputFilePath, target, true);
                                File.Delete(outputFilePath);
                                outputFilePath = target;
                                Settings.SetDescription(target);
                            }
                            catch
                            {
                                // If the copy or the delete fails, an error box is shown and
                                // outputFilePath keeps pointing at the first file.
                                MessageBox.Show(Localizer.ResourceLookup.GetText(StringDecoder.ResolveString3(1195819095)).Replace(StringDecoder.ResolveString3(1195819672), target), Localizer.ResourceLookup.GetText(StringDecoder.ResolveString2(2082973925)), MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                        }
                    }

                    // Logs lineCount, which counts NewLine calls rather than the lines of any
                    // shortened text.
                    Logger.Log(new object[] { string.Concat(StringDecoder.ResolveString(1296866535), lineCount, StringDecoder.DecryptString(65597136)) });

                    // The material name field holds an optional follow-up command, run only when
                    // Drill2.MatchesName accepts it against a decoded value. Two decoded
                    // placeholders in it are replaced by the document path and the output file
                    // path.
                    string command = Settings.GetMaterialName();
                    if (command != null && Drill2.MatchesName(command, StringDecoder.ResolveString3(1195819591), 65, 102))
                    {
                        command = command.Replace(StringDecoder.ResolveString3(1195819094), Settings.GetFilePath());
                        command = command.Replace(StringDecoder.DecryptString(65597137), Settings.GetDescription());
                        string arguments = StringDecoder.DecodeString5(1122166639);
                        // A command that starts with the decoded prefix is unquoted and split into
                        // program and arguments at decoded markers, and the prefix and closing
                        // marker are put back around the program. Any other command is split once
                        // at a decoded separator.
                        if (command.StartsWith(StringDecoder.ResolveString2(2082974264)))
                        {
                            command = PathHelper.Unquote(command);
                            arguments = PathHelper.TextAfter(command, StringDecoder.ResolveString3(1195819097)).Trim();
                            command = StringDecoder.ResolveString2(2082974264) + PathHelper.TextBefore(command, StringDecoder.DecodeString3(1419167343)) + StringDecoder.DecodeString3(1419167343);
                        }
                        else
                        {
                            arguments = PathHelper.TextAfter(command, StringDecoder.ResolveString3(1195819547));
                            command = PathHelper.TextBefore(command, StringDecoder.DecodeString3(1419167315));
                        }
                        // If the command fails to start, the failure is logged with the original
                        // command text and the run continues.
                        try
                        {
                            Process.Start(command, arguments);
                            Logger.Log(new object[] { StringDecoder.ResolveString2(2082974271) + command });
                        }
                        catch (Exception startError)
                        {
                            Logger.Log(new object[] { StringDecoder.DecodeString4(877434218) + startError.Message });
                            Logger.Log(new object[] { StringDecoder.DecodeString5(1122166110) + Settings.GetMaterialName() });
                        }
                    }
                }
                catch (Exception error)
                {
                    // Any other failure ends the body with a logged message; the finally block
                    // still reports the run as finished.
                    Logger.Log(new object[] { StringDecoder.DecodeString3(1419166788) + error.Message });
                }
            }
            finally
            {
                // Stop waits until isRunning is false, so this line must stay in the finally
                // block.
                isRunning = false;
                AppPaths.SetGenerating(false);
                Formatter.NotifyFinished();
                // Elapsed time is logged from the TimeSpan's Minutes, Seconds and Milliseconds
                // parts, so whole hours are not shown: a run of 1 h 2 min logs 2 minutes.
                TimeSpan elapsed = DateTime.Now - started;
                Logger.Log(new object[]
                {
                    string.Concat(new object[]
                    {
                        StringDecoder.DecryptString(65597150), elapsed.Minutes,
                        StringDecoder.ResolveString3(1195819718), elapsed.Seconds,
                        StringDecoder.DecryptString(65597192), elapsed.Milliseconds
                    })
                });
            }
        }

        /// <summary>
        /// Clears IsFirstPass so every pass loop ends at its next check, and clears IsPaused so a
        /// worker waiting in WaitWhilePaused can reach that check. It then blocks the caller,
        /// polling every 250 ms, until the worker's finally block clears isRunning. Called on the
        /// worker thread itself, it would never return.
        /// </summary>
        public void Stop()
        {
            IsFirstPass = false;
            // Without this, a paused worker would never reach its finally block and the wait below
            // would never end.
            IsPaused = false;
            Formatter.NotifyResumed();
            Formatter.NotifyStopped();
            while (isRunning)
                Initializer.Sleep(250);
        }

        /// <summary>
        /// Pausing only takes effect during a run. The worker stops at the next segment, in
        /// ProcessSegment.
        /// </summary>
        public void Pause()
        {
            if (IsFirstPass)
            {
                IsPaused = true;
                Formatter.NotifyPaused();
            }
        }

        /// <summary>
        /// Sets the depth, feed and retract fields from the list, writes a tool change when needed,
        /// finds the real final depth and positions over the first path. It then sets spindle and
        /// coolant, runs the start snippet, writes each element and closes the list. If the tool is
        /// missing, the step is zero or no depth is found, it stops early.
        /// </summary>
        private void ProcessOperationList(DrillOperationList list)
        {
            // topDepth is the larger of the two list values, so the starting level is never below
            // PeckDepth(). For example, 0 and -5 give a top of 0 and a final depth of -5.
            topDepth = Math.Max(list.SpindleSpeed(), list.PeckDepth());
            previousDepth = topDepth;
            finalDepth = list.PeckDepth();
            stepDown = list.DwellTime();
            feedRate = list.ClearanceHeight();
            plungeRate = list.RetractHeight();
            // A zero vertical feed falls back to the cutting feed.
            if (plungeRate == 0d)
                plungeRate = feedRate;
            dwellTime = list.Offset();
            retractLevel = list.Tolerance();
            toolColor = list.HighlightColor();
            NewLine();
            Logger.Log(new object[] { StringDecoder.ResolveString(1296866532) + list.Name() + StringDecoder.ResolveString3(1195819729) });
            Emit(Formatter.FormatComment(list.Name()));

            // Computed from the previous tool before currentOperation is replaced. It is true when
            // there was no tool yet, or when Drill2.MatchesName accepts the old tool's Offset
            // against the new tool name.
            bool toolChanged = currentOperation == null || Drill2.MatchesName(currentOperation.Offset, list.ToolName(), 77, 106);
            currentOperation = OperationFactoryRef.FindByName(list.ToolName());
            // An unknown tool name skips the rest of the list after its name comment.
            if (currentOperation == null)
                return;
            // A tool change resets every modal axis and the feed to double.MinValue, so the first
            // move and the first feed after the change are written in full.
            if (toolChanged || currentOperation.Width != CurrentOperationKind)
            {
                CurrentOperationKind = currentOperation.Width;
                Emit(Formatter.FormatToolChange(CurrentOperationKind, currentOperation.Offset));
                lastX = double.MinValue;
                lastY = double.MinValue;
                lastZ = double.MinValue;
                lastA = double.MinValue;
                lastB = double.MinValue;
                lastC = double.MinValue;
                currentFeed = double.MinValue;
            }

            // Plasma tools get a step of 1, so the zero-step check below does not refuse them.
            if ((currentOperation as MillTool).get_Style() == MillType.Plasma)
                stepDown = 1d;

            PreviousOperation = null;
            // The pass loops lower the depth by stepDown each round, so a zero step would never
            // reach finalDepth. The list is refused with a log entry and an error box.
            if (stepDown == 0d)
            {
                Logger.Log(new object[] { StringDecoder.DecodeString4(877434217) + Localizer.ResourceLookup.GetText(StringDecoder.DecodeString4(877434216)).Replace(StringDecoder.DecodeString4(877433964), list.Name()) });
                MessageBox.Show(Localizer.ResourceLookup.GetText(StringDecoder.DecodeString2(673209667)).Replace(StringDecoder.DecodeString2(673209455), list.Name()), Localizer.ResourceLookup.GetText(StringDecoder.ResolveString2(2082973925)), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Scans printable elements for the smallest Weight. It becomes finalDepth only when
            // every element is printable; otherwise the PeckDepth() value stays. Weights -3 and -6
            // give a final depth of -6.
            bool allPrintable = true;
            double depth = double.MaxValue;
            string unnamed = StringDecoder.ResolveString(1296867048);
            foreach (SketchElement element in list)
            {
                if (!element.IsPrintable())
                {
                    allPrintable = false;
                    continue;
                }
                double weight = element.Weight();
                depth = Math.Min(depth, weight);
                // Remembers the title of an element with no weight (double.MaxValue) for the error
                // text below.
                if (weight == double.MaxValue)
                    unnamed = element.Title();
            }

            if (allPrintable)
                finalDepth = depth;

            // Reached when every element is printable and none has a weight, because the minimum
            // then stays double.MaxValue.
            if (finalDepth == double.MaxValue)
            {
                Logger.Log(new object[] { StringDecoder.DecodeString5(1122166104) + Localizer.ResourceLookup.GetText(StringDecoder.DecodeString5(1122166105)).Replace(StringDecoder.DecodeString5(1122166705), unnamed) });
                MessageBox.Show(Localizer.ResourceLookup.GetText(StringDecoder.ResolveString2(2082974269)).Replace(StringDecoder.ResolveString2(2082973935), unnamed), Localizer.ResourceLookup.GetText(StringDecoder.Decode(1825513656)), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            Emit(list.IsActive() ? Formatter.FormatActiveStart() : Formatter.FormatInactiveStart());

            // Positions over the first path of the first element before the spindle starts, using
            // the same depth window as the first pass. With top 0, step 2 and final -5, the window
            // runs from 0 to -2.
            if (list.Count > 0)
            {
                Point3D startPoint = default(Point3D);
                SketchElement first = list[0];
                // OnBeforeSave prepares the element before it is sliced, as ProcessDrill and
                // ProcessContour also do.
                first.OnBeforeSave();
                bool hasStart = false;
                if (first.IsCurved())
                {
                    if (first.GetCount() > 0)
                    {
                        List<SegmentPath> paths = first.SplitIndexed(0, topDepth, Math.Max(finalDepth, topDepth - stepDown), list.ZOffset(), finalDepth);
                        if (paths.Count > 0 && paths[0].Count > 0)
                        {
                            startPoint = paths[0][0].StartPoint;
                            hasStart = true;
                        }
                    }
                }
                else
                {
                    List<SegmentPath> paths = first.Slice(topDepth, Math.Max(finalDepth, topDepth - stepDown), list.ZOffset(), finalDepth);
                    if (paths.Count > 0 && paths[0].Count > 0)
                    {
                        startPoint = paths[0][0].StartPoint;
                        hasStart = true;
                    }
                }
                // Without a start point no positioning is written here, and the first ProcessPath
                // call makes its own approach.
                if (hasStart)
                {
                    Emit(RapidToSafeZ());
                    Emit(FormatRapidXY(startPoint.X, startPoint.Y));
                }
            }

            // A spindle word is written only when FeedRate() is positive.
            if (list.FeedRate() > 0d)
                Emit(Formatter.FormatSpindleSpeed(list.FeedRate()));

            if (list.Cooling() == CoolingType.Flood)
                Emit(Formatter.FormatFloodCoolant());
            else if (list.Cooling() == CoolingType.Mist)
                Emit(Formatter.FormatMistCoolant());

            // The list's coolant on/off word is skipped while coolant is forced on from outside
            // through IsCoolantOn.
            if (!isCoolantOn)
                Emit(list.UseCoolant() ? Formatter.FormatCoolantOn() : Formatter.FormatCoolantOff());

            // Runs the list's start snippet. RunScript returns a decoded value when there is no
            // snippet.
            Emit(RunScript(list.Label(), list.Tags()));

            // previousDepth is reset to topDepth for every element, so each element's approach
            // starts from the top level.
            foreach (SketchElement element in list)
            {
                if (!IsFirstPass)
                    continue;
                previousDepth = topDepth;
                ProcessElement(element);
                if (!host.IsActive() && lineCount > 150)
                    break;
            }

            // Closing order: end snippet, tool off, coolant end unless coolant is forced on, then
            // coolant stop when the list used flood or mist.
            Emit(RunScript(list.Comment(), list.Aliases()));
            Emit(Formatter.FormatToolOff());
            if (!isCoolantOn)
                Emit(Formatter.FormatCoolantEnd());
            if (list.Cooling() != CoolingType.None)
                Emit(Formatter.FormatCoolantStop());
        }

        /// <summary>
        /// Writes one element: a comment and its start snippet, a first pass and an optional second
        /// pass, the end snippet, then a climb to safe Z for everything except drill elements.
        /// </summary>
        private void ProcessElement(SketchElement element)
        {
            // OutputLine reports which element is being written.
            outputLine = Formatter.ProgramName() + StringDecoder.DecodeString5(1122166381) + element.Title();
            Logger.Log(new object[] { StringDecoder.DecodeString5(1122166106) + element.Title() + StringDecoder.ResolveString(1296867053) });

            // View elements produce only a comment and their script snippet, with no motion.
            if (element.Page() == OperationKind.View)
            {
                Emit(Formatter.FormatComment(element.Title() + StringDecoder.ResolveString(1296866538) + element.ScriptName2() + StringDecoder.ResolveString3(1195819729)));
                Emit(RunScript(element.ScriptName2(), element.ParamValues()));
                return;
            }

            Emit(Formatter.FormatComment(element.Title()));
            Emit(RunScript(element.ScriptName2(), element.ParamValues()));

            // Curved elements go through ProcessContour, which works by piece index; the others go
            // through ProcessDrill, which works by depth window. The first pass cuts at
            // Stroke2().ClearanceHeight(). A second pass follows when Stroke2().FinalDepth() is
            // positive, at StartDepth() when that is positive and otherwise at the same feed.
            if (element.IsCurved())
            {
                feedRate = element.Stroke2().ClearanceHeight();
                ProcessContour(element, false);
                if (element.Stroke2().FinalDepth() > 0d)
                {
                    if (element.Stroke2().StartDepth() > 0d)
                        feedRate = element.Stroke2().StartDepth();
                    ProcessContour(element, true);
                }
            }
            else
            {
                feedRate = element.Stroke2().ClearanceHeight();
                ProcessDrill(element, false);
                if (element.Stroke2().FinalDepth() > 0d)
                {
                    if (element.Stroke2().StartDepth() > 0d)
                        feedRate = element.Stroke2().StartDepth();
                    ProcessDrill(element, true);
                }
            }

            // OnAfterLoad pairs with the OnBeforeSave done in the pass methods.
            Emit(RunScript(element.ScriptKind2(), element.ParamDefaults2()));
            element.OnAfterLoad();
            // Drill elements stay at their retract height, so the next drill element with the same
            // cycle can continue without a climb.
            if (element.Page() != OperationKind.DrillPath && element.Page() != OperationKind.DrillScript)
                Emit(RapidToSafeZ());
            // The next ProcessDrill reads this to decide whether to climb to safe Z first.
            PreviousOperation = element;
        }

        /// <summary>
        /// Writes an element pass by pass from topDepth down to finalDepth. Each round asks the
        /// element for paths between upperDepth and currentDepth and writes them through
        /// ProcessPath. When there are none and the element is a drill element, it writes a cycle
        /// or manual moves at each centre point instead. With top 0, step 2 and final -5, the
        /// windows are 0 to -2, -2 to -4 and -4 to -5.
        /// </summary>
        private void ProcessDrill(SketchElement op, bool secondPass)
        {
            bool done = false;
            double upperDepth = topDepth;
            // The first window's bottom is one step below the top, but never below finalDepth.
            currentDepth = Math.Max(finalDepth, topDepth - stepDown);
            double startDepth = currentDepth;
            bool plunged = false;
            bool positioned = false;

            // Only tapping and other cycle types get a second pass; drilling, peck, manual, target
            // and boring return here.
            if ((op.Page() == OperationKind.DrillPath || op.Page() == OperationKind.DrillScript) && secondPass)
            {
                DrillOperation drillType = DrillOperation.Drilling;
                if (op.Page() == OperationKind.DrillPath)
                    drillType = (op as DrillPath).Page();
                if (op.Page() == OperationKind.DrillScript)
                    drillType = (op as DrillScript).Page();
                if (drillType == DrillOperation.Drilling
                    || drillType == DrillOperation.PeckDrilling
                    || drillType == DrillOperation.Manual
                    || drillType == DrillOperation.Target
                    || drillType == DrillOperation.Boring)
                    return;
            }

            op.OnBeforeSave();

            while (!done && IsFirstPass)
            {
                Initializer.DoEvents();
                List<SegmentPath> paths = null;
                if (secondPass)
                    paths = op.Split(upperDepth, currentDepth, op.Stroke2().ZOffset(), finalDepth);
                else
                    paths = op.Slice(upperDepth, currentDepth, op.Stroke2().ZOffset(), finalDepth);

                // Empty paths are dropped; i-- revisits the index that the removal shifted into.
                for (int i = 0; i < paths.Count; i++)
                {
                    if (paths[i].Count == 0)
                        paths.RemoveAt(i--);
                }

                if (paths.Count != 0)
                {
                    lowestZ = double.MaxValue;
                    foreach (SegmentPath path in paths)
                    {
                        // For CanDelete2 elements the pass depth follows the geometry: it is set
                        // to the path's start Z before writing and to the lowest Z reached
                        // afterwards.
                        if (op.CanDelete2())
                            currentDepth = path[0].StartPoint.Z;
                        if (IsFirstPass)
                            ProcessPath(path, op);
                        if (op.CanDelete2())
                            currentDepth = lowestZ;
                    }
                }
                else if (op.Page() == OperationKind.DrillPath || op.Page() == OperationKind.DrillScript)
                {
                    // Drill elements without path output write one hole per centre point, taking
                    // the pause from Title().
                    List<Point3D> points = null;
                    DrillOperation drillType = DrillOperation.Drilling;
                    double pause = 0d;
                    if (op.Page() == OperationKind.DrillPath)
                    {
                        points = (op as DrillPath).GetCenterPoints();
                        drillType = (op as DrillPath).Page();
                        pause = (op as DrillPath).Title();
                    }
                    if (op.Page() == OperationKind.DrillScript)
                    {
                        points = (op as DrillScript).Clone();
                        drillType = (op as DrillScript).Page();
                        pause = (op as DrillScript).Title();
                    }

                    foreach (Point3D point in points)
                    {
                        // Before the first hole of a pass the tool climbs to safe Z, unless the
                        // previous element was a DrillPath with the same cycle. The cast runs only
                        // after the Page() check.
                        if (!plunged && !positioned)
                        {
                            if (PreviousOperation == null
                                || PreviousOperation.Page() != OperationKind.DrillPath
                                || ((DrillPath)PreviousOperation).Page() != drillType)
                                Emit(RapidToSafeZ());
                        }

                        if (drillType == DrillOperation.Drilling)
                        {
                            SetFeed(plungeRate);
                            // ChangedAxes runs before TrackAxes because C# evaluates arguments
                            // left to right and TrackAxes updates lastX to lastZ. In the other
                            // order, no axis would count as changed.
                            Emit(Formatter.FormatDrillCycle(ChangedAxes(point.X, point.Y, currentDepth), TrackAxes(point.X, point.Y, currentDepth), retractLevel, dwellTime));
                            plunged = true;
                        }
                        else if (drillType == DrillOperation.PeckDrilling)
                        {
                            SetFeed(plungeRate);
                            // Peck cycles go straight to finalDepth with stepDown as the peck.
                            // currentDepth is set to finalDepth, so the depth loop ends after this
                            // pass.
                            Emit(Formatter.FormatPeckCycle(ChangedAxes(point.X, point.Y, finalDepth), TrackAxes(point.X, point.Y, finalDepth), retractLevel, stepDown));
                            plunged = false;
                            currentDepth = finalDepth;
                        }
                        else if (drillType == DrillOperation.Tapping)
                        {
                            SetFeed(plungeRate);
                            Emit(Formatter.FormatTapCycle(ChangedAxes(point.X, point.Y, currentDepth), TrackAxes(point.X, point.Y, currentDepth), retractLevel));
                            plunged = true;
                        }
                        else if (drillType == DrillOperation.Boring)
                        {
                            SetFeed(plungeRate);
                            Emit(Formatter.FormatBoreCycle(ChangedAxes(point.X, point.Y, currentDepth), TrackAxes(point.X, point.Y, currentDepth), retractLevel, dwellTime));
                            plunged = true;
                        }
                        else if (drillType == DrillOperation.Manual)
                        {
                            // Manual holes: rapid over the point, rapid to one UnitScale above the
                            // previous level, feed down to the pass depth, optional dwell, then
                            // rapid back to retractLevel.
                            Emit(FormatRapidXY(point.X, point.Y));
                            Emit(FormatRapidZ(previousDepth + UnitScale));
                            SetFeed(plungeRate);
                            Emit(FormatLinear(lastX, lastY, currentDepth));
                            if (pause > 0d)
                                Emit(Formatter.FormatDwell(pause));
                            Emit(FormatRapid(lastX, lastY, retractLevel));
                            plunged = true;
                        }
                        else if (drillType == DrillOperation.Target)
                        {
                            // Target points: an optional rapid in Z at the current XY when
                            // IsVisible2() is set, then a rapid to the point itself.
                            if ((op as DrillPath).IsVisible2())
                                Emit(FormatRapid(lastX, lastY, point.Z));
                            Emit(FormatRapidPoint(point));
                            plunged = false;
                        }
                        // Once a hole has been written, later points in this pass skip the safe-Z
                        // check above.
                        positioned = true;
                    }
                }

                // The pass is the last one when the depth reached finalDepth within 1e-12 or went
                // below it.
                done = Math.Abs(currentDepth - finalDepth) < 1e-12 || currentDepth < finalDepth;
                // CanDelete2 elements also stop when their paths reached finalDepth exactly or
                // never went below the first window's bottom.
                if (op.CanDelete2() && (lowestZ == finalDepth || lowestZ > startDepth))
                    done = true;

                // Next window: the old bottom becomes the top and the bottom drops by stepDown,
                // clamped at finalDepth. A bottom of -4 with step 2 and final -5 becomes -5.
                previousDepth = upperDepth = currentDepth;
                currentDepth -= stepDown;
                if (currentDepth < finalDepth)
                    currentDepth = finalDepth;

                if (!host.IsActive() && lineCount > 150)
                    return;
            }
        }

        /// <summary>
        /// Works like ProcessDrill but for curved elements, which are written by piece index. Each
        /// round takes GetCount() pieces on the first pass or GetLevel() on the second, asks each
        /// piece for paths between upperDepth and lowerDepth, and writes them. The element's end
        /// snippet runs after every depth round, and the element finishes at safe Z.
        /// </summary>
        private void ProcessContour(SketchElement op, bool secondPass)
        {
            bool done = false;
            double upperDepth = topDepth;
            currentDepth = Math.Max(finalDepth, topDepth - stepDown);
            op.OnBeforeSave();
            double lowerDepth = currentDepth;

            while (!done && IsFirstPass)
            {
                Initializer.DoEvents();
                int count = 0;
                if (secondPass)
                    count = op.GetLevel();
                else
                    count = op.GetCount();
                // No pieces means nothing to cut; the loop ends without writing a pass.
                if (count == 0)
                    break;

                lowestZ = double.MaxValue;
                for (int index = 0; index < count; index++)
                {
                    List<SegmentPath> paths = null;
                    if (secondPass)
                        paths = op.Expand(index, upperDepth, lowerDepth, op.Stroke2().ZOffset(), finalDepth);
                    else
                        paths = op.SplitIndexed(index, upperDepth, lowerDepth, op.Stroke2().ZOffset(), finalDepth);

                    foreach (SegmentPath path in paths)
                    {
                        if (path.Count == 0)
                            continue;
                        if (op.CanDelete2())
                            currentDepth = path[0].StartPoint.Z;
                        if (IsFirstPass)
                            ProcessPath(path, op);
                        if (op.CanDelete2())
                            currentDepth = lowestZ;
                        // This break only leaves the path loop; the depth loop checks the limit
                        // again below.
                        if (!host.IsActive() && lineCount > 150)
                            break;
                    }
                }

                // lowerDepth is clamped to finalDepth below, so reaching it within 1e-12 ends the
                // loop.
                done = Math.Abs(lowerDepth - finalDepth) < 1e-12;
                if (op.CanDelete2() && (lowestZ == finalDepth || lowestZ > lowerDepth))
                    done = true;

                previousDepth = upperDepth = currentDepth;
                currentDepth = currentDepth - stepDown;
                lowerDepth = currentDepth;
                if (currentDepth < finalDepth)
                {
                    currentDepth = finalDepth;
                    lowerDepth = finalDepth;
                }

                // The end snippet runs once per depth round, and ProcessElement runs it once more
                // after the element.
                Emit(RunScript(op.ScriptKind2(), op.ParamDefaults2()));
                if (!host.IsActive() && lineCount > 150)
                    break;
            }

            op.OnAfterLoad();
            Emit(RapidToSafeZ());
            PreviousOperation = op;
        }

        /// <summary>
        /// Moves the tool from its last position to the start of one path, plunges or ramps to
        /// depth, sets the cutting feed and writes each segment. The approach depends on the
        /// element's flags, its ZOffset, the level above, and the horizontal distance to the start
        /// compared with approachRadius. path[0] requires a non-empty path, and both callers drop
        /// empty paths first.
        /// </summary>
        private void ProcessPath(SegmentPath path, SketchElement op)
        {
            MillTool tool = (MillTool)currentOperation;
            // The approach radius is 1.5 times the tool diameter, or 1.5 times twice get_Depth()
            // for triangle tools. A 6 mm cutter gives 9.
            double approachRadius = tool.Diameter;
            if (tool.get_Style() == MillType.Triangle)
                approachRadius = tool.get_Depth() * 2d;
            approachRadius *= 1.5;

            Point3D start = path[0].StartPoint;
            if (op.CanDelete2())
                previousDepth = start.Z;

            bool plunged = false;
            bool rapidApproach = false;
            // Snapshot of the position before any approach move. The comparisons below use it, not
            // the updated fields.
            Point3D last = new Point3D(lastX, lastY, lastZ);

            // Hidden elements rise to one UnitScale above the pass depth and rapid over the start
            // without plunging.
            if (op.IsHidden())
            {
                Emit(FormatRapid(last.X, last.Y, currentDepth + UnitScale));
                Emit(FormatRapidXY(start.X, start.Y));
                rapidApproach = false;
            }
            else if (op.Stroke2().ZOffset() != 0d && previousDepth > start.Z)
            {
                // With a ZOffset and the previous level above the start: a near start is reached
                // by feeding down to the previous level and then across. A far start goes via safe
                // Z and a rapid over it, plus, with fastApproach, a rapid to one UnitScale above
                // the higher of the previous and pass levels.
                if (PointMath.HorizontalDistance(new Point3D(lastX, lastY, previousDepth), start) < approachRadius)
                {
                    Emit(FormatLinear(lastX, lastY, previousDepth));
                    Emit(FormatLinearXY(start.X, start.Y));
                }
                else
                {
                    Emit(RapidToSafeZ());
                    Emit(FormatRapidXY(start.X, start.Y));
                    if (fastApproach)
                        Emit(FormatRapid(start.X, start.Y, Math.Max(previousDepth, currentDepth) + UnitScale));
                }
            }
            else if (start.X == last.X && start.Y == last.Y && start.Z <= last.Z)
            {
                // Already over the start and not below it: no move is written, but a rapid descent
                // is allowed when the previous level lies between the pass depth and the current
                // Z.
                if (previousDepth > currentDepth && previousDepth < lastZ)
                    rapidApproach = true;
            }
            else
            {
                // Every remaining case turns the tool off before moving.
                Emit(Formatter.FormatToolOff());
                // Start above the tool and within the radius: printable elements feed straight to
                // it, others rise by rapid and then move across.
                if (start.Z > last.Z && PointMath.HorizontalDistance(last, start) < approachRadius)
                {
                    plunged = true;
                    if (op.IsPrintable())
                    {
                        Emit(FormatLinearPoint(start));
                    }
                    else
                    {
                        rapidApproach = true;
                        Emit(FormatRapidZ(start.Z));
                        Emit(FormatRapidXY(start.X, start.Y));
                    }
                }
                else if (PointMath.HorizontalDistance(last, start) > approachRadius)
                {
                    // A start beyond the radius counts as a plunge. Closed elements rapid to a
                    // point one UnitScale short of the start, first one UnitScale above the
                    // current Z and then one above the start Z, and then feed in. From (0,0,-2) to
                    // (10,0,-2) with UnitScale 1, that is (9,0,-1) twice, then the start. Open
                    // elements go via safe Z.
                    plunged = true;
                    if (op.IsClosed())
                    {
                        if (PointMath.Distance(last, start) > UnitScale)
                        {
                            Point3D nearStart = PointMath.PointAlong(last, start, PointMath.Distance(last, start) - UnitScale);
                            Emit(FormatRapid(nearStart.X, nearStart.Y, last.Z + UnitScale));
                            Point3D aboveStart = PointMath.PointAlong(last, start, PointMath.Distance(last, start) - UnitScale);
                            Emit(FormatRapid(aboveStart.X, aboveStart.Y, start.Z + UnitScale));
                            Emit(FormatLinearPoint(start));
                        }
                    }
                    else
                    {
                        rapidApproach = true;
                        Emit(RapidToSafeZ());
                        Emit(FormatRapidXY(start.X, start.Y));
                        // Printable open elements may rapid down to one UnitScale above the higher
                        // of topDepth and the pass depth, then plunge at feed. Other elements keep
                        // rapidApproach for the descent below.
                        if (op.IsPrintable())
                        {
                            if (fastApproach)
                                Emit(FormatRapid(start.X, start.Y, Math.Max(topDepth, currentDepth) + UnitScale));
                            rapidApproach = false;
                        }
                        else if (fastApproach)
                        {
                            Emit(FormatRapid(start.X, start.Y, Math.Max(previousDepth, currentDepth) + UnitScale));
                        }
                    }
                }
                else
                {
                    // Within the radius and not higher: feed across in XY at the current Z.
                    Emit(FormatLinearXY(start.X, start.Y));
                }
            }

            // Elements without a ZOffset plunge here. Elements with a ZOffset only feed to the
            // start at the previous level.
            if (op.Stroke2().ZOffset() == 0d)
            {
                // Plunges only when ScriptEditorControl.ArePointsEqual accepts the start against
                // the position held before the approach.
                if (ScriptEditorControl.ArePointsEqual(start, last, 385, 492))
                {
                    Emit(Formatter.FormatToolOn());
                    // After a rapid approach, a setting may add a rapid down to one UnitScale
                    // above the previous level.
                    if (rapidApproach && FontFactory.Api.GetBool(StringDecoder.DecodeString2(673209673), true))
                        Emit(FormatRapidZ(previousDepth + UnitScale));

                    // Ramp entry applies when Overlap is positive and below the cutting feed and
                    // Clearance is positive. The tool then feeds at Overlap down by at most
                    // Clearance from the previous level, never below the pass depth and never
                    // upwards. For Z 5, previous level 0, pass depth -4 and Clearance 1, the move
                    // goes to -1.
                    if (tool.Overlap > 0d && tool.Clearance > 0d && tool.Overlap < feedRate)
                    {
                        double rampDepth = Math.Min(lastZ, Math.Max(currentDepth, previousDepth - tool.Clearance));
                        if (rampDepth != lastZ)
                            SetFeed(tool.Overlap);
                        Emit(FormatLinear(start.X, start.Y, rampDepth));
                    }

                    // Printable elements plunge to the start's own Z. The others plunge to the
                    // pass depth, with a depth comment written first.
                    if (op.IsPrintable())
                    {
                        // A second setting decides whether a rapid first brings the tool to one
                        // UnitScale above the start Z.
                        if (rapidApproach && FontFactory.Api.GetBool(StringDecoder.ResolveString(1296867173), true))
                            Emit(FormatRapidZ(start.Z + UnitScale));
                        SetFeed(plungeRate);
                        Emit(FormatLinear(start.X, start.Y, start.Z));
                    }
                    else
                    {
                        Emit(Formatter.FormatDepthComment(currentDepth));
                        if (currentDepth != lastZ)
                            SetFeed(plungeRate);
                        Emit(FormatLinear(start.X, start.Y, currentDepth));
                    }

                    // The dwell follows only a real plunge, not a start the tool was already over.
                    if (plunged && dwellTime > 0d)
                        Emit(Formatter.FormatDwell(dwellTime));
                }
                // The cutting feed is queued so it comes before the first segment.
                SetFeed(feedRate);
            }
            else
            {
                SetFeed(feedRate);
                // Moves to the start XY at the previous level, unless the tool is already exactly
                // at the start.
                if (start.X != lastX || start.Y != lastY || start.Z != lastZ)
                    Emit(FormatLinear(start.X, start.Y, previousDepth));
            }

            foreach (Arc2 segment in path)
            {
                if (IsFirstPass)
                    ProcessSegment(segment);
            }

            // Tracks the deepest end point so CanDelete2 passes can stop early; previousDepth then
            // follows the path's end.
            if (path.Count > 0 && path[path.Count - 1].EndPoint.Z < lowestZ)
                lowestZ = path[path.Count - 1].EndPoint.Z;

            if (op.CanDelete2())
                previousDepth = path[path.Count - 1].EndPoint.Z;
        }

        /// <summary>
        /// Writes one segment, as an arc or a straight feed to its end, after checking the host
        /// limit and waiting out a pause. lowestZ also takes the segment's start Z into account.
        /// </summary>
        private void ProcessSegment(Arc2 segment)
        {
            if (!host.IsActive() && lineCount > 150)
                return;

            if (segment.StartPoint.Z < lowestZ)
                lowestZ = segment.StartPoint.Z;

            Initializer.DoEvents();
            // This is the only place where a pause holds the worker, so pausing takes effect
            // between segments.
            WaitWhilePaused();

            if (segment.IsCurved)
            {
                if (segment.IsClockwise)
                    Emit(FormatClockwiseArc(segment.StartPoint.X, segment.StartPoint.Y, segment.StartPoint.Z, segment.EndPoint.X, segment.EndPoint.Y, segment.EndPoint.Z, segment.CenterPoint.X, segment.CenterPoint.Y));
                else
                    Emit(FormatCounterClockwiseArc(segment.StartPoint.X, segment.StartPoint.Y, segment.StartPoint.Z, segment.EndPoint.X, segment.EndPoint.Y, segment.EndPoint.Z, segment.CenterPoint.X, segment.CenterPoint.Y));
                return;
            }

            Emit(FormatLinear(segment.EndPoint.X, segment.EndPoint.Y, segment.EndPoint.Z));
        }

        /// <summary>
        /// Turns a named snippet into output text. A null name or one equal to a decoded value
        /// returns a decoded value, and a name with no ScriptCommand in ItemList.Instance is
        /// returned as literal text. Otherwise the command runs with this generator's script, the
        /// given arguments and the current X, Y and Z. Decoded placeholders in the result are then
        /// replaced by safeZ and by tool values.
        /// </summary>
        private string RunScript(string name, object[] arguments)
        {
            if (name == null)
                return StringDecoder.ResolveString2(2082973737);
            if (name == StringDecoder.DecryptString(65597238))
                return StringDecoder.ResolveString2(2082973737);

            ScriptCommand command = ItemList.Instance.FindByName(name);
            if (command == null)
                return name;

            command.Script = Script;
            command.Values = arguments;
            string result = command.BuildExpression(new double[] { lastX, lastY, lastZ });
            // Numbers are inserted with double.ToString(), so they follow the current culture and
            // are not rounded to Formatter.Decimals().
            result = result.Replace(StringDecoder.DecodeString4(877434223), safeZ.ToString());

            // Needs a tool; this is only reached after ProcessOperationList has found one.
            MillTool tool = (MillTool)currentOperation;
            result = result.Replace(StringDecoder.DecryptString(65597149), tool.Diameter.ToString());
            // One placeholder gets half the diameter, for example 3 for a 6 mm tool.
            result = result.Replace(StringDecoder.DecodeString(1266591551), (tool.Diameter / 2d).ToString());
            result = result.Replace(StringDecoder.DecodeString5(1122166107), tool.Thickness.ToString());
            result = result.Replace(StringDecoder.DecryptString(65597146), tool.Height.ToString());
            result = result.Replace(StringDecoder.DecodeString4(877434222), tool.Width.ToString());
            result = result.Replace(StringDecoder.ResolveString(1296866537), tool.get_Feed().ToString());
            // The remaining placeholders take values from the same tool object again, through its
            // CamOperation members.
            result = result.Replace(StringDecoder.DecodeString2(673210045), currentOperation.Width.ToString());
            result = result.Replace(StringDecoder.Decode(1825513907), currentOperation.Offset.ToString());
            result = result.Replace(StringDecoder.DecodeString2(673210044), currentOperation.Clearance.ToString());
            result = result.Replace(StringDecoder.Decode(1825513906), currentOperation.Diameter.ToString());
            result = result.Replace(StringDecoder.ResolveString3(1195819099), currentOperation.Overlap.ToString());
            result = result.Replace(StringDecoder.ResolveString2(2082974257), currentOperation.Thickness.ToString());
            return result;
        }

        /// <summary>
        /// Returns the letters of the axes whose values differ from the modal position, without
        /// changing that position. It pairs with TrackAxes.
        /// </summary>
        private char[] ChangedAxes(double x, double y, double z)
        {
            List<char> axes = new List<char>();
            if (x != lastX)
                axes.Add(XAxisLetter);
            if (y != lastY)
                axes.Add(YAxisLetter);
            if (z != lastZ)
                axes.Add(ZAxisLetter);
            return axes.ToArray();
        }

        /// <summary>
        /// Returns the differing values in the same X, Y, Z order as ChangedAxes and records them
        /// as the new position. Unlike FormatRapid, it does not round.
        /// </summary>
        private double[] TrackAxes(double x, double y, double z)
        {
            List<double> values = new List<double>();
            if (x != lastX)
            {
                values.Add(x);
                lastX = x;
            }
            if (y != lastY)
            {
                values.Add(y);
                lastY = y;
            }
            if (z != lastZ)
            {
                values.Add(z);
                lastZ = z;
            }
            return values.ToArray();
        }

        private string FormatRapidPoint(Point3D point)
        {
            return FormatRapid(point.X, point.Y, point.Z);
        }

        /// <summary>
        /// Keeps the current Z.
        /// </summary>
        private string FormatRapidXY(double x, double y)
        {
            return FormatRapid(x, y, lastZ);
        }

        /// <summary>
        /// Rounds the target to Formatter.Decimals() and writes only the changed axes, or all three
        /// when AlwaysOutputAxes() is set. The rounded values become the modal position, so later
        /// comparisons use the same rounding. From (10,5,2) to (10,5,-1) gives a Z-only rapid. A
        /// target equal to the modal position returns a decoded value without calling the
        /// formatter.
        /// </summary>
        private string FormatRapid(double x, double y, double z)
        {
            if (y == 0d)
                Logger.Break();

            List<char> axes = new List<char>();
            List<double> values = new List<double>();
            string result = StringDecoder.DecryptString(65597238);
            double roundedX = AngleMath.Round(x, Formatter.Decimals(), 881, 894);
            double roundedY = AngleMath.Round(y, Formatter.Decimals(), 722, 733);
            double roundedZ = AngleMath.Round(z, Formatter.Decimals(), 122, 117);

            if (roundedX == lastX && roundedY == lastY && roundedZ == lastZ)
                return result;

            if (Formatter.AlwaysOutputAxes() || roundedX != lastX)
            {
                axes.Add(XAxisLetter);
                values.Add(roundedX);
            }
            if (Formatter.AlwaysOutputAxes() || roundedY != lastY)
            {
                axes.Add(YAxisLetter);
                values.Add(roundedY);
            }
            if (Formatter.AlwaysOutputAxes() || roundedZ != lastZ)
            {
                axes.Add(ZAxisLetter);
                values.Add(roundedZ);
            }

            if (axes.Count > 0)
                result = Formatter.FormatRapid(axes.ToArray(), values.ToArray());
            else
                result = StringDecoder.ResolveString3(1195819591);

            lastX = roundedX;
            lastY = roundedY;
            lastZ = roundedZ;
            return result;
        }

        private string FormatLinearPoint(Point3D point)
        {
            return FormatLinear(point.X, point.Y, point.Z);
        }

        private string FormatLinearXY(double x, double y)
        {
            return FormatLinear(x, y, lastZ);
        }

        /// <summary>
        /// Follows the same rules as FormatRapid, for feed moves.
        /// </summary>
        private string FormatLinear(double x, double y, double z)
        {
            List<char> axes = new List<char>();
            List<double> values = new List<double>();
            string result = StringDecoder.DecodeString(1266591437);
            double roundedX = AngleMath.Round(x, Formatter.Decimals(), 300, 291);
            double roundedY = AngleMath.Round(y, Formatter.Decimals(), 42, 37);
            double roundedZ = AngleMath.Round(z, Formatter.Decimals(), 377, 374);

            if (roundedX == lastX && roundedY == lastY && roundedZ == lastZ)
                return result;

            if (Formatter.AlwaysOutputAxes() || roundedX != lastX)
            {
                axes.Add(XAxisLetter);
                values.Add(roundedX);
            }
            if (Formatter.AlwaysOutputAxes() || roundedY != lastY)
            {
                axes.Add(YAxisLetter);
                values.Add(roundedY);
            }
            if (Formatter.AlwaysOutputAxes() || roundedZ != lastZ)
            {
                axes.Add(ZAxisLetter);
                values.Add(roundedZ);
            }

            if (axes.Count > 0)
                result = Formatter.FormatLinear(axes.ToArray(), values.ToArray());
            else
                result = StringDecoder.DecodeString2(673209530);

            lastX = roundedX;
            lastY = roundedY;
            lastZ = roundedZ;
            return result;
        }

        private string FormatClockwiseArc(double startX, double startY, double startZ, double endX, double endY, double endZ, double centerX, double centerY)
        {
            List<char> axes = new List<char>();
            List<double> values = new List<double>();
            double roundedX = AngleMath.Round(endX, Formatter.Decimals(), 577, 590);
            double roundedY = AngleMath.Round(endY, Formatter.Decimals(), 522, 517);
            double roundedZ = AngleMath.Round(endZ, Formatter.Decimals(), 208, 223);

            if (Formatter.AlwaysOutputArcAxes() || roundedX != lastX)
            {
                axes.Add(XAxisLetter);
                values.Add(roundedX);
            }
            if (Formatter.AlwaysOutputArcAxes() || roundedY != lastY)
            {
                axes.Add(YAxisLetter);
                values.Add(roundedY);
            }
            if (Formatter.AlwaysOutputArcAxes() || roundedZ != lastZ)
            {
                axes.Add(ZAxisLetter);
                values.Add(roundedZ);
            }

            axes.Add('I');
            axes.Add('J');
            if (Formatter.IncrementalArcCenters())
            {
                values.Add(AngleMath.Round(centerX - startX, Formatter.Decimals(), 828, 819));
                values.Add(AngleMath.Round(centerY - startY, Formatter.Decimals(), 839, 840));
            }
            else
            {
                values.Add(AngleMath.Round(centerX, Formatter.Decimals(), 571, 564));
                values.Add(AngleMath.Round(centerY, Formatter.Decimals(), 684, 675));
            }

            string result = StringDecoder.DecryptString(65597238);
            if (axes.Count > 0)
                result = Formatter.FormatClockwiseArc(axes.ToArray(), values.ToArray());
            else
                result = StringDecoder.DecodeString5(1122166639);

            lastX = roundedX;
            lastY = roundedY;
            lastZ = roundedZ;
            return result;
        }

        /// <summary>
        /// Counterclockwise twin of FormatClockwiseArc, with the same axis and centre rules.
        /// </summary>
        private string FormatCounterClockwiseArc(double startX, double startY, double startZ, double endX, double endY, double endZ, double centerX, double centerY)
        {
            List<char> axes = new List<char>();
            List<double> values = new List<double>();
            double roundedX = AngleMath.Round(endX, Formatter.Decimals(), 419, 428);
            double roundedY = AngleMath.Round(endY, Formatter.Decimals(), 525, 514);
            double roundedZ = AngleMath.Round(endZ, Formatter.Decimals(), 371, 380);

            if (Formatter.AlwaysOutputArcAxes() || roundedX != lastX)
            {
                axes.Add(XAxisLetter);
                values.Add(roundedX);
            }
            if (Formatter.AlwaysOutputArcAxes() || roundedY != lastY)
            {
                axes.Add(YAxisLetter);
                values.Add(roundedY);
            }
            if (Formatter.AlwaysOutputArcAxes() || roundedZ != lastZ)
            {
                axes.Add(ZAxisLetter);
                values.Add(roundedZ);
            }

            axes.Add('I');
            axes.Add('J');
            if (Formatter.IncrementalArcCenters())
            {
                values.Add(AngleMath.Round(centerX - startX, Formatter.Decimals(), 480, 495));
                values.Add(AngleMath.Round(centerY - startY, Formatter.Decimals(), 35, 44));
            }
            else
            {
                values.Add(AngleMath.Round(centerX, Formatter.Decimals(), 678, 681));
                values.Add(AngleMath.Round(centerY, Formatter.Decimals(), 710, 713));
            }

            string result = StringDecoder.DecodeString2(673209530);
            if (axes.Count > 0)
                result = Formatter.FormatCounterClockwiseArc(axes.ToArray(), values.ToArray());
            else
                result = StringDecoder.ResolveString(1296867048);

            lastX = roundedX;
            lastY = roundedY;
            lastZ = roundedZ;
            return result;
        }

        /// <summary>
        /// Compares the unrounded z with lastZ and stores it unrounded, unlike FormatRapid. An
        /// equal Z returns a decoded value.
        /// </summary>
        private string FormatRapidZ(double z)
        {
            if (lastZ == z)
                return StringDecoder.DecryptString(65597238);
            lastZ = z;
            return Formatter.FormatRapid(new char[] { ZAxisLetter }, new double[] { z });
        }

        private string RapidToSafeZ()
        {
            return FormatRapidZ(safeZ);
        }

        /// <summary>
        /// Queues a feed word only when the feed changes. FlushLine puts it in front of the next
        /// flushed output, so it appears before the move that follows. currentFeed is updated
        /// either way.
        /// </summary>
        private void SetFeed(double feed)
        {
            if (currentFeed != feed)
            {
                PendingText = Formatter.FormatFeed(feed);
                HasPendingOutput = true;
            }
            currentFeed = feed;
        }

        /// <summary>
        /// Rapid on a single rotary axis, rounded like the linear axes and skipped when unchanged.
        /// </summary>
        public string FormatAxisA(double a)
        {
            List<char> axes = new List<char>();
            List<double> values = new List<double>();
            double rounded = AngleMath.Round(a, Formatter.Decimals(), 934, 937);
            if (rounded == lastA)
                return StringDecoder.ResolveString3(1195819591);
            axes.Add('A');
            values.Add(rounded);
            lastA = rounded;
            return Formatter.FormatRapid(axes.ToArray(), values.ToArray());
        }

        public string FormatAxisB(double b)
        {
            List<char> axes = new List<char>();
            List<double> values = new List<double>();
            double rounded = AngleMath.Round(b, Formatter.Decimals(), 908, 899);
            if (rounded == lastB)
                return StringDecoder.DecodeString(1266591437);
            axes.Add('B');
            values.Add(rounded);
            lastB = rounded;
            return Formatter.FormatRapid(axes.ToArray(), values.ToArray());
        }

        public string FormatAxisCOnly(double c)
        {
            List<char> axes = new List<char>();
            List<double> values = new List<double>();
            double rounded = AngleMath.Round(c, Formatter.Decimals(), 150, 153);
            if (rounded == lastC)
                return StringDecoder.DecodeString4(877434034);
            axes.Add('C');
            values.Add(rounded);
            lastC = rounded;
            return Formatter.FormatRapid(axes.ToArray(), values.ToArray());
        }

        public string FormatRapidWithA(double a, double x, double y)
        {
            return FormatRapidWithA(a, x, y, lastZ);
        }

        /// <summary>
        /// Rapid with the A axis first, then the changed linear axes. AlwaysOutputAxes() is not
        /// consulted, and lastA to lastZ are updated as each axis is added.
        /// </summary>
        public string FormatRapidWithA(double a, double x, double y, double z)
        {
            List<char> axes = new List<char>();
            List<double> values = new List<double>();
            double roundedX = AngleMath.Round(x, Formatter.Decimals(), 510, 497);
            double roundedY = AngleMath.Round(y, Formatter.Decimals(), 903, 904);
            double roundedZ = AngleMath.Round(z, Formatter.Decimals(), 547, 556);
            double roundedA = AngleMath.Round(a, Formatter.Decimals(), 194, 205);

            if (roundedA != lastA)
            {
                axes.Add('A');
                values.Add(roundedA);
                lastA = roundedA;
            }
            if (roundedX != lastX)
            {
                axes.Add(XAxisLetter);
                values.Add(roundedX);
                lastX = roundedX;
            }
            if (roundedY != lastY)
            {
                axes.Add(YAxisLetter);
                values.Add(roundedY);
                lastY = roundedY;
            }
            if (roundedZ != lastZ)
            {
                axes.Add(ZAxisLetter);
                values.Add(roundedZ);
                lastZ = roundedZ;
            }

            if (axes.Count > 0)
                return Formatter.FormatRapid(axes.ToArray(), values.ToArray());
            return StringDecoder.DecodeString(1266591437);
        }

        /// <summary>
        /// Feed-move versions of the rotary-axis formatters.
        /// </summary>
        public string FormatLinearAxisA(double a)
        {
            List<char> axes = new List<char>();
            List<double> values = new List<double>();
            double rounded = AngleMath.Round(a, Formatter.Decimals(), 4, 11);
            if (rounded == lastA)
                return StringDecoder.DecryptString(65597238);
            axes.Add('A');
            values.Add(rounded);
            lastA = rounded;
            return Formatter.FormatLinear(axes.ToArray(), values.ToArray());
        }

        public string FormatLinearAxisB(double b)
        {
            List<char> axes = new List<char>();
            List<double> values = new List<double>();
            double rounded = AngleMath.Round(b, Formatter.Decimals(), 859, 852);
            if (rounded == lastB)
                return StringDecoder.DecodeString2(673209530);
            axes.Add('B');
            values.Add(rounded);
            lastB = rounded;
            return Formatter.FormatLinear(axes.ToArray(), values.ToArray());
        }

        public string FormatLinearAxisC(double c)
        {
            List<char> axes = new List<char>();
            List<double> values = new List<double>();
            double rounded = AngleMath.Round(c, Formatter.Decimals(), 875, 868);
            if (rounded == lastC)
                return StringDecoder.ResolveString2(2082973737);
            axes.Add('C');
            values.Add(rounded);
            lastC = rounded;
            return Formatter.FormatLinear(axes.ToArray(), values.ToArray());
        }

        public string FormatLinearWithA(double a, double x, double y)
        {
            return FormatLinearWithA(a, x, y, lastZ);
        }

        /// <summary>
        /// Feed twin of FormatRapidWithA, with the same axis order.
        /// </summary>
        public string FormatLinearWithA(double a, double x, double y, double z)
        {
            List<char> axes = new List<char>();
            List<double> values = new List<double>();
            double roundedX = AngleMath.Round(x, Formatter.Decimals(), 2, 13);
            double roundedY = AngleMath.Round(y, Formatter.Decimals(), 732, 723);
            double roundedZ = AngleMath.Round(z, Formatter.Decimals(), 552, 551);
            double roundedA = AngleMath.Round(a, Formatter.Decimals(), 535, 536);

            if (roundedA != lastA)
            {
                axes.Add('A');
                values.Add(roundedA);
                lastA = roundedA;
            }
            if (roundedX != lastX)
            {
                axes.Add(XAxisLetter);
                values.Add(roundedX);
                lastX = roundedX;
            }
            if (roundedY != lastY)
            {
                axes.Add(YAxisLetter);
                values.Add(roundedY);
                lastY = roundedY;
            }
            if (roundedZ != lastZ)
            {
                axes.Add(ZAxisLetter);
                values.Add(roundedZ);
                lastZ = roundedZ;
            }

            if (axes.Count > 0)
                return Formatter.FormatLinear(axes.ToArray(), values.ToArray());
            return StringDecoder.DecodeString2(673209530);
        }

        /// <summary>
        /// The public move methods format one move against the modal position and write it as a
        /// complete line through Emit. Coordinates that are not passed keep their modal values.
        /// </summary>
        public void MoveToX(double x)
        {
            Emit(FormatRapid(x, lastY, lastZ));
        }

        public void MoveToY(double y)
        {
            Emit(FormatRapid(lastX, y, lastZ));
        }

        public void RapidTo(double x, double y)
        {
            Emit(FormatRapid(x, y, lastZ));
        }

        public void RapidTo(double x, double y, double z)
        {
            Emit(FormatRapid(x, y, z));
        }

        public void MoveToZ(double z)
        {
            Emit(FormatRapid(lastX, lastY, z));
        }

        public void LinearToX(double x)
        {
            Emit(FormatLinear(x, lastY, lastZ));
        }

        public void LinearToY(double y)
        {
            Emit(FormatLinear(lastX, y, lastZ));
        }

        public void LinearTo(double x, double y)
        {
            Emit(FormatLinear(x, y, lastZ));
        }

        public void LinearTo(double x, double y, double z)
        {
            Emit(FormatLinear(x, y, z));
        }

        public void EmitDepth(double z)
        {
            Emit(FormatLinear(lastX, lastY, z));
        }

        /// <summary>
        /// Writes a rapid to safeZ.
        /// </summary>
        public void EmitCurrentFeed()
        {
            Emit(RapidToSafeZ());
        }

        public void EmitAxisA(double a)
        {
            Emit(FormatAxisA(a));
        }

        public void EmitAxisB(double b)
        {
            Emit(FormatAxisB(b));
        }

        public void EmitAxisC(double c)
        {
            Emit(FormatAxisCOnly(c));
        }

        public void RapidWithA(double a, double x, double y)
        {
            Emit(FormatRapidWithA(a, x, y));
        }

        public void RapidWithA(double a, double x, double y, double z)
        {
            Emit(FormatRapidWithA(a, x, y, z));
        }

        public void LinearAxisA(double a)
        {
            Emit(FormatLinearAxisA(a));
        }

        public void LinearAxisB(double b)
        {
            Emit(FormatLinearAxisB(b));
        }

        public void LinearAxisC(double c)
        {
            Emit(FormatLinearAxisC(c));
        }

        public void LinearWithA(double a, double x, double y)
        {
            Emit(FormatLinearWithA(a, x, y));
        }

        public void LinearWithA(double a, double x, double y, double z)
        {
            Emit(FormatLinearWithA(a, x, y, z));
        }

        /// <summary>
        /// Arcs stay at the current Z. The centre is passed before the end point, while the
        /// formatter takes the end point before the centre.
        /// </summary>
        public void ArcClockwise(double startX, double startY, double centerX, double centerY, double endX, double endY)
        {
            Emit(FormatClockwiseArc(startX, startY, lastZ, endX, endY, lastZ, centerX, centerY));
        }

        public void ArcCounterClockwise(double startX, double startY, double centerX, double centerY, double endX, double endY)
        {
            Emit(FormatCounterClockwiseArc(startX, startY, lastZ, endX, endY, lastZ, centerX, centerY));
        }

        /// <summary>
        /// The text goes through Emit unchanged, as its own line.
        /// </summary>
        public void EmitRawText(string text)
        {
            Emit(text);
        }

        /// <summary>
        /// Writes a dwell word for the value through Formatter.FormatDwell.
        /// </summary>
        public void EmitFeed(double value)
        {
            Emit(Formatter.FormatDwell(value));
        }

        /// <summary>
        /// Read from Settings.GetUnit(), separately from the GetIsMetric() flag that sets
        /// UnitScale.
        /// </summary>
        public bool IsMillimeter
        {
            get { return Settings.GetUnit() == TORVITRO.GraphicsUnit.Millimeter; }
        }

        public bool IsInch
        {
            get { return Settings.GetUnit() == TORVITRO.GraphicsUnit.Inch; }
        }

        /// <summary>
        /// Highlight colour of the current list.
        /// </summary>
        public Color ToolColor
        {
            get { return toolColor; }
        }

        /// <summary>
        /// These wrappers each write one formatter word as its own line through Emit.
        /// </summary>
        public void EmitComment(string text)
        {
            Emit(Formatter.FormatComment(text));
        }

        public void EmitCoolantOn()
        {
            Emit(Formatter.FormatCoolantOn());
        }

        public void EmitCoolantOff()
        {
            Emit(Formatter.FormatCoolantOff());
        }

        public void EmitCoolantEnd()
        {
            Emit(Formatter.FormatCoolantEnd());
        }

        public void EmitFloodCoolant()
        {
            Emit(Formatter.FormatFloodCoolant());
        }

        public void EmitMistCoolant()
        {
            Emit(Formatter.FormatMistCoolant());
        }

        public void EmitCoolantStop()
        {
            Emit(Formatter.FormatCoolantStop());
        }

        public void EmitCutterCompLeft()
        {
            Emit(Formatter.FormatCutterCompLeft());
        }

        public void EmitCutterCompRight()
        {
            Emit(Formatter.FormatCutterCompRight());
        }

        public void EmitCutterCompOff()
        {
            Emit(Formatter.FormatCutterCompOff());
        }

        public void EmitAbsolute()
        {
            Emit(Formatter.FormatAbsolute());
        }

        public void EmitIncremental()
        {
            Emit(Formatter.FormatIncremental());
        }

        public void EmitPlaneXY()
        {
            Emit(Formatter.FormatPlaneXY());
        }

        public void EmitPlaneXZ()
        {
            Emit(Formatter.FormatPlaneXZ());
        }

        public void EmitPlaneYZ()
        {
            Emit(Formatter.FormatPlaneYZ());
        }

        public void EmitInch()
        {
            Emit(Formatter.FormatInch());
        }

        public void EmitMetric()
        {
            Emit(Formatter.FormatMetric());
        }

        public void EmitOptionalStop()
        {
            Emit(Formatter.FormatOptionalStop());
        }

        public void EmitProgramStop()
        {
            Emit(Formatter.FormatProgramStop());
        }

        /// <summary>
        /// Writes a feed word at once without going through SetFeed, so currentFeed is not updated.
        /// A later SetFeed compares against the old value.
        /// </summary>
        public void EmitFeedRate(double feed)
        {
            Emit(Formatter.FormatFeed(feed));
        }

        /// <summary>
        /// Ends the current line through NewLine, which adds one to lineCount.
        /// </summary>
        public void ResetCycleCounter()
        {
            NewLine();
        }

        public void EmitToolOffset(int tool, int offset)
        {
            Emit(Formatter.FormatToolOffset(tool, offset));
        }

        public void EmitHomeAll()
        {
            Emit(Formatter.FormatHomeAll());
        }

        public void EmitHomeZ()
        {
            Emit(Formatter.FormatHomeZ());
        }

        // The drilling cycles a post script asks for (drilling, peck, tapping, boring), written
        // as ProcessDrill writes them at a hole.

        public void Drill(double x, double y, double z, double retract, double pause)
        {
            Emit(Formatter.FormatDrillCycle(ChangedAxes(x, y, z), TrackAxes(x, y, z), retract, pause));
        }

        public void PeckDrill(double x, double y, double z, double retract, double delta)
        {
            Emit(Formatter.FormatPeckCycle(ChangedAxes(x, y, z), TrackAxes(x, y, z), retract, delta));
        }

        public void Tap(double x, double y, double z, double retract)
        {
            Emit(Formatter.FormatTapCycle(ChangedAxes(x, y, z), TrackAxes(x, y, z), retract));
        }

        public void Bore(double x, double y, double z, double retract, double pause)
        {
            Emit(Formatter.FormatBoreCycle(ChangedAxes(x, y, z), TrackAxes(x, y, z), retract, pause));
        }
    }
}
