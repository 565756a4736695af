using System.IO.Ports;

namespace Geometry {
    /// <summary>
    /// The connection as the settings dialog's property source: the twenty settings under the
    /// indices of GetMessageText and ApplySetting, each value in the form ApplySetting reads back
    /// (a list setting as an array whose first slot is the current value and the rest its
    /// choices).
    /// </summary>
    public partial class SerialConnection {
        public object GetSettingValue(int index) {
            switch (index) {
            case 0:
                return PrependCurrent(portName, SerialPort.GetPortNames());
            case 1:
                return new object[] { baudRate };
            case 2:
                return PrependCurrent(this.ParityToText(parity), this.ParityNames());
            case 3:
                return new object[] { this.dataBits };
            case 4:
                return new object[] { this.StopBitsToNumber(stopBits), 1.0, 1.5, 2.0 };
            case 5:
                return PrependCurrent(this.CommandModeToText(commandMode), this.CommandModeNames());
            case 6:
                return dtr;
            case 7:
                return PrependCurrent(this.HandshakeToText(handshake), this.HandshakeNames());
            case 8:
                return this.replyTimeout;
            case 9:
                return PrependCurrent(this.EncodingToText(encoding), this.EncodingNames());
            case 10:
                return streamLog;
            case 11:
                return scriptSendText;
            case 12:
                return this.streamSend;
            case 13:
                return scriptSend;
            case 14:
                return StringDecoder.Decode(1825513966) + streamCR.ToString("X2");
            case 15:
                return StringDecoder.DecodeString3(1419167683) + streamLF.ToString("X2");
            case 16:
                return affectTimeout;
            case 17:
                return this.streamTimeout;
            case 18:
                return feedRateCommand;
            case 19:
                return moveCommand;
            default:
                return null;
            }
        }

        private static object[] PrependCurrent(object current, string[] choices) {
            object[] values = new object[choices.Length + 1];
            values[0] = current;
            choices.CopyTo(values, 1);
            return values;
        }

        // The labels ParseParity, ParseHandshake and ApplySetting (cases 5 and 9) accept, in the
        // order of their enums.
        private string[] ParityNames() {
            return new string[] {
                Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209641)),
                Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209646)),
                Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591568)),
                Localizer.ResourceLookup.Translate(StringDecoder.DecodeString(1266591583)),
                Localizer.ResourceLookup.Translate(StringDecoder.DecodeString2(673209640))
            };
        }

        private string ParityToText(Parity value) {
            return this.ParityNames()[(int)value];
        }

        private string[] HandshakeNames() {
            return new string[] {
                Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166552)),
                Localizer.ResourceLookup.Translate(StringDecoder.DecodeString5(1122166465)),
                Localizer.ResourceLookup.Translate(StringDecoder.Decode(1825513965)),
                Localizer.ResourceLookup.Translate(StringDecoder.Decode(1825513964))
            };
        }

        private string HandshakeToText(Handshake value) {
            return this.HandshakeNames()[(int)value];
        }

        private string[] CommandModeNames() {
            return new string[] {
                StringDecoder.DecodeString2(673209644),
                StringDecoder.ResolveString3(1195820011),
                StringDecoder.DecodeString3(1419167680)
            };
        }

        private string CommandModeToText(CommandMode value) {
            if (value == CommandMode.XOnXOff) {
                return StringDecoder.ResolveString3(1195820011);
            }
            if (value == CommandMode.RequestToSend) {
                return StringDecoder.DecodeString3(1419167680);
            }
            return StringDecoder.DecodeString2(673209644);
        }

        private string[] EncodingNames() {
            return new string[] {
                StringDecoder.ResolveString3(1195820010),
                StringDecoder.DecodeString3(1419167690),
                StringDecoder.DecodeString5(1122166470),
                StringDecoder.DecodeString4(877434328)
            };
        }

        private string EncodingToText(System.Text.Encoding value) {
            if (value == AppPaths.DefaultEncoding()) {
                return StringDecoder.DecodeString3(1419167690);
            }
            if (value == ScriptHost.ResolveEncoding(237, 167)) {
                return StringDecoder.DecodeString5(1122166470);
            }
            if (value == ScriptHost.ResolveEncoding(868, 815)) {
                return StringDecoder.DecodeString4(877434328);
            }
            return StringDecoder.ResolveString3(1195820010);
        }

        private double StopBitsToNumber(StopBits value) {
            switch (value) {
            case StopBits.Two:
                return 2.0;
            case StopBits.OnePointFive:
                return 1.5;
            default:
                return 1.0;
            }
        }

        // The property-source slots, under the names this class gives them. No row is hidden or
        // preselected.
        bool IFontProvider.SetValue(int index, object value) { return ApplySetting(index, value); }
        object IFontProvider.GetValue(int index) { return GetSettingValue(index); }
        string IFontProvider.GetLabel(int index) { return GetMessageText(index); }
        int IFontProvider.GetCount() { return DefaultTimeout(); }
        bool IFontProvider.IsModified() { return CanReconnect(); }
        int[] IFontProvider.GetIndexList() { return new int[0]; }
        int[] IFontProvider.FormatHelper() { return new int[0]; }
    }
}
