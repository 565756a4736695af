/*
 * Wraps one SerialPort that sends byte data through an XmodemSender and can capture incoming bytes
 * to a file on a background worker. Settings start from fixed serial defaults in the constructor
 * and are then overridden by values from the PropertyBag2 singleton. They are edited by index
 * through SetProperty, using the same index scheme that GetPropertyName and GetPropertyCount
 * expose, and WritePreferences stores them again only after the settings dialog returns true.
 * Conectar applies the stored settings to the port and opens it; EnviarDatos opens it on demand,
 * sends, and by default closes it; CodigoDesdeArchivo keeps it open while a worker drains it.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace Geometry
{
	public class LayoutManager : BaseRecordSource
	{
		/// <summary>
		/// Built in the constructor around the same port instance, so it transmits with whatever
		/// settings Conectar last applied; its Started and Progress events are re-raised as
		/// TransferStarted and TransferProgress.
		/// </summary>
		XmodemSender sender;
		string portName;
		int baudRate;
		Parity parity;
		int dataBits;
		StopBits stopBits;
		SenderState senderState;
		bool useBase64;
		Handshake handshake;
		/// <summary>
		/// In seconds: Conectar multiplies it by 1000 for the port's read and write timeouts, so
		/// the default of 10 becomes 10000 ms.
		/// </summary>
		int timeout;
		Encoding encoding;
		/// <summary>
		/// The single SerialPort shared by the sender and the receive worker; it is created
		/// unconfigured and gets its name, speed, framing and timeouts only inside Conectar.
		/// </summary>
		SerialPort port;
		bool canSwitchPorts;
		int cadSeconds;
		bool relativeSpindleSpeeds;
		string portsKey = "";
		string canKey = "";
		BackgroundWorker los_Escuchadores_De_Eventos;
		/// <summary>
		/// When true, HandleDoWork writes received bytes to PrograFile; when false the worker still
		/// drains the port but discards what it reads.
		/// </summary>
		bool Codigo_Cargado_Desde_Un_Archivo;
		string PrograFile;
		/// <summary>
		/// Both byte values are loaded from stored text as two hex digits after a two-character
		/// prefix, or set in SetProperty from hex or from the first ASCII character of the input.
		/// </summary>
		byte CodigoTold;
		byte CodigoSold;
		bool ERobot;
		bool CodEnograma;
		string TextGCodes;
		/// <summary>
		/// Set by Cancelar and cleared at the start of every Conectar, so IsCancelled reports only
		/// a cancellation since the last connection attempt.
		/// </summary>
		bool Cancelado;
		public EventHandler TransferStarted;
		public EventHandler TransferProgress;
		
		public int CurrentStep
		{
			// Read from the sender on every access; nothing is cached here.
			get { return sender.ResolveStep(); }
		}
		
		public Encoding TextEncoding
		{
			get { return encoding; }
		}
		
		public bool ReadyForGCode
		{
			get
			{
				// True only when port switching is enabled and cadSeconds is positive; zero or a
				// negative stored value reports false even with switching on.
				if (!canSwitchPorts)
					return false;
				
				return cadSeconds > 0;
			}
		}

		public bool RelativeSpindleSpeeds
		{
			set { relativeSpindleSpeeds = value; }
		}
		
		public int CadSeconds
		{
			get { return cadSeconds; }
		}
		
		public string PortsKey
		{
			get { return portsKey; }
		}
		
		public string CanKey
		{
			get { return canKey; }
		}
		
		public bool HasIncomingData
		{
			get
			{
				// IsOpen is checked first because SerialPort throws InvalidOperationException when
				// BytesToRead is read on a closed port.
				if (!port.IsOpen)
					return false;
				
				return port.BytesToRead > 0;
			}
		}
		
		public string GCodeText
		{
			get { return TextGCodes; }
		}
		
		public bool IsCancelled
		{
			get { return Cancelado; }
		}
		
		public LayoutManager()
		{
			// Defaults to the first port the system reports; with no ports a fixed name is used,
			// and Conectar later replaces any name that is not in the current port list.
			string[] ports = SerialPort.GetPortNames();
			if (ports.Length > 0)
				this.portName = ports[0];
			else
				this.portName = StringDecoder.DecryptString4(1188681552);
			this.baudRate = 115200;
			this.parity = Parity.None;
			this.dataBits = 8;
			this.stopBits = StopBits.One;
			this.senderState = SenderState.Default;
			this.handshake = Handshake.XOnXOff;
			this.useBase64 = false;
			this.timeout = 10;
			this.encoding = CompositeSegment.GetEncoding(246, 198);
			this.port = new SerialPort();
			// The sender is bound to the port object before it is opened, and the handlers
			// subscribed here relay its events for the lifetime of this instance.
			sender = new XmodemSender(port);
			sender.Progress += new EventHandler(HandleSenderProgress);
			sender.Started += new EventHandler(HandleSenderStarted);
			
			this.portsKey = StringDecoder.DecryptString(428062858);
			this.canKey = StringDecoder.DecryptString4(1188681552);
			this.TextGCodes = StringDecoder.DecodeText(1401823170);
			// Runs last so stored preferences override the defaults above; each getter receives
			// the current field as its fallback, so a missing key keeps the default.
			ReadPreferences();
		}
		
		void HandleSenderStarted(object obj, EventArgs e)
		{
			// Re-raised with this instance as sender, so subscribers never see the XmodemSender;
			// with no subscriber the event is dropped.
			if (TransferStarted != null)
				TransferStarted(this, e);
		}
		
		void HandleSenderProgress(object obj, EventArgs e)
		{
			if (TransferProgress != null)
				TransferProgress(this, e);
		}
		
		
		void ReadPreferences()
		{
			PropertyBag2 k = PropertyBag2.Instance;
			
			portName = k.GetStringOrDefault(StringDecoder.DecryptString(428063036), portName);
			baudRate = k.GetIntOrDefault(StringDecoder.DecodeString2(417595705), baudRate);
			parity = (Parity)k.GetIntOrDefault(StringDecoder.DecodeString(1390533611), (int)parity);
			dataBits = k.GetIntOrDefault(StringDecoder.DecryptString4(1188681428), dataBits);
			stopBits = (StopBits)k.GetIntOrDefault(StringDecoder.DecryptString3(871139894), (int)stopBits);
			senderState = (SenderState)k.GetIntOrDefault(StringDecoder.DecodeString4(978986547), (int)senderState);
			handshake = (Handshake)k.GetIntOrDefault(StringDecoder.DecodeText(1401823171), (int)handshake);
			useBase64 = k.GetBoolOrDefault(StringDecoder.DecodeString3(1596659593), useBase64);
			timeout = k.GetIntOrDefault(StringDecoder.DecryptString2(920046731), timeout);
			
			// The stored name is upper-cased and tested three times in sequence; each match
			// overwrites the previous assignment, so the last match wins, and a name matching none
			// keeps the constructor's encoding.
			string encodingName = k.GetStringOrDefault(StringDecoder.DecodeText(1401823172), encoding.EncodingName).ToUpper();
			if (encodingName == StringDecoder.DecryptString(428063037))
				encoding = CompositeSegment.GetEncoding(564, 516);
			if (encodingName.Contains(StringDecoder.DecodeString(1390533610)))
				encoding = Encoding.UTF8;
			if (encodingName.Contains(StringDecoder.DecryptString3(871139893)))
				encoding = CompositeSegment.GetEncoding(423, 392);
			
			canSwitchPorts = k.GetBoolOrDefault(StringDecoder.DecodeString2(417595704), canSwitchPorts);
			cadSeconds = k.GetIntOrDefault(StringDecoder.DecodeString(1390533605), cadSeconds);
			portsKey = k.GetStringOrDefault(StringDecoder.DecryptString4(1188681431), portsKey);
			canKey = k.GetStringOrDefault(StringDecoder.DecryptString3(871139892), canKey);
			Codigo_Cargado_Desde_Un_Archivo = k.GetBoolOrDefault(StringDecoder.DecodeString4(978986546), Codigo_Cargado_Desde_Un_Archivo);
			ERobot = k.GetBoolOrDefault(StringDecoder.DecodeText(1401823173), ERobot);
			CodEnograma = k.GetBoolOrDefault(StringDecoder.DecodeString3(1596659594), CodEnograma);
			TextGCodes = k.GetStringOrDefault(StringDecoder.DecryptString2(920046730), TextGCodes);
			
			byte defaultTold = 19;
			// The fallback is built in the same prefixed text form as a stored value, so the
			// default 19 goes through the same parse as a saved one.
			string CodigoToldST = k.GetStringOrDefault(StringDecoder.DecodeText(1401823174), StringDecoder.DecodeString2(417595707) + defaultTold.ToString(StringDecoder.DecodeString2(417595706)));
			if (CodigoToldST.Length > 0)
				CodigoTold = byte.Parse(CodigoToldST.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			
			byte defaultSold = 17;
			string CodigoSoldST = k.GetStringOrDefault(StringDecoder.DecryptString(428063026), StringDecoder.DecodeString4(978986545) + defaultSold.ToString(StringDecoder.DecryptString2(920046720)));
			if (CodigoSoldST.Length > 0)
				CodigoSold = byte.Parse(CodigoSoldST.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Called only from ShowSettingsDialog after the dialog is accepted. Enum fields are stored
		/// as their integer values and the encoding as its EncodingName, the text ReadPreferences
		/// compares on load.
		/// </summary>
		void WritePreferences()
		{
			PropertyBag2 k = PropertyBag2.Instance;
			
			k.SetValue(StringDecoder.DecryptString(428063036), portName);
			k.SetValue(StringDecoder.DecryptString4(1188681430), baudRate);
			k.SetValue(StringDecoder.DecodeString2(417595709), (int)parity);
			k.SetValue(StringDecoder.ResolveCachedString(1265196607), dataBits);
			k.SetValue(StringDecoder.DecodeString3(1596659595), (int)stopBits);
			k.SetValue(StringDecoder.DecodeString4(978986547), (int)senderState);
			k.SetValue(StringDecoder.DecryptString4(1188681417), (int)handshake);
			k.SetValue(StringDecoder.DecodeString2(417595708), useBase64);
			k.SetValue(StringDecoder.ResolveCachedString(1265196604), timeout);
			k.SetValue(StringDecoder.DecodeString3(1596659596), encoding.EncodingName);
			k.SetValue(StringDecoder.DecodeString4(978986544), canSwitchPorts);
			k.SetValue(StringDecoder.DecryptString4(1188681416), cadSeconds);
			k.SetValue(StringDecoder.DecodeString2(417595711), portsKey);
			k.SetValue(StringDecoder.DecryptString3(871139892), canKey);
			k.SetValue(StringDecoder.DecodeString3(1596659597), Codigo_Cargado_Desde_Un_Archivo);
			k.SetValue(StringDecoder.DecodeString4(978986551), ERobot);
			k.SetValue(StringDecoder.DecryptString4(1188681419), CodEnograma);
			// Both bytes are written as a prefix plus the formatted byte, the form that
			// ReadPreferences strips two characters from before hex-parsing.
			k.SetValue(StringDecoder.DecodeString2(417595710), StringDecoder.DecodeText(1401823175) + CodigoTold.ToString(StringDecoder.ResolveCachedString(1265196680)));
			k.SetValue(StringDecoder.DecryptString3(871139915), StringDecoder.ResolveCachedString(1265196605) + CodigoSold.ToString(StringDecoder.DecodeString(1390533604)));
			k.SetValue(StringDecoder.DecodeString3(1596659598), TextGCodes);
		}

		public string GetPropertyName(int index)
		{
			// Labels for indexes 0 to 19 line up with the cases in SetProperty; any other index
			// returns one shared fallback string.
			switch (index)
			{
				case 0:  return StringDecoder.DecodeString3(1596659588);
				case 1:  return StringDecoder.DecodeString4(978986550);
				case 2:  return StringDecoder.DecryptString4(1188681420);
				case 3:  return StringDecoder.DecodeString2(417595698);
				case 4:  return StringDecoder.ResolveCachedString(1265196595);
				case 5:  return StringDecoder.DecodeString3(1596659589);
				case 6:  return StringDecoder.DecodeString4(978986549);
				case 7:  return StringDecoder.DecryptString4(1188681423);
				case 8:  return StringDecoder.DecodeString2(417595701);
				case 9:  return StringDecoder.ResolveCachedString(1265196592);
				case 10: return StringDecoder.DecodeString3(1596659590);
				case 11: return StringDecoder.DecodeString4(978986548);
				case 12: return StringDecoder.DecryptString4(1188681422);
				case 13: return StringDecoder.DecodeString2(417595700);
				case 14: return StringDecoder.ResolveCachedString(1265196593);
				case 15: return StringDecoder.DecodeString3(1596659591);
				case 16: return StringDecoder.DecodeString4(978986555);
				case 17: return StringDecoder.DecryptString4(1188681409);
				case 18: return StringDecoder.DecodeString2(417595703);
				case 19: return StringDecoder.ResolveCachedString(1265196598);
			}
			return StringDecoder.DecodeString3(1596659218);
		}

		/// <summary>
		/// Most values arrive wrapped in an array and are read from element 0, while indexes 6, 8,
		/// 10 through 19 take the value directly. Returns true except for indexes 12 and 16, which
		/// store the value and return false; an unknown index changes nothing and returns true.
		/// </summary>
		public bool SetProperty(int index, object val)
		{
			switch (index)
			{
				case 0:
					portName = (string)((Array)val).GetValue(0);
					break;
				case 1:
					// Math.Abs turns a negative entry positive, so -9600 is stored as 9600.
					baudRate = Math.Abs(ValueConverter.ToInt32(((Array)val).GetValue(0), 0));
					break;
				case 2:
					parity = ParseParity((string)((Array)val).GetValue(0));
					break;
				case 3:
					dataBits = Math.Abs(ValueConverter.ToInt32(((Array)val).GetValue(0), 0));
					break;
				case 4:
					// The entered number passes through ArcSegment.ApplyTrig before the
					// comparisons; only an exact result of 1, 2 or 1.5 changes stopBits, and any
					// other result keeps the previous setting.
					double stopValue = ArcSegment.ApplyTrig(ValueConverter.ToDouble(((Array)val).GetValue(0), 0d), 655, 731);
					if (stopValue == 1d)
						stopBits = StopBits.One;
					if (stopValue == 2d)
						stopBits = StopBits.Two;
					if (stopValue == 1.5)
						stopBits = StopBits.OnePointFive;
					break;
				case 5:
					string stateName = (string)((Array)val).GetValue(0);
					// A null name, or one matching none of the three known names, leaves
					// senderState unchanged.
					if (stateName != null)
					{
						if (stateName == StringDecoder.DecryptString4(1188681408))
							senderState = SenderState.Default;
						else if (stateName == StringDecoder.DecodeString4(978986554))
							senderState = SenderState.DOS;
						else if (stateName == StringDecoder.DecodeString3(1596659640))
							senderState = SenderState.Unix;
					}
					break;
				case 6:
					useBase64 = (bool)val;
					break;
				case 7:
					handshake = ParseHandshake((string)((Array)val).GetValue(0));
					break;
				case 8:
					timeout = Math.Abs(ValueConverter.ToInt32(val, 0));
					break;
				case 9:
					// The checks are not exclusive and run in order, so when several match, the
					// last assignment wins; an unmatched name keeps the current encoding.
					string encodingName = (string)((Array)val).GetValue(0);
					if (encodingName == StringDecoder.DecodeString4(978986553))
						encoding = CompositeSegment.GetEncoding(578, 626);
					if (encodingName == StringDecoder.DecodeString3(1596659586))
						encoding = TextEncodings.GetDefault();
					if (encodingName.Contains(StringDecoder.ResolveCachedString(1265196599)))
						encoding = Encoding.UTF8;
					if (encodingName.Contains(StringDecoder.DecodeString2(417595699)))
						encoding = CompositeSegment.GetEncoding(869, 842);
					break;
				case 10:
					Codigo_Cargado_Desde_Un_Archivo = (bool)val;
					break;
				case 11:
					// Five Replace calls run in sequence, each on the result of the one before, so
					// text produced by an earlier replacement can be rewritten by a later one.
					TextGCodes = Convert.ToString(val);
					TextGCodes = TextGCodes.Replace(StringDecoder.DecodeString(1390533607), StringDecoder.DecodeString3(1596659468));
					TextGCodes = TextGCodes.Replace(StringDecoder.DecryptString4(1188681411), StringDecoder.DecryptString2(920046740));
					TextGCodes = TextGCodes.Replace(StringDecoder.DecryptString3(871139917), StringDecoder.ResolveCachedString(1265196702));
					TextGCodes = TextGCodes.Replace(StringDecoder.DecodeString4(978986552), StringDecoder.DecryptString(428063030));
					TextGCodes = TextGCodes.Replace(StringDecoder.DecodeText(1401823192), StringDecoder.DecodeString2(417595702));
					break;
				case 12:
					ERobot = (bool)val;
					return false;
				case 13:
					CodEnograma = (bool)val;
					break;
				case 14:
					string CodigoSoldST = Convert.ToString(val);
					if (CodigoSoldST.Length > 0)
					{
						// A four-character value with the expected two-character prefix is read as
						// two hex digits; anything else stores the ASCII code of its first
						// character, so "A" yields 65 and a non-ASCII character yields the '?'
						// byte 63.
						if (CodigoSoldST.StartsWith(StringDecoder.DecryptString3(871139916)) && CodigoSoldST.Length == 4)
							CodigoSold = byte.Parse(CodigoSoldST.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
						else
							CodigoSold = Encoding.ASCII.GetBytes(CodigoSoldST)[0];
					}
					break;
				case 15:
					// Same parsing rule as index 14, applied to CodigoTold.
					string CodigoToldST = val.ToString();
					if (CodigoToldST.Length > 0)
					{
						if (CodigoToldST.StartsWith(StringDecoder.DecodeString3(1596659641)) && CodigoToldST.Length == 4)
							CodigoTold = byte.Parse(CodigoToldST.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
						else
							CodigoTold = Encoding.ASCII.GetBytes(CodigoToldST)[0];
					}
					break;
				case 16:
					canSwitchPorts = (bool)val;
					return false;
				case 17:
					// Stored non-negative, so any non-zero entry makes ReadyForGCode true once
					// switching is enabled.
					cadSeconds = Math.Abs(ValueConverter.ToInt32(val, 0));
					break;
				case 18:
					portsKey = val.ToString();
					break;
				case 19:
					canKey = val.ToString();
					break;
			}
			return true;
		}
		
		public int GetPropertyCount()
		{
			// Has to match the cases handled by GetPropertyName and SetProperty, 0 through 19.
			return 20;
		}
		
		public bool IsDirty()
		{
			return false;
		}
		
		public System.Windows.Media.FontFamily GetFontFamily(int index)
		{
			return null;
		}
		
		private string ParityString(Parity val)
		{
			// Each Parity value maps to a label localized through DocumentManager.Catalog; an
			// undefined enum value falls through to an unlocalized fallback.
			switch (val)
			{
				case Parity.None:  return DocumentManager.Catalog.GetString(StringDecoder.DecodeString3(1596659301));
				case Parity.Odd:   return DocumentManager.Catalog.GetString(StringDecoder.DecryptString4(1188681410));
				case Parity.Even:  return DocumentManager.Catalog.GetString(StringDecoder.DecodeString4(978986559));
				case Parity.Mark:  return DocumentManager.Catalog.GetString(StringDecoder.DecodeString2(417595657));
				case Parity.Space: return DocumentManager.Catalog.GetString(StringDecoder.ResolveCachedString(1265196596));
			}
			return StringDecoder.DecodeString(1390533207);
		}
		
		private Parity ParseParity(string val)
		{
			// Compares against localized labels, so text produced under one UI language parses
			// only under that language; unrecognized text yields Parity.None rather than an error.
			if (val == DocumentManager.Catalog.GetString(StringDecoder.DecryptString4(1188681413)))
				return Parity.None;
			if (val == DocumentManager.Catalog.GetString(StringDecoder.DecryptString2(920046743)))
				return Parity.Even;
			if (val == DocumentManager.Catalog.GetString(StringDecoder.DecryptString4(1188681410)))
				return Parity.Odd;
			if (val == DocumentManager.Catalog.GetString(StringDecoder.DecryptString2(920046742)))
				return Parity.Mark;
			if (val == DocumentManager.Catalog.GetString(StringDecoder.DecryptString4(1188681412)))
				return Parity.Space;
			return Parity.None;
		}
		
		private string HandshakeString(Handshake val)
		{
			switch (val)
			{
				case Handshake.None:                 return DocumentManager.Catalog.GetString(StringDecoder.DecodeString2(417595656));
				case Handshake.XOnXOff:              return DocumentManager.Catalog.GetString(StringDecoder.DecodeString3(1596659642));
				case Handshake.RequestToSend:        return DocumentManager.Catalog.GetString(StringDecoder.ResolveCachedString(1265196597));
				case Handshake.RequestToSendXOnXOff: return DocumentManager.Catalog.GetString(StringDecoder.DecodeString4(978986558));
			}
			return StringDecoder.DecryptString2(920046895);
		}
		
		private Handshake ParseHandshake(string val)
		{
			// Unrecognized labels fall back to Handshake.None, which differs from the
			// constructor's XOnXOff default.
			if (val == DocumentManager.Catalog.GetString(StringDecoder.ResolveCachedString(1265197032)))
				return Handshake.None;
			if (val == DocumentManager.Catalog.GetString(StringDecoder.DecryptString3(871139907)))
				return Handshake.RequestToSend;
			if (val == DocumentManager.Catalog.GetString(StringDecoder.ResolveCachedString(1265196586)))
				return Handshake.XOnXOff;
			if (val == DocumentManager.Catalog.GetString(StringDecoder.DecryptString3(871140113)))
				return Handshake.RequestToSendXOnXOff;
			return Handshake.None;
		}
		
		private double StopBitsValue(StopBits val)
		{
			// Produces 1.0, 2.0 or 1.5, and 0.0 for StopBits.None or any other value.
			switch (stopBits)
			{
				case StopBits.One:
					return 1.0;
				case StopBits.Two:
					return 2.0;
				case StopBits.OnePointFive:
					return 1.5;
			}
			return 0.0;
		}
		
		private string SenderStateString(SenderState val)
		{
			switch (val)
			{
				case SenderState.Default: return StringDecoder.DecryptString4(1188681408);
				case SenderState.DOS:     return StringDecoder.DecodeString2(417595659);
				case SenderState.Unix:    return StringDecoder.ResolveCachedString(1265196587);
			}
			// Unknown states return the same fallback string GetPropertyName uses for out-of-range
			// indexes.
			return StringDecoder.DecodeString3(1596659218);
		}
		
		private string EncodingString(Encoding val)
		{
			// Encoding defines no == operator, so these are reference comparisons: an equivalent
			// but distinct instance matches none of them and gets the fallback label.
			if (val == CompositeSegment.GetEncoding(791, 807))
				return StringDecoder.DecryptString3(871139906);
			if (val == TextEncodings.GetDefault())
				return StringDecoder.DecodeText(1401823193);
			if (val == Encoding.UTF8)
				return StringDecoder.DecryptString2(920046851);
			if (val == CompositeSegment.GetEncoding(620, 579))
				return StringDecoder.DecryptString(428063031);
			return StringDecoder.DecryptString2(920046895);
		}

		public void ShowSettingsDialog()
		{
			DialogWindow dialog = new DialogWindow();
			dialog.SetSource(this);
			RegistryMeshList.ApplyDimension(dialog, 350d, 688, 765);
			dialog.propertyGrid.NameColumnWidth = 200d;
			// Preferences are written back only when ShowDialog returns true.
			if (dialog.ShowDialog() == true)
				WritePreferences();
		}

		public void Cancelar()
		{
			// The sender is cancelled first, then the flag is raised; Conectar clears it again.
			sender.Cancel();
			Cancelado = true;
		}

		public bool Conectar()
		{
			bool opened = false;
			Cancelado = false;
			
			string[] ports = SerialPort.GetPortNames();
			// Returns false without touching the port when no ports exist, when portName equals
			// the shared fallback string, or when the port is already open, so an open port also
			// reports false.
			if (ports.Length == 0)
				return false;
			
			bool found = false;
			for (int i = 0; i < ports.Length; i++)
			{
				if (ports[i] == portName)
				{
					found = true;
					break;
				}
			}
			// A saved port that is no longer listed is replaced by the first listed one: a saved
			// COM5 with only COM3 and COM4 present connects to COM3.
			if (!found)
				portName = ports[0];
			
			if (portName == StringDecoder.DecodeString3(1596659218))
				return false;
			if (port.IsOpen)
				return false;
			
			port.PortName = portName;
			port.BaudRate = baudRate;
			port.Parity = parity;
			port.DataBits = dataBits;
			port.StopBits = stopBits;
			port.Handshake = handshake;
			port.ReadTimeout = 1000 * timeout;
			port.WriteTimeout = 1000 * timeout;
			
			// Only access and timeout failures are caught and logged; any other exception from
			// Open propagates to the caller and opened stays false.
			try
			{
				object[] x = new object[1];
				x[0] = portName + StringDecoder.DecodeString4(978986557);
				FileLogger.Write(x);
				
				port.Open();
				// Drops anything queued for transmission before the port is reported as opened.
				port.DiscardOutBuffer();
				opened = true;
			}
			catch (UnauthorizedAccessException exception)
			{
				object[] x1 = new object[1];
				x1[0] = exception.Message;
				FileLogger.Write(x1);
			}
			catch (TimeoutException exception)
			{
				object[] x2 = new object[1];
				x2[0] = exception.Message;
				FileLogger.Write(x2);
			}
			return opened;
		}

		public void Desconectar()
		{
			// Does nothing on a closed port, so repeated calls close and log only once.
			if (!port.IsOpen)
				return;
			
			port.Close();
			object[] x = new object[1];
			x[0] = portName + StringDecoder.ResolveCachedString(1265196584);
			FileLogger.Write(x);
		}

		/// <summary>
		/// Opens the port on demand, sends, and by default closes it in the finally block even when
		/// sending throws; pass false to keep the connection open for a following send or for the
		/// receive worker.
		/// </summary>
		public bool EnviarDatos(byte[] datos, bool desconectar = true)
		{
			bool sent = false;
			
			if (!port.IsOpen)
				Conectar();

			if (port.IsOpen)
			{
				try
				{
					try
					{
						// Base64 expands 3 bytes into 4 characters, so 300 bytes become 400
						// characters, which are then turned back into bytes by the returned
						// encoding.
						if (useBase64)
						{
							string text = Convert.ToBase64String(datos);
							datos = CompositeSegment.GetEncoding(680, 664).GetBytes(text);
						}
						sender.SetState(senderState);
						sender.Send(datos);
						sent = true;
					}
					catch (UnauthorizedAccessException exception)
					{
						object[] mensaje = new object[1];
						mensaje[0] = exception.Message;
						FileLogger.Write(mensaje);
						// An access failure is logged yet still reported as sent, whereas a
						// timeout is swallowed and the method returns false.
						sent = true;
					}
					catch (TimeoutException) {}
				}
				finally
				{
					if (desconectar)
						Desconectar();
				}
			}
			else
			{
				object[] mensaje = new object[1];
				mensaje[0] = StringDecoder.DecodeString4(978986556);
				FileLogger.Write(mensaje);
			}
			return sent;
		}

		public void CodigoDesdeArchivo(string Filename)
		{
			// Any existing file at the path is deleted before the path is recorded, so an earlier
			// capture is lost even if the port then fails to open and no worker starts.
			if (File.Exists(Filename))
				File.Delete(Filename);
			
			PrograFile = Filename;
			
			if (!port.IsOpen)
				Conectar();
			
			if (!port.IsOpen)
				return;
			
			// A new worker is created on every call and gets the port as its argument; it runs
			// until the port is closed, for example by Desconectar.
			los_Escuchadores_De_Eventos = new BackgroundWorker();
			los_Escuchadores_De_Eventos.DoWork += new DoWorkEventHandler(this.HandleDoWork);
			los_Escuchadores_De_Eventos.RunWorkerAsync(port);
		}

		void HandleDoWork(object sender, DoWorkEventArgs args)
		{
			// Loops while the port is open, reading whatever is available in chunks sized to
			// BytesToRead and appending them to the file opened at the start.
			byte[] buffer;
			int bytes;
			SerialPort serialport = args.Argument as SerialPort;
			StreamWriter writer = null;
			
			if (Codigo_Cargado_Desde_Un_Archivo)
			{
				try
				{
					// If the file cannot be created the error is swallowed and writer stays null,
					// so bytes are still read but dropped.
					writer = new StreamWriter(PrograFile);
				}
				catch {}
			}
			
			try
			{
			while (serialport.IsOpen)
			{
				TimerHelper.Launch();
				while (serialport.BytesToRead > 0)
				{
					bytes = serialport.BytesToRead;
					buffer = new byte[bytes];
					serialport.Read(buffer, 0, bytes);
				
					if (Codigo_Cargado_Desde_Un_Archivo)
					{
						if (writer != null)
							writer.BaseStream.Write(buffer, 0, buffer.Length);
					}
					TimerHelper.Launch();
				}
			}
			
			}
			finally
			{
			// Runs when the loop ends or a read throws, so the file is closed and can be replaced
			// by the next CodigoDesdeArchivo.
			if (Codigo_Cargado_Desde_Un_Archivo)
			{
				if (writer != null)
					writer.Close();
			}
			}
		}

		/// <summary>
		/// The explicit interface members forward to the public methods, so the index scheme is the
		/// same by either route; the two list members return empty arrays.
		/// </summary>
		bool IFontProvider.SetValue(int index, object value) { return this.SetProperty(index, value); }
		string IFontProvider.GetLabel(int index) { return this.GetPropertyName(index); }
		int IFontProvider.GetCount() { return this.GetPropertyCount(); }
		bool IFontProvider.IsModified() { return this.IsDirty(); }
		int[] IFontProvider.GetIndexList() { return new int[0]; }
		int[] IFontProvider.FormatHelper() { return new int[0]; }
	}
}
