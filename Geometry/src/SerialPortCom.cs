global using PortEventHub = Geometry.SerialPortCom;

using System;
using System.IO.Ports;
using System.Threading;

namespace Geometry
{
	/// <summary>
	/// Writes buffers to a serial port as they are given, with the handshake it is told, and reports
	/// the port's traffic: RxEvent when data arrives, TxEvent after a buffer has been written.
	/// RxEvent is raised on the thread that made the port (the window's), since its handlers update
	/// the window; the port reports arriving data on a thread of its own.
	/// SerialController holds it as PortEventHub.
	/// </summary>
	public class SerialPortCom
	{
		private readonly SerialPort port;

		private readonly SynchronizationContext context;

		public event EventHandler RxEvent;

		public event EventHandler TxEvent;

		public SerialPortCom(SerialPort port)
		{
			this.port = port;
			this.context = SynchronizationContext.Current;
			this.port.DataReceived += new SerialDataReceivedEventHandler(this.OnDataReceived);
		}

		private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			if (context != null)
				context.Post(new SendOrPostCallback(RaiseRx), null);
			else
				RaiseRx(null);
		}

		private void RaiseRx(object state)
		{
			if (RxEvent != null)
			{
				RxEvent(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// The number of bytes written but not yet sent; none while the port is closed.
		/// </summary>
		public int Retries()
		{
			return port.IsOpen ? port.BytesToWrite : 0;
		}

		/// <summary>
		/// Sets the handshake the port uses for the following buffers.
		/// </summary>
		public void SetCncCommand(CommandMode handshake)
		{
			port.Handshake = handshake;
		}

		public void WriteBuffer(byte[] data)
		{
			port.Write(data, 0, data.Length);
			if (TxEvent != null)
			{
				TxEvent(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Drops what is still waiting to be sent and closes the port.
		/// </summary>
		public void Stop()
		{
			if (port.IsOpen)
			{
				port.DiscardOutBuffer();
				port.Close();
			}
		}

		public event EventHandler DataArrived
		{
			add { RxEvent += value; }
			remove { RxEvent -= value; }
		}

		public event EventHandler BufferWritten
		{
			add { TxEvent += value; }
			remove { TxEvent -= value; }
		}

		public int PendingBytes()
		{
			return Retries();
		}

		public void SendBytes(byte[] data)
		{
			WriteBuffer(data);
		}

		public void DiscardAndClose()
		{
			Stop();
		}
	}
}
