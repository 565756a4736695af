/*
 * Holds the settings for one serial port connection and opens, writes to, closes and reads from
 * that port. The constructor fills in defaults and then calls LoadSettings, so stored values
 * replace them, with each current field passed as the fallback. ApplySetting changes one setting
 * per index, and GetMessageText supplies a text for each of the same indexes 0 to 19. ShowSettings
 * persists the fields through SaveSettings only when its dialog is confirmed. TryOpen applies the
 * fields to one shared SerialPort instance, which the SerialPortCom wrapper, Send and the
 * background reader started by SetLogFile all use; Send opens the port on demand and by default
 * closes it again after each write.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;

namespace Geometry {
    public partial class SerialConnection : ConnectionBase, ItemNode {
        /// <summary>
        /// Wraps the shared port; Send writes through it, Disconnect stops it, and its Rx and Tx
        /// events are forwarded to this class's public handlers.
        /// </summary>
        private SerialPortCom portCom;
        private string portName;
        private int baudRate;
        private Parity parity;
        private int dataBits;
        private StopBits stopBits;
        private CommandMode commandMode;
        private bool dtr;
        private Handshake handshake;
        private int replyTimeout;
        private System.Text.Encoding encoding;
        /// <summary>
        /// Created once in the constructor and reused for every open and close. TryOpen copies the
        /// settings into it just before opening.
        /// </summary>
        private SerialPort port;
        private bool affectTimeout;
        /// <summary>
        /// Stored as given, with no unit conversion. ApplySetting index 17 keeps its absolute
        /// value.
        /// </summary>
        private int streamTimeout;
        private bool timeoutWarning;
        private string feedRateCommand;
        private string moveCommand;
        private BackgroundWorker worker;
        private bool streamLog;
        private string streamLogFile;
        /// <summary>
        /// Byte values set from stored hex text in LoadSettings, or from ApplySetting indexes 15
        /// and 14, where the input is either a four-character hex form or a single character.
        /// </summary>
        private byte streamLF;
        private byte streamCR;
        private bool streamSend;
        private bool scriptSend;
        private string scriptSendText;
        /// <summary>
        /// Set by Disconnect and cleared at the start of TryOpen.
        /// </summary>
        private bool stopped;
        public EventHandler DataReceived;
        public EventHandler ConnectionChanged;
        public int ReceiveQueueLength() {
            return this.portCom.Retries();
        }
        public System.Text.Encoding Encoding() {
            return encoding;
        }
        public bool HasPendingBytes() {
            // True only when affectTimeout is set and streamTimeout is positive. With
            // affectTimeout off, a positive streamTimeout still gives false.
            return affectTimeout ? this.streamTimeout > 0 : false;
        }
        public void IsBusy(bool value) {
            timeoutWarning = value;
        }
        public int PendingCount() {
            return this.streamTimeout;
        }
        public string DeviceInfo() {
            return feedRateCommand;
        }
        public string DeviceSerial() {
            return moveCommand;
        }
        public bool HasData() {
            // Checking IsOpen first avoids reading BytesToRead on a closed port, where SerialPort
            // throws InvalidOperationException.
            return port.IsOpen ? port.BytesToRead > 0 : false;
        }
        public string Signature() {
            return scriptSendText;
        }
        public bool IsConnected() {
            return this.stopped;
        }
        public SerialConnection() {
            // Falls back to the first port the system reports. When there is none, a fixed default
            // name is used, and LoadSettings may replace either one.
            string[] ports = SerialPort.GetPortNames();
            if (ports.Length > 0) {
                portName = ports[0];
            } else {
                portName = StringDecoder.DecodeString2(673209530);
            }
            baudRate = 115200;
            parity = Parity.None;
            this.dataBits = 8;
            stopBits = StopBits.One;
            commandMode = CommandMode.None;
            handshake = Handshake.XOnXOff;
            dtr = false;
            this.replyTimeout = 10;
            encoding = System.Text.Encoding.ASCII;
            port = new SerialPort();
            // Gets the same SerialPort instance that TryOpen configures, so both work on one port.
            this.portCom = new SerialPortCom(port);
            this.portCom.RxEvent += new EventHandler(this.OnRxEvent);
            this.portCom.TxEvent += new EventHandler(this.OnTxEvent);
            feedRateCommand = StringDecoder.DecryptString(65597238);
            moveCommand = StringDecoder.DecodeString2(673209530);
            scriptSendText = StringDecoder.ResolveString2(2082974125);
            // Runs last, so every stored value replaces the hard-coded default assigned above. A
            // missing key keeps that default, because each read passes the current field as its
            // fallback.
            this.LoadSettings();
        }
        private void OnTxEvent(object sender, EventArgs e) {
            if (DataReceived != null) {
                DataReceived(this, e);
            }
        }
        private void OnRxEvent(object sender, EventArgs e) {
            if (ConnectionChanged != null) {
                ConnectionChanged(this, e);
            }
        }
        private void LoadSettings() {
            string encodingName, lfText, crText;
            byte defaultLF, defaultCR;
            // Each read passes the current field as the fallback. The casts to Parity, StopBits,
            // CommandMode and Handshake accept any stored integer without a range check.
            portName = FontFactory.Api.GetString(StringDecoder.DecryptString(65597109), portName);
            baudRate = FontFactory.Api.GetInt(StringDecoder.DecodeString4(877434337), baudRate);
            parity = (Parity)FontFactory.Api.GetInt(StringDecoder.ResolveString(1296867194), (int)parity);
            this.dataBits = FontFactory.Api.GetInt(StringDecoder.DecodeString2(673209656), this.dataBits);
            stopBits = (StopBits)FontFactory.Api.GetInt(StringDecoder.Decode(1825513944), (int)stopBits);
            commandMode = (CommandMode)FontFactory.Api.GetInt(StringDecoder.ResolveString3(1195820000), (int)commandMode);
            handshake = (Handshake)FontFactory.Api.GetInt(StringDecoder.ResolveString2(2082974124), (int)handshake);
            dtr = FontFactory.Api.GetBool(StringDecoder.DecodeString3(1419167539), dtr);
            this.replyTimeout = FontFactory.Api.GetInt(StringDecoder.DecodeString(1266591572), this.replyTimeout);
            // The stored name is compared with three fixed names below. A name that matches none
            // of them leaves encoding as ASCII, the value set in the constructor.
            encodingName = TORVITRO.Motion.MotionScript.NormalizeText(FontFactory.Api.GetString(StringDecoder.ResolveString2(2082974115), BrushFactory.GetEncodingName(encoding, 503, 475)), 26, 43);
            if (encodingName == StringDecoder.DecryptString(65597106)) {
                encoding = System.Text.Encoding.ASCII;
            }
            if (encodingName == StringDecoder.ResolveString(1296867192)) {
                encoding = ScriptHost.ResolveEncoding(684, 742);
            }
            if (encodingName == StringDecoder.Decode(1825513943)) {
                encoding = ScriptHost.ResolveEncoding(66, 9);
            }
            affectTimeout = FontFactory.Api.GetBool(StringDecoder.DecodeString4(877434336), affectTimeout);
            this.streamTimeout = FontFactory.Api.GetInt(StringDecoder.ResolveString(1296867199), this.streamTimeout);
            feedRateCommand = FontFactory.Api.GetString(StringDecoder.DecodeString2(673209659), feedRateCommand);
            moveCommand = FontFactory.Api.GetString(StringDecoder.Decode(1825513942), moveCommand);
            streamLog = FontFactory.Api.GetBool(StringDecoder.ResolveString3(1195820003), streamLog);
            this.streamSend = FontFactory.Api.GetBool(StringDecoder.ResolveString2(2082974114), this.streamSend);
            scriptSend = FontFactory.Api.GetBool(StringDecoder.DecodeString3(1419167538), scriptSend);
            scriptSendText = FontFactory.Api.GetString(StringDecoder.DecodeString(1266591571), scriptSendText);
            defaultLF = 19;
            // The default text is a prefix followed by defaultLF formatted with the given format
            // string. The parse below drops the first two characters and reads the rest as hex
            // digits, so the stored text must keep that layout.
            lfText = FontFactory.Api.GetString(StringDecoder.ResolveString2(2082974113), StringDecoder.DecodeString4(877434343) + defaultLF.ToString(StringDecoder.DecodeString4(877434342)));
            // An empty stored string leaves streamLF at its current value. A non-empty string is
            // parsed, and text that is not hex after the first two characters makes byte.Parse
            // throw.
            if (lfText.Length > 0) {
                streamLF = byte.Parse(lfText.Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
            }
            defaultCR = 17;
            crText = FontFactory.Api.GetString(StringDecoder.DecryptString(65597107), StringDecoder.ResolveString3(1195820002) + defaultCR.ToString(StringDecoder.DecodeString(1266591561)));
            // Handled like the line-feed byte above: empty text leaves streamCR unchanged, and
            // otherwise the characters after the first two are parsed as hex.
            if (crText.Length > 0) {
                streamCR = byte.Parse(crText.Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Writes every persisted field. The two separator bytes are written as a prefix plus
        /// formatted text, because LoadSettings cuts two leading characters before parsing the rest
        /// as hex.
        /// </summary>
        private void SaveSettings() {
            FontFactory.Api.SetValue(StringDecoder.DecryptString(65597109), portName);
            FontFactory.Api.SetValue(StringDecoder.DecodeString2(673209658), baudRate);
            FontFactory.Api.SetValue(StringDecoder.DecodeString4(877434341), (int)parity);
            FontFactory.Api.SetValue(StringDecoder.DecodeString5(1122166526), this.dataBits);
            FontFactory.Api.SetValue(StringDecoder.DecodeString3(1419167693), (int)stopBits);
            FontFactory.Api.SetValue(StringDecoder.ResolveString3(1195820000), (int)commandMode);
            FontFactory.Api.SetValue(StringDecoder.DecodeString2(673209653), (int)handshake);
            FontFactory.Api.SetValue(StringDecoder.DecodeString4(877434340), dtr);
            FontFactory.Api.SetValue(StringDecoder.DecodeString5(1122166527), this.replyTimeout);
            FontFactory.Api.SetValue(StringDecoder.DecodeString3(1419167692), BrushFactory.GetEncodingName(encoding, 867, 847));
            FontFactory.Api.SetValue(StringDecoder.ResolveString3(1195820005), affectTimeout);
            FontFactory.Api.SetValue(StringDecoder.DecodeString2(673209652), this.streamTimeout);
            FontFactory.Api.SetValue(StringDecoder.DecodeString4(877434331), feedRateCommand);
            FontFactory.Api.SetValue(StringDecoder.Decode(1825513942), moveCommand);
            FontFactory.Api.SetValue(StringDecoder.DecodeString3(1419167695), streamLog);
            FontFactory.Api.SetValue(StringDecoder.ResolveString3(1195820004), this.streamSend);
            FontFactory.Api.SetValue(StringDecoder.DecodeString2(673209655), scriptSend);
            // Prefix plus formatted byte, mirroring the text that LoadSettings reads back and
            // parses from the third character on.
            FontFactory.Api.SetValue(StringDecoder.DecodeString4(877434330), StringDecoder.ResolveString2(2082974112) + streamLF.ToString(StringDecoder.DecodeString5(1122166682)));
            FontFactory.Api.SetValue(StringDecoder.Decode(1825513941), StringDecoder.DecodeString5(1122166520) + streamCR.ToString(StringDecoder.ResolveString(1296867198)));
            FontFactory.Api.SetValue(StringDecoder.DecodeString3(1419167694), scriptSendText);
        }
        /// <summary>
        /// Gives one text for each of the indexes 0 to 19 that ApplySetting handles, and a shared
        /// default text for any other index.
        /// </summary>
        public string GetMessageText(int index) {
            switch (index) {
            case 0:
                return StringDecoder.DecodeString3(1419167684);
            case 1:
                return StringDecoder.ResolveString3(1195820007);
            case 2:
                return StringDecoder.DecodeString2(673209648);
            case 3:
                return StringDecoder.DecodeString4(877434335);
            case 4:
                return StringDecoder.DecodeString5(1122166522);
            case 5:
                return StringDecoder.DecodeString3(1419167687);
            case 6:
                return StringDecoder.ResolveString3(1195820006);
            case 7:
                return StringDecoder.DecodeString2(673209651);
            case 8:
                return StringDecoder.DecodeString4(877434334);
            case 9:
                return StringDecoder.DecodeString5(1122166523);
            case 10:
                return StringDecoder.DecodeString3(1419167686);
            case 11:
                return StringDecoder.ResolveString3(1195820009);
            case 12:
                return StringDecoder.DecodeString2(673209650);
            case 13:
                return StringDecoder.DecodeString4(877434333);
            case 14:
                return StringDecoder.DecodeString5(1122166468);
            case 15:
                return StringDecoder.DecodeString3(1419167681);
            case 16:
                return StringDecoder.ResolveString3(1195820008);
            case 17:
                return StringDecoder.DecodeString2(673209645);
            case 18:
                return StringDecoder.DecodeString4(877434332);
            case 19:
                return StringDecoder.DecodeString5(1122166469);
            default:
                return StringDecoder.DecodeString3(1419167300);
            }
        }
        /// <summary>
        /// Updates one field chosen by index and returns true, except for indexes 12 and 16, which
        /// return false after storing. Indexes 0 to 5, 7 and 9 expect an array whose first element
        /// holds the value. The others take data directly, and any index outside 0 to 19 changes
        /// nothing but still returns true.
        /// </summary>
        public bool ApplySetting(int index, object data) {
            double bits;
            string mode, name, cr, lf;
            switch (index) {
            case 0:
                portName = (string)((Array)data).GetValue(0);
                break;
            case 1:
                baudRate = StateTracker.AbsOrSign(ValueConverter2.ToInt32(((Array)data).GetValue(0), 0), 415, 445);
                break;
            case 2:
                parity = this.ParseParity((string)((Array)data).GetValue(0));
                break;
            case 3:
                this.dataBits = StateTracker.AbsOrSign(ValueConverter2.ToInt32(((Array)data).GetValue(0), 0), 957, 927);
                break;
            case 4:
                // The absolute value is compared exactly: -2 becomes 2 and selects StopBits.Two. A
                // value such as 3 or 1.2 matches no branch and leaves stopBits unchanged.
                bits = Math.Abs(ValueConverter2.ToDouble(((Array)data).GetValue(0), 0d));
                if (bits == 1.0) {
                    stopBits = StopBits.One;
                } else if (bits == 2.0) {
                    stopBits = StopBits.Two;
                } else if (bits == 1.5) {
                    stopBits = StopBits.OnePointFive;
                }
                break;
            case 5:
                // Text that matches none of the three known values leaves commandMode unchanged.
                mode = (string)((Array)data).GetValue(0);
                if (mode == StringDecoder.DecodeString2(673209644)) {
                    commandMode = CommandMode.None;
                } else if (mode == StringDecoder.ResolveString3(1195820011)) {
                    commandMode = CommandMode.XOnXOff;
                } else if (mode == StringDecoder.DecodeString3(1419167680)) {
                    commandMode = CommandMode.RequestToSend;
                }
                break;
            case 6:
                dtr = (bool)data;
                break;
            case 7:
                handshake = this.ParseHandshake((string)((Array)data).GetValue(0));
                break;
            case 8:
                this.replyTimeout = StateTracker.AbsOrSign(ValueConverter2.ToInt32(data, 0), 135, 165);
                break;
            case 9:
                // The four comparisons are independent ifs. A name that matches none keeps the
                // current encoding.
                name = (string)((Array)data).GetValue(0);
                if (name == StringDecoder.ResolveString3(1195820010)) {
                    encoding = System.Text.Encoding.ASCII;
                }
                if (name == StringDecoder.DecodeString3(1419167690)) {
                    encoding = AppPaths.DefaultEncoding();
                }
                if (name == StringDecoder.DecodeString5(1122166470)) {
                    encoding = ScriptHost.ResolveEncoding(237, 167);
                }
                if (name == StringDecoder.DecodeString4(877434328)) {
                    encoding = ScriptHost.ResolveEncoding(868, 815);
                }
                break;
            case 10:
                streamLog = (bool)data;
                break;
            case 11:
                scriptSendText = ValueConverter.ToText(data, 954, 998);
                // Five literal replacements are applied in order to the text, so the output of one
                // replacement can be matched by a later one.
                scriptSendText = scriptSendText.Replace(StringDecoder.ResolveString(1296867197), StringDecoder.DecodeString3(1419167418));
                scriptSendText = scriptSendText.Replace(StringDecoder.DecodeString2(673209647), StringDecoder.DecodeString(1266591569));
                scriptSendText = scriptSendText.Replace(StringDecoder.Decode(1825513967), StringDecoder.DecodeString5(1122166295));
                scriptSendText = scriptSendText.Replace(StringDecoder.ResolveString3(1195820013), StringDecoder.DecryptString(65597119));
                scriptSendText = scriptSendText.Replace(StringDecoder.ResolveString2(2082974119), StringDecoder.DecodeString4(877434323));
                break;
            case 12:
                this.streamSend = (bool)data;
                return false;
            case 13:
                scriptSend = (bool)data;
                break;
            case 14:
                cr = ValueConverter.ToText(data, 743, 699);
                // Empty text leaves streamCR unchanged. The four-character form with the expected
                // prefix has its last two characters parsed as hex. Any other text uses the ASCII
                // byte of its first character, so "A" gives 65, and a character outside ASCII
                // gives the encoder's replacement byte '?' (63).
                if (cr.Length > 0) {
                    if (cr.StartsWith(StringDecoder.Decode(1825513966)) && cr.Length == 4) {
                        streamCR = byte.Parse(cr.Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                    } else {
                        streamCR = System.Text.Encoding.ASCII.GetBytes(cr)[0];
                    }
                }
                break;
            case 15:
                // Uses data.ToString directly, so a null data throws here. Otherwise the rules for
                // streamCR above apply.
                lf = data.ToString();
                if (lf.Length > 0) {
                    if (lf.StartsWith(StringDecoder.DecodeString3(1419167683)) && lf.Length == 4) {
                        streamLF = byte.Parse(lf.Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                    } else {
                        streamLF = System.Text.Encoding.ASCII.GetBytes(lf)[0];
                    }
                }
                break;
            case 16:
                affectTimeout = (bool)data;
                return false;
            case 17:
                // Negative input is stored as positive, so -5 becomes 5. Math.Abs throws
                // OverflowException for int.MinValue.
                this.streamTimeout = Math.Abs(ValueConverter2.ToInt32(data, 0));
                break;
            case 18:
                feedRateCommand = data.ToString();
                break;
            case 19:
                moveCommand = data.ToString();
                break;
            default:
                break;
            }
            return true;
        }
        public int DefaultTimeout() {
            return 20;
        }
        public bool CanReconnect() {
            return false;
        }
        public System.Windows.Media.FontFamily GetFontFamily(int index) {
            return null;
        }
        private Parity ParseParity(string text) {
            // Compares the text against translated labels, so it matches the display language
            // rather than enum names. Text that matches no label gives Parity.None.
            if (text == Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209641))) {
                return Parity.None;
            }
            if (text == Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591568))) {
                return Parity.Even;
            }
            if (text == Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209646))) {
                return Parity.Odd;
            }
            if (text == Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591583))) {
                return Parity.Mark;
            }
            if (text == Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209640))) {
                return Parity.Space;
            }
            return Parity.None;
        }
        private Handshake ParseHandshake(string text) {
            // Uses the same translated-label match as ParseParity. Unknown text gives
            // Handshake.None.
            if (text == Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166552))) {
                return Handshake.None;
            }
            if (text == Localizer.ResourceLookup.Translate(StringDecoder.Decode(1825513965))) {
                return Handshake.RequestToSend;
            }
            if (text == Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166465))) {
                return Handshake.XOnXOff;
            }
            if (text == Localizer.ResourceLookup.Translate(StringDecoder.Decode(1825513964))) {
                return Handshake.RequestToSendXOnXOff;
            }
            return Handshake.None;
        }
        public void ShowSettings() {
            OverlayWindow dialog = new OverlayWindow();
            bool? result;
            dialog.LoadSource(this);
            BorderHelper.SetWidth(dialog, 350.0, 934, 1010);
            dialog.PageView.ColumnWidth = 200.0;
            // ShowDialog returns a nullable bool. Only an explicit true persists the fields; false
            // or null skips SaveSettings.
            result = dialog.ShowDialog();
            if (result == true) {
                this.SaveSettings();
            }
        }
        public void Disconnect() {
            // Stops the wrapper but does not close the port itself. Closing is done by
            // SendPortName.
            this.portCom.Stop();
            this.stopped = true;
        }
        public bool TryOpen() {
            bool opened = false;
            string[] ports;
            this.stopped = false;
            ports = SerialPort.GetPortNames();
            // With no serial ports present, the method returns false before changing portName.
            if (ports.Length == 0) {
                return false;
            }
            bool found = false;
            for (int i = 0; i < ports.Length; i++) {
                if (ports[i] == portName) {
                    found = true;
                    break;
                }
            }
            // If the stored port is no longer listed, portName is replaced by the first available
            // port. A later SaveSettings then persists that replacement.
            if (!found) {
                portName = ports[0];
            }
            // An already open port is not reconfigured, and opened stays false in that case.
            // Callers such as Send and SetLogFile check port.IsOpen rather than the return value.
            if (Drill2.MatchesName(portName, StringDecoder.DecodeString3(1419167300), 21, 50) && !port.IsOpen) {
                port.PortName = portName;
                port.BaudRate = baudRate;
                port.Parity = parity;
                port.DataBits = this.dataBits;
                port.StopBits = stopBits;
                port.Handshake = handshake;
                // replyTimeout is in seconds and SerialPort expects milliseconds, so the default
                // of 10 gives 10000 ms for both reads and writes.
                port.ReadTimeout = 1000 * this.replyTimeout;
                port.WriteTimeout = 1000 * this.replyTimeout;
                // Only access and timeout failures are caught and logged, and both leave opened
                // false. Other exceptions from Open, such as IOException for a missing device,
                // reach the caller.
                try {
                    Logger.Log(new object[] { portName + StringDecoder.ResolveString3(1195820015) });
                    port.Open();
                    port.DiscardOutBuffer();
                    opened = true;
                } catch (UnauthorizedAccessException ex) {
                    Logger.Log(new object[] { ex.Message });
                } catch (TimeoutException ex) {
                    Logger.Log(new object[] { ex.Message });
                }
            }
            return opened;
        }
        /// <summary>
        /// Closes and logs only when the port is open, so calling it twice is harmless.
        /// </summary>
        public void SendPortName() {
            if (port.IsOpen) {
                port.Close();
                Logger.Log(new object[] { portName + StringDecoder.DecodeString5(1122166467) });
            }
        }
        /// <summary>
        /// Opens the port on demand and sets the command mode before each write. With close left
        /// true, the finally block closes the port even when the write throws, so each call opens
        /// and closes the port once.
        /// </summary>
        public bool Send(byte[] data, bool close = true) {
            bool sent = false;
            string text;
            if (!port.IsOpen) {
                this.TryOpen();
            }
            if (port.IsOpen) {
                try {
                    try {
                        // When dtr is set, the bytes are turned into text and re-encoded as ASCII
                        // before sending, so characters outside ASCII are sent as '?'.
                        if (dtr) {
                            text = PririTra.Script.Text.ToText(data, 781, 845);
                            data = System.Text.Encoding.ASCII.GetBytes(text);
                        }
                        this.portCom.SetCncCommand(commandMode);
                        this.portCom.WriteBuffer(data);
                        sent = true;
                    } catch (UnauthorizedAccessException ex) {
                        Logger.Log(new object[] { ex.Message });
                        // An access failure during the write is logged and, like a timeout, reported
                        // as not sent, since sent is set only after the write. A timeout is not logged.
                    } catch (TimeoutException) {
                    }
                } finally {
                    if (close) {
                        this.SendPortName();
                    }
                }
            } else {
                // Reached when TryOpen could not open the port. Nothing is written and false is
                // returned.
                Logger.Log(new object[] { StringDecoder.ResolveString3(1195820014) });
            }
            return sent;
        }
        /// <summary>
        /// Deletes any existing file at the path first, so each session starts a new log. The
        /// reader worker starts only if the port is open or can be opened.
        /// </summary>
        public void SetLogFile(string path) {
            if (File.Exists(path)) {
                File.Delete(path);
            }
            streamLogFile = path;
            if (!port.IsOpen) {
                this.TryOpen();
            }
            if (port.IsOpen) {
                worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(this.Worker_DoWork);
                // The port is passed as the worker argument, and Worker_DoWork reads it back from
                // e.Argument.
                worker.RunWorkerAsync(port);
            }
        }
        private void Worker_DoWork(object sender, DoWorkEventArgs e) {
            int count;
            byte[] buffer;
            SerialPort serial = e.Argument as SerialPort;
            StreamWriter writer = null;
            // The writer is created only when stream logging is on. A failure to create the file
            // is swallowed, which leaves writer null: the loop still drains incoming bytes but
            // writes nothing.
            if (streamLog) {
                try {
                    writer = new StreamWriter(streamLogFile);
                } catch {
                }
            }
            try {
            // Runs on the worker thread until the port closes, for example through SendPortName or
            // a Send call whose close argument is true.
            while (serial.IsOpen) {
                DelayHelper.Wait();
                // Drains every byte available before returning to the outer wait, reading exactly
                // BytesToRead into a fresh buffer each pass. If the port closes mid-drain, Read
                // throws and the writer is closed on the way out.
                while (serial.BytesToRead > 0) {
                    count = serial.BytesToRead;
                    buffer = new byte[count];
                    serial.Read(buffer, 0, count);
                    if (streamLog && writer != null) {
                        // Each chunk is decoded with the encoding as it is at that moment, so a
                        // change through ApplySetting index 9 affects later chunks.
                        writer.Write(encoding.GetString(buffer));
                    }
                    DelayHelper.Wait();
                }
            }
            } finally {
            if (writer != null) {
                writer.Close();
            }
            }
        }

        /// <summary>
        /// Returns the element's IsLoaded value.
        /// </summary>
        internal static bool IsElementLoaded(System.Windows.FrameworkElement element, int key1, int key2)
        {
            return element.IsLoaded;
        }
    }
}
