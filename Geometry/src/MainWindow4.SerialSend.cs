/*
 * Sends a text file over a SerialConnection and reports progress to the active document. It has
 * two modes: size-limited packets that the user confirms one by one, or lines streamed as they are
 * read. OnStartClick finds the file, creates the connection in idleTimer and picks the mode from
 * HasPendingBytes. Confirmed packets go through LogResult and streamed lines through TrySendChunk,
 * and both retry Send until it succeeds or IsConnected returns true. OnProgressChanged builds its
 * label from pageIndex2 and entryCount, which the senders set. OnTimerTick, hooked to a camera
 * refresh or a model frame, calls Disconnect and unhooks itself.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;

namespace Geometry
{
    public partial class MainWindow4 : Window, IComponentConnector
    {
        private void OnStartClick(object sender, RoutedEventArgs e)
        {
            // Cleared so that the first progress report of this run calls ShowProgress again.
            this.isBusy2 = false;
            // Three paths are tried in turn: the output path as is, then with the selected
            // definition's extension appended, then joined with a further string and that
            // extension. If none exists, the method returns before any connection is created.
            string path = this.changeTracker.GetOutputPath();
            if (!ScriptEditorWindow.FileExists(path, 9, 38))
                path = CuboidModel.Concat(path, this.GetSelectedDefinition().GetExtension(), 219, 176);
            if (!ScriptEditorWindow.FileExists(path, 58, 21))
                path = SyntaxColorizer.JoinThree(this.changeTracker.GetOutputPath(), StringDecoder.ResolveString3(1195819609), this.GetSelectedDefinition().GetExtension(), 294, 314);
            if (!ScriptEditorWindow.FileExists(path, 179, 156))
                return;

            // Start time for the elapsed-time entry written in the finally block.
            DateTime now = RectangleShape.CurrentTime(6, 93);
            byte[] buffer = null;
            // A new connection is made for each run; its ConnectionChanged event reaches
            // OnProgressChanged with non-null args.
            this.idleTimer = new SerialConnection();
            this.idleTimer.ConnectionChanged += new EventHandler(this.OnProgressChanged);
            this.idleTimer.IsBusy(true);
            // The log file name is the resolved input path with a suffix appended.
            this.idleTimer.SetLogFile(CuboidModel.Concat(path, StringDecoder.ResolveString3(1195819825), 194, 169));
            try
            {
                if (this.idleTimer.HasPendingBytes())
                {
                    bool keepSending = true;
                    // In packet mode lines are read and encoded with the connection's Encoding,
                    // while stream mode below encodes with ASCII.
                    string[] lines = ElementFinder.ReadAllLines(path, this.idleTimer.Encoding(), 850, 876);
                    List<byte> byteList = new List<byte>();
                    // lineIndex carries over between packets, and packetNumber counts packets from
                    // 1 for the dialog and the log.
                    int lineIndex = 0;
                    int packetNumber = 0;
                    // One pass per packet; it stops when all lines are used or the user chose
                    // Cancel.
                    while (lineIndex < lines.Length && keepSending)
                    {
                        packetNumber++;
                        // Each packet is closed by the size check below, which compares against
                        // the full PendingCount, or by reaching the end of the lines.
                        while (keepSending)
                        {
                            // End of file: the packet holding the remaining lines is closed here.
                            if (lineIndex >= lines.Length)
                            {
                                // From the second packet on, a non-empty DeviceInfo is put in
                                // front. It gets the Signature value appended unless it matches a
                                // given name, and prepended unless it already starts with a given
                                // prefix.
                                if (packetNumber > 1 && RouteConnector2.GetTextLength(this.idleTimer.DeviceInfo(), 1019, 950) > 0)
                                {
                                    string header = this.idleTimer.DeviceInfo();
                                    if (!Drill2.MatchesName(header, StringDecoder.Decode(1825513595), 1005, 965))
                                        header = CuboidModel.Concat(header, this.idleTimer.Signature(), 542, 629);
                                    if (!EventRaiser.StartsWithText(header, StringDecoder.ResolveString2(2082973738), 509, 409))
                                        header = CuboidModel.Concat(this.idleTimer.Signature(), header, 591, 548);
                                    byteList.InsertRange(0, Position3D.EncodeString(this.idleTimer.Encoding(), header, 76, 72));
                                }
                                // The trailer from DeviceSerial gets the Signature value prepended
                                // unless it already starts with a given prefix.
                                if (lineIndex < lines.Length - 1 && RouteConnector2.GetTextLength(this.idleTimer.DeviceSerial(), 685, 736) > 0)
                                {
                                    string trailer = this.idleTimer.DeviceSerial();
                                    if (!EventRaiser.StartsWithText(trailer, StringDecoder.ResolveString(1296867313), 117, 17))
                                        trailer = CuboidModel.Concat(this.idleTimer.Signature(), trailer, 5, 110);
                                    byteList.AddRange(Position3D.EncodeString(this.idleTimer.Encoding(), trailer, 244, 240));
                                }
                                buffer = byteList.ToArray();
                                // The dialog shows the packet number inside a localized message.
                                // Yes sends the packet, No skips it and goes on, and Cancel stops
                                // after this packet.
                                MessageBoxResult lastResult = RotatingElement.ShowMessage(TextFormatter.ReplaceText(this.documentManager.GetString(StringDecoder.ResolveString3(1195819824)), StringDecoder.ResolveString3(1195819672), packetNumber.ToString(), 965, 941), ValueConverter.ToText(SpriteRenderer.GetHeaderContent(this.attributeEditMenuItem, 169, 143), 726, 650), MessageBoxButton.YesNoCancel, 681, 749);
                                if (lastResult == MessageBoxResult.Yes)
                                {
                                    this.LogResult(buffer, packetNumber);
                                    // After the final packet, HasData is polled every 250 ms so
                                    // the last send drains before the finally block runs.
                                    while (this.idleTimer.HasData())
                                        DelayHelper.Sleep(250);
                                }
                                if (lastResult == MessageBoxResult.Cancel)
                                    keepSending = false;
                                // Lets pending window messages run between packets so the UI keeps
                                // updating.
                                Initializer.DoEvents();
                                break;
                            }

                            // The byteList.Count > 0 guard below means a line longer than the
                            // limit is still taken alone into an empty packet instead of being
                            // retried forever. For example, with PendingCount 100 and 40-byte
                            // lines, two lines give 80 bytes; the third would make 120, which is
                            // at least 100, so it opens packet two.
                            byte[] lineBytes = Position3D.EncodeString(this.idleTimer.Encoding(), CuboidModel.Concat(lines[lineIndex], this.idleTimer.Signature(), 995, 904), 714, 718);
                            // If the next line would reach the limit and the packet already holds
                            // data, the packet is closed without it and lineIndex is not advanced,
                            // so the same line opens the next packet.
                            if (byteList.Count > 0 && byteList.Count + lineBytes.Length >= this.idleTimer.PendingCount())
                            {
                                // Header and trailer are added after the size check, so they are
                                // not counted against PendingCount.
                                if (packetNumber > 1 && RouteConnector2.GetTextLength(this.idleTimer.DeviceInfo(), 288, 365) > 0)
                                {
                                    string header = this.idleTimer.DeviceInfo();
                                    if (!Drill2.MatchesName(header, StringDecoder.DecryptString(65597239), 702, 662))
                                        header = CuboidModel.Concat(header, this.idleTimer.Signature(), 195, 168);
                                    if (!EventRaiser.StartsWithText(header, StringDecoder.ResolveString(1296867313), 761, 669))
                                        header = CuboidModel.Concat(this.idleTimer.Signature(), header, 451, 424);
                                    byteList.InsertRange(0, Position3D.EncodeString(this.idleTimer.Encoding(), header, 91, 95));
                                }
                                // The loop guard has already passed, so lineIndex is below
                                // lines.Length here and the trailer is added whenever DeviceSerial
                                // is non-empty.
                                if (lineIndex < lines.Length && RouteConnector2.GetTextLength(this.idleTimer.DeviceSerial(), 118, 59) > 0)
                                {
                                    string trailer = this.idleTimer.DeviceSerial();
                                    if (!EventRaiser.StartsWithText(trailer, StringDecoder.DecodeString(1266591655), 257, 357))
                                        trailer = CuboidModel.Concat(this.idleTimer.Signature(), trailer, 163, 200);
                                    byteList.AddRange(Position3D.EncodeString(this.idleTimer.Encoding(), trailer, 517, 513));
                                }
                                buffer = byteList.ToArray();
                                // Unlike the end-of-file case, no HasData wait follows a Yes here;
                                // the next packet is built at once.
                                MessageBoxResult messageBoxResult = RotatingElement.ShowMessage(TextFormatter.ReplaceText(this.documentManager.GetString(StringDecoder.DecodeString4(877434263)), StringDecoder.DecodeString4(877433964), packetNumber.ToString(), 11, 99), ValueConverter.ToText(SpriteRenderer.GetHeaderContent(this.attributeEditMenuItem, 877, 843), 516, 600), MessageBoxButton.YesNoCancel, 114, 54);
                                if (messageBoxResult == MessageBoxResult.Yes)
                                    this.LogResult(buffer, packetNumber);
                                if (messageBoxResult == MessageBoxResult.Cancel)
                                    keepSending = false;
                                Initializer.DoEvents();
                                break;
                            }

                            // The line fits, so it is kept and the next line is taken.
                            byteList.AddRange(lineBytes);
                            lineIndex++;
                        }
                        // Emptied after every packet, whether it was sent, skipped or cancelled.
                        byteList.Clear();
                    }
                }
                else
                {
                    string[] lines = ElementFinder.ReadAllLines(path, this.idleTimer.Encoding(), 119, 73);
                    // OnTimerTick is hooked only for these two document types; any other type gets
                    // no hook.
                    if (this.activeDocument is LayoutState)
                        this.cameraService.Refreshed += new EventHandler(this.OnTimerTick);
                    else if (this.activeDocument is AssimpModel)
                        this.modelViewer.AddFrameHandler(new EventHandler(this.OnTimerTick));
                    // Progress in stream mode counts lines rather than bytes.
                    this.entryCount = lines.Length;
                    foreach (string line in lines)
                    {
                        buffer = Position3D.EncodeString(RibbonMeshBuilder.GetAsciiEncoding(823, 848), CuboidModel.Concat(line, this.idleTimer.Signature(), 903, 1004), 85, 81);
                        this.TrySendChunk(buffer);
                        this.pageIndex2++;
                        // The null args make OnProgressChanged skip the receive-queue addition, so
                        // only the increment above counts.
                        this.OnProgressChanged(this.idleTimer, null);
                        // Streaming stops early once IsConnected returns true, the same condition
                        // that ends the retry loop in TrySendChunk.
                        if (this.idleTimer.IsConnected())
                            break;
                    }
                }
            }
            finally
            {
                // A new delegate for the same method and target compares equal to the one added
                // earlier, so this removes that handler.
                if (this.activeDocument is LayoutState)
                    this.cameraService.Refreshed -= new EventHandler(this.OnTimerTick);
                else if (this.activeDocument is AssimpModel)
                    this.modelViewer.RemoveFrameHandler(new EventHandler(this.OnTimerTick));
                this.idleTimer.ConnectionChanged -= new EventHandler(this.OnProgressChanged);
                this.activeDocument.HideProgress();
                // The connection must drain before SendPortName is called.
                while (this.idleTimer.HasData())
                    DelayHelper.Sleep(250);
                this.idleTimer.SendPortName();
                // The elapsed time covers the whole run, including time spent in confirmation
                // dialogs.
                TimeSpan timeSpan = DateTime.Now - now;
                object[] objArgs = new object[1];
                objArgs[0] = string.Concat(new object[]
                {
                    StringDecoder.ResolveString3(1195819827),
                    timeSpan.Hours,
                    StringDecoder.DecryptString(65597192),
                    timeSpan.Minutes,
                    StringDecoder.ResolveString3(1195819718),
                    timeSpan.Seconds,
                    StringDecoder.DecryptString(65597192),
                    timeSpan.Milliseconds
                });
                Logger.Write(objArgs);
            }
        }

        /// <summary>
        /// Retries with the same data and no delay between attempts. Nothing is returned, so a
        /// success and a stop through IsConnected look the same to the caller.
        /// </summary>
        private void TrySendChunk(byte[] data)
        {
            bool sent;
            do
            {
                sent = this.idleTimer.Send(data, false);
            }
            while (!sent && !this.idleTimer.IsConnected());
        }

        /// <summary>
        /// Sends one packet and logs how long it took. Setting entryCount to the packet length and
        /// pageIndex2 to 0 makes the progress label count bytes of this packet.
        /// </summary>
        private void LogResult(byte[] data, int packetNumber)
        {
            if (this.activeDocument is LayoutState)
                this.cameraService.Refreshed += new EventHandler(this.OnTimerTick);
            else if (this.activeDocument is AssimpModel)
                this.modelViewer.AddFrameHandler(new EventHandler(this.OnTimerTick));
            this.entryCount = data.Length;
            this.pageIndex2 = 0;
            DateTime startTime = RectangleShape.CurrentTime(345, 258);
            bool sent;
            do
            {
                sent = this.idleTimer.Send(data, false);
            }
            while (!sent && !this.idleTimer.IsConnected());
            // A packetNumber of -1 skips the log entry; OnStartClick always passes 1 or more.
            if (packetNumber == -1)
                return;
            // Only the send retry loop is timed, not the confirmation dialog.
            TimeSpan timeSpan = TimeMath.Subtract(RectangleShape.CurrentTime(615, 572), startTime, 751, 727);
            object[] objArgs = new object[1];
            objArgs[0] = string.Concat(new object[]
            {
                StringDecoder.DecodeString2(673209835),
                packetNumber,
                StringDecoder.DecryptString(65597055),
                Document3.GetTimeSpanHours(ref timeSpan, 1013, 961),
                StringDecoder.ResolveString3(1195819718),
                PanelExtensions.GetMinutes(ref timeSpan, 481, 390),
                StringDecoder.DecryptString(65597192),
                PointMath2.GetSeconds(ref timeSpan, 26, 55),
                StringDecoder.ResolveString3(1195819718),
                timeSpan.Milliseconds
            });
            Logger.Write(objArgs);
        }

        /// <summary>
        /// Calls Disconnect and then unhooks itself, so each hook acts at most once.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            this.idleTimer.Disconnect();
            if (this.activeDocument is LayoutState)
                this.cameraService.Refreshed -= new EventHandler(this.OnTimerTick);
            else if (this.activeDocument is AssimpModel)
                this.modelViewer.RemoveFrameHandler(new EventHandler(this.OnTimerTick));
        }

        private void OnProgressChanged(object sender, EventArgs e)
        {
            // Calls made directly in this file pass null, so the receive queue length is added
            // only for non-null args.
            if (e != null)
                this.pageIndex2 += ((SerialConnection)sender).ReceiveQueueLength();
            ColorChangedArgs args = new ColorChangedArgs()
            {
                IsRefresh = true,
                UseAnimation = true
            };
            // The percentage uses integer division: 37 done of 150 gives 3700 / 150 = 24.
            // entryCount must be non-zero here, or the division throws.
            args.Label = ShapeChain.JoinParts(new object[]
            {
                this.pageIndex2.ToString(),
                StringDecoder.DecodeString(1266591654),
                this.entryCount.ToString(),
                StringDecoder.Decode(1825513765),
                100 * this.pageIndex2 / this.entryCount,
                StringDecoder.DecryptString(65597052)
            }, 994, 907);
            this.activeDocument.ReportProgress(args);
            // ShowProgress runs only on the first report after OnStartClick cleared isBusy2.
            if (!this.isBusy2)
            {
                this.isBusy2 = true;
                this.activeDocument.ShowProgress();
            }
        }

        /// <summary>
        /// Hands the click straight to SwitchActiveDrawing.
        /// </summary>
        private void OnCancelClick(object sender, EventArgs e)
        {
            this.SwitchActiveDrawing();
        }

        /// <summary>
        /// Hands the click straight to BindActiveDrawing.
        /// </summary>
        private void OnExitClick(object sender, EventArgs e)
        {
            this.BindActiveDrawing();
        }
    }
}
