/*
 * Sends the active document's output file through a LayoutManager, either line by line or in
 * size-limited blocks that the user confirms one at a time. OnPrintClicked finds the file, creates
 * the manager and drives the send. SendDataChunk and ReportElapsedTime retry LayoutManager.Send
 * until it succeeds or the manager is cancelled. Progress comes back through OnProgressChanged,
 * which turns the shared counters activeIndex and findStartOffset into a status line on
 * activeTask. While a send runs, OnPageRendered is attached to the active task's render or scale
 * event, so that event cancels the send and the handler then removes itself.
 */
namespace Geometry
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;

    public partial class MainWindow2 : Window
    {
        private void OnPrintClicked(object sender, RoutedEventArgs e)
        {
            // Resetting isClosing lets the first progress report of this run call
            // InvalidateAppearance once more.
            isClosing = false;
            // Three candidates are tried in order: the raw output path, that path plus the
            // document extension, then the path plus a decoded suffix plus the extension.
            string path = dockHost.GetOutputPath();
            if (!File.Exists(path))
            {
                path = path + GetActiveDocument().GetFileExtension();
            }
            if (!File.Exists(path))
            {
                path = dockHost.GetOutputPath() + StringDecoder.DecryptString3(871139848) + GetActiveDocument().GetFileExtension();
            }
            if (!File.Exists(path))
            {
                // This return comes before the try block, so nothing is logged, no manager is
                // created and the user sees no message.
                return;
            }

            DateTime startTime = DateTime.Now;
            byte[] data = null;
            // A new manager is made for each run and kept in the shared field that SendDataChunk,
            // ReportElapsedTime and the handlers below read.
            layoutManager = new LayoutManager();
            layoutManager.ProgressChanged += OnProgressChanged;
            layoutManager.SetBusy(true);
            layoutManager.SetTitle(path + StringDecoder.DecryptString3(871139871));
            try
            {
                // In block mode, lines are grouped into byte buffers below BlockSize(), and each
                // buffer is offered to the user before it is sent.
                if (layoutManager.IsBlockMode())
                {
                    bool proceed = true;
                    string[] lines = File.ReadAllLines(path, layoutManager.TextEncoding());
                    List<byte> buffer = new List<byte>();
                    int lineIndex = 0;
                    int blockCount = 0;
                    // An empty file skips this loop, so nothing is sent and only the finally block
                    // runs.
                    while (lineIndex < lines.Length && proceed)
                    {
                        blockCount++;
                        // Each block is closed by the size check below, which compares against
                        // the full BlockSize(), or by reaching the end of the lines.
                        while (proceed)
                        {
                            // Running out of lines closes the last block, which may be smaller
                            // than BlockSize().
                            if (lineIndex >= lines.Length)
                            {
                                // Only the second and later blocks get the header, so the first
                                // block is sent as the file starts.
                                if (blockCount > 1 && layoutManager.BlockHeader().Length > 0)
                                {
                                    string header = layoutManager.BlockHeader();
                                    if (!ShapeFileImporter.MatchesAffix(header, StringDecoder.DecryptString4(1188681675), 92, 103))
                                    {
                                        header = header + layoutManager.LineEnding();
                                    }
                                    if (!ShapeFileImporter.MatchesAffix(header, StringDecoder.DecodeString4(978986911), 713, 755))
                                    {
                                        header = layoutManager.LineEnding() + header;
                                    }
                                    buffer.InsertRange(0, layoutManager.TextEncoding().GetBytes(header));
                                }
                                if (lineIndex < lines.Length - 1 && layoutManager.BlockFooter().Length > 0)
                                {
                                    string footer = layoutManager.BlockFooter();
                                    if (!ShapeFileImporter.MatchesAffix(footer, StringDecoder.DecodeString2(417595848), 481, 475))
                                    {
                                        footer = layoutManager.LineEnding() + footer;
                                    }
                                    buffer.AddRange(layoutManager.TextEncoding().GetBytes(footer));
                                }
                                data = buffer.ToArray();
                                // Yes sends the block, No drops its bytes and moves on to the next
                                // block, and Cancel ends the outer loop after this block.
                                MessageBoxResult answer = MessageBox.Show(
                                    localizer.Translate(StringDecoder.DecryptString3(871139870)).Replace(StringDecoder.DecryptString3(871140200), blockCount.ToString()),
                                    importMenuItem2.Header.ToString(),
                                    MessageBoxButton.YesNoCancel);
                                if (answer == MessageBoxResult.Yes)
                                {
                                    ReportElapsedTime(data, blockCount);
                                    // For this last block, the method polls every 250 ms until the
                                    // manager is no longer busy, before leaving the loop.
                                    while (layoutManager.IsBusy())
                                    {
                                        TimerHelper.Delay(250);
                                    }
                                }
                                if (answer == MessageBoxResult.Cancel)
                                {
                                    proceed = false;
                                }
                                DispatcherPump.DoEvents();
                                break;
                            }

                            byte[] lineBytes = layoutManager.TextEncoding().GetBytes(lines[lineIndex] + layoutManager.LineEnding());
                            // A line that would fill a block that already holds data is left for
                            // the next one. With BlockSize() 256 and 250 bytes buffered, a 10-byte
                            // line closes this block, and the line is read again after
                            // buffer.Clear().
                            if (buffer.Count > 0 && buffer.Count + lineBytes.Length >= layoutManager.BlockSize())
                            {
                                if (blockCount > 1 && layoutManager.BlockHeader().Length > 0)
                                {
                                    string header = layoutManager.BlockHeader();
                                    if (!ShapeFileImporter.MatchesAffix(header, StringDecoder.ResolveCachedString(1265196946), 191, 132))
                                    {
                                        header = header + layoutManager.LineEnding();
                                    }
                                    if (!ShapeFileImporter.MatchesAffix(header, StringDecoder.DecodeString2(417595848), 1008, 970))
                                    {
                                        header = layoutManager.LineEnding() + header;
                                    }
                                    buffer.InsertRange(0, layoutManager.TextEncoding().GetBytes(header));
                                }
                                // At this point lineIndex is always below lines.Length, so every
                                // block closed by the size check gets the footer when one is set.
                                if (lineIndex < lines.Length && layoutManager.BlockFooter().Length > 0)
                                {
                                    string footer = layoutManager.BlockFooter();
                                    if (!ShapeFileImporter.MatchesAffix(footer, StringDecoder.DecodeString3(1596659468), 46, 20))
                                    {
                                        footer = layoutManager.LineEnding() + footer;
                                    }
                                    buffer.AddRange(layoutManager.TextEncoding().GetBytes(footer));
                                }
                                data = buffer.ToArray();
                                MessageBoxResult answer = MessageBox.Show(
                                    localizer.Translate(StringDecoder.DecryptString(428063216)).Replace(StringDecoder.DecryptString(428062822), blockCount.ToString()),
                                    importMenuItem2.Header.ToString(),
                                    MessageBoxButton.YesNoCancel);
                                // Unlike the last block, there is no wait on IsBusy() here; the
                                // next block starts to build as soon as Send has accepted this
                                // one.
                                if (answer == MessageBoxResult.Yes)
                                {
                                    ReportElapsedTime(data, blockCount);
                                }
                                if (answer == MessageBoxResult.Cancel)
                                {
                                    proceed = false;
                                }
                                DispatcherPump.DoEvents();
                                break;
                            }

                            // lineIndex advances only once a line is buffered, so a line that did
                            // not fit is read again for the next block.
                            buffer.AddRange(lineBytes);
                            lineIndex++;
                        }
                        // The buffer is cleared after every block, whether it was sent or skipped.
                        buffer.Clear();
                    }
                }
                else
                {
                    string[] lines = File.ReadAllLines(path, layoutManager.TextEncoding());
                    // OnPageRendered is attached only when activeTask is one of these two types,
                    // and the finally block below uses the same test to detach it.
                    if (activeTask is CurvePathBuilder)
                    {
                        editorSession.AddRefreshed(new EventHandler(OnPageRendered));
                    }
                    else if (activeTask is PanelBuilder)
                    {
                        compilerHost.AddScaleChanged(new EventHandler(OnPageRendered));
                    }
                    // In line mode the progress total is the number of lines; ReportElapsedTime
                    // uses a byte count instead.
                    findStartOffset = lines.Length;
                    foreach (string line in lines)
                    {
                        data = CompositeSegment.GetEncoding(744, 728).GetBytes(line + layoutManager.LineEnding());
                        SendDataChunk(data);
                        activeIndex++;
                        // Passing null args makes OnProgressChanged skip adding SentCount(),
                        // because activeIndex was already advanced by one line.
                        OnProgressChanged(layoutManager, null);
                        if (layoutManager.IsCancelled())
                        {
                            break;
                        }
                    }
                }
            }
            finally
            {
                // This cleanup runs whether the send finishes, is cancelled, or throws.
                if (activeTask is CurvePathBuilder)
                {
                    editorSession.RemoveRefreshed(new EventHandler(OnPageRendered));
                }
                else if (activeTask is PanelBuilder)
                {
                    compilerHost.RemoveScaleChanged(new EventHandler(OnPageRendered));
                }
                layoutManager.ProgressChanged -= OnProgressChanged;
                activeTask.Invalidate();
                // Closing is held back until the manager reports it is idle, polling every 250 ms.
                while (layoutManager.IsBusy())
                {
                    TimerHelper.Delay(250);
                }
                layoutManager.Close();
                // The total time, from just after the path check to cleanup, is logged as hours,
                // minutes, seconds and milliseconds.
                TimeSpan elapsed = DateTime.Now - startTime;
                FileLogger.Write(new object[]
                {
                    string.Concat(new object[]
                    {
                        StringDecoder.DecryptString3(871139869),
                        elapsed.Hours,
                        StringDecoder.ResolveCachedString(1265196949),
                        elapsed.Minutes,
                        StringDecoder.DecryptString3(871140103),
                        elapsed.Seconds,
                        StringDecoder.ResolveCachedString(1265196949),
                        elapsed.Milliseconds
                    })
                });
            }
        }

        private void SendDataChunk(byte[] data)
        {
            // The loop has no delay, so it calls Send again at once until it returns true or
            // IsCancelled() is true.
            bool sent = true;
            do
            {
                sent = layoutManager.Send(data, false);
            }
            while (!sent && !layoutManager.IsCancelled());
        }

        private void ReportElapsedTime(byte[] data, int blockNumber)
        {
            if (activeTask is CurvePathBuilder)
            {
                editorSession.AddRefreshed(new EventHandler(OnPageRendered));
            }
            else if (activeTask is PanelBuilder)
            {
                compilerHost.AddScaleChanged(new EventHandler(OnPageRendered));
            }
            // For a block, progress is measured in bytes: the block length is the total, and
            // activeIndex restarts at zero for each block.
            findStartOffset = data.Length;
            activeIndex = 0;
            DateTime startTime = DateTime.Now;
            bool sent = true;
            do
            {
                sent = layoutManager.Send(data, false);
            }
            while (!sent && !layoutManager.IsCancelled());

            // A blockNumber of -1 sends without logging; OnPrintClicked always passes a count of 1
            // or more.
            if (blockNumber == -1)
            {
                return;
            }
            TimeSpan elapsed = DateTime.Now - startTime;
            FileLogger.Write(new object[]
            {
                string.Concat(new object[]
                {
                    StringDecoder.DecodeString(1390533597),
                    blockNumber,
                    StringDecoder.ResolveCachedString(1265196796),
                    elapsed.Hours,
                    StringDecoder.DecryptString3(871140103),
                    elapsed.Minutes,
                    StringDecoder.ResolveCachedString(1265196949),
                    elapsed.Seconds,
                    StringDecoder.DecryptString3(871140103),
                    elapsed.Milliseconds
                })
            });
        }

        private void OnPageRendered(object sender, EventArgs e)
        {
            // Cancelling makes the retry loops and the line loop in OnPrintClicked stop at their
            // next IsCancelled() check.
            layoutManager.Cancel();
            if (activeTask is CurvePathBuilder)
            {
                editorSession.RemoveRefreshed(new EventHandler(OnPageRendered));
                return;
            }
            if (activeTask is PanelBuilder)
            {
                compilerHost.RemoveScaleChanged(new EventHandler(OnPageRendered));
            }
        }

        private void OnProgressChanged(object sender, EventArgs e)
        {
            if (e != null)
            {
                // Only reports raised by the manager carry args, and they add its SentCount() to
                // the running total.
                activeIndex += ((LayoutManager)sender).SentCount();
            }
            Hit hit = new Hit();
            hit.UpdateStatus = true;
            hit.UpdateProgress = true;
            // The percentage is computed in integers with the multiply done first, so 3 of 8 gives
            // 300 / 8 = 37; a findStartOffset of zero would make this division throw.
            hit.StatusText = string.Concat(new object[]
            {
                activeIndex.ToString(),
                StringDecoder.DecodeString3(1596659578),
                findStartOffset.ToString(),
                StringDecoder.DecryptString4(1188681228),
                100 * activeIndex / findStartOffset,
                StringDecoder.ResolveCachedString(1265196797)
            });
            activeTask.InvalidateWith(hit);
            // isClosing acts as a once-per-run latch, so InvalidateAppearance is called only on
            // the first report after OnPrintClicked resets it.
            if (!isClosing)
            {
                isClosing = true;
                activeTask.InvalidateAppearance();
            }
        }

        private void OnPageChanged(object sender, EventArgs e)
        {
            // Forwards a page change to RefreshDraftState with no other work.
            RefreshDraftState();
        }

        private void OnViewSettingsChanged(object sender, EventArgs e)
        {
            // Forwards a view-settings change to RefreshDrawingState with no other work.
            RefreshDrawingState();
        }
    }
}
