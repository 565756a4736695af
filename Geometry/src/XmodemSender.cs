/*
 * Sends a byte array over a serial port either raw, one byte at a time, or as XMODEM blocks of 128
 * bytes or mixed 1024/128 bytes, each checked by a CRC-16 or a one-byte checksum. Send picks the
 * method from state, which SetState changes. Each XMODEM path waits for the receiver's NAK or 'C'
 * start byte, sends numbered blocks and resends each one on NAK, then sends EOT. The Progress
 * handler fires once per block attempt, or once per RETRY span of bytes in raw mode. ReadTimeout
 * or WriteTimeout is shortened to one second during a send and put back on the usual exits. The
 * aborted flag, set by Cancel, is polled between steps.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;

namespace Geometry
{
	/// <summary>
	/// X-Modemプロトコルを制御・送信するクラス。
	/// </summary>
	public class XmodemSender
	{
		/// <summary>
		/// CRCを計算するのに使うルックアップテーブル
		/// </summary>
		static ushort[] crcs;

		/// <summary>
		/// CRCを使用する（falseならチェックサムで通信する）
		/// </summary>
		bool mode_crc;

		/// <summary>
		/// 通信に使用するシリアルポート
		/// </summary>
		SerialPort port;

		/// <summary>
		/// 受信側からのメッセージのタイムアウト時間（単位:ミリ秒）
		/// </summary>
		int timeout;

		/// <summary>
		/// 送信の中止を指示する
		/// </summary>
		bool aborted = false;

		/// <summary>
		/// 送信方式
		/// </summary>
		SenderState state;

		/// <summary>
		/// Not read or written anywhere except the constructor, which creates the empty list.
		/// </summary>
		List<string> messages;

		/// <summary>
		/// 送信中のブロック番号
		/// </summary>
		byte blockNumber;

		public EventHandler Started;

		/// <summary>
		/// 送信が進んだ場合に実行する
		/// </summary>
		public EventHandler Progress;

		public void SetState(SenderState state)
		{
			this.state = state;
		}

		/// <summary>
		/// 送信方式ごとの進捗の単位
		/// </summary>
		public int ResolveStep()
		{
			// Returns the amount of data that one Progress event stands for in the current mode:
			// 128 or 1024 bytes for the XMODEM modes.
			switch (state)
			{
				case SenderState.Raw:
					return RETRY;
				case SenderState.Xmodem:
					return BLOCK_SIZE;
				case SenderState.Xmodem1K:
					return BIG_BLOCK_SIZE;
				default:
					return 1;
			}
		}
		//----------
		const byte SOH = 0x01;
		const byte STX = 0x02;
		const byte EOT = 0x04;
		const byte ACK = 0x06;
		const byte NAK = 0x15;
		const byte CAN = 0x18;
		const byte CRC = 0x43;
		const byte SUB = 0x1A;

		/// <summary>
		/// RETRY is not a retry limit here; send_raw uses it as the byte interval between Progress
		/// events.
		/// </summary>
		const int BLOCK_SIZE = 128;
		const int BIG_BLOCK_SIZE = 1024;
		const int RETRY = 100;

		//コンストラクタ
		public XmodemSender(SerialPort port)
		{
			this.port = port;
			// A new sender uses the 1K mode and expects CRC until the receiver's start byte says
			// otherwise.
			state = SenderState.Xmodem1K;

			mode_crc = true;
			messages = new List<string>();
		}

		public void Cancel()
		{
			aborted = true;
		}

		/// <summary>
		/// 設定された送信方式で文書を送信する
		/// </summary>
		/// <param name="data">送信する文書</param>
		public bool Send(byte[] data)
		{
			// Clears any earlier Cancel, so only a Cancel made during this call stops it.
			aborted = false;
			switch (state)
			{
				case SenderState.Raw:
					return send_raw(data);
				case SenderState.Xmodem:
					return send_xmodem(data);
				case SenderState.Xmodem1K:
					return send_xmodem_1k(data);
				default:
					return false;
			}
		}

		/// <summary>
		/// 128バイトのブロックで送信する
		/// </summary>
		bool send_xmodem(byte[] data)
		{
			timeout = port.ReadTimeout;
			port.ReadTimeout = 1000;
			// Reads wait one second each, so the caller's timeout becomes a count of one-second
			// waits: a ReadTimeout of 5000 gives 6 waits for the start byte.
			int timeout_count = timeout / 1000 + 1;
			bool in_transfer = false;

			while (timeout_count-- > 0)
			{
				if (aborted)
					break;

				try
				{
					Application.DoEvents();
					byte receiveMode = (byte)port.ReadByte();
					// Any byte other than NAK or 'C' is skipped, but it still uses up one wait.
					if (receiveMode != NAK && receiveMode != CRC)
						continue;

					// NAK asks for checksums and 'C' asks for CRC-16, and that choice holds for
					// every block of this transfer.
					mode_crc = receiveMode == CRC;
					in_transfer = true;
					byte response;
					blockNumber = 0;
					int address = 0; // start address

					while (address < data.Length)
					{
						if (aborted)
						{
							cancel_transfer();
							port.ReadTimeout = timeout;
							return false;
						}
						else
						{
							byte[] block = make_block(data, address, BLOCK_SIZE);
							blockNumber++;
							// The same block is resent as long as the receiver answers NAK, with
							// no limit on resends.
							do
							{
								response = send_block(block, wrap_block_number(blockNumber));
								if (Progress != null)
									Progress(this, new EventArgs());
							}
							while (response == NAK);

							if (response == CAN)
							{
								port.ReadTimeout = timeout;
								return false;
							}
						}
						address += BLOCK_SIZE;
					}

					in_transfer = false;
					// Setting aborted here means that if the EOT tries get no ACK or NAK, the
					// outer loop stops on its next pass and the method returns true.
					aborted = true;
					int eot_count = 10;
					do
					{
						send_byte(EOT);
						response = read_byte();
						if (response == NAK || response == ACK)
						{
							port.ReadTimeout = timeout;
							return true;
						}
					}
					while (eot_count-- > 0);
				}
				catch (Exception e)
				{
					// Timeouts while waiting for the start byte are retried. Once blocks are
					// flowing, or for any other exception, the timeout is restored and the
					// exception is passed on.
					if (in_transfer || !(e is TimeoutException))
					{
						port.ReadTimeout = timeout;
						throw;
					}
				}
			}

			port.ReadTimeout = timeout;
			if (aborted)
				return true;
			throw new TimeoutException();
		}

		byte send_block(byte[] block, byte number)
		{
			// The complement lets the receiver check the number; block 3 is sent as 3 followed by
			// 252.
			byte complement = (byte)(255 - number);
			send_byte(SOH);
			send_byte(number);
			send_byte(complement);
			send_bytes(block);
			if (mode_crc)
				send_crc(calc_crc(block));
			else
				send_byte(checksum(block));

			int count = 10;
			byte response;
			// Up to 11 bytes are read looking for ACK or NAK. If none appears, the last byte read
			// is returned, which lets a CAN reach the caller.
			do
			{
				response = (byte)port.ReadByte();
				if (response == ACK || response == NAK)
					break;
			}
			while (count-- > 0);
			return response;
		}

		/// <summary>
		/// 1024バイトのブロックで送信する（残りが少なくなったら128バイトのブロックで送る）
		/// </summary>
		bool send_xmodem_1k(byte[] data)
		{
			timeout = port.ReadTimeout;
			port.ReadTimeout = 1000;
			int timeout_count = timeout / 1000 + 1;
			bool in_transfer = false;

			while (timeout_count-- > 0)
			{
				if (aborted)
					break;

				try
				{
					Application.DoEvents();
					byte receiveMode = (byte)port.ReadByte();
					if (receiveMode != NAK && receiveMode != CRC)
						continue;

					mode_crc = receiveMode == CRC;
					in_transfer = true;
					byte response;
					blockNumber = 0;
					int address = 0; // start address

					while (address < data.Length)
					{
						if (aborted)
						{
							cancel_transfer();
							port.ReadTimeout = timeout;
							return false;
						}
						else
						{
							byte[] block;
							// Once fewer than 1024 bytes remain from this address, 128-byte blocks
							// are used. The address is moved back so that adding 1024 below gives
							// a net step of 128. With 1500 bytes, blocks start at 0 (1024 bytes),
							// then at 1024, 1152, 1280 and 1408.
							if (address + BIG_BLOCK_SIZE >= data.Length)
							{
								block = make_block(data, address, BLOCK_SIZE);
								address = address - BIG_BLOCK_SIZE + BLOCK_SIZE;
							}
							else
							{
								block = make_block(data, address, BIG_BLOCK_SIZE);
							}
							blockNumber++;
							do
							{
								response = send_block_1k(block, wrap_block_number(blockNumber));
								if (Progress != null)
									Progress(this, new EventArgs());
							}
							while (response == NAK);

							if (response == CAN)
							{
								port.ReadTimeout = timeout;
								return false;
							}
						}
						address += BIG_BLOCK_SIZE;
					}

					in_transfer = false;
					aborted = true;
					int eot_count = 10;
					do
					{
						send_byte(EOT);
						response = read_byte();
						if (response == NAK || response == ACK)
						{
							port.ReadTimeout = timeout;
							return true;
						}
					}
					while (eot_count-- > 0);
				}
				catch (Exception e)
				{
					if (in_transfer || !(e is TimeoutException))
					{
						port.ReadTimeout = timeout;
						throw;
					}
				}
			}

			port.ReadTimeout = timeout;
			if (aborted)
				return true;
			throw new TimeoutException();
		}

		byte send_block_1k(byte[] block, byte number)
		{
			byte complement = (byte)(255 - number);
			// STX marks a 1024-byte block and SOH a 128-byte block, so the receiver knows the
			// length.
			if (block.Length == BIG_BLOCK_SIZE)
				send_byte(STX);
			else
				send_byte(SOH);
			send_byte(number);
			send_byte(complement);
			send_bytes(block);
			// Sends a CRC or a one-byte checksum, as the receiver asked at the start.
			if (mode_crc)
				send_crc(calc_crc(block));
			else
				send_byte(checksum(block));

			int count = 10;
			byte response;
			do
			{
				response = (byte)port.ReadByte();
				if (response == ACK || response == NAK)
					break;
			}
			while (count-- > 0);
			return response;
		}

		/// <summary>
		/// プロトコルを使わずに1バイトずつ送信する
		/// </summary>
		bool send_raw(byte[] data)
		{
			int writeTimeout = port.WriteTimeout;
			// Writes time out after one second each. Outer passes repeat the whole transfer from
			// address 0 after an exception, up to writeTimeout/1000+1 times.
			int timeout_count = writeTimeout / 1000 + 1;
			port.WriteTimeout = 1000;
			bool result = false;

			while (timeout_count-- > 0)
			{
				if (aborted)
					break;

				try
				{
					ControlHelpers.Initialize();
					int address = 0;
					int count = RETRY;

					while (address < data.Length)
					{
						if (aborted)
							break;

						DateTime start = DateTime.Now;
						TimeSpan limit = TimeSpan.FromMilliseconds(writeTimeout);
						bool pending = true;
						// A timed-out single-byte write is retried until the caller's original
						// WriteTimeout has passed since this byte's first try, and then the send
						// fails.
						while (pending)
						{
							try
							{
								port.Write(data, address, 1);
								pending = false;
							}
							catch (TimeoutException)
							{
								ControlHelpers.Initialize();
								if (DateTime.Now - start >= limit)
									return false;
							}
						}

						// The counter starts at RETRY and is checked before it is decremented, so
						// Progress fires on every 101st byte.
						if (count-- == 0)
						{
							if (Progress != null)
								Progress(this, new EventArgs());
							ControlHelpers.Initialize();
							count = RETRY;
						}
						address++;
					}

					result = true;
					// Ends the outer retry loop after a full pass.
					timeout_count = 0;
				}
				catch (Exception e)
				{
					ConversionHelpers.WriteTrace(e.Message);
				}
			}

			port.WriteTimeout = writeTimeout;
			return result;
		}

		byte checksum(byte[] buffer)
		{
			ulong sum = 0;
			for (int i = 0; i < buffer.Length; i++)
				sum += buffer[i];
			// Reduces the sum modulo 256: bytes 200 and 100 sum to 300 and give 44.
			while (sum > 255)
				sum -= 256;
			return (byte)sum;
		}

		ushort calc_crc(byte[] buffer)
		{
			ulong crc = 0;
			for (int i = 0; i < buffer.Length; i++)
				crc = (crc << 8) ^ crcs[((crc >> 8) ^ buffer[i]) & 0xFF];
			return (ushort)(crc & 0xFFFF);
		}

		byte wrap_block_number(int number)
		{
			int value = number;
			// Keeps only the low eight bits, so block 256 is sent as 0.
			while (value >= 256)
				value -= 256;
			return (byte)value;
		}

		void send_crc(ushort crc)
		{
			byte[] buffer = new byte[2];
			// The CRC goes out high byte first.
			buffer[0] = (byte)((crc >> 8) & 0xFF);
			buffer[1] = (byte)(crc & 0xFF);
			port.Write(buffer, 0, 2);
		}

		void send_byte(byte value)
		{
			byte[] buffer = new byte[1];
			buffer[0] = value;
			port.Write(buffer, 0, 1);
		}

		void send_bytes(byte[] buffer)
		{
			port.Write(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// 受信側に送信キャンセルを通知する
		/// </summary>
		void cancel_transfer()
		{
			// Four CAN bytes are sent in a row as the cancel signal.
			send_byte(CAN);
			send_byte(CAN);
			send_byte(CAN);
			send_byte(CAN);
		}

		byte read_byte()
		{
			return (byte)port.ReadByte();
		}

		/// <summary>
		/// 文書の指定位置から1ブロック分を切り出す（足りない分はSUBで埋める）
		/// </summary>
		byte[] make_block(byte[] buffer, int offset, int length)
		{
			byte[] block = new byte[length];
			// The block is first filled with SUB, so a short tail is padded. With 1500 bytes, the
			// block at offset 1408 gets 92 data bytes and 36 SUB bytes.
			for (int i = 0; i < block.Length; i++)
				block[i] = SUB;

			for (int i = offset; i < buffer.Length && i - offset < length; i++)
				block[i - offset] = buffer[i];

			return block;
		}
	}
}
