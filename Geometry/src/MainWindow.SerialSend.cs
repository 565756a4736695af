/*
 * Sends a text file over a serial controller, either as size-limited blocks that the user confirms
 * one at a time or line by line with progress shown in the current view. StartTransfer finds the
 * file, builds a new SerialController, hooks its ConnectionChanged event to OnTransferProgress and
 * picks a mode from HasData. In block mode each confirmed block goes to ShowSummary, which sends
 * it and logs its timing. In line mode each line goes to WriteBytes. OnStateChanged cuts the
 * transfer from view events. The finally block unhooks the handlers, waits for the port to close
 * and logs the total elapsed time.
 */
using System;
using System.Collections.Generic;
using System.Windows;
namespace Geometry {
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        private void StartTransfer(object sender, System.Windows.RoutedEventArgs e)
        {
            
            // All locals are declared up front. data holds the most recently built block or line
            // and starts as null.
            string path;
            DateTime startTime;
            byte[] data;
            bool keepGoing;
            string[] lines;
            List<byte> block;
            int lineIndex;
            int blockNumber;
            byte[] lineBytes;
            string openCommand;
            string closeCommand;
            MessageBoxResult answer;
            TimeSpan elapsed;
            object[] summary;
            
            // isRunning is cleared so that the first progress callback of this transfer refreshes
            // the view once.
            this.isRunning = false;
            // The file path is tried in up to three forms: the settings folder itself, then that
            // path joined with the current command's file name, then a path built from the folder,
            // a decoded string and the file name.
            path = this.settings.GetFolder();
            if (!FileChecker.FileExists(path, 848, 882))
            {
                
                path = SyntaxColorizer.ConcatStrings(path, this.GetCurrentCommand().GetFileName(), 302, 310);
                
            }
            
            if (!FileChecker.FileExists(path, 149, 183))
            {
                
                path = SplineShape.SelectString(this.settings.GetFolder(), StringDecoder.Decrypt(957506305),
                    this.GetCurrentCommand().GetFileName(), 82, 41);
                
            }
            
            // If none of the three candidates exists, the method returns before any controller is
            // created or any handler is hooked, so the finally cleanup is not needed.
            if (!FileChecker.FileExists(path, 537, 571))
            {
                
                return;
                
            }
            
            startTime = CrossMarker.GetNow(110, 42);
            data = null;
            // Each call creates a new controller, and its ConnectionChanged handler is removed
            // again in the finally block.
            this.transfer = new SerialController();
            this.transfer.ConnectionChanged += new EventHandler(this.OnTransferProgress);
            
            this.transfer.KeepOpen = true;
            
            // The log goes to a path made from the file path with a decoded suffix appended.
            this.transfer.StartLogging(SyntaxColorizer.ConcatStrings(path, StringDecoder.Decrypt(957506085), 274, 266));
            
            // The finally block runs on normal completion, on cancel and on an exception, so
            // handlers are always unhooked and the port is always waited on and closed.
            try
            {
                
                // HasData selects block mode, where lines are grouped under BufferedCount and each
                // block needs confirmation. Otherwise lines are streamed one by one.
                if (this.transfer.HasData)
                {
                    
                    keepGoing = true;
                    lines = DrawingGroup.ReadLines(path, this.transfer.Encoding, 452, 414);
                    block = new List<byte>();
                    lineIndex = 0;
                    blockNumber = 0;
                    
                    while (lineIndex < lines.Length && keepGoing)
                    {
                        
                        // blockNumber starts at 1 for the first block. It is shown in the prompt,
                        // and a value above 1 is what makes the open command get prepended.
                        blockNumber++;
                        
                        // Each block is closed by the size check below, which compares against
                        // the full transfer buffer size, or by reaching the end of the lines.
                        while (keepGoing)
                        {
                            
                            // Once the lines run out, the block built so far is flushed as the
                            // final block.
                            if (lineIndex >= lines.Length)
                            {
                                
                                // Only blocks after the first get the open command, and only when
                                // it is non-empty.
                                if (blockNumber > 1 && SuggestionBox.GetLength(this.transfer.OpenCommand, 784, 821) > 0)
                                {
                                    
                                    openCommand = this.transfer.OpenCommand;
                                    // If the open command does not already end with a decoded
                                    // marker, ResponseText is appended. If it does not start with
                                    // another marker, ResponseText is also put in front.
                                    if (!TrackView.EndsWithText(openCommand, StringDecoder.ResolveString(1017064930), 610, 606))
                                    {
                                        
                                        openCommand = SyntaxColorizer.ConcatStrings(openCommand, this.transfer.ResponseText, 867, 891);
                                        
                                    }
                                    
                                    if (!Position3D.TextStartsWith(openCommand, StringDecoder.DecodeString3(1540053342), 480, 417))
                                    {
                                        
                                        openCommand = SyntaxColorizer.ConcatStrings(this.transfer.ResponseText, openCommand, 1020, 996);
                                        
                                    }
                                    
                                    // Inserting at index 0 puts the open command ahead of the line
                                    // bytes already in the block.
                                    block.InsertRange(0, BinaryHelpers.GetEncodedBytes(this.transfer.Encoding, openCommand, 766, 727));
                                    
                                }
                                
                                data = block.ToArray();
                                // The prompt is built from a resource string, a decoded string and
                                // the block number, together with text from the source control's
                                // header. Its answer decides whether this block is sent.
                                answer = PointMath.ShowMessage(SplineShape.SelectString(this.resources.GetString(StringDecoder.Decrypt(957506484)),
                                    StringDecoder.Decrypt(957506259), blockNumber.ToString(), 133, 249),
                                    ImageAsset.ObjectToString(SampleEntries.GetHeader(this.sourceControl, 541, 568), 758, 659),
                                    MessageBoxButton.YesNoCancel, 771, 811);
                                
                                if (answer == MessageBoxResult.Yes)
                                {
                                    
                                    // For the final block only, after sending, the loop polls
                                    // every 250 ms until the port is no longer open.
                                    this.ShowSummary(data, blockNumber);
                                    while (this.transfer.IsOpen)
                                    {
                                        
                                        Delay.Wait(250);
                                        
                                    }
                                    
                                }
                                
                                // Cancel clears keepGoing, which ends both loops. No skips
                                // sending. In this branch either answer ends the outer loop
                                // anyway, because lineIndex has reached the end.
                                if (answer == MessageBoxResult.Cancel)
                                {
                                    
                                    keepGoing = false;
                                    
                                }
                                
                                // DoEvents processes pending window messages so the UI stays
                                // responsive during this synchronous loop.
                                ThreadHelper.DoEvents();
                                break;
                                
                            }
                            
                            // Every line gets ResponseText appended before it is encoded, and the
                            // size check uses these encoded bytes.
                            lineBytes = BinaryHelpers.GetEncodedBytes(this.transfer.Encoding,
                                SyntaxColorizer.ConcatStrings(lines[lineIndex], this.transfer.ResponseText, 827, 803), 948, 925);
                            
                            // A line that would push the block to the buffer size or beyond is
                            // left for the next block: unless the block is still empty, lineIndex
                            // is not advanced, so the same line starts that block.
                            if (block.Count + lineBytes.Length >= this.transfer.BufferedCount)
                            {
                                
                                // An empty block means this single line alone reaches
                                // BufferedCount. It is taken whole and lineIndex moves on, which
                                // avoids looping forever on it. For example, with BufferedCount
                                // 100, a 120-byte line becomes its own block.
                                if (block.Count == 0)
                                {
                                    block.AddRange(lineBytes);
                                    lineIndex++;
                                }
                                
                                // This is the same open-command handling as the final-block
                                // branch. It prepends the command to every block after the first.
                                if (blockNumber > 1 && SuggestionBox.GetLength(this.transfer.OpenCommand, 597, 624) > 0)
                                {
                                    
                                    openCommand = this.transfer.OpenCommand;
                                    if (!TrackView.EndsWithText(openCommand, StringDecoder.DecodeString2(1906432626), 259, 319))
                                    {
                                        
                                        openCommand = SyntaxColorizer.ConcatStrings(openCommand, this.transfer.ResponseText, 952, 928);
                                        
                                    }
                                    
                                    if (!Position3D.TextStartsWith(openCommand, StringDecoder.DecodeString6(224054230), 744, 681))
                                    {
                                        
                                        openCommand = SyntaxColorizer.ConcatStrings(this.transfer.ResponseText, openCommand, 98, 122);
                                        
                                    }
                                    
                                    block.InsertRange(0, BinaryHelpers.GetEncodedBytes(this.transfer.Encoding, openCommand, 544, 521));
                                    
                                }
                                
                                // The close command is appended only when lines remain for a later
                                // block, so the final block never gets it.
                                if (lineIndex < lines.Length && SuggestionBox.GetLength(this.transfer.CloseCommand, 149, 176) > 0)
                                {
                                    
                                    closeCommand = this.transfer.CloseCommand;
                                    // The close command only gets ResponseText put in front of it.
                                    // Unlike the open command, there is no check on how it ends.
                                    if (!Position3D.TextStartsWith(closeCommand, StringDecoder.DecodeString4(1467998771), 335, 270))
                                    {
                                        
                                        closeCommand = SyntaxColorizer.ConcatStrings(this.transfer.ResponseText, closeCommand, 377, 353);
                                        
                                    }
                                    
                                    block.AddRange(BinaryHelpers.GetEncodedBytes(this.transfer.Encoding, closeCommand, 684, 645));
                                    
                                }
                                
                                data = block.ToArray();
                                answer = PointMath.ShowMessage(SplineShape.SelectString(this.resources.GetString(StringDecoder.DecryptString2(687115349)),
                                    StringDecoder.DecryptString2(687115723), blockNumber.ToString(), 572, 576),
                                    ImageAsset.ObjectToString(SampleEntries.GetHeader(this.sourceControl, 727, 754), 562, 599),
                                    MessageBoxButton.YesNoCancel, 579, 619);
                                
                                // Unlike the final block, a confirmed middle block does not wait
                                // for the port to close before the next block is built.
                                if (answer == MessageBoxResult.Yes)
                                {
                                    
                                    this.ShowSummary(data, blockNumber);
                                    
                                }
                                
                                if (answer == MessageBoxResult.Cancel)
                                {
                                    
                                    keepGoing = false;
                                    
                                }
                                
                                ThreadHelper.DoEvents();
                                break;
                                
                            }
                            
                            // The line fits below the buffer size, so it joins the block and the
                            // next line is tried. For example, with BufferedCount 100, a 60-byte
                            // block takes a 39-byte line, reaching 99.
                            block.AddRange(lineBytes);
                            lineIndex++;
                            
                        }
                        
                        // Clearing here also drops any open command inserted at the front, so each
                        // block starts empty.
                        block.Clear();
                        
                    }
                    
                }
                else
                {
                    
                    // In streaming mode, OnStateChanged is hooked to the source that matches the
                    // view type. Any other view type gets no such handler.
                    lines = DrawingGroup.ReadLines(path, this.transfer.Encoding, 807, 893);
                    if (this.currentView is ClusterBuilder)
                    {
                        
                        this.stateSource.AddStateChanged(new EventHandler(this.OnStateChanged));
                        
                    }
                    else if (this.currentView is ItemArranger)
                    {
                        
                        this.completionSource.AddCompleted(new EventHandler(this.OnStateChanged));
                        
                    }
                    
                    // In this mode progress counts lines, not bytes: bytesTotal is the line count
                    // and bytesDone goes up by one per line.
                    this.bytesTotal = lines.Length;
                    
                    foreach (string line in lines)
                    {
                        
                        // The encoding here comes from PathImporter.PickEncoding rather than the
                        // controller's Encoding that block mode uses.
                        data = BinaryHelpers.GetEncodedBytes(PathImporter.PickEncoding(62, 41),
                            SyntaxColorizer.ConcatStrings(line, this.transfer.ResponseText, 765, 741), 460, 485);
                        
                        this.WriteBytes(data);
                        this.bytesDone++;
                        // This is a direct call with null event args, so OnTransferProgress adds
                        // no PendingCount and relies on the increment just above.
                        this.OnTransferProgress(this.transfer, null);
                        // A true IsRunning after a line has been written stops the streaming loop
                        // early.
                        if (this.transfer.IsRunning)
                        {
                            
                            break;
                            
                        }
                        
                    }
                    
                }
                
            }
            finally
            {
                
                if (this.currentView is ClusterBuilder)
                {
                    
                    // A new delegate built from the same target and method compares equal in .NET,
                    // so this removes the handler added earlier.
                    this.stateSource.RemoveStateChanged(new EventHandler(this.OnStateChanged));
                    
                }
                else if (this.currentView is ItemArranger)
                {
                    
                    this.completionSource.RemoveCompleted(new EventHandler(this.OnStateChanged));
                    
                }
                
                this.transfer.ConnectionChanged -= new EventHandler(this.OnTransferProgress);
                // Finish is called on the view before the wait for the port.
                this.currentView.Finish();
                
                // Polls every 250 ms until the controller reports the port closed, and only then
                // closes it.
                while (this.transfer.IsOpen)
                {
                    
                    Delay.Wait(250);
                    
                }
                
                this.transfer.ClosePortSafely();
                elapsed = DateTime.Now - startTime;
                
                summary = new object[1];
                // The log line combines decoded separators with the hours, minutes, seconds and
                // milliseconds of the whole transfer.
                summary[0] = string.Concat(new object[] {
                    StringDecoder.Decrypt(957506487), elapsed.Hours,
                    StringDecoder.DecodeString2(1906432656), elapsed.Minutes,
                    StringDecoder.Decrypt(957506151), elapsed.Seconds,
                    StringDecoder.DecodeString2(1906432656), elapsed.Milliseconds });
                Logger2.Write(summary);
                
            }
            
        }
        
