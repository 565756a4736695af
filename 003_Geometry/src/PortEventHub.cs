using System;
using System.IO.Ports;

namespace Geometry
{
    /// <summary>
    /// Sends on a serial port and raises events for what comes back: fs when data arrives, ft
    /// when the connection changes.
    /// </summary>
    public class PortEventHub
    {
        private SerialPort port;

        public event EventHandler ft;

        public event EventHandler fs;

        public PortEventHub(SerialPort port)
        {
            this.port = port;
            this.port.DataReceived += new SerialDataReceivedEventHandler(OnDataReceived);
            this.port.PinChanged += new SerialPinChangedEventHandler(OnPinChanged);
        }

        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (fs != null)
                fs(this, EventArgs.Empty);
        }

        private void OnPinChanged(object sender, SerialPinChangedEventArgs e)
        {
            if (ft != null)
                ft(this, EventArgs.Empty);
        }

        /// <summary>
        /// The bytes still waiting in the output buffer.
        /// </summary>
        public int Ⴄ()
        {
            return port.IsOpen ? port.BytesToWrite : 0;
        }

        /// <summary>
        /// Sets the line end the port writes and reads lines with.
        /// </summary>
        public void Ⴄ(LineEnding lineEnding)
        {
            switch (lineEnding)
            {
                case LineEnding.Cr:
                    port.NewLine = "\r";
                    break;
                case LineEnding.Lf:
                    port.NewLine = "\n";
                    break;
                default:
                    port.NewLine = "\r\n";
                    break;
            }
        }

        public void Ⴈ(byte[] data)
        {
            port.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Drops what is still buffered and closes the port.
        /// </summary>
        public void Ⴈ()
        {
            if (port.IsOpen)
            {
                port.DiscardOutBuffer();
                port.DiscardInBuffer();
                port.Close();
                if (ft != null)
                    ft(this, EventArgs.Empty);
            }
        }
    }
}
