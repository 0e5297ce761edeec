namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Connector
{
	using Brarovo.Front.Api.NovitusCashRegisterPlugin.Extension;
	using RJCP.IO.Ports;
	using System;
	using System.IO;
	using System.Text;

	/// <summary>
	/// Serial (RS-232) driver of PortInterface, the counterpart of ComEthernet: the same
	/// windows-1250 text and the same end of a reply (the bytes read so far containing "&lt;/packet&gt;").
	/// </summary>
	internal class ComSerial
	{
		private static readonly Encoding EncodingWindows1250 = Encoding.GetEncoding("windows-1250");

		private SerialPortStream _port;

		internal string PortName { get; private set; } = string.Empty;

		internal bool OpenPort(int baudRate, int dataBits, StopBits stopBits, Parity parity, string portName, Handshake handshake, bool dtr, bool rts)
		{
			PortName = portName;
			try
			{
				ClosePort();
				_port = new SerialPortStream(portName, baudRate)
				{
					DataBits = dataBits,
					StopBits = stopBits,
					Parity = parity,
					Handshake = handshake,
					DtrEnable = dtr,
					RtsEnable = rts
				};
				_port.Open();
				return true;
			}
			catch (Exception ex)
			{
				PluginLog.DebugError(PluginContext.Log, ex, "ComSerial.OpenPort " + portName);
				return false;
			}
		}

		internal void WriteData(string msg)
		{
			if (string.IsNullOrEmpty(msg))
			{
				throw new ArgumentException("Message cannot be null or empty");
			}

			// Bytes left from an earlier exchange are dropped, as on the network link.
			_port.DiscardInBuffer();
			byte[] data = EncodingWindows1250.GetBytes(msg);
			_port.Write(data, 0, data.Length);
		}

		internal bool DataAvilble()
		{
			return _port != null && _port.IsOpen && _port.BytesToRead > 0;
		}

		/// <summary>
		/// Reads until the bytes read so far contain "&lt;/packet&gt;"; a timeout gives an empty array.
		/// </summary>
		internal byte[] ReadByteData(int timeout)
		{
			try
			{
				using (var memoryStream = new MemoryStream())
				{
					byte[] buffer = new byte[0x800];
					_port.ReadTimeout = timeout;
					while (true)
					{
						int bytesRead = _port.Read(buffer, 0, buffer.Length);
						if (bytesRead == 0)
						{
							break;
						}
						memoryStream.Write(buffer, 0, bytesRead);
						if (EncodingWindows1250.GetString(memoryStream.GetBuffer(), 0, (int)memoryStream.Length).Contains("</packet>"))
						{
							return memoryStream.ToArray();
						}
					}
				}
			}
			catch (Exception ex)
			{
				PluginLog.DebugError(PluginContext.Log, ex, "ComSerial.ReadByteData");
			}
			return Array.Empty<byte>();
		}

		internal bool ClosePort()
		{
			try
			{
				_port?.Close();
				_port = null;
				return true;
			}
			catch (Exception ex)
			{
				PluginLog.DebugError(PluginContext.Log, ex, "ComSerial.ClosePort");
				return false;
			}
		}
	}
}