        /// <summary>
        /// Retries the write with no delay until it succeeds. A failed write stops the retries only
        /// while IsRunning is true, so with IsRunning false a failing write repeats without limit.
        /// </summary>
        private void WriteBytes(byte[] data)
        {
            
            bool sent = false;
            
            while (!sent)
            {
                
                sent = this.transfer.WriteBytes(data, false);
                if (!sent && this.transfer.IsRunning)
                {
                    
                    break;
                    
                }
                
            }
            
        }
        
        /// <summary>
        /// Sends one confirmed block and logs how long it took. It first hooks OnStateChanged to
        /// the source that matches the view type, as the streaming mode does.
        /// </summary>
        private void ShowSummary(byte[] data, int blockNumber)
        {
            
            DateTime startTime;
            bool sent;
            TimeSpan elapsed;
            object[] summary;
            
            if (this.currentView is ClusterBuilder)
            {
                
                this.stateSource.AddStateChanged(new EventHandler(this.OnStateChanged));
                
            }
            else if (this.currentView is ItemArranger)
            {
                
                this.completionSource.AddCompleted(new EventHandler(this.OnStateChanged));
                
            }
            
            // Progress restarts for each block: the total is the block's byte length, and
            // bytesDone grows through ConnectionChanged calls that add PendingCount.
            this.bytesTotal = data.Length;
            this.bytesDone = 0;
            startTime = CrossMarker.GetNow(204, 136);
            sent = false;
            
            // This is the same retry loop as WriteBytes: it repeats until the write succeeds or a
            // failed write finds IsRunning true.
            while (!sent)
            {
                
                sent = this.transfer.WriteBytes(data, false);
                if (!sent && this.transfer.IsRunning)
                {
                    
                    break;
                    
                }
                
            }
            
            // A blockNumber of -1 skips the log. StartTransfer always passes 1 or more.
            if (blockNumber != -1)
            {
                
                elapsed = PathHelper.Subtract(CrossMarker.GetNow(120, 60), startTime, 423, 497);
                
                summary = new object[1];
                // The log line holds the block number and time parts of elapsed, read through
                // helper calls that take it by reference, ending with the milliseconds.
                summary[0] = string.Concat(new object[] {
                    StringDecoder.DecodeString5(1434660621), blockNumber,
                    StringDecoder.DecodeString2(1906432965), SecondSampleEntries.GetTimeComponent(ref elapsed, 141, 204),
                    StringDecoder.Decrypt(957506151), ImageAsset.GetMinutes(ref elapsed, 225, 196),
                    StringDecoder.DecodeString2(1906432656), SecondSampleEntries.GetTimeComponent(ref elapsed, 704, 642),
                    StringDecoder.Decrypt(957506151), elapsed.Milliseconds });
                Logger2.Write(summary);
                
            }
            
        }
        
