/*
 * Wraps a System.IO.Ports.SerialPort behind persisted, user-editable settings. The constructor
 * applies fixed defaults and wires the PortEventHub events to MessageReceived and
 * ConnectionChanged. LoadSettings then overrides each default from SettingsStore2, and
 * SaveSettings writes the fields back when ShowSettingsDialog is confirmed. The settings are
 * exposed through IFontProvider as twenty numbered entries: GetCommandName labels them and
 * ApplySetting parses a value into the matching field. TryOpenPort configures and opens the port,
 * WriteBytes opens it on demand and by default closes it afterwards, and StartLogging starts a
 * BackgroundWorker whose ReadLoop drains incoming bytes until the port closes.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace Geometry {
	public class SerialController : IPathElement {
		private PortEventHub hub;
		private string portName;
		private int baudRate;
		private Parity parity;
		private int dataBits;
		private StopBits stopBits;
		private LineEnding lineEnding;
		private bool reencode;
		private Handshake handshake;
		private int timeoutSeconds;
		private Encoding encoding;
		private SerialPort serialPort;
		/// <summary>
		/// Read by HasData together with bufferCount; both are loaded, saved and set through
		/// ApplySetting entries 16 and 17.
		/// </summary>
		private bool bufferEnabled;
		private int bufferCount;
		private bool keepOpen;
		private string openCommand;
		private string closeCommand;
		private BackgroundWorker readerWorker;
		private bool logToFile;
		/// <summary>
		/// Set by StartLogging before the worker starts, because ReadLoop opens its StreamWriter on
		/// this path.
		/// </summary>
		private string logPath;
		/// <summary>
		/// XOFF and XON bytes, loaded from text whose characters after the first two are hex digits
		/// and set by ApplySetting entries 15 and 14; they stay 0 when their stored text is empty.
		/// </summary>
		private byte xoffChar;
		private byte xonChar;
		private bool optionFlag;
		private bool auxiliaryFlag;
		/// <summary>
		/// Set by ApplySetting entry 11 after a chain of string substitutions, and persisted as
		/// plain text.
		/// </summary>
		private string responseText;
		/// <summary>
		/// Set to true by Disconnect and cleared at the start of each TryOpenPort call.
		/// </summary>
		private bool stopFlag;
		/// <summary>
		/// Both are raised through SettingsStore.RaiseEvent with this controller as sender, and
		/// only while a handler is attached.
		/// </summary>
		public EventHandler MessageReceived;
		public EventHandler ConnectionChanged;

		public int PendingCount
		{
			get
			{
				return hub.Ⴄ();
			}
		}

		public Encoding Encoding
		{
			get
			{
				return encoding;
			}
		}

		/// <summary>
		/// True only when buffering is enabled and the configured count is positive; for example,
		/// enabled with count 0 gives false.
		/// </summary>
		public bool HasData
		{
			get
			{
				if (bufferEnabled)
				{
					return bufferCount > 0;
				}
				return false;
			}
		}

		public bool KeepOpen
		{
			set
			{
				keepOpen = value;
			}
		}

		public int BufferedCount
		{
			get
			{
				return bufferCount;
			}
		}

		public string OpenCommand
		{
			get
			{
				return openCommand;
			}
		}

		public string CloseCommand
		{
			get
			{
				return closeCommand;
			}
		}

		/// <summary>
		/// Requires the port to be open and the count read by AppSettings.Ⴜ to be above zero;
		/// ReadLoop uses that same count to size each read.
		/// </summary>
		public bool IsOpen
		{
			get
			{
				if (TracePoint.IsPortOpen(serialPort, 859, 796))
				{
					return AppSettings.Ⴜ(serialPort, 33, 5) > 0;
				}
				return false;
			}
		}

		public string ResponseText
		{
			get
			{
				return responseText;
			}
		}

		/// <summary>
		/// Returns stopFlag as it stands: true after Disconnect, false once TryOpenPort has run.
		/// </summary>
		public bool IsRunning
		{
			get
			{
				return stopFlag;
			}
		}

		/// <summary>
		/// The first port name found becomes the default, so the port chosen later by LoadSettings
		/// or TryOpenPort only replaces it.
		/// </summary>
		public SerialController()
		{
			string[] ports = ComponentBinder.GetPortNames(201, 144);
			if (ports.Length > 0)
			{
				portName = ports[0];
			}
			else
			{
				portName = StringDecoder.DecodeString3(1540053451);
			}
			// Defaults of 115200 baud, no parity, 8 data bits, one stop bit, CrLf and XOn/XOff
			// with a 10 s timeout; each survives only when the store has no value for its key.
			baudRate = 115200;
			parity = Parity.None;
			dataBits = 8;
			stopBits = StopBits.One;
			lineEnding = LineEnding.CrLf;
			handshake = Handshake.XOnXOff;
			reencode = false;
			timeoutSeconds = 10;
			encoding = PathImporter.PickEncoding(750, 761);
			serialPort = new SerialPort();
			hub = new PortEventHub(serialPort);
			// The hub's DataArrived event is forwarded as ConnectionChanged, and BufferWritten as
			// MessageReceived.
			hub.DataArrived += new EventHandler(OnPortConnectionChanged);
			hub.BufferWritten += new EventHandler(OnPortMessage);
			openCommand = StringDecoder.DecodeString5(1434660460);
			closeCommand = StringDecoder.DecodeString3(1540053451);
			responseText = StringDecoder.DecodeString(540081746);
			// Runs last, so each stored value is read with the default assigned above as its
			// fallback.
			LoadSettings();
		}

		private void OnPortMessage(object sender, EventArgs e)
		{
			if (MessageReceived != null)
			{
				SettingsStore.RaiseEvent(MessageReceived, this, e, 283, 377);
			}
		}

		private void OnPortConnectionChanged(object sender, EventArgs e)
		{
			if (ConnectionChanged != null)
			{
				SettingsStore.RaiseEvent(ConnectionChanged, this, e, 408, 506);
			}
		}

		/// <summary>
		/// Each read passes the current field as the fallback, so a missing key keeps the
		/// constructor's value.
		/// </summary>
		private void LoadSettings()
		{
			SettingsStore2 store = SettingsStore2.FieldAccessor;
			portName = store.Ⴐ(StringDecoder.DecodeString5(1434660821), (object)portName);
			baudRate = store.Ⴈ(StringDecoder.ResolveString(1017064757), baudRate);
			parity = (Parity)store.Ⴈ(StringDecoder.Decrypt(957506434), (int)parity);
			dataBits = store.Ⴈ(StringDecoder.DecodeString3(1540053067), dataBits);
			stopBits = (StopBits)store.Ⴈ(StringDecoder.DecryptString(1890623798), (int)stopBits);
			lineEnding = (LineEnding)store.Ⴈ(StringDecoder.DecodeString4(1467999132), (int)lineEnding);
			handshake = (Handshake)store.Ⴈ(StringDecoder.DecodeString(540081745), (int)handshake);
			reencode = store.Ⴍ(StringDecoder.DecodeString2(1906433015), reencode);
			timeoutSeconds = store.Ⴈ(StringDecoder.DecryptString2(687115398), timeoutSeconds);
			// The stored encoding name, or the current encoding's name if none is stored, is
			// matched by the checks below. They run in sequence without else, so a later match
			// replaces an earlier one.
			string encodingName = TextFormatter.Ⴓ(store.Ⴐ(StringDecoder.DecodeString(540081744), (object)InputDialog.GetEncodingName(encoding, 388, 437)), 27, 77);
			if (ArcSegment.StringsEqual(encodingName, StringDecoder.DecodeString5(1434660822), 576, 562))
			{
				encoding = PathImporter.PickEncoding(634, 621);
			}
			if (ArcSegment.StringContains(encodingName, StringDecoder.Decrypt(957506557), 508, 486))
			{
				encoding = ScriptEditorWindow.GetUtf8Encoding(781, 815);
			}
			if (ArcSegment.StringContains(encodingName, StringDecoder.DecryptString(1890623799), 689, 683))
			{
				encoding = PolygonShape.GetUnicodeEncoding(853, 843);
			}
			bufferEnabled = store.Ⴍ(StringDecoder.ResolveString(1017064756), bufferEnabled);
			bufferCount = store.Ⴈ(StringDecoder.Decrypt(957506556), bufferCount);
			openCommand = store.Ⴐ(StringDecoder.DecodeString3(1540053060), (object)openCommand);
			closeCommand = store.Ⴐ(StringDecoder.DecryptString(1890623796), (object)closeCommand);
			logToFile = store.Ⴍ(StringDecoder.DecodeString4(1467999131), logToFile);
			optionFlag = store.Ⴍ(StringDecoder.DecodeString(540081759), optionFlag);
			auxiliaryFlag = store.Ⴍ(StringDecoder.DecodeString2(1906433014), auxiliaryFlag);
			responseText = store.Ⴐ(StringDecoder.DecryptString2(687115417), (object)responseText);

			// The fallback XOFF text is built from the byte 19 formatted with a fixed prefix; the
			// parse below drops the first two characters and reads the rest as hex.
			byte defaultXoff = 19;
			string xoffText = store.Ⴐ(StringDecoder.DecodeString(540081758), (object)SyntaxColorizer.ConcatStrings(StringDecoder.ResolveString(1017064759), PririTra.Script.CamScriptInterface.Ⴅ(ref defaultXoff, StringDecoder.ResolveString(1017064758), 227, 254), 692, 684));
			if (SuggestionBox.GetLength(xoffText, 773, 800) > 0)
			{
				// byte.Parse throws FormatException when the text after the first two characters
				// is not hex, and Substring throws when the text is shorter than two characters.
				xoffChar = byte.Parse(xoffText.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			}

			// Same scheme as XOFF, with 17 as the default byte.
			byte defaultXon = 17;
			string xonText = store.Ⴐ(StringDecoder.DecodeString5(1434660823), (object)(StringDecoder.DecodeString4(1467999130) + defaultXon.ToString(StringDecoder.DecryptString2(687115395))));
			if (xonText.Length > 0)
			{
				xonChar = byte.Parse(xonText.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// Writes every field that LoadSettings reads. XON and XOFF are written as a prefix plus a
		/// formatted byte, the shape LoadSettings expects when it strips the first two characters.
		/// </summary>
		private void SaveSettings()
		{
			SettingsStore2 store = SettingsStore2.FieldAccessor;
			store.Ⴗ(StringDecoder.DecodeString5(1434660821), portName);
			store.Ⴗ(StringDecoder.DecodeString3(1540053061), (object)baudRate);
			store.Ⴗ(StringDecoder.ResolveString(1017064761), (object)(int)parity);
			store.Ⴗ(StringDecoder.DecodeString6(224053834), (object)dataBits);
			store.Ⴗ(StringDecoder.DecodeString2(1906433009), (object)(int)stopBits);
			store.Ⴗ(StringDecoder.DecodeString4(1467999132), (object)(int)lineEnding);
			store.Ⴗ(StringDecoder.DecodeString3(1540053062), (object)(int)handshake);
			store.Ⴗ(StringDecoder.ResolveString(1017064760), (object)reencode);
			store.Ⴗ(StringDecoder.DecodeString6(224053833), (object)timeoutSeconds);
			store.Ⴗ(StringDecoder.DecodeString2(1906433008), InputDialog.GetEncodingName(encoding, 629, 580));
			store.Ⴗ(StringDecoder.DecodeString4(1467999129), (object)bufferEnabled);
			store.Ⴗ(StringDecoder.DecodeString3(1540053063), (object)bufferCount);
			store.Ⴗ(StringDecoder.ResolveString(1017064763), openCommand);
			store.Ⴗ(StringDecoder.DecryptString(1890623796), closeCommand);
			store.Ⴗ(StringDecoder.DecodeString2(1906433011), (object)logToFile);
			store.Ⴗ(StringDecoder.DecodeString4(1467999128), (object)optionFlag);
			store.Ⴗ(StringDecoder.DecodeString3(1540053056), (object)auxiliaryFlag);
			store.Ⴗ(StringDecoder.ResolveString(1017064762), SyntaxColorizer.ConcatStrings(StringDecoder.DecodeString(540081757), PririTra.Script.CamScriptInterface.Ⴅ(ref xoffChar, StringDecoder.DecodeString6(224053970), 510, 483), 255, 231));
			store.Ⴗ(StringDecoder.DecryptString(1890623797), StringDecoder.DecodeString6(224053832) + PririTra.Script.CamScriptInterface.Ⴅ(ref xonChar, StringDecoder.Decrypt(957506559), 1022, 995));
			store.Ⴗ(StringDecoder.DecodeString2(1906433010), responseText);
		}

		/// <summary>
		/// Labels the twenty entries 0 to 19 that ApplySetting accepts; any other index gets a
		/// single fallback label.
		/// </summary>
		public string GetCommandName(int index)
		{
			switch (index)
			{
			case 0:
				return StringDecoder.DecodeString2(1906432776);
			case 1:
				return StringDecoder.DecodeString4(1467999127);
			case 2:
				return StringDecoder.DecodeString3(1540053059);
			case 3:
				return StringDecoder.ResolveString(1017064766);
			case 4:
				return StringDecoder.DecodeString6(224053830);
			case 5:
				return StringDecoder.DecodeString2(1906432779);
			case 6:
				return StringDecoder.DecodeString4(1467999126);
			case 7:
				return StringDecoder.DecodeString3(1540053084);
			case 8:
				return StringDecoder.ResolveString(1017064737);
			case 9:
				return StringDecoder.DecodeString6(224053829);
			case 10:
				return StringDecoder.DecodeString2(1906432778);
			case 11:
				return StringDecoder.DecodeString4(1467999125);
			case 12:
				return StringDecoder.DecodeString3(1540053085);
			case 13:
				return StringDecoder.ResolveString(1017064736);
			case 14:
				return StringDecoder.DecodeString6(224053828);
			case 15:
				return StringDecoder.DecodeString2(1906432773);
			case 16:
				return StringDecoder.DecodeString4(1467999124);
			case 17:
				return StringDecoder.DecodeString3(1540053086);
			case 18:
				return StringDecoder.ResolveString(1017064739);
			case 19:
				return StringDecoder.DecodeString6(224053827);
			default:
				return StringDecoder.DecodeString2(1906432652);
			}
		}

		/// <summary>
		/// Entries 0 to 5, 7 and 9 take the first element of an array value; entries 6, 10, 12, 13
		/// and 16 cast value to bool and throw InvalidCastException for anything else. Entries 12
		/// and 16 return false and every other index returns true, including unknown ones, which
		/// change nothing.
		/// </summary>
		public bool ApplySetting(int index, object value)
		{
			switch (index)
			{
			case 0:
				portName = (string)SplashWindow.GetElement((Array)value, 0, 292, 278);
				return true;
			case 1:
				baudRate = LineBundle.AbsoluteValueByMask(ValueConverter2.Ⴈ(SplashWindow.GetElement((Array)value, 0, 580, 630), 0), 210, 128);
				return true;
			case 2:
				parity = ParseParity((string)SplashWindow.GetElement((Array)value, 0, 1015, 965));
				return true;
			case 3:
				dataBits = LineBundle.AbsoluteValueByMask(ValueConverter2.Ⴈ(SplashWindow.GetElement((Array)value, 0, 79, 125), 0), 376, 298);
				return true;
			case 4:
			{
				// Only the exact numbers 1, 2 and 1.5 change stopBits; any other number, such as
				// 3, keeps the previous setting. StopBitsToNumber maps the other way.
				double stopValue = DrillToolpath2.ႤႠ(ValueConverter2.Ⴗ(SplashWindow.GetElement((Array)value, 0, 773, 823), 0d), 964, 985);
				if (stopValue == 1d)
				{
					stopBits = StopBits.One;
				}
				if (stopValue == 2d)
				{
					stopBits = StopBits.Two;
				}
				if (stopValue == 1.5)
				{
					stopBits = StopBits.OnePointFive;
				}
				return true;
			}
			case 5:
			{
				// A null or unmatched label keeps the previous line ending. The CrLf label is the
				// same string that LineEndingToText returns for CrLf.
				string ending = (string)SplashWindow.GetElement((Array)value, 0, 350, 364);
				if (ending != null)
				{
					if (ArcSegment.StringsEqual(ending, StringDecoder.DecodeString3(1540053087), 128, 242))
					{
						lineEnding = LineEnding.CrLf;
					}
					else if (ArcSegment.StringsEqual(ending, StringDecoder.DecodeString4(1467999123), 334, 316))
					{
						lineEnding = LineEnding.Lf;
					}
					else if (ArcSegment.StringsEqual(ending, StringDecoder.DecodeString2(1906432772), 462, 444))
					{
						lineEnding = LineEnding.Cr;
					}
				}
				return true;
			}
			case 6:
				reencode = (bool)value;
				return true;
			case 7:
				handshake = ParseHandshake((string)SplashWindow.GetElement((Array)value, 0, 790, 804));
				return true;
			case 8:
				timeoutSeconds = LineBundle.AbsoluteValueByMask(ValueConverter2.Ⴈ(value, 0), 293, 375);
				return true;
			case 9:
			{
				// The checks run without else, so a name matching several of them ends with the
				// last match.
				string name = (string)SplashWindow.GetElement((Array)value, 0, 788, 806);
				if (ArcSegment.StringsEqual(name, StringDecoder.DecodeString4(1467999122), 484, 406))
				{
					encoding = PathImporter.PickEncoding(533, 514);
				}
				if (ArcSegment.StringsEqual(name, StringDecoder.DecodeString2(1906432782), 1000, 922))
				{
					encoding = AppInfo.ႤႠ();
				}
				if (ArcSegment.StringContains(name, StringDecoder.DecodeString6(224053826), 255, 229))
				{
					encoding = ScriptEditorWindow.GetUtf8Encoding(783, 813);
				}
				if (ArcSegment.StringContains(name, StringDecoder.ResolveString(1017064767), 28, 6))
				{
					encoding = PolygonShape.GetUnicodeEncoding(410, 388);
				}
				return true;
			}
			case 10:
				logToFile = (bool)value;
				return true;
			case 11:
				// Each SelectString call receives the previous call's result together with two
				// fixed strings, so the five calls act in this order on the text.
				responseText = ImageAsset.ObjectToString(value, 828, 857);
				responseText = SplineShape.SelectString(responseText, StringDecoder.Decrypt(957506558), StringDecoder.DecodeString2(1906432626), 474, 422);
				responseText = SplineShape.SelectString(responseText, StringDecoder.DecodeString3(1540053080), StringDecoder.DecryptString2(687115419), 1002, 918);
				responseText = SplineShape.SelectString(responseText, StringDecoder.DecryptString(1890623791), StringDecoder.DecodeString6(224054048), 147, 239);
				responseText = SplineShape.SelectString(responseText, StringDecoder.DecodeString4(1467999121), StringDecoder.DecodeString5(1434660819), 486, 410);
				responseText = SplineShape.SelectString(responseText, StringDecoder.DecodeString(540081756), StringDecoder.ResolveString(1017064738), 169, 213);
				return true;
			case 12:
				optionFlag = (bool)value;
				return false;
			case 13:
				auxiliaryFlag = (bool)value;
				return true;
			case 14:
			{
				// A text of exactly four characters with the expected prefix is read as two hex
				// digits. Any other non-empty text uses the ASCII byte of its first character, so
				// "Q" gives 81 and a non-ASCII character gives 63 ('?'). Empty text keeps the
				// previous value.
				string text = ImageAsset.ObjectToString(value, 988, 953);
				if (text.Length > 0)
				{
					if (text.StartsWith(StringDecoder.DecryptString(1890623788)) && text.Length == 4)
					{
						xonChar = byte.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
					}
					else
					{
						xonChar = System.Text.Encoding.ASCII.GetBytes(text)[0];
					}
				}
				return true;
			}
			case 15:
			{
				// Same parsing as entry 14, but for XOFF; value.ToString() throws
				// NullReferenceException when value is null.
				string text = value.ToString();
				if (text.Length > 0)
				{
					if (text.StartsWith(StringDecoder.DecodeString2(1906432775)) && text.Length == 4)
					{
						xoffChar = byte.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
					}
					else
					{
						xoffChar = System.Text.Encoding.ASCII.GetBytes(text)[0];
					}
				}
				return true;
			}
			case 16:
				bufferEnabled = (bool)value;
				return false;
			case 17:
				// Math.Abs turns a negative count into a positive one, so -5 gives 5. It throws
				// OverflowException for int.MinValue.
				bufferCount = Math.Abs(ValueConverter2.Ⴈ(value, 0));
				return true;
			case 18:
				openCommand = value.ToString();
				return true;
			case 19:
				closeCommand = value.ToString();
				return true;
			default:
				return true;
			}
		}

		/// <summary>
		/// The twenty reported here matches the entries 0 to 19 handled by GetCommandName and
		/// ApplySetting.
		/// </summary>
		public int get_BufferSize()
		{
			return 20;
		}

		public bool get_IsReadOnly()
		{
			return false;
		}

		public System.Windows.Media.FontFamily GetFontFamily(int index)
		{
			return null;
		}

		/// <summary>
		/// Unlisted enum values fall through to a fixed, unlocalized string.
		/// </summary>
		private string ParityToText(Parity value)
		{
			switch (value)
			{
			case Parity.None:
				return Localizer.Creator.Ⴄ((object)StringDecoder.DecodeString2(1906432752));
			case Parity.Odd:
				return Localizer.Creator.Ⴄ((object)StringDecoder.DecodeString3(1540053081));
			case Parity.Even:
				return Localizer.Creator.Ⴄ((object)StringDecoder.DecodeString4(1467999120));
			case Parity.Mark:
				return Localizer.Creator.Ⴄ((object)StringDecoder.ResolveString(1017064741));
			case Parity.Space:
				return Localizer.Creator.Ⴄ((object)StringDecoder.DecodeString6(224053825));
			default:
				return StringDecoder.Decrypt(957506102);
			}
		}

		/// <summary>
		/// Compares the text against each localized label; text that matches none, including null,
		/// gives Parity.None.
		/// </summary>
		private Parity ParseParity(string text)
		{
			if (ArcSegment.StringsEqual(text, Localizer.Creator.Ⴄ((object)StringDecoder.DecodeString3(1540053082)), 238, 156))
			{
				return Parity.None;
			}
			if (ArcSegment.StringsEqual(text, Localizer.Creator.Ⴄ((object)StringDecoder.DecryptString2(687115418)), 587, 569))
			{
				return Parity.Even;
			}
			if (ArcSegment.StringsEqual(text, Localizer.Creator.Ⴄ((object)StringDecoder.DecodeString3(1540053081)), 90, 40))
			{
				return Parity.Odd;
			}
			if (ArcSegment.StringsEqual(text, Localizer.Creator.Ⴄ((object)StringDecoder.DecryptString2(687115421)), 847, 829))
			{
				return Parity.Mark;
			}
			if (text == Localizer.Creator.Ⴄ((object)StringDecoder.DecodeString3(1540053083)))
			{
				return Parity.Space;
			}
			return Parity.None;
		}

		private string HandshakeToText(Handshake value)
		{
			switch (value)
			{
			case Handshake.None:
				return Localizer.Creator.Ⴄ((object)StringDecoder.ResolveString(1017064740));
			case Handshake.XOnXOff:
				return Localizer.Creator.Ⴄ((object)StringDecoder.DecodeString2(1906432774));
			case Handshake.RequestToSend:
				return Localizer.Creator.Ⴄ((object)StringDecoder.DecodeString6(224053824));
			case Handshake.RequestToSendXOnXOff:
				return Localizer.Creator.Ⴄ((object)StringDecoder.DecodeString4(1467999119));
			default:
				return StringDecoder.DecryptString2(687115555);
			}
		}

		/// <summary>
		/// Text that matches no localized label falls back to Handshake.None.
		/// </summary>
		private Handshake ParseHandshake(string text)
		{
			if (ArcSegment.StringsEqual(text, Localizer.Creator.Ⴄ((object)StringDecoder.DecodeString6(224054187)), 982, 932))
			{
				return Handshake.None;
			}
			if (ArcSegment.StringsEqual(text, Localizer.Creator.Ⴄ((object)StringDecoder.DecryptString(1890623789)), 349, 303))
			{
				return Handshake.RequestToSend;
			}
			if (ArcSegment.StringsEqual(text, Localizer.Creator.Ⴄ((object)StringDecoder.DecodeString6(224053887)), 682, 728))
			{
				return Handshake.XOnXOff;
			}
			if (text == Localizer.Creator.Ⴄ((object)StringDecoder.DecryptString(1890623492)))
			{
				return Handshake.RequestToSendXOnXOff;
			}
			return Handshake.None;
		}

		/// <summary>
		/// Inverse of ApplySetting entry 4; StopBits.None or any other value gives 0.
		/// </summary>
		private double StopBitsToNumber(StopBits value)
		{
			switch (value)
			{
			case StopBits.One:
				return 1d;
			case StopBits.Two:
				return 2d;
			case StopBits.OnePointFive:
				return 1.5;
			default:
				return 0d;
			}
		}

		private string LineEndingToText(LineEnding value)
		{
			switch (value)
			{
			case LineEnding.CrLf:
				return StringDecoder.DecodeString3(1540053087);
			case LineEnding.Lf:
				return StringDecoder.ResolveString(1017064743);
			case LineEnding.Cr:
				return StringDecoder.DecodeString6(224053886);
			default:
				return StringDecoder.DecodeString2(1906432652);
			}
		}

		/// <summary>
		/// Uses reference comparison, so a label is returned only when a getter hands back the very
		/// instance held in encoding. An equal but separate Encoding object gets the fallback
		/// string.
		/// </summary>
		private string EncodingToText(Encoding value)
		{
			if ((object)value == (object)PathImporter.PickEncoding(17, 6))
			{
				return StringDecoder.DecryptString(1890623786);
			}
			if ((object)value == (object)AppInfo.ႤႠ())
			{
				return StringDecoder.DecodeString(540081755);
			}
			if ((object)value == (object)ScriptEditorWindow.GetUtf8Encoding(700, 670))
			{
				return StringDecoder.DecryptString2(687115521);
			}
			if ((object)value == (object)PolygonShape.GetUnicodeEncoding(694, 680))
			{
				return StringDecoder.DecodeString5(1434660812);
			}
			return StringDecoder.DecryptString2(687115555);
		}

		public void ShowSettingsDialog()
		{
			ConfigWindow dialog = new ConfigWindow();
			dialog.SetModel(this);
			PathBuilder.ႳႷ(dialog, 350d, 253, 145);
			dialog.ItemList.Ⴗ = 200d;
			// ShowDialog returns a nullable bool; false or null skips SaveSettings, so the store
			// keeps its previous values.
			bool? result = dialog.ShowDialog();
			if (result == true)
			{
				SaveSettings();
			}
		}

		public void Disconnect()
		{
			hub.Ⴈ();
			stopFlag = true;
		}

		/// <summary>
		/// Clears stopFlag before anything else. Returns false when no ports exist, when portName
		/// equals the same string GetCommandName returns by default, or when the port is already
		/// open, in which case nothing is reconfigured.
		/// </summary>
		public bool TryOpenPort()
		{
			bool opened = false;
			stopFlag = false;
			string[] ports = ComponentBinder.GetPortNames(760, 673);
			if (ports.Length == 0)
			{
				return false;
			}
			bool found = false;
			for (int i = 0; i < ports.Length; i++)
			{
				if (ArcSegment.StringsEqual(ports[i], portName, 314, 328))
				{
					found = true;
					break;
				}
			}
			// A configured port that is no longer present falls back to the first listed one; with
			// ports {"COM3","COM5"} and portName "COM7", COM3 is used.
			if (!found)
			{
				portName = ports[0];
			}
			if (Gauge.NotEquals(portName, StringDecoder.DecodeString2(1906432652), 671, 759) && !TracePoint.IsPortOpen(serialPort, 932, 995))
			{
				SettingsStore.SetPortName(serialPort, portName, 271, 308);
				BoundsOps.ႤႠ(serialPort, baudRate, 217, 134);
				DrawingGroup.SetParity(serialPort, parity, 905, 938);
				PanelSettings.ApplyDataBits(serialPort, dataBits, 955, 954);
				PririTra.Script.CadScriptInterface.Ⴄ(serialPort, stopBits, 111, 18);
				SheetPart.SetHandshake(serialPort, handshake, 832, 783);
				// The timeouts are in milliseconds, so the default of 10 seconds gives 10000.
				Diagnostics2.Ⴈ(serialPort, 1000 * timeoutSeconds, 968, 972);
				ScriptEditorView.SetWriteTimeout(serialPort, 1000 * timeoutSeconds, 106, 45);
				try
				{
					object[] message = new object[1];
					message[0] = SyntaxColorizer.ConcatStrings(portName, StringDecoder.DecodeString4(1467999118), 466, 458);
					Logger2.Ⴍ(message);
					serialPort.Open();
					// Discards any output still queued on the port before the first write.
					serialPort.DiscardOutBuffer();
					opened = true;
				}
				catch (UnauthorizedAccessException ex)
				{
					Logger2.Ⴍ(new object[1] { ex.Message });
				}
				catch (TimeoutException ex2)
				{
					Logger2.Ⴍ(new object[1] { ex2.Message });
				}
			}
			return opened;
		}

		public void ClosePortSafely()
		{
			if (TracePoint.IsPortOpen(serialPort, 856, 799))
			{
				ComponentBinder.Ⴅ(serialPort, 737, 739);
				object[] message = new object[1];
				message[0] = portName + StringDecoder.DecodeString6(224053885);
				Logger2.Ⴍ(message);
			}
		}

		/// <summary>
		/// With closeAfter left true, the port is closed in the finally block even when the write
		/// throws. ReadLoop stops once the port is closed, so callers that are logging should pass
		/// false.
		/// </summary>
		public bool WriteBytes(byte[] data, bool closeAfter = true)
		{
			bool result = false;
			if (!TracePoint.IsPortOpen(serialPort, 762, 701))
			{
				TryOpenPort();
			}
			if (TracePoint.IsPortOpen(serialPort, 920, 991))
			{
				try
				{
					try
					{
						if (reencode)
						{
							// When reencode is set, the bytes are turned into text and encoded
							// again with the encoding from PickEncoding, not with the configured
							// one.
							string text = AlignmentHelper.Ⴓ(data, 214, 129);
							data = BinaryHelpers.GetEncodedBytes(PathImporter.PickEncoding(550, 561), text, 801, 776);
						}
						hub.Ⴄ(lineEnding);
						hub.Ⴈ(data);
						result = true;
					}
					catch (UnauthorizedAccessException ex)
					{
						Logger2.Ⴍ(new object[1] { MotionDevice.Ⴐ(ex, 502, 469) });
						// An access failure returns false, as a timeout does: result is set only
						// after the write.
					}
					catch (TimeoutException)
					{
					}
				}
				finally
				{
					if (closeAfter)
					{
						ClosePortSafely();
					}
				}
			}
			else
			{
				// Reached when TryOpenPort could not open the port; result stays false.
				Logger2.Ⴍ(new object[1] { StringDecoder.DecodeString4(1467999117) });
			}
			return result;
		}

		/// <summary>
		/// Each call that finds the port open starts a new BackgroundWorker with the port as its
		/// argument. No worker starts if the port cannot be opened.
		/// </summary>
		public void StartLogging(string path)
		{
			if (FileChecker.ႤႷ(path, 370, 336))
			{
				Logger.ႤႷ(path, 772, 870);
			}
			logPath = path;
			if (!TracePoint.IsPortOpen(serialPort, 601, 542))
			{
				TryOpenPort();
			}
			if (TracePoint.IsPortOpen(serialPort, 701, 762))
			{
				readerWorker = new BackgroundWorker();
				readerWorker.DoWork += new DoWorkEventHandler(ReadLoop);
				readerWorker.RunWorkerAsync((object)serialPort);
			}
		}

		/// <summary>
		/// Runs on the worker thread and stops once port.IsOpen turns false, for example after
		/// ClosePortSafely.
		/// </summary>
		private void ReadLoop(object sender, DoWorkEventArgs e)
		{
			SerialPort port = ScriptDocument.GetArgument(e, 467, 468) as SerialPort;
			StreamWriter writer = null;
			if (logToFile)
			{
				try
				{
					// A failure to create the log file is swallowed, and reading then goes on
					// without logging.
					writer = new StreamWriter(logPath);
				}
				catch
				{
				}
			}
			try
			{
				while (port.IsOpen)
				{
					Delay.Ⴄ();
					while (AppSettings.Ⴜ(port, 806, 770) > 0)
					{
						// The available count is read again and used to size the buffer, so each
						// pass reads exactly what was reported.
						int count = AppSettings.Ⴜ(port, 930, 902);
						byte[] buffer = new byte[count];
						PrioritizedPlacement.ReadPort(port, buffer, 0, count, 363, 308);
						if (logToFile && writer != null)
						{
							ChartSeries3D.WriteValue(writer, buffer, 367, 297);
						}
						Delay.Ⴄ();
					}
				}
			}
			finally
			{
				// Closing the writer in finally flushes the log file, whether the loop ends
				// normally or by an exception.
				if (writer != null)
				{
					writer.Close();
				}
			}
		}

		[System.Security.SecuritySafeCritical]
		static SerialController()
		{
			StringDecoder.ႥႭ();
		}

		/// <summary>
		/// Returns rect.Left when second XOR first is 102 and rect.Right when it is 103; first 1
		/// with second 103 gives 102, so Left.
		/// </summary>
		internal static double SelectRectEdge(ref System.Windows.Rect rect, int first, int second)
		{
			while (true)
			{
				switch (second ^ first)
				{
				case 102:
					return rect.Left;
				case 103:
					return rect.Right;
				}
			}
		}

		/// <summary>
		/// When second XOR first is 72, returns the text cut at startIndex; "abcdef" with
		/// startIndex 2 gives "ab".
		/// </summary>
		internal static string RemoveAt(string text, int startIndex, int first, int second)
		{
			while (true)
			{
				if ((second ^ first) == 72)
				{
					return text.Remove(startIndex);
				}
			}
		}

		/// <summary>
		/// When second XOR first is 24, returns the SlimDX result of the device's
		/// TestCooperativeLevel call.
		/// </summary>
		internal static SlimDX.Result TestDeviceLevel(SlimDX.Direct3D9.Device device, int first, int second)
		{
			while (true)
			{
				if ((second ^ first) == 24)
				{
					return device.TestCooperativeLevel();
				}
			}
		}

		/// <summary>
		/// The IFontProvider members delegate to the public methods above. IsModified reports
		/// get_IsReadOnly's value, which is false, and both index lists are empty.
		/// </summary>
		bool IFontProvider.SetValue(int index, object value) { return this.ApplySetting(index, value); }
		string IFontProvider.GetLabel(int index) { return this.GetCommandName(index); }
		int IFontProvider.GetCount() { return this.get_BufferSize(); }
		bool IFontProvider.IsModified() { return this.get_IsReadOnly(); }
		int[] IFontProvider.GetIndexList() { return new int[0]; }
		int[] IFontProvider.FormatHelper() { return new int[0]; }
	}
}