        /// <summary>
        /// This handler runs once: it disconnects the controller and then unhooks itself from
        /// whichever source matches the current view type.
        /// </summary>
        private void OnStateChanged(object sender, System.EventArgs e)
        {
            
            this.transfer.Disconnect();
            if (this.currentView is ClusterBuilder)
            {
                
                this.stateSource.RemoveStateChanged(new System.EventHandler(this.OnStateChanged));
                
            }
            else if (this.currentView is ItemArranger)
            {
                
                this.completionSource.RemoveCompleted(new System.EventHandler(this.OnStateChanged));
                
            }
            
        }
        
        /// <summary>
        /// Writes a progress message to the current view. It is called both by the controller's
        /// ConnectionChanged event and directly from the streaming loop.
        /// </summary>
        private void OnTransferProgress(object sender, System.EventArgs e)
        {
            
            EditRequestArgs request;
            object[] parts;
            
            // Non-null event args mean the call came from the event, so the sender is cast to
            // SerialController and its PendingCount is added.
            if (e != null)
            {
                
                this.bytesDone += ((SerialController)sender).PendingCount;
                
            }
            
            request = new EditRequestArgs();
            request.IsRequested = true;
            request.KeepUndo = true;
            // The message is built from six parts: done count, a separator, total, a separator,
            // the percentage and a suffix.
            parts = new object[6];
            parts[0] = this.bytesDone.ToString();
            parts[1] = StringDecoder.DecodeString4(1467999053);
            parts[2] = this.bytesTotal.ToString();
            parts[3] = StringDecoder.ResolveString(1017064933);
            // The percentage is 100 times done over total. For example, 4 of 8 lines done gives
            // 50.
            parts[4] = (100 * this.bytesDone) / this.bytesTotal;
            parts[5] = StringDecoder.DecodeString2(1906432964);
            request.Message = PririTra.Script.Dot.Concat(parts, 379, 320);
            this.currentView.ProcessRequest(request);
            
            // Only the first progress call after StartTransfer resets isRunning refreshes the
            // view.
            if (!this.isRunning)
            {
                
                this.isRunning = true;
                this.currentView.Refresh();
                
            }
            
        }
        
        /// <summary>
        /// Updates the view state.
        /// </summary>
        private void OnPrimaryAction(object sender, System.EventArgs e)
        {
            
            this.UpdateViewState();
            
        }
        
        /// <summary>
        /// Refreshes the menu state.
        /// </summary>
        private void OnSecondaryAction(object sender, System.EventArgs e)
        {
            
            this.RefreshMenuState();
            
        }
    }
}
